/*
 * Application entry point that, after the base WPF startup, configures log4net from the
 * application configuration file so that later loggers write their output.
 */
using System.Windows;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using log4net;
using log4net.Config;

namespace CreateCertificateWizard
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            XmlConfigurator.Configure();
        }
    }
}
