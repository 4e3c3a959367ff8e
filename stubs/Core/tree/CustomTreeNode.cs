// Замена внешней сборки Core: узел дерева устройств (узел дерева WinForms).
using System.Windows.Forms;

namespace Core.tree
{
    public partial class CustomTreeNode : TreeNode
    {
        /// <summary>
        /// Загруженные параметры устройства (XML).
        /// </summary>
        public string LoadedData { get; set; }
    }
}
