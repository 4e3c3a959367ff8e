// Замена сервера SignalR 2: базовый класс хаба; хост создаёт хаб на каждый вызов и задаёт Context и Clients.
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub : IDisposable
    {
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }

        public HubCallerContext Context { get; set; }

        public virtual Task OnConnected()
        {
            return Task.FromResult(true);
        }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.FromResult(true);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
