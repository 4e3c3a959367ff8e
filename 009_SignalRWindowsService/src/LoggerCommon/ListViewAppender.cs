/*
 * A log4net appender that shows each logging event as a colored row in a TreeViewAdv control.
 * SetListView must supply the control first; until then Append drops events. Events raised off the
 * UI thread are marshalled to it with BeginInvoke. UpdateControl builds a LogItem, colors it by
 * level, adds it under the model root and scrolls to it. SetListView also passes the same control
 * to every other ListViewAppender found on the root logger and the current loggers, so all such
 * appenders write to one view.
 */
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using Aga.Controls.Tree;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

namespace SignalRWindowsService.LoggerCommon
{
    public class ListViewAppender : AppenderSkeleton
    {
        /// <summary>
        /// Null until SetListView is called; Append checks it, so earlier events are lost.
        /// </summary>
        private TreeViewAdv m_pLVW = null;
        private TreeModel _model;

        private void UpdateControl(LoggingEvent loggingEvent)
        {
            if (loggingEvent.Level == null)
                return;

            var item = new LogItem() { Time = loggingEvent.TimeStamp.ToString("G"),
                                       UserName = loggingEvent.UserName,
                                       DisplayName = loggingEvent.Level.DisplayName,
                                       Method = (loggingEvent.LocationInformation?.ClassName ?? "Not specified ClassName") + "." +
                                                (loggingEvent.LocationInformation?.MethodName ?? "Not specified MethodName") + "." +
                                                (loggingEvent.LocationInformation?.LineNumber ?? "Not specified LineNumber")
            };

            

            // Matches the level's string form. Any other name, including custom levels, is drawn
            // black.
            switch (loggingEvent.Level.ToString())
            {
                case "INFO":
                    item.ItemColor = Color.Black;
                     break;      
                case "WARN":
                    item.ItemColor = Color.Blue;
                    break;              
                case "ERROR":
                    item.ItemColor = Color.Red;
                    break;        
                case "FATAL":
                    item.ItemColor = Color.DarkOrange;
                    break;            
                case "DEBUG":
                    item.ItemColor = Color.DarkGreen;
                    break;    
                default:
                    item.ItemColor = Color.Black;
                    break;
            }

            _model.Root.Nodes.Add(item);
            // Finds the row just added so the view scrolls to the newest entry.
            var node = m_pLVW.FindNodeByTag(item);
            if (node != null)
                m_pLVW.ScrollTo(node);
        }
        protected override void Append(LoggingEvent loggingEvent)
        {

            if (m_pLVW != null)
            {

                if (m_pLVW.InvokeRequired)
                {
                    // BeginInvoke queues the update without blocking the logging thread; the row
                    // appears later on the UI thread.
                    m_pLVW.BeginInvoke(new UpdateControlDelegate(UpdateControl), new object[] { loggingEvent });
                    return;
                }

                UpdateControl(loggingEvent);

            }

        }
        public void SetListView(TreeViewAdv lvw)
        {
            m_pLVW = lvw;
            // The control's model must be a TreeModel or the cast throws. Existing rows are
            // cleared so the view starts empty.
            _model = (TreeModel)m_pLVW.Model;
            lvw.HideSelection = false;
            _model.Nodes.Clear();
            var appenders = GetAppenders();
            foreach (IAppender appender in appenders)
            {
                // The inequality test ends the recursion: each appender holds lvw before it
                // recurses, so a repeated visit skips it. The same test tolerates an appender
                // listed more than once.
                if (appender is ListViewAppender other && other.m_pLVW != lvw)
                {
                    other.SetListView(lvw);
                }
            }

        }

        private static IEnumerable<IAppender> GetAppenders()
        {
            var list = new ArrayList();
            // Gathers appenders from the root and from every current logger. The casts assume
            // log4net's default Hierarchy repository.
            list.AddRange(((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders);
            foreach (log4net.ILog log in log4net.LogManager.GetCurrentLoggers())
            {
                list.AddRange(((log4net.Repository.Hierarchy.Logger)log.Logger).Appenders);
            }
            return (IAppender[])list.ToArray(typeof(IAppender));
        }

        public void ClearLog()
        {
            // Needs SetListView first, because _model stays null until then.
            _model.Nodes.Clear();
        }

        private delegate void UpdateControlDelegate(LoggingEvent loggingEvent);
    }

    /// <summary>
    /// The values displayed for one logging event; Node lets it be added to the TreeModel.
    /// </summary>
    public class LogItem : Node
    {
        public Color ItemColor { get; set; }
        public string Time { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string Method { get; set; }
    }
}
