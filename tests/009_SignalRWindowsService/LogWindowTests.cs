/*
 * Checks that the main window's tree view shows a logged error as a red row and that the first
 * tool strip button empties it. A ListViewAppender is attached to this class's log4net logger
 * before the form is built, the error goes through log4net, and the test reads the TreeViewAdv
 * model and then a bitmap rendered from the control.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree;
using log4net;
using log4net.Repository.Hierarchy;
using SignalRWindowsService;
using SignalRWindowsService.LoggerCommon;
using Xunit;

namespace Tests.SignalRWindowsServiceTests
{
    public class LogWindowTests
    {
        [Fact]
        public void MainWindow_ShowsLoggedEventInItsLevelColour_AndClearButtonEmptiesLog()
        {
            var log = LogManager.GetLogger(typeof(LogWindowTests));
            var logger = (Logger)log.Logger;
            var appender = new ListViewAppender();
            logger.AddAppender(appender);
            logger.Repository.Configured = true;
            try
            {
                using (var form = new MainForm())
                {
                    var tree = form.Controls.OfType<TreeViewAdv>().Single();
                    // A fixed size gives the bitmap below real dimensions; a zero-width control
                    // would make new Bitmap throw.
                    tree.Size = new Size(700, 100);

                    log.Error("Ошибка");

                    var item = (LogItem)tree.Model.Nodes.Single();
                    Assert.Equal("ERROR", item.DisplayName);
                    Assert.Contains(nameof(MainWindow_ShowsLoggedEventInItsLevelColour_AndClearButtonEmptiesLog), item.Method);
                    using (var bitmap = new Bitmap(tree.Width, tree.Height))
                    {
                        tree.DrawToBitmap(bitmap, new Rectangle(Point.Empty, tree.Size));
                        // Counts strongly red pixels (R above 180, G and B below 80); more than 20
                        // shows the error row was painted in its level colour.
                        var red = Enumerable.Range(0, bitmap.Width).SelectMany(x => Enumerable.Range(0, bitmap.Height).Select(y => bitmap.GetPixel(x, y)))
                            .Count(c => c.R > 180 && c.G < 80 && c.B < 80);
                        Assert.True(red > 20, $"красных точек {red}");
                    }

                    // The first tool strip item is the clear button here, and clicking it must
                    // remove every node from the model.
                    form.Controls.OfType<ToolStrip>().Single().Items[0].PerformClick();

                    Assert.Empty(tree.Model.Nodes);
                }
            }
            finally
            {
                // Removing the appender in finally keeps the shared logger from feeding a disposed
                // form even when an assertion fails.
                logger.RemoveAppender(appender);
            }
        }
    }
}
