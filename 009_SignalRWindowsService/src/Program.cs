using System;
using System.ServiceProcess;
using System.Windows.Forms;
using log4net.Config;
using SignalRWindowsService.Common;

namespace SignalRWindowsService
{
    static class Program
    {
        /// <summary>
        /// Запуск из сеанса пользователя - главное окно с журналом, иначе - служба Windows.
        /// Mono всегда отвечает UserInteractive = false; службу под Mono запускает mono-service в отдельном домене.
        /// </summary>
        [STAThread]
        static void Main()
        {
            XmlConfigurator.Configure();
            if (Environment.UserInteractive || Type.GetType("Mono.Runtime") != null && AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                using (var form = new MainForm())
                {
                    ApplicationInitializer.Instance.Start();
                    Application.Run(form);
                    ApplicationInitializer.Instance.Stop();
                }
            }
            else
            {
                ServiceBase.Run(new HubsService());
            }
        }
    }

    /// <summary>
    /// Служба Windows: запускает и останавливает хабы.
    /// </summary>
    class HubsService : ServiceBase
    {
        public HubsService()
        {
            ServiceName = "SignalRWindowsService";
        }

        protected override void OnStart(string[] args)
        {
            ApplicationInitializer.Instance.Start();
        }

        protected override void OnStop()
        {
            ApplicationInitializer.Instance.Stop();
        }
    }
}
