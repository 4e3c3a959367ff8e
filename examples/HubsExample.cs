/*
 * Stands in for the SignalR host. CallHub builds a new hub for every call, with a HubCallerContext
 * for the given connection id and the shared clients recorder; it runs the call, optionally waits
 * for a client callback, then prints the result and every client call made since. Run takes
 * GeoDataHub through connect, a failed login, calls before login and for another connection, each
 * data request, event paging on two more connections, logout and disconnect, then hands over to
 * the analog and configurator parts. Because each call gets a fresh hub, anything that carries
 * from a login to later calls lives outside the hub instance, so the call order matters.
 */
using System;
using System.Collections;
using System.Linq;
using Engine;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using SignalRWindowsService.Hubs;
using Telvanor.StreletzIntegral.Api.Types;

namespace Examples
{
    /// <summary>
    /// 009: часть хоста SignalR для хабов: хаб на каждый вызов, вход, каждый запрос GeoDataHub и вызовы клиентов.
    /// </summary>
    internal static partial class HubsExample
    {
        /// <summary>
        /// One recorder serves all CallHub hubs. Its Calls keep growing over the whole run, so
        /// CallHub notes the length first and prints only what follows.
        /// </summary>
        private static readonly HostConnectionContext clients = new HostConnectionContext();

        public static void Run()
        {
            // First() throws if the data controller returns no system nodes.
            var system = ApplicationManager.Instance.GetDataController().GetSystemTreeNodes().First();
            Console.WriteLine("Модель ядра: {0}, узлов {1}, событий {2}", system.CustomName, ApplicationManager.Instance.Model.Nodes.Count(), ApplicationManager.Instance.Model.Events.Count);

            const string id = "conn-1";
            // OnConnected returns a Task; only its Status is printed, and it is not awaited.
            Call(id, "OnConnected", hub => hub.OnConnected().Status, false);
            Call("conn-2", "AuthenticateAndGetClientData (неверный пароль)", hub => hub.AuthenticateAndGetClientData(
                new Credentials { UserLogin = "operator", UserPassword = "wrong" }), true);
            Call("conn-2", "GetServerTime без входа", hub => hub.GetServerTime("conn-2"), false);
            Call(id, "AuthenticateAndGetClientData", hub => hub.AuthenticateAndGetClientData(
                new Credentials { UserLogin = "operator", UserPassword = "operator1", AllowedToBrodcastEvents = new[] { "Alarm", "GeoData" } }), true);
            // conn-1 asks for conn-2's time, so no client callback is awaited.
            Call(id, "GetServerTime чужого соединения", hub => hub.GetServerTime("conn-2"), false);
            Call(id, "GetServerTime", hub => hub.GetServerTime(id), true);
            Call(id, "Heartbeat", hub => { hub.Heartbeat(); return "ok"; }, true);
            Call(id, "GetAllGeoDevices", hub => hub.GetAllGeoDevices(id), true);
            Call(id, "GetGeoDevices (GNSS вкл.)", hub => hub.GetGeoDevices(new GnssOnInfo { ConnectionId = id, GnssOn = true }), true);
            Call(id, "GetInitialGeodataInfoItems", hub => hub.GetInitialGeodataInfoItems(id), true);
            Call(id, "GetGeoDeviceLastGeodata", hub => hub.GetGeoDeviceLastGeodata(new GeoDeviceLastGeodataInfo
                { ConnectionId = id, ObjectGuid = new Guid("00000000-0000-0000-0000-000000000015") }), true);
            Call(id, "GetPartitionGroupsInfos", hub => hub.GetPartitionGroupsInfos(id), true);
            Call(id, "GetPartitionsInfos", hub => hub.GetPartitionsInfos(id), true);
            Call(id, "GetOutputGroupsInfos", hub => hub.GetOutputGroupsInfos(id), true);
            Call(id, "GetFireAutomaticZonesInfos", hub => hub.GetFireAutomaticZonesInfos(id), true);
            Call(id, "GetAccessAreas", hub => hub.GetAccessAreas(id), true);
            Call(id, "GetMapObjects", hub => hub.GetMapObjects(id), true);
            Call(id, "GetAllSchemas", hub => hub.GetAllSchemas(id), true);
            Call(id, "GetDevicesFromSchema (схема 1)", hub => hub.GetDevicesFromSchema(new DevicesFromSchemaRequest { ConnectionId = id, SchemaId = 1 }), true);
            Call(id, "GetGeoLinksFromSchema (схема 1)", hub => hub.GetGeoLinksFromSchema(new DevicesFromSchemaRequest { ConnectionId = id, SchemaId = 1 }), true);
            Call(id, "GetEvents", hub => hub.GetEvents(id), false);
            Call(id, "GetEventsFromDateTime сразу после GetEvents", hub => hub.GetEventsFromDateTime(id, DateTime.Now.AddDays(-30)), false);
            Call(id, "GetLastEventIndex", hub => hub.GetLastEventIndex(id), false);

            foreach (var other in new[] { "conn-3", "conn-4" })
                Call(other, "AuthenticateAndGetClientData", hub => hub.AuthenticateAndGetClientData(
                    new Credentials { UserLogin = "operator", UserPassword = "operator1" }), true);
            Call("conn-3", "GetEventsFromDateTime (30 дней назад, берутся 10)", hub => hub.GetEventsFromDateTime("conn-3", DateTime.Now.AddDays(-30)), false);
            Call("conn-4", "GetEventsFromIndex (после 3003)", hub => hub.GetEventsFromIndex("conn-4", 3003), false);

            Call(id, "LogOut", hub => hub.LogOut(id), true);
            Call(id, "GetServerTime после выхода", hub => hub.GetServerTime(id), false);
            Call(id, "OnDisconnected", hub => hub.OnDisconnected(true).Status, false);
            RunAnalog();
            RunConfigurator();
        }

