// Замена сборки типов API: геоданные объекта и запросы к ним.
using System;

namespace Telvanor.StreletzIntegral.Api.Types
{
    public class Geodata
    {
        public Guid ObjectGuid { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool GnssOn { get; set; }

        public DateTime TimePoint { get; set; }
    }

    public class GnssOnInfo
    {
        public string ConnectionId { get; set; }

        public bool GnssOn { get; set; }
    }

    public class GeoDeviceLastGeodataInfo
    {
        public string ConnectionId { get; set; }

        public Guid ObjectGuid { get; set; }
    }
}
