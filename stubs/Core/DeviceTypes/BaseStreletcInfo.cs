// Замена внешней сборки Core: описание устройства РРОП-И (расширитель, маршрутизатор, датчик).
namespace Core.DeviceTypes
{
    public class BaseStreletcInfo : DeviceCustomInfo
    {
        private readonly bool containsAdditionalParams;

        internal BaseStreletcInfo(byte type, byte subType, DeviceDescription description)
        {
            Type = type;
            SubType = subType;
            TypeName = description.Name;
            Key = description.Name;
            Name = description.Name;
            containsAdditionalParams = description.AdditionalParams;
        }

        public byte Id { get; set; }

        /// <summary>
        /// Параметры устройства (XML).
        /// </summary>
        public string Param { get; set; }

        public int LogickType { get; set; }

        public int ExpNum { get; set; }

        public int SensNum { get; set; }

        public int SensAddr { get; set; }

        public int NeedRadioProgramming { get; set; }

        public int LocalPartition { get; set; }

        public byte[] RropParams { get; set; }

        public byte[] SensorParams { get; set; }

        public byte[] AdditionalStreletcParams { get; set; }

        /// <summary>
        /// Тип устройства хранит блок дополнительных параметров.
        /// </summary>
        public bool IsContainsAdditionalParams()
        {
            return containsAdditionalParams;
        }
    }
}
