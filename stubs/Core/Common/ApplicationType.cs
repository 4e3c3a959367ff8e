// Замена внешней сборки Core: типы приложений; число - ID приложения в базе (AppRelation.AppID).
using System.ComponentModel;

namespace Core.Common
{
    /// <summary>Тип приложения</summary>
    public enum ApplicationType
    {
        /// <summary>Сервер</summary>
        [Description("Сервер")]
        Server = 1,

        /// <summary>Служба SignalR</summary>
        [Description("Служба SignalR")]
        SignalRService = 2,

        /// <summary>Конфигуратор</summary>
        [Description("Конфигуратор")]
        Configurator = 3
    }
}
