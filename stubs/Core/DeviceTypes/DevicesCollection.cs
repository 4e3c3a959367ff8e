// Замена внешней сборки Core: каталог типов устройств РРОП-И (расширители, маршрутизатор, датчики).
namespace Core.DeviceTypes
{
    /// <summary>
    /// Описания устройств по типу и подтипу: расширители 64 и 65, маршрутизатор (0, 1), датчики 1..31.
    /// </summary>
    public partial class DevicesCollection
    {
        private static readonly string[] SensorNames =
        {
            null,
            "Извещатель охранный оптико-электронный",
            "Извещатель магнитоконтактный",
            "Извещатель пожарный дымовой",
            "Извещатель пожарный тепловой",
            "Кнопка тревожная",
            "Извещатель разбития стекла",
            "Оповещатель",
        };

        public DeviceDescription GetDeviceDescription(int type, int subType)
        {
            if (type == 64)
            {
                return new DeviceDescription("Расширитель", "StreletcExpander");
            }
            if (type == 65)
            {
                return new DeviceDescription("Расширитель с реле", "StreletcExpander");
            }
            if (type == 0)
            {
                return subType == 1 ? new DeviceDescription("Маршрутизатор", "StreletcRouter") : null;
            }
            if (type < 0 || type > 31)
            {
                return null;
            }
            string name = type < SensorNames.Length ? SensorNames[type] : string.Format("Датчик, тип {0}", type);
            return new DeviceDescription(name, "StreletcSensor", type == 7);
        }

        /// <summary>
        /// Описание устройства, тип которого не задан или не опознан.
        /// </summary>
        public DeviceDescription GetErrorDeviceDescription(int type, int subType)
        {
            return new DeviceDescription("Неопознанный датчик", "StreletcSensorError");
        }
    }
}
