/*
 * Calls hubs as a SignalR host would. Each call gets a new hub with a caller context for the given
 * connection id, and all hubs share the one static Clients recorder, so tests filter its calls by
 * connection id or by position. SignIn builds a connection on top of Call, and ClientCall polls
 * the recorder for a client call.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using SignalRWindowsService.Hubs;
using Telvanor.StreletzIntegral.Api.Types;

namespace Tests.SignalRWindowsServiceTests
{
    /// <summary>
    /// Вызывает хабы, как хост SignalR: новый хаб на вызов с контекстом соединения; записывает вызовы клиентов.
    /// </summary>
    internal static class HubHost
    {
        public static readonly HostConnectionContext Clients = new HostConnectionContext();

        public static T Call<T>(string connectionId, Func<GeoDataHub, T> call) => Call<GeoDataHub, T>(connectionId, call);

        public static T Call<THub, T>(string connectionId, Func<THub, T> call) where THub : Hub, new()
        {
            // The hub is disposed once call returns, so call must finish all its work with the hub
            // inside the lambda.
            using (var hub = new THub { Context = new HubCallerContext(new HostRequest(), connectionId), Clients = Clients })
                return call(hub);
        }

        /// <summary>
        /// Новое соединение, вошедшее под login.
        /// </summary>
        public static string SignIn(string login = "operator", string password = "operator1") => SignIn<GeoDataHub>(login, password);

        public static string SignIn<THub>(string login = "operator", string password = "operator1") where THub : BaseHub, new()
        {
            var id = Guid.NewGuid().ToString();
            // The sign-in result is discarded, so an id comes back even when the login fails.
            Call<THub, object>(id, hub => hub.AuthenticateAndGetClientData(new Credentials { UserLogin = login, UserPassword = password }));
            return id;
        }

        /// <summary>
        /// Вызов метода клиента соединения (ждёт до 5 с).
        /// </summary>
        public static ClientCall ClientCall(string connectionId, string method)
        {
            // Up to 500 checks 10 ms apart, about 5 s in all. The first matching call is returned,
            // so an earlier call of the same method on the same connection wins, and null means
            // none arrived.
            for (var i = 0; i < 500; i++)
            {
                var call = Clients.Calls.FirstOrDefault(c => c.Target == connectionId && c.Method == method);
                if (call != null)
                    return call;
                Thread.Sleep(10);
            }
            return null;
        }
    }
}
