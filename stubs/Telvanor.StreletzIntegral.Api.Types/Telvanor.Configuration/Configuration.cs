// Замена внешней сборки настроек: параметры службы из appSettings её файла конфигурации.
using System.Configuration;

namespace Telvanor.Configuration
{
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        /// <summary>
        /// Значение параметра или null, если он не задан.
        /// </summary>
        public string GetParameter(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }
}
