using System.Collections.Generic;
using System.Linq;

using Core;
using Core.tree;
using Engine;

using Telvanor.StreletzIntegral.Api.Types;

namespace SignalRWindowsService.Common
{
    /// <summary>
    /// Преобразования узлов и данных ядра в типы API
    /// </summary>
    public static partial class Utilities
    {
        /// <summary>
        /// Описание узла для клиента
        /// </summary>
        private static Info CreateInfo(CustomTreeNode node)
        {
            return new Info
            {
                Description = node.CustomName,
                Icon = node.ImageKey ?? "",
                Number = node.Info?.Number ?? 0,
                Name = node.Info?.Name ?? "",
                ObjectGuid = node.Guid
            };
        }

        /// <summary>
        /// Описание и состояние прибора (null, если узла нет)
        /// </summary>
        public static DeviceInfo CreateBaseInfos(CustomTreeNode node)
        {
            return node == null ? null : new DeviceInfo { Info = CreateInfo(node), State = node.State };
        }

        public static IEnumerable<Geodata> TransformBaseGeodataToGeodata(List<BaseGeodata> baseGeodatas)
        {
            return baseGeodatas.Select(bg => new Geodata
            {
                ObjectGuid = bg.NodeGuid,
                Latitude = bg.Latitude,
                Longitude = bg.Longitude,
                GnssOn = bg.GnssOn,
                TimePoint = bg.TimePoint
            });
        }

        public static List<LogicalObjectInfo> CreateLogicalObjectInfos(IEnumerable<CustomTreeNode> nodes)
        {
            return nodes.Select(node => new LogicalObjectInfo { Info = CreateInfo(node) }).ToList();
        }

        public static List<AccessAreaInfo> CreateAccessAreaInfos(List<CustomTreeNode> nodes)
        {
            return nodes.Select(node => new AccessAreaInfo { Info = CreateInfo(node) }).ToList();
        }

        public static List<GeoObjectInfo> CreateGeoObjectInfos(List<CustomTreeNode> nodes)
        {
            return nodes.Select(node => new GeoObjectInfo { Info = CreateInfo(node) }).ToList();
        }

        public static List<LightSchemaDtoInfo> ConvertLightSchemaDtoToInfo(List<LightSchemaDto> schemas)
        {
            return schemas.Select(s => new LightSchemaDtoInfo { Id = s.Id, Name = s.Name }).ToList();
        }

        public static List<SchemaDeviceInfo> CreateSchemaDeviceInfos(IEnumerable<SchemaDevice> devices)
        {
            return devices.Select(d => new SchemaDeviceInfo { Info = CreateInfo(d.Node), X = d.X, Y = d.Y }).ToList();
        }

        public static ViewerSchemaGeoLinksInfo CreateSchemaGeoLinkInfos(IEnumerable<CustomTreeNode> links)
        {
            return new ViewerSchemaGeoLinksInfo { Links = links.Select(CreateInfo).ToList() };
        }
    }
}
