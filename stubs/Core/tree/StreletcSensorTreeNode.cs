// Замена внешней сборки Core: узел датчика РРОП-И в дереве устройств.
namespace Core.tree
{
    public partial class StreletcSensorTreeNode : CustomTreeNode
    {
    }
}
