// Замена внешней сборки Core: узел дерева системы (идентификаторы, описание, место в дереве).
using System;
using Core.DeviceTypes;

namespace Core.tree
{
    public partial class CustomTreeNode
    {
        public Guid Guid { get; set; }

        /// <summary>
        /// Идентификатор узла в БД.
        /// </summary>
        public int DatabaseID { get; set; }

        public BaseCustomInfo Info { get; set; }

        /// <summary>
        /// Имя узла, заданное пользователем.
        /// </summary>
        public string CustomName { get; set; }

        /// <summary>
        /// Состояние узла.
        /// </summary>
        public string State { get; set; }

        public CustomTreeNode ParentNode => Parent as CustomTreeNode;

        /// <summary>
        /// Система, которой принадлежит узел.
        /// </summary>
        public SystemTreeNode System => Find<SystemTreeNode>();

        /// <summary>
        /// Guid сегмента, которому принадлежит узел (Guid.Empty вне сегмента).
        /// </summary>
        public Guid SegmentGuid => Find<SegmentTreeNode>()?.Guid ?? Guid.Empty;

        private T Find<T>() where T : CustomTreeNode
        {
            for (var node = this; node != null; node = node.ParentNode)
            {
                if (node is T found)
                    return found;
            }
            return null;
        }
    }
}
