// Замена внешней сборки Core: узлы системы, сегмента, групп пользователей, пользователя и группы разделов.
namespace Core.tree
{
    public class SystemTreeNode : CustomTreeNode
    {
    }

    public class SegmentTreeNode : CustomTreeNode
    {
    }

    public class SYSUserGroupTreeNode : CustomTreeNode
    {
    }

    public class HWUserTreeNode : CustomTreeNode
    {
    }

    public class GlobalPartitionGroupTreeNode : CustomTreeNode
    {
    }
}
