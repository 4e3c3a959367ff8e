// Замена сервера SignalR 2: клиенты хаба, которым сервер вызывает методы.
namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubCallerConnectionContext<T>
    {
        T All { get; }

        T Client(string connectionId);
    }
}
