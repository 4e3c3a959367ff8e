// Замена сервера SignalR 2: контекст хаба вне вызова хаба; вызовы его клиентов записываются (HostConnectionContext).
using System;
using System.Collections.Concurrent;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new HostConnectionManager();
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    public interface IHubContext
    {
        IHubCallerConnectionContext<dynamic> Clients { get; }
    }

    internal class HostConnectionManager : IConnectionManager
    {
        private readonly ConcurrentDictionary<Type, IHubContext> contexts = new ConcurrentDictionary<Type, IHubContext>();

        public IHubContext GetHubContext<T>() where T : Hub
        {
            // Contexts here only record client calls, whereas SignalR's send them to connected
            // clients.
            return contexts.GetOrAdd(typeof(T), type => new HostHubContext());
        }

        private class HostHubContext : IHubContext
        {
            public IHubCallerConnectionContext<dynamic> Clients { get; } = new HostConnectionContext();
        }
    }
}
