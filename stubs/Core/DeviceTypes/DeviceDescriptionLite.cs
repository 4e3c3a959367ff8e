// Замена внешней сборки Core: тип и подтип устройства. Настоящие коды КСГ неизвестны, выбраны простые: КСГ Pro — тип 1, КСГ РРОП — тип 2 при любом подтипе.
namespace Core.DeviceTypes
{
    public class DeviceDescriptionLite
    {
        private readonly int type;

        public DeviceDescriptionLite(int type, int subType)
        {
            this.type = type;
        }

        public bool IsProKSG() => type == 1;

        public bool IsRropKSG() => type == 2;
    }
}
