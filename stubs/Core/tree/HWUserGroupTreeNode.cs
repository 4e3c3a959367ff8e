// Замена внешней сборки Core: узел группы пользователей сегмента.
namespace Core.tree
{
    public class HWUserGroupTreeNode : CustomTreeNode
    {
    }
}
