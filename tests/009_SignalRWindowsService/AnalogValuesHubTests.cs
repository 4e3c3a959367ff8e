/*
 * Calls AnalogValuesHub through HubHost.Call, either on connections signed in as the operator or
 * mechanic, or on new ids whose allowed object guids are registered straight in CommonStorage.
 * MonitoringFor returns plain objects, so their fields are read by reflection. Hub calls to
 * clients are checked against the shared Clients recorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SignalRWindowsService.AnalogValues;
using SignalRWindowsService.Common;
using SignalRWindowsService.Hubs;
using Telvanor.StreletzIntegral.Api.Types;
using Xunit;
using static Tests.SignalRWindowsServiceTests.HubHost;

namespace Tests.SignalRWindowsServiceTests
{
    /// <summary>
    /// Запросы AnalogValuesHub (датчики «Датчик склада» и «Датчик офиса» модели EngineModel.xml; оператору доступен первый).
    /// </summary>
    public class AnalogValuesHubTests
    {
        private static T Av<T>(string connectionId, Func<AnalogValuesHub, T> call) => Call(connectionId, call);

        [Fact]
        public void Heartbeat_IsSentToAllClients()
        {
            // Clients is shared by all tests, so only calls recorded after this count are
            // searched.
            var before = Clients.Calls.Length;

            Av("av-heartbeat", hub => { hub.Heartbeat(); return 0; });

            Assert.Contains(Clients.Calls.Skip(before), c => c.Target == "All" && c.Method == "heartbeat");
        }

        [Fact]
        public void MonitoringFor_ReturnsCurrentValuesOfSensorsAllowedToConnection()
        {
            var id = Guid.NewGuid().ToString();
            // This connection never signs in; the two registered guids alone decide what
            // MonitoringFor returns, which is two entries below.
            CommonStorage.AddConIdAllowedObjectGuidsList(id, new List<Guid> { new Guid("00000000-0000-0000-0000-000000000071"), new Guid("00000000-0000-0000-0000-000000000073") });
            var values = ((IEnumerable<object>)Av(id, hub => hub.MonitoringFor())).ToArray();
            // Get reads a property by name through reflection. Of picks the one value whose Sensor
            // matches and throws if there is none or more than one.
            object Get(object value, string field) => value.GetType().GetProperty(field).GetValue(value);
            object Of(string sensor, string field) => Get(values.Single(v => (string)Get(v, "Sensor") == sensor), field);

            Assert.Equal(2, values.Length);
            Assert.Equal("Сегмент 1|Контроллер 1|Расширитель 1|Раздел 2. Офис",
                string.Join("|", new[] { "Segment", "Device", "Parent", "Partition" }.Select(f => Of("Датчик офиса", f))));
            Assert.Equal(false, Of("Датчик офиса", "Actuality"));
            Assert.Equal(true, Of("Датчик офиса", "Fault"));
            Assert.Equal("Напряжение, В", Of("Датчик офиса", "TypeAnalog3"));
            Assert.Equal(12.1, Of("Датчик офиса", "Analog3"));
            Assert.Null(Of("Датчик офиса", "Analog4"));
            Assert.Equal("Контроллер 1", Of("Датчик склада", "Parent"));
            Assert.Equal(true, Of("Датчик склада", "Actuality"));
            // The signed-in operator gets only the one sensor allowed to him, and an id with
            // nothing registered gets an empty list rather than null.
            var operatorId = SignIn<AnalogValuesHub>();
            Assert.Equal("Датчик склада", Get(((IEnumerable<object>)Av(operatorId, hub => hub.MonitoringFor())).Single(), "Sensor"));
            Assert.Empty((IEnumerable<object>)Av("av-monitoring", hub => hub.MonitoringFor()));
        }

        [Fact]
        public void GetServerTimeAndGetIntialAnalogValues_SignedInUser_GetOnlyAllowedSensors()
        {
            var id = SignIn<AnalogValuesHub>();

            Assert.NotNull(Av(id, hub => hub.GetServerTime(id)));
            var values = Av(id, hub => hub.GetIntialAnalogValues(id));
            Assert.Equal("Датчик склада", values.Single().AvInfo.Description);
            Assert.Equal(61, values.Single().Values.Analog2);
            // The hub hands the client the very list it returns, so reference identity is checked
            // rather than equal contents.
            Assert.Same(values, ClientCall(id, "getIntialAnalogValueModels").Arguments[0]);
            var mechanic = SignIn<AnalogValuesHub>("mechanic", "mechanic1");
            // The mechanic signs in but has no allowed sensors, so he gets an empty list.
            Assert.Empty(Av(mechanic, hub => hub.GetIntialAnalogValues(mechanic)));
        }

        [Fact]
        public void NotSignedInConnection_GetsNoTimeAndNoValues()
        {
            var id = Guid.NewGuid().ToString();
            // A wrong password still leaves the id in use, but later calls on it answer null and
            // send nothing to the client.
            Av(id, hub => hub.AuthenticateAndGetClientData(new Credentials { UserLogin = "operator", UserPassword = "wrong" }));

            Assert.Null(Av(id, hub => hub.GetServerTime(id)));
            Assert.Null(Av(id, hub => hub.GetIntialAnalogValues(id)));
            Assert.DoesNotContain(Clients.Calls, c => c.Target == id && c.Method == "getIntialAnalogValueModels");
        }
    }
}
