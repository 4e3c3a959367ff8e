// Замена ядра системы безопасности: аналоговые датчики системы.
using System.Collections.Generic;
using System.Linq;
using Core.AnalogsGroup;
using Core.tree;

namespace Engine
{
    public partial class DataController
    {
        public IEnumerable<AnalogSensorTreeNode> GetAnalogSensors()
        {
            return model.Nodes.OfType<AnalogSensorTreeNode>().ToList();
        }

        /// <summary>
        /// Раздел, в который входит аналоговый датчик (null, если не входит).
        /// </summary>
        public CustomTreeNode GetAnalogSensorPartition(AnalogSensorTreeNode sensor)
        {
            return model.Refs(sensor, "Partition").FirstOrDefault();
        }
    }
}