        private static object Call(string connectionId, string title, Func<GeoDataHub, object> call, bool clientCalled) =>
            CallHub(connectionId, title, call, clientCalled);

        /// <summary>
        /// Как хост SignalR: новый хаб на вызов с контекстом соединения; печатает ответ и вызовы клиентов.
        /// </summary>
        private static T CallHub<THub, T>(string connectionId, string title, Func<THub, T> call, bool clientCalled) where THub : Hub, new()
        {
            var before = clients.Calls.Length;
            T result;
            // Context and Clients are set in the initializer before call runs, and the hub is
            // disposed before any waiting.
            using (var hub = new THub { Context = new HubCallerContext(new HostRequest(), connectionId), Clients = clients })
                result = call(hub);
            // With clientCalled set, waits for the recorder to reach before + 1 calls with a 2000
            // timeout, so the callback is printed together with its call.
            if (clientCalled)
                clients.WaitForCalls(before + 1, 2000);

            Console.WriteLine("[{0}] {1}.{2}: {3}", connectionId, typeof(THub).Name, title, Describe(result));
            foreach (var c in clients.Calls.Skip(before))
                Console.WriteLine("    клиент {0}.{1}({2})", c.Target, c.Method, string.Join(", ", c.Arguments.Select(Describe)));
            return result;
        }

        private static string Describe(object value)
        {
            // The specific cases must come before IEnumerable: a string is IEnumerable and would
            // otherwise print as a bracketed list of characters.
            switch (value)
            {
                case null: return "null";
                case string s: return s;
                case Info info: return string.Format("№{0} {1}", info.Number, info.Description);
                // For example, index 7 at 14:05 on 3 March prints as «#7 03.03 14:05» followed by
                // the description.
                case EventInfo e: return string.Format("#{0} {1:dd.MM HH:mm} {2}", e.Index, e.Time, e.Description);
                case IEnumerable items: return "[" + string.Join("; ", items.Cast<object>().Select(Describe)) + "]";
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is DateTime || value is Guid)
                return value.ToString();
            // Any other object prints its non-null public properties recursively, so an object
            // with A = 1 and B = null gives {A=1}.
            return "{" + string.Join(", ", type.GetProperties().Select(p => new { p.Name, Value = p.GetValue(value) })
                .Where(p => p.Value != null).Select(p => p.Name + "=" + Describe(p.Value))) + "}";
        }
    }
}
