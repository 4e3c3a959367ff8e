// Замена внешней сборки Core: базовое описание объекта конфигурации.
namespace Core.DeviceTypes
{
    public partial class BaseCustomInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// Название типа из каталога.
        /// </summary>
        public string TypeName { get; protected set; }

        /// <summary>
        /// Ключ, по которому фабрика создаёт описание.
        /// </summary>
        public string Key { get; protected set; }

        public int Number { get; set; }
    }
}
