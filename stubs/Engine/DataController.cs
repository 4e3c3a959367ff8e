// Замена ядра системы безопасности: доступ к узлам и данным системы (по модели EngineModel).
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Managment;
using Core.tree;

namespace Engine
{
    public partial class DataController
    {
        private readonly EngineModel model;

        public DataController(EngineModel model)
        {
            this.model = model;
        }

        public HWUser GetWebHwUser(string login)
        {
            return model.Nodes.Select(n => n.Info).OfType<HWUser>().FirstOrDefault(u => u.Login == login);
        }

        public CustomTreeNode GetNode(object sender, Guid guid)
        {
            return model.Find(guid);
        }

        public IEnumerable<CustomTreeNode> GetNodes(object sender, List<Guid> guids)
        {
            return guids.Distinct().Select(model.Find).Where(n => n != null).ToList();
        }

        public IEnumerable<Guid> GetAllGeoDevices()
        {
            return model.OfKind("GeoDevice").Select(n => n.Guid).ToList();
        }

        public IEnumerable<BaseGeodata> GetGeoFor(IEnumerable<Guid> guids)
        {
            return guids.Where(model.Geodata.ContainsKey).Select(g => model.Geodata[g]).ToList();
        }

        public ICollection<SystemTreeNode> GetSystemTreeNodes()
        {
            return model.Systems.ToList();
        }

        public IEnumerable<GlobalPartitionGroupTreeNode> GetGlobalPartitionGroups(Guid systemGuid)
        {
            return model.Nodes.OfType<GlobalPartitionGroupTreeNode>().Where(n => n.System?.Guid == systemGuid).ToList();
        }

        public IEnumerable<CustomTreeNode> GetManagmentPartitions()
        {
            return model.OfKind("Partition").ToList();
        }

        public IEnumerable<CustomTreeNode> GetManagmentPartitions(HWUserGroup userGroup)
        {
            return GroupRefs(userGroup, "Partition");
        }

        public IEnumerable<CustomTreeNode> GetManagmentOutGroups(HWUserGroup userGroup)
        {
            return GroupRefs(userGroup, "OutputGroup");
        }

        public IEnumerable<CustomTreeNode> GetSegments(object sender)
        {
            return model.Nodes.OfType<SegmentTreeNode>().ToList();
        }

        public IEnumerable<CustomTreeNode> GetOutputGroups(Guid segmentGuid)
        {
            return model.OfKind("OutputGroup").Where(n => n.SegmentGuid == segmentGuid).ToList();
        }

        public List<CustomTreeNode> GetExtinguisherZones(Guid segmentGuid)
        {
            return model.OfKind("ExtinguisherZone").Where(n => n.SegmentGuid == segmentGuid).ToList();
        }

        public IEnumerable<CustomTreeNode> GetAccessAreas(object sender)
        {
            return model.OfKind("AccessArea").ToList();
        }

        public IEnumerable<CustomTreeNode> GetGeoAreas(object sender)
        {
            return model.OfKind("GeoArea").ToList();
        }

        public IEnumerable<CustomTreeNode> GetMapObjects(object sender)
        {
            return model.OfKind("MapObject").ToList();
        }

        public IEnumerable<LightSchemaDto> GetAllLightSchemaDto()
        {
            return model.Schemas.Select(s => new LightSchemaDto { Id = s.Id, Name = s.Name }).ToList();
        }

        /// <summary>
        /// Приборы схемы; onlyLocation - только размещённые на схеме (с координатами).
        /// </summary>
        public IEnumerable<SchemaDevice> GetSchemaDevices(int schemaId, bool onlyLocation)
        {
            var schema = model.Schemas.FirstOrDefault(s => s.Id == schemaId);
            if (schema == null)
                return new List<SchemaDevice>();
            return schema.Devices.Where(d => !onlyLocation || (d.X.HasValue && d.Y.HasValue)).ToList();
        }

        /// <summary>
        /// Объекты карты, связанные со схемой.
        /// </summary>
        public IEnumerable<CustomTreeNode> GetGeoLinksFromSchema(int schemaId)
        {
            return model.Schemas.FirstOrDefault(s => s.Id == schemaId)?.GeoLinks.ToList() ?? new List<CustomTreeNode>();
        }

        private IEnumerable<CustomTreeNode> GroupRefs(HWUserGroup userGroup, string kind)
        {
            var groupNode = model.Nodes.FirstOrDefault(n => n.Info == userGroup);
            return groupNode == null ? new List<CustomTreeNode>() : model.Refs(groupNode, kind).ToList();
        }
    }
}
