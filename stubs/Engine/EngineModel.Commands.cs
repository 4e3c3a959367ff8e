// Замена ядра системы безопасности: изменение модели командами ядра, применение систем и сохранение модели.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using Core.tree;

namespace Engine
{
    public partial class EngineModel
    {
        /// <summary>
        /// Конфигурации систем, записанные в приборы при применении.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, XElement> applied = new ConcurrentDictionary<Guid, XElement>();

        /// <summary>
        /// Команды ядра изменяют модель, применяют и сохраняют её только под этой блокировкой.
        /// </summary>
        public object SyncRoot { get; } = new object();

        /// <summary>
        /// Новый узел вида kind под parent (новые Guid и ID в БД).
        /// </summary>
        public CustomTreeNode AddChild(CustomTreeNode parent, string kind, int number, string name)
        {
            var element = new XElement(kind,
                new XAttribute("guid", Guid.NewGuid()),
                new XAttribute("id", nodes.Values.Max(n => n.DatabaseID) + 1),
                new XAttribute("number", number),
                new XAttribute("name", name));
            sources[parent].Add(element);
            return AddNode(element, parent, DateTime.Now);
        }

        /// <summary>
        /// Удаляет узел с его потомками (элемент XML остаётся известен узлу для запросов, начатых до удаления).
        /// </summary>
        public void Remove(CustomTreeNode node)
        {
            foreach (var child in node.Nodes.OfType<CustomTreeNode>().ToList())
                Remove(child);
            nodes.TryRemove(node.Guid, out _);
            sources[node].Remove();
            node.Remove();
        }

        public void Move(CustomTreeNode node, CustomTreeNode newParent)
        {
            var element = sources[node];
            element.Remove();
            sources[newParent].Add(element);
            node.Remove();
            newParent.Nodes.Add(node);
        }

        public void Update(CustomTreeNode node, int number, string name)
        {
            sources[node].SetAttributeValue("number", number);
            sources[node].SetAttributeValue("name", name);
            node.Info.Number = number;
            node.Info.Name = node.CustomName = node.Text = name;
        }

        /// <summary>
        /// Записывает текущую конфигурацию системы в приборы.
        /// </summary>
        public void Apply(SystemTreeNode system)
        {
            applied[system.Guid] = new XElement(sources[system]);
        }

        /// <summary>
        /// Конфигурация системы, записанная в приборы последним применением (null, если применения не было).
        /// </summary>
        public XElement AppliedConfiguration(Guid systemGuid)
        {
            applied.TryGetValue(systemGuid, out var configuration);
            return configuration;
        }

        /// <summary>
        /// Документ модели (в формате, который читает Load).
        /// </summary>
        public XDocument Document => sources[Systems.First()].Document;
    }
}
