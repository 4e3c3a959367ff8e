// Замена внешней сборки Core: узел расширителя РРОП-И в дереве устройств.
namespace Core.tree
{
    public partial class StreletcExpanderTreeNode : CustomTreeNode
    {
    }
}
