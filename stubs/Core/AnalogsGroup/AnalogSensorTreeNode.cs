// Замена внешней сборки Core: узел аналогового датчика.
using System;
using System.Collections.Generic;
using Core.tree;

namespace Core.AnalogsGroup
{
    public partial class AnalogSensorTreeNode : CustomTreeNode
    {
        /// <summary>
        /// Тип датчика.
        /// </summary>
        public string SensorType { get; set; }

        /// <summary>
        /// Состояния ОП, РП, неисправности и ДВ.
        /// </summary>
        public bool OP { get; set; }

        public bool RP { get; set; }

        public bool Fault { get; set; }

        public bool DV { get; set; }

        /// <summary>
        /// Температура датчика (null, если не измеряется).
        /// </summary>
        public double? Temp { get; set; }

        /// <summary>
        /// Аналоговые каналы датчика.
        /// </summary>
        public List<AnalogChannel> Channels { get; } = new List<AnalogChannel>();

        /// <summary>
        /// Время последнего измерения.
        /// </summary>
        public DateTime TimePoint { get; set; }
    }

    /// <summary>
    /// Аналоговый канал: тип измеряемой величины и значение.
    /// </summary>
    public class AnalogChannel
    {
        public string Type { get; set; }

        public double Value { get; set; }
    }
}
