// Замена внешней сборки Core: раздел РРОП-И.
using Core.DeviceTypes;

namespace Streletc
{
    public class StreletcPartition
    {
        /// <summary>
        /// Описание локального раздела прибора.
        /// </summary>
        public class Info : BaseCustomInfo
        {
            internal const string LocalPartitionKey = "Локальный раздел";

            public Info()
            {
                Key = LocalPartitionKey;
                TypeName = LocalPartitionKey;
                Name = LocalPartitionKey;
            }

            public int DeviceNumber { get; set; }

            public byte OffDelay { get; set; }

            public byte OnDelay { get; set; }

            public byte AutoOn { get; set; }

            public byte AutoReset { get; set; }

            public bool AutoArmEnable { get; set; }

            public bool AutomaticCheck { get; set; }
        }
    }
}
