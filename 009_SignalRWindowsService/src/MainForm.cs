/*
 * Builds the log window around a column tree view and hands that view to the first
 * ListViewAppender in the log4net repository, which fills it. A tool strip button asks the same
 * appender to clear the log. All wiring happens in the constructor, so log4net must be configured
 * before the form is created; otherwise the appender is null, the tree stays empty and the button
 * does nothing.
 */
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using log4net;
using SignalRWindowsService.LoggerCommon;
using SignalRWindowsService.Properties;

namespace SignalRWindowsService
{
    /// <summary>
    /// Главное окно: журнал службы и кнопка его очистки.
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "SignalRWindowsService";
            Width = 700;
            Height = 450;

            var tree = new TreeViewAdv { Dock = DockStyle.Fill, UseColumns = true, Model = new TreeModel() };
            foreach (var (header, property, width) in new[] { ("Время", "Time", 130), ("Пользователь", "UserName", 100), ("Уровень", "DisplayName", 70), ("Метод", "Method", 400) })
            {
                var column = new TreeColumn(header, width);
                tree.Columns.Add(column);
                var textBox = new NodeTextBox { DataPropertyName = property, ParentColumn = column };
                // Colors each cell from its row's LogItem, so every node Tag in this tree must be
                // a LogItem or the cast throws while drawing.
                textBox.DrawText += (s, e) => e.TextColor = ((LogItem)e.Node.Tag).ItemColor;
                tree.NodeControls.Add(textBox);
            }

            var appender = LogManager.GetRepository().GetAppenders().OfType<ListViewAppender>().FirstOrDefault();
            appender?.SetListView(tree);

            var toolStrip = new ToolStrip();
            toolStrip.Items.Add(new ToolStripButton("Очистить журнал", Resources.Action_Delete2, (s, e) => appender?.ClearLog()));

            Controls.Add(tree);
            Controls.Add(toolStrip);
        }
    }
}
