// Замена внешней сборки Core: геоданные объекта, зона на карте и краткое описание схемы.
using System;
using Core.DeviceTypes;

namespace Core
{
    public class BaseGeodata
    {
        public Guid NodeGuid { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool GnssOn { get; set; }

        public DateTime TimePoint { get; set; }
    }

    public class BaseGeoArea : BaseCustomInfo
    {
        public bool Active { get; set; }

        public bool IsActive()
        {
            return Active;
        }
    }

    public class LightSchemaDto
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
