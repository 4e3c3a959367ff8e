// Замена внешней сборки Core: чтение памяти устройства через адаптер.
namespace Core
{
    public enum AdapterMemoryOperations
    {
        /// <summary>
        /// Адрес в памяти устройства.
        /// </summary>
        Absolute,

        /// <summary>
        /// Смещение от начала области конфигурации.
        /// </summary>
        ConfigRelative
    }

    public interface IAdapter
    {
        /// <summary>
        /// Читает size байт с offset; null, если ответа нет.
        /// </summary>
        AdapterReply Read(IAddres address, int size, int offset, AdapterMemoryOperations operation);
    }

    /// <summary>
    /// Ответ адаптера.
    /// </summary>
    public class AdapterReply
    {
        public AdapterReply(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
