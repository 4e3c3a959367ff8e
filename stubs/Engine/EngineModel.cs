// Замена ядра системы безопасности: модель одной системы в памяти, загружается из XML-файла.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Core;
using Core.DeviceTypes;
using Core.Managment;
using Core.tree;

namespace Engine
{
    /// <summary>
    /// Узлы дерева системы (по Guid и по виду - имени элемента XML), геоданные, схемы и события.
    /// </summary>
    public partial class EngineModel
    {
        private readonly ConcurrentDictionary<Guid, CustomTreeNode> nodes = new ConcurrentDictionary<Guid, CustomTreeNode>();
        private readonly ConcurrentDictionary<CustomTreeNode, XElement> sources = new ConcurrentDictionary<CustomTreeNode, XElement>();

        public List<SystemTreeNode> Systems { get; } = new List<SystemTreeNode>();

        public Dictionary<Guid, BaseGeodata> Geodata { get; } = new Dictionary<Guid, BaseGeodata>();

        public List<Schema> Schemas { get; } = new List<Schema>();

        public List<EngineEvent> Events { get; } = new List<EngineEvent>();

        public IEnumerable<CustomTreeNode> Nodes => nodes.Values;

        public CustomTreeNode Find(Guid guid)
        {
            nodes.TryGetValue(guid, out var node);
            return node;
        }

        /// <summary>
        /// Узлы вида kind (имя элемента XML).
        /// </summary>
        public IEnumerable<CustomTreeNode> OfKind(string kind)
        {
            return nodes.Values.Where(n => sources[n].Name.LocalName == kind);
        }

        /// <summary>
        /// Узлы, на которые ссылаются дочерние элементы kind узла (атрибут ref).
        /// </summary>
        public IEnumerable<CustomTreeNode> Refs(CustomTreeNode node, string kind)
        {
            return sources[node].Elements(kind).Select(e => Find(ParseGuid(e, "ref"))).Where(n => n != null);
        }

        /// <summary>
        /// Элемент XML, из которого создан узел.
        /// </summary>
        public XElement Source(CustomTreeNode node) => sources[node];

        public static EngineModel Load(string fileName)
        {
            var model = new EngineModel();
            var now = DateTime.Now;
            var root = XDocument.Load(fileName).Root;
            foreach (var system in root.Elements("System"))
                model.Systems.Add((SystemTreeNode)model.AddNode(system, null, now));

            foreach (var user in model.Nodes.Select(n => n.Info).OfType<HWUser>())
            {
                user.AllowDevices.AddRange(model.Refs(user.Owner, "AllowDevice").Select(n => new Core.IndicatedItems.IndicatedItem(n.Guid)));
                user.AccessAreasList.AddRange(model.Refs(user.Owner, "AccessArea").Select(n => n.Guid));
            }

            foreach (var schema in root.Elements("Schema"))
            {
                model.Schemas.Add(new Schema
                {
                    Id = (int)schema.Attribute("id"),
                    Name = (string)schema.Attribute("name"),
                    Devices = schema.Elements("Device").Select(d => new SchemaDevice
                    {
                        Node = model.Find(ParseGuid(d, "ref")),
                        X = (double?)d.Attribute("x"),
                        Y = (double?)d.Attribute("y")
                    }).Where(d => d.Node != null).ToList(),
                    GeoLinks = schema.Elements("GeoLink").Select(l => model.Find(ParseGuid(l, "ref"))).Where(n => n != null).ToList()
                });
            }

            foreach (var e in root.Elements("Event"))
            {
                var node = model.Find(ParseGuid(e, "node"));
                model.Events.Add(new EngineEvent
                {
                    Index = (long)e.Attribute("index"),
                    Time = now - ParseAge(e),
                    NodeGuid = node?.Guid ?? Guid.Empty,
                    NodeIndex = node?.DatabaseID ?? 0,
                    Code = (int?)e.Attribute("code") ?? 0,
                    Text = (string)e.Attribute("text")
                });
            }
            model.Events.Sort((a, b) => a.Index.CompareTo(b.Index));
            return model;
        }

        private CustomTreeNode AddNode(XElement element, CustomTreeNode parent, DateTime now)
        {
            var node = CreateNode(element);
            node.Guid = ParseGuid(element, "guid");
            node.DatabaseID = (int?)element.Attribute("id") ?? 0;
            node.CustomName = (string)element.Attribute("name");
            node.Text = node.CustomName;
            node.State = (string)element.Attribute("state");
            node.Info.Name = node.CustomName;
            node.Info.Number = (int?)element.Attribute("number") ?? 0;
            sources[node] = element;
            nodes[node.Guid] = node;
            parent?.Nodes.Add(node);

            var geodata = element.Element("Geodata");
            if (geodata != null)
            {
                Geodata[node.Guid] = new BaseGeodata
                {
                    NodeGuid = node.Guid,
                    Latitude = (double)geodata.Attribute("lat"),
                    Longitude = (double)geodata.Attribute("lon"),
                    GnssOn = (bool)geodata.Attribute("gnss"),
                    TimePoint = now - ParseAge(geodata)
                };
            }

            foreach (var child in element.Elements().Where(e => e.Attribute("guid") != null))
                AddNode(child, node, now);
            return node;
        }

        /// <summary>
        /// Узел и его описание по виду элемента.
        /// </summary>
        private static CustomTreeNode CreateNode(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "System": return new SystemTreeNode { Info = new BaseCustomInfo() };
                case "Segment": return new SegmentTreeNode { Info = new BaseCustomInfo() };
                case "UserGroup": return new SYSUserGroupTreeNode { Info = new HWUserGroup() };
                case "SegmentUserGroup": return new HWUserGroupTreeNode { Info = new HWUserGroup() };
                case "PartitionGroup": return new GlobalPartitionGroupTreeNode { Info = new BaseCustomInfo() };
                case "AnalogSensor": return CreateAnalogSensor(element);
                case "User":
                    var userNode = new HWUserTreeNode();
                    userNode.Info = new HWUser
                    {
                        Owner = userNode,
                        Login = (string)element.Attribute("login"),
                        WebPassword = (string)element.Attribute("password")
                    };
                    return userNode;
                case "AccessArea":
                case "GeoArea":
                    return new CustomTreeNode { Info = new BaseGeoArea { Active = (bool?)element.Attribute("active") ?? false } };
                default: return new CustomTreeNode { Info = new BaseCustomInfo() };
            }
        }

        private static Guid ParseGuid(XElement element, string attribute)
        {
            return Guid.TryParse((string)element.Attribute(attribute), out var guid) ? guid : Guid.Empty;
        }

        private static TimeSpan ParseAge(XElement element)
        {
            var age = (string)element.Attribute("age");
            return age == null ? TimeSpan.Zero : TimeSpan.Parse(age, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Схема: приборы на ней (с координатами на схеме или без) и связанные объекты карты.
    /// </summary>
    public class Schema
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<SchemaDevice> Devices { get; set; }

        public List<CustomTreeNode> GeoLinks { get; set; }
    }

    public class SchemaDevice
    {
        public CustomTreeNode Node { get; set; }

        public double? X { get; set; }

        public double? Y { get; set; }
    }

    /// <summary>
    /// Событие, сохранённое в БД.
    /// </summary>
    public class EngineEvent
    {
        public long Index { get; set; }

        public DateTime Time { get; set; }

        public Guid NodeGuid { get; set; }

        /// <summary>
        /// ID узла в БД.
        /// </summary>
        public int NodeIndex { get; set; }

        public int Code { get; set; }

        public string Text { get; set; }
    }
}
