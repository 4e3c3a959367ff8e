// Замена сервера SignalR 2: клиенты соединений хоста; каждый вызов клиента (кому, метод, аргументы) записывается, хост их читает.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;

namespace Microsoft.AspNet.SignalR.Hubs
{
    /// <summary>
    /// Вызов метода клиента: "All" или ID соединения, имя метода и аргументы.
    /// </summary>
    public class ClientCall
    {
        public string Target { get; set; }

        public string Method { get; set; }

        public object[] Arguments { get; set; }
    }

    public class HostConnectionContext : IHubCallerConnectionContext<object>
    {
        private readonly List<ClientCall> calls = new List<ClientCall>();

        public dynamic All => new ClientProxy(this, "All");

        public dynamic Client(string connectionId)
        {
            return new ClientProxy(this, connectionId);
        }

        object IHubCallerConnectionContext<object>.All => All;

        object IHubCallerConnectionContext<object>.Client(string connectionId) => Client(connectionId);

        /// <summary>
        /// Записанные вызовы клиентов.
        /// </summary>
        public ClientCall[] Calls
        {
            get { lock (calls) return calls.ToArray(); }
        }

        /// <summary>
        /// Ждёт, пока не будет записано не менее count вызовов.
        /// </summary>
        public bool WaitForCalls(int count, int timeoutMs = 5000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (calls)
            {
                while (calls.Count < count)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(calls, left);
                }
                return true;
            }
        }

        private void Record(ClientCall call)
        {
            lock (calls)
            {
                calls.Add(call);
                Monitor.PulseAll(calls);
            }
        }

        private class ClientProxy : DynamicObject
        {
            private readonly HostConnectionContext owner;
            private readonly string target;

            public ClientProxy(HostConnectionContext owner, string target)
            {
                this.owner = owner;
                this.target = target;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                // Only records the call and yields null, whereas SignalR's client proxy sends the
                // call to the target connections and returns a Task.
                owner.Record(new ClientCall { Target = target, Method = binder.Name, Arguments = args });
                result = null;
                return true;
            }
        }
    }
}
