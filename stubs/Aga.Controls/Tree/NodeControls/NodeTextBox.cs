// Замена библиотеки Aga.Controls (TreeViewAdv): элементы узла, рисующие в строке свойства узла модели.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>Элемент узла: ячейка строки в своей колонке</summary>
    public abstract class NodeControl
    {
        public TreeColumn ParentColumn { get; set; }

        /// <summary>Рисует ячейку строки и возвращает занятую ширину</summary>
        internal abstract int Draw(TreeNodeAdv node, Graphics g, Rectangle bounds, Font font, Color foreColor);
    }

    /// <summary>Текст ячейки перед рисованием; цвет можно изменить</summary>
    public class DrawEventArgs : EventArgs
    {
        public DrawEventArgs(TreeNodeAdv node)
        {
            Node = node;
        }

        public TreeNodeAdv Node { get; }

        public Color TextColor { get; set; }
    }

    /// <summary>Текст свойства DataPropertyName узла модели</summary>
    public class NodeTextBox : NodeControl
    {
        public string DataPropertyName { get; set; }

        public event EventHandler<DrawEventArgs> DrawText;

        internal override int Draw(TreeNodeAdv node, Graphics g, Rectangle bounds, Font font, Color foreColor)
        {
            var value = DataPropertyName == null ? null : node.Tag.GetType().GetProperty(DataPropertyName)?.GetValue(node.Tag, null);
            var text = value?.ToString() ?? "";
            var args = new DrawEventArgs(node) { TextColor = foreColor };
            DrawText?.Invoke(this, args);
            const TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;
            TextRenderer.DrawText(g, text, font, Rectangle.Inflate(bounds, -3, 0), args.TextColor, flags);
            return TextRenderer.MeasureText(g, text, font, bounds.Size, flags).Width + 6;
        }
    }
}
