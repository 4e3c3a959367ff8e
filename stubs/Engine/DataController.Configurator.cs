// Замена ядра системы безопасности: пользователи, группы пользователей и сохранение модели для конфигуратора.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Core.tree;

namespace Engine
{
    public partial class DataController
    {
        /// <summary>
        /// Системный пользователь (в группе системных пользователей) по Guid узла; null, если такого нет.
        /// </summary>
        public HWUserTreeNode GetSysUser(Guid userGuid)
        {
            return model.Find(userGuid) is HWUserTreeNode user && user.ParentNode is SYSUserGroupTreeNode ? user : null;
        }

        public IEnumerable<SYSUserGroupTreeNode> GetSysUserGroups(SystemTreeNode system)
        {
            return Children<SYSUserGroupTreeNode>(system.Guid);
        }

        public IEnumerable<CustomTreeNode> GetSysUserGroups(SystemTreeNode system, Guid[] groupGuids)
        {
            return GetSysUserGroups(system).Where(g => groupGuids.Contains(g.Guid)).ToList<CustomTreeNode>();
        }

        /// <summary>
        /// Группа пользователей сегмента; null, если такой нет.
        /// </summary>
        public HWUserGroupTreeNode GeHWtUserGroup(Guid groupGuid)
        {
            return model.Find(groupGuid) as HWUserGroupTreeNode;
        }

        public IEnumerable<HWUserTreeNode> GetSysUsers(object sender, Guid groupGuid)
        {
            return model.Find(groupGuid) is SYSUserGroupTreeNode ? Children<HWUserTreeNode>(groupGuid) : new List<HWUserTreeNode>();
        }

        public IEnumerable<HWUserGroupTreeNode> GetUserGroups(Guid segmentGuid)
        {
            return Children<HWUserGroupTreeNode>(segmentGuid);
        }

        public IEnumerable<HWUserTreeNode> GetSegmentUsersByGroup(Guid groupGuid)
        {
            return model.Find(groupGuid) is HWUserGroupTreeNode ? Children<HWUserTreeNode>(groupGuid) : new List<HWUserTreeNode>();
        }

        public IEnumerable<CustomTreeNode> GetLonPartitions(SegmentTreeNode segment)
        {
            return model.OfKind("Partition").Where(n => n.SegmentGuid == segment.Guid).ToList();
        }

        public IEnumerable<CustomTreeNode> GetRelayGroupsBySegment(Guid segmentGuid)
        {
            return GetOutputGroups(segmentGuid);
        }

        /// <summary>
        /// Сохраняет модель в файл name.xml рядом со сборкой ядра (его можно задать настройкой EngineModelFile);
        /// waitReason - сохранение ждало окончания исполняемой команды ядра.
        /// </summary>
        public void SaveProject(string name, ManagmentInfo managmentInfo, ref bool waitReason, bool saveAll, bool silent)
        {
            waitReason = !Monitor.TryEnter(model.SyncRoot);
            if (waitReason)
                Monitor.Enter(model.SyncRoot);
            try
            {
                var document = new XDocument(model.Document);
                document.Root.SetAttributeValue("workstation", managmentInfo.Workstation);
                document.Save(Path.Combine(Path.GetDirectoryName(new Uri(typeof(DataController).Assembly.CodeBase).LocalPath), name + ".xml"));
            }
            finally
            {
                Monitor.Exit(model.SyncRoot);
            }
        }

        /// <summary>
        /// Дочерние узлы типа T узла parentGuid (пусто, если узла нет).
        /// </summary>
        private List<T> Children<T>(Guid parentGuid) where T : CustomTreeNode
        {
            return model.Find(parentGuid)?.Nodes.OfType<T>().ToList() ?? new List<T>();
        }
    }
}
