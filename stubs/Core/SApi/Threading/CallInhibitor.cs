// Замена внешней сборки Core: ограничение частоты вызовов действия.
using System;
using System.ComponentModel;
using System.Threading;

namespace Core.SApi.Threading
{
    public enum InhibitorMethods
    {
        /// <summary>
        /// Первый вызов исполняется сразу, следующие в течение интервала откладываются до его конца (исполняется последний).
        /// </summary>
        Throttle
    }

    public class CallInhibitor<T> : IDisposable where T : Delegate
    {
        private readonly object sync = new object();
        private readonly T action;
        private readonly ISynchronizeInvoke synchronizingObject;
        private readonly TimeSpan interval;
        private DateTime nextCall = DateTime.MinValue;
        private object[] pendingArgs;
        private Timer timer;
        private bool disposed;

        /// <param name="method">Способ ограничения</param>
        /// <param name="action">Действие</param>
        /// <param name="synchronizingObject">Объект, в потоке которого исполняется действие (null - в вызывающем или в потоке таймера)</param>
        /// <param name="intervalMs">Интервал, мс</param>
        public CallInhibitor(InhibitorMethods method, T action, ISynchronizeInvoke synchronizingObject = null, int intervalMs = 1000)
        {
            this.action = action;
            this.synchronizingObject = synchronizingObject;
            interval = TimeSpan.FromMilliseconds(intervalMs);
        }

        public void ExecuteAction(params object[] args)
        {
            lock (sync)
            {
                if (disposed)
                    return;
                var now = DateTime.UtcNow;
                if (timer != null || now < nextCall)
                {
                    pendingArgs = args;
                    if (timer == null)
                        timer = new Timer(state => ExecutePending(), null, nextCall - now, Timeout.InfiniteTimeSpan);
                    return;
                }
                nextCall = now + interval;
            }
            Invoke(args);
        }

        private void ExecutePending()
        {
            object[] args;
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
                if (disposed)
                    return;
                args = pendingArgs;
                pendingArgs = null;
                nextCall = DateTime.UtcNow + interval;
            }
            Invoke(args);
        }

        private void Invoke(object[] args)
        {
            if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                synchronizingObject.BeginInvoke(action, args);
            else
                action.DynamicInvoke(args);
        }

        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
