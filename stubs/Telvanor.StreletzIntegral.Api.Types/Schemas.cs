// Замена сборки типов API: схемы, приборы на схеме и связи схемы с объектами карты.
using System.Collections.Generic;

namespace Telvanor.StreletzIntegral.Api.Types
{
    public class LightSchemaDtoInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class DevicesFromSchemaRequest
    {
        public string ConnectionId { get; set; }

        public int SchemaId { get; set; }

        public bool OnlyLocation { get; set; }
    }

    public class SchemaDeviceInfo
    {
        public Info Info { get; set; }

        public double? X { get; set; }

        public double? Y { get; set; }
    }

    public class ViewerSchemaGeoLinksInfo
    {
        public List<Info> Links { get; set; }
    }
}
