// Замена ядра системы безопасности: аналоговые датчики модели и их последние значения.
using System;
using System.Linq;
using System.Xml.Linq;
using Core.AnalogsGroup;
using Core.DeviceTypes;

namespace Engine
{
    public partial class EngineModel
    {
        /// <summary>
        /// Аналоговый датчик: тип, состояния, температура, каналы (дочерние элементы Analog) и давность измерения.
        /// </summary>
        private static AnalogSensorTreeNode CreateAnalogSensor(XElement element)
        {
            var sensor = new AnalogSensorTreeNode
            {
                Info = new BaseCustomInfo(),
                ImageKey = (string)element.Attribute("icon"),
                SensorType = (string)element.Attribute("type"),
                OP = (bool?)element.Attribute("op") ?? false,
                RP = (bool?)element.Attribute("rp") ?? false,
                Fault = (bool?)element.Attribute("fault") ?? false,
                DV = (bool?)element.Attribute("dv") ?? false,
                Temp = (double?)element.Attribute("temp"),
                TimePoint = DateTime.Now - ParseAge(element)
            };
            sensor.Channels.AddRange(element.Elements("Analog").Select(a => new AnalogChannel { Type = (string)a.Attribute("type"), Value = (double)a.Attribute("value") }));
            return sensor;
        }
    }
}
