// Замена внешней сборки Core: освобождение объектов и проверка дескрипторов ожидания.
using System;
using System.Threading;

namespace Core.SApi
{
    public static class DisposableExtensions
    {
        /// <summary>
        /// Освобождает объект, если он есть.
        /// </summary>
        public static void SafeDispose(this IDisposable disposable)
        {
            disposable?.Dispose();
        }

        /// <summary>
        /// Дескриптора нет, он неверен или уже закрыт.
        /// </summary>
        public static bool IsInvalidOrClosed(this WaitHandle waitHandle)
        {
            var handle = waitHandle?.SafeWaitHandle;
            return handle == null || handle.IsInvalid || handle.IsClosed;
        }
    }
}
