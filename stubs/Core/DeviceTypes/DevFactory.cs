// Замена внешней сборки Core: фабрика описаний устройств и разделов.
using Streletc;

namespace Core.DeviceTypes
{
    public partial class DevFactory
    {
        private static readonly DevFactory instance = new DevFactory();

        private readonly DevicesCollection devices = new DevicesCollection();

        public static DevFactory Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Новое описание по ключу; null, если ключ неизвестен.
        /// </summary>
        public BaseCustomInfo GetCustomInfoByKey(string key)
        {
            return key == StreletcPartition.Info.LocalPartitionKey ? new StreletcPartition.Info() : null;
        }

        /// <summary>
        /// Новое описание устройства РРОП-И; неопознанный тип получает описание ошибки.
        /// </summary>
        public BaseCustomInfo GetCustomInfoByTypeSubType(int type, int subType, bool flag)
        {
            DeviceDescription description = devices.GetDeviceDescription(type, subType) ?? devices.GetErrorDeviceDescription(type, subType);
            return new BaseStreletcInfo((byte)type, (byte)subType, description);
        }
    }
}
