// Замена внешней сборки Core: описание типа устройства из каталога.
namespace Core.DeviceTypes
{
    public partial class DeviceDescription
    {
        internal DeviceDescription(string name, string defaultIcon, bool additionalParams = false)
        {
            Name = name;
            DefaultIcon = defaultIcon;
            AdditionalParams = additionalParams;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Ключ значка по умолчанию.
        /// </summary>
        public string DefaultIcon { get; private set; }

        /// <summary>
        /// Устройство этого типа хранит блок дополнительных параметров.
        /// </summary>
        internal bool AdditionalParams { get; private set; }
    }
}
