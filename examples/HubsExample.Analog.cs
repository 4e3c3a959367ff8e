/*
 * Runs AnalogValuesHub through the shared CallHub harness. It first requests initial values on
 * av-1 before login, then logs in as operator there and follows with heartbeat, server time,
 * monitoring and initial values. Finally it logs in a mechanic on av-2 and makes that connection's
 * own request.
 */
using System;
using SignalRWindowsService.Hubs;
using Telvanor.StreletzIntegral.Api.Types;

namespace Examples
{
    internal static partial class HubsExample
    {
        /// <summary>
        /// Запросы AnalogValuesHub: без входа, оператором (доступен один датчик) и механиком (датчиков нет).
        /// </summary>
        private static void RunAnalog()
        {
            CallAnalog("av-1", "GetIntialAnalogValues без входа", hub => hub.GetIntialAnalogValues("av-1"), false);
            CallAnalog("av-1", "AuthenticateAndGetClientData", hub => hub.AuthenticateAndGetClientData(
                new Credentials { UserLogin = "operator", UserPassword = "operator1" }), true);
            CallAnalog("av-1", "Heartbeat", hub => { hub.Heartbeat(); return "ok"; }, true);
            CallAnalog("av-1", "GetServerTime", hub => hub.GetServerTime("av-1"), true);
            CallAnalog("av-1", "MonitoringFor", hub => hub.MonitoringFor(), false);
            CallAnalog("av-1", "GetIntialAnalogValues", hub => hub.GetIntialAnalogValues("av-1"), true);
            CallAnalog("av-2", "AuthenticateAndGetClientData", hub => hub.AuthenticateAndGetClientData(
                new Credentials { UserLogin = "mechanic", UserPassword = "mechanic1" }), true);
            CallAnalog("av-2", "GetIntialAnalogValues (механик)", hub => hub.GetIntialAnalogValues("av-2"), true);
        }

        /// <summary>
        /// Fixes the hub type to AnalogValuesHub so the lambdas get a typed hub; the last flag
        /// makes CallHub wait for one client callback after the call.
        /// </summary>
        private static object CallAnalog(string connectionId, string title, Func<AnalogValuesHub, object> call, bool clientCalled) =>
            CallHub(connectionId, title, call, clientCalled);
    }
}
