using Telvanor.StreletzIntegral.Api.Types;

namespace SignalRWindowsService.AnalogValues
{
    /// <summary>
    /// Значения аналогового датчика для клиента
    /// </summary>
    public class AnalogValuesObject
    {
        /// <summary>
        /// Описание датчика (по нему проверяется доступ пользователя)
        /// </summary>
        public Info AvInfo { get; set; }

        public AnalogValuesData Values { get; set; }
    }
}
