// Замена внешней сборки Core: ошибка настроек сервера.
using System;

namespace Core.Service
{
    /// <summary>Ошибка настроек сервера</summary>
    public class ServerSettingException : Exception
    {
        /// <summary>Конструктор</summary>
        public ServerSettingException(string message) : base(message)
        {
        }

        /// <summary>Конструктор с исходной ошибкой</summary>
        public ServerSettingException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
