// Замена ядра системы безопасности: периодическая работа ядра (запускается один раз).
using System;
using System.Threading;

namespace Engine
{
    public class CommonEngine
    {
        private readonly object sync = new object();
        private Timer timer;

        public static CommonEngine Instance { get; } = new CommonEngine();

        /// <summary>
        /// Очередной шаг периодической работы.
        /// </summary>
        public event EventHandler Tick;

        /// <summary>
        /// Запускает периодическую работу с периодом periodMs; повторный вызов ничего не меняет.
        /// </summary>
        public void Start(int periodMs)
        {
            lock (sync)
            {
                if (timer != null)
                    return;
                timer = new Timer(state => Tick?.Invoke(this, EventArgs.Empty), null, periodMs, periodMs);
            }
        }
    }
}
