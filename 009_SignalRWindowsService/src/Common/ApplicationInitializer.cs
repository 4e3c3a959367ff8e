using System;
using System.Linq;
using log4net;

namespace SignalRWindowsService.Common
{
    /// <summary>
    /// Запуск и остановка службы; передача результатов команд клиентам хабов.
    /// </summary>
    public class ApplicationInitializer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ApplicationInitializer));

        public static ApplicationInitializer Instance { get; } = new ApplicationInitializer();

        private ApplicationInitializer() { }

        /// <summary>
        /// Загружает модель системы ядра и запускает работу ядра, на которую опираются хабы.
        /// </summary>
        public void Start()
        {
            log.Info("Запуск службы");
            try
            {
                var model = Engine.ApplicationManager.Instance.Model;
                log.Debug($"Модель системы загружена: систем {model.Systems.Count}, узлов {model.Nodes.Count()}, событий {model.Events.Count}");
                Engine.CommonEngine.Instance.Start(1000);
                log.Info("Ядро запущено, хабы готовы к подключениям");
            }
            catch (Exception ex)
            {
                log.Error("Не удалось загрузить модель системы", ex);
            }
        }

        /// <summary>
        /// Освобождает ресурсы хабов при остановке службы.
        /// </summary>
        public void Stop()
        {
            log.Info("Остановка службы");
            HubProxies.ConfiguratorHubProxy.FinalizeInstance();
        }

        /// <summary>
        /// Передаёт клиентам хаба конфигуратора результаты команд, исполненных позже (по токенам команд).
        /// </summary>
        public void OnReceiveCommandCallbacks(Telvanor.StreletzIntegral.Api.Types.CommadResults.ApiCommandTokenResult[] results)
        {
            try
            {
                Microsoft.AspNet.SignalR.GlobalHost.ConnectionManager.GetHubContext<Hubs.ConfiguratorHub>().Clients.All.onReceiveCommandCallbacks(results);
            }
            catch (Exception ex)
            {
                log.Error("Не удалось передать клиентам результаты команд", ex);
            }
        }
    }
}
