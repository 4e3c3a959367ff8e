// Замена внешней сборки Core: описание устройства с типом, подтипом и версией прошивки.
namespace Core.DeviceTypes
{
    public class DeviceCustomInfo : BaseCustomInfo
    {
        public byte Type { get; set; }

        public byte SubType { get; set; }

        public int FirmwareVersion { get; set; }
    }
}
