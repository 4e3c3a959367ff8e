// Замена сборки типов API: описания приборов, логических объектов, зон доступа и объектов карты.
namespace Telvanor.StreletzIntegral.Api.Types
{
    public class DeviceInfo
    {
        public Info Info { get; set; }

        public string State { get; set; }
    }

    public class LogicalObjectInfo
    {
        public Info Info { get; set; }
    }

    public class AccessAreaInfo
    {
        public Info Info { get; set; }
    }

    public class GeoObjectInfo
    {
        public Info Info { get; set; }
    }
}
