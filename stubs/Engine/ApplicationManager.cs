// Замена ядра системы безопасности: точка доступа к ядру; модель системы загружается из EngineModel.xml
// или из файла, заданного настройкой EngineModelFile (appSettings программы).
using System;
using System.Configuration;
using System.IO;

namespace Engine
{
    public partial class ApplicationManager
    {
        private static readonly Lazy<ApplicationManager> instance = new Lazy<ApplicationManager>(() => new ApplicationManager(EngineModel.Load(ModelFileName())));

        private readonly DataController dataController;
        private readonly EventsLoader eventsLoader;

        private ApplicationManager(EngineModel model)
        {
            Model = model;
            dataController = new DataController(model);
            eventsLoader = new EventsLoader(model.Events);
        }

        public static ApplicationManager Instance => instance.Value;

        public EngineModel Model { get; }

        public DataController GetDataController() => dataController;

        public EventsLoader GetEventsLoader() => eventsLoader;

        private static string ModelFileName()
        {
            var fileName = ConfigurationManager.AppSettings["EngineModelFile"];
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = "EngineModel.xml";
            return Path.Combine(Path.GetDirectoryName(new Uri(typeof(ApplicationManager).Assembly.CodeBase).LocalPath), fileName);
        }
    }
}
