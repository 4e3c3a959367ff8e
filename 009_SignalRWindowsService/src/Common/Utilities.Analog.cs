using System.Collections.Generic;
using System.Linq;

using Engine;

using SignalRWindowsService.AnalogValues;

namespace SignalRWindowsService.Common
{
    public static partial class Utilities
    {
        /// <summary>
        /// Значения аналоговых датчиков с описаниями датчиков для клиента
        /// </summary>
        public static List<AnalogValuesObject> ConvertAnalogValuesDataToAnalogValuesBaseModel(IEnumerable<AnalogValuesData> analogValuesData)
        {
            var dc = ApplicationManager.Instance.GetDataController();
            return analogValuesData.Select(d => new AnalogValuesObject { AvInfo = CreateInfo(dc.GetNode(null, d.SensorGuid)), Values = d }).ToList();
        }
    }
}
