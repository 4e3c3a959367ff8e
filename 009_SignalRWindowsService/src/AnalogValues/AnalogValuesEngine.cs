using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using Core.AnalogsGroup;
using Core.tree;
using Engine;

namespace SignalRWindowsService.AnalogValues
{
    /// <summary>
    /// Текущие значения аналоговых датчиков системы, прочитанные из ядра
    /// </summary>
    public static class AnalogValuesEngine
    {
        /// <summary>
        /// Давность измерения, после которой значения датчика считаются неактуальными
        /// </summary>
        private static readonly TimeSpan ActualityPeriod = TimeSpan.FromMinutes(5);

        private static readonly ILog log = LogManager.GetLogger(typeof(AnalogValuesEngine));

        private static volatile AnalogValuesData[] analogValuesDataArr;

        static AnalogValuesEngine()
        {
            CommonEngine.Instance.Tick += (sender, e) => Refresh();
        }

        /// <summary>
        /// Последние прочитанные значения всех аналоговых датчиков (обновляются на каждом шаге ядра)
        /// </summary>
        public static AnalogValuesData[] AnalogValuesDataArr => analogValuesDataArr ?? LoadStates(null).ToArray();

        /// <summary>
        /// Читает из ядра значения датчиков с указанными Guid'ами (null - всех датчиков)
        /// </summary>
        public static List<AnalogValuesData> LoadStates(IEnumerable<Guid> sensorGuids = null)
        {
            var dc = ApplicationManager.Instance.GetDataController();
            var sensors = dc.GetAnalogSensors();
            if (sensorGuids != null)
                sensors = sensors.Where(s => sensorGuids.Contains(s.Guid));

            var result = sensors.Select(s => CreateData(dc, s)).ToList();
            if (sensorGuids == null)
                analogValuesDataArr = result.ToArray();
            return result;
        }

        private static void Refresh()
        {
            try
            {
                LoadStates(null);
            }
            catch (Exception ex)
            {
                log.Error("Ошибка чтения значений аналоговых датчиков", ex);
            }
        }

        private static AnalogValuesData CreateData(DataController dc, AnalogSensorTreeNode sensor)
        {
            var ancestors = new List<CustomTreeNode>();
            for (var node = sensor.ParentNode; node != null; node = node.ParentNode)
                ancestors.Add(node);
            var segmentIndex = ancestors.FindIndex(n => n is SegmentTreeNode);
            // Прибор - узел верхнего уровня сегмента, в который входит датчик
            var device = segmentIndex > 0 ? ancestors[segmentIndex - 1] : sensor.ParentNode;

            return new AnalogValuesData
            {
                SensorGuid = sensor.Guid,
                Segment = segmentIndex >= 0 ? ancestors[segmentIndex].CustomName : null,
                Device = device?.CustomName,
                Sensor = sensor.CustomName,
                SensorIcon = sensor.ImageKey,
                SensorType = sensor.SensorType,
                Partition = dc.GetAnalogSensorPartition(sensor)?.CustomName,
                Parent = sensor.ParentNode?.CustomName,
                Actuality = DateTime.Now - sensor.TimePoint <= ActualityPeriod,
                OP = sensor.OP,
                RP = sensor.RP,
                Fault = sensor.Fault,
                DV = sensor.DV,
                Temp = sensor.Temp,
                TypeAnalog1 = Channel(sensor, 0)?.Type,
                Analog1 = Channel(sensor, 0)?.Value,
                TypeAnalog2 = Channel(sensor, 1)?.Type,
                Analog2 = Channel(sensor, 1)?.Value,
                TypeAnalog3 = Channel(sensor, 2)?.Type,
                Analog3 = Channel(sensor, 2)?.Value,
                TypeAnalog4 = Channel(sensor, 3)?.Type,
                Analog4 = Channel(sensor, 3)?.Value,
                TimePoint = sensor.TimePoint
            };
        }

        private static AnalogChannel Channel(AnalogSensorTreeNode sensor, int index)
        {
            return index < sensor.Channels.Count ? sensor.Channels[index] : null;
        }
    }

    /// <summary>
    /// Значения аналогового датчика: место в дереве, состояния, температура и до четырёх аналоговых каналов
    /// </summary>
    public class AnalogValuesData
    {
        public Guid SensorGuid { get; set; }
        public string Segment { get; set; }
        public string Device { get; set; }
        public string Sensor { get; set; }
        public string SensorIcon { get; set; }
        public string SensorType { get; set; }
        public string Partition { get; set; }
        public string Parent { get; set; }
        /// <summary>
        /// Значения получены не позже ActualityPeriod назад
        /// </summary>
        public bool Actuality { get; set; }
        public bool OP { get; set; }
        public bool RP { get; set; }
        public bool Fault { get; set; }
        public bool DV { get; set; }
        public double? Temp { get; set; }
        public string TypeAnalog1 { get; set; }
        public double? Analog1 { get; set; }
        public string TypeAnalog2 { get; set; }
        public double? Analog2 { get; set; }
        public string TypeAnalog3 { get; set; }
        public double? Analog3 { get; set; }
        public string TypeAnalog4 { get; set; }
        public double? Analog4 { get; set; }
        public DateTime TimePoint { get; set; }
    }
}
