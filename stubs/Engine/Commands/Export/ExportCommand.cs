// Замена ядра системы безопасности: выгрузка конфигурации систем модели в XML.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Core.tree;

namespace Engine.Commands.Export.XmlExport
{
    public static class ExportCommand
    {
        /// <summary>
        /// Типы выгрузки: ключ, описание и виды узлов, которые выгружаются (null - все).
        /// </summary>
        private static readonly Dictionary<int, Tuple<string, string[]>> exportTypes = new Dictionary<int, Tuple<string, string[]>>
        {
            [1] = Tuple.Create("Конфигурация систем", (string[])null),
            [2] = Tuple.Create("Пользователи и группы пользователей", new[] { "Segment", "UserGroup", "SegmentUserGroup", "User" })
        };

        public static DataTable GetExportedKeysTable()
        {
            var table = new DataTable("ExportedKeys");
            table.Columns.Add("Key", typeof(int));
            table.Columns.Add("Description", typeof(string));
            foreach (var type in exportTypes)
                table.Rows.Add(type.Key, type.Value.Item1);
            return table;
        }

        /// <summary>
        /// Конфигурация систем в виде XML по типу выгрузки exportKey (без паролей пользователей).
        /// </summary>
        public static XmlDocument GetXmlConfiguration(Guid[] systemGuids, int exportKey)
        {
            var kinds = exportTypes[exportKey].Item2;
            var model = ApplicationManager.Instance.Model;
            var configuration = new XElement("Configuration", new XAttribute("key", exportKey));
            lock (model.SyncRoot)
            {
                foreach (var system in systemGuids.Select(model.Find).OfType<SystemTreeNode>())
                    configuration.Add(new XElement(model.Source(system)));
            }
            if (kinds != null)
                configuration.Elements().Descendants().Where(e => !kinds.Contains(e.Name.LocalName)).Remove();
            configuration.Descendants().Attributes("password").Remove();
            var document = new XmlDocument();
            document.LoadXml(configuration.ToString());
            return document;
        }
    }
}
