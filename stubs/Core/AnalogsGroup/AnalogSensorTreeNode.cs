// Замена внешней сборки Core: узел аналогового датчика.
using Core.tree;

namespace Core.AnalogsGroup
{
    public partial class AnalogSensorTreeNode : CustomTreeNode
    {
    }
}
