// Простая замена адаптера LON (устройства): отвечает на чтения из образов памяти, которые заполняет вызывающий.
namespace BaseAdapter
{
    using System;
    using Core;

    public class MemoryAdapter : IAdapter
    {
        /// <summary>
        /// Память, читаемая по абсолютному адресу; null — ответа нет.
        /// </summary>
        public byte[] AbsoluteMemory { get; set; }

        /// <summary>
        /// Область конфигурации, читаемая по смещению; null — ответа нет.
        /// </summary>
        public byte[] ConfigMemory { get; set; }

        /// <summary>
        /// Возвращает не больше size байт с offset: за концом образа ответ короче.
        /// </summary>
        public AdapterReply Read(IAddres address, int size, int offset, AdapterMemoryOperations operation)
        {
            var memory = operation == AdapterMemoryOperations.Absolute ? AbsoluteMemory : ConfigMemory;
            if (memory == null)
            {
                return null;
            }

            var data = new byte[Math.Max(0, Math.Min(size, memory.Length - offset))];
            if (data.Length > 0)
            {
                Array.Copy(memory, offset, data, 0, data.Length);
            }

            return new AdapterReply(data);
        }
    }
}
