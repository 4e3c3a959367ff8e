/*
 * Runs each GeoDataHub job as the operator, picked by name in Run. The response is flattened into
 * a "|" joined string of names by Names, and the test checks that the same object was sent to the
 * named client method. A second test checks what a mechanic sees.
 */
using System;
using System.Collections;
using System.Linq;
using SignalRWindowsService.Hubs;
using Telvanor.StreletzIntegral.Api.Types;
using Xunit;
using static Tests.SignalRWindowsServiceTests.HubHost;

namespace Tests.SignalRWindowsServiceTests
{
    /// <summary>
    /// Запросы GeoDataHub оператора (модель EngineModel.xml): ответ, отфильтрованный по доступным объектам, и вызов клиента.
    /// </summary>
    public class GeoDataHubTests
    {
        [Theory]
        [InlineData("GetAllGeoDevices", "getAllGeoDevicesInfos", "Патруль 1|Патруль 2")]
        [InlineData("GetGeoDevices", "getGeoDevicesInfos", "Патруль 1")]
        [InlineData("GetInitialGeodataInfoItems", "getGeoDataInitial", "15|16")]
        [InlineData("GetGeoDeviceLastGeodata", "getLastGeoDataInfo", "15")]
        [InlineData("GetPartitionGroupsInfos", "getPartitionGroupsItems", "Все разделы")]
        [InlineData("GetPartitionsInfos", "getPartitionsItems", "Раздел 1. Склад|Раздел 2. Офис")]
        [InlineData("GetOutputGroupsInfos", "getOutputGroupsItems", "Сирены")]
        [InlineData("GetFireAutomaticZonesInfos", "getFireAutomaticZonesItems", "Зона пожаротушения 1")]
        [InlineData("GetAccessAreas", "getAccessAreasItems", "Проходная")]
        [InlineData("GetMapObjects", "getGeoObjectItems", "КПП|Склад")]
        [InlineData("GetAllSchemas", "getAllSchemas", "План склада|План офиса")]
        [InlineData("GetDevicesFromSchema", "getSchemaDevices", "Раздел 1. Склад")]
        [InlineData("GetGeoLinksFromSchema", "getGeoLinksOfSchema", "КПП|Патруль 1")]
        public void Job_ReturnsAllowedObjectsAndSendsThemToClient(string job, string clientMethod, string expected)
        {
            var id = SignIn();

            // The job name is turned into the hub call by Run, inside HubHost.Call.
            var result = Call(id, hub => Run(hub, job, id));

            Assert.Equal(expected, Names(result));
            // Reference identity: the hub must send the client the same object it returns.
            Assert.Same(result, ClientCall(id, clientMethod).Arguments[0]);
        }

        [Fact]
        public void OtherUser_SeesOnlyHisGroupObjects()
        {
            // The mechanic sees only his own partition, gets an empty list of output groups and
            // gets null for geo devices.
            var id = SignIn("mechanic", "mechanic1");

            Assert.Equal("Раздел 3. Гараж", Names(Call(id, hub => hub.GetPartitionsInfos(id))));
            Assert.Equal("", Names(Call(id, hub => hub.GetOutputGroupsInfos(id))));
            Assert.Null(Call(id, hub => hub.GetAllGeoDevices(id)));
            Assert.Null(Call(id, hub => Run(hub, "GetGeoDeviceLastGeodata", id)));
        }

        private static object Run(GeoDataHub hub, string job, string id)
        {
            // One request serves both schema jobs: schema 1, with OnlyLocation set.
            var schema = new DevicesFromSchemaRequest { ConnectionId = id, SchemaId = 1, OnlyLocation = true };
            switch (job)
            {
                case "GetAllGeoDevices": return hub.GetAllGeoDevices(id);
                case "GetGeoDevices": return hub.GetGeoDevices(new GnssOnInfo { ConnectionId = id, GnssOn = true });
                case "GetInitialGeodataInfoItems": return hub.GetInitialGeodataInfoItems(id);
                case "GetGeoDeviceLastGeodata":
                    // The expected answer is "15", the last two digits of this object's Guid as
                    // Names prints them.
                    return hub.GetGeoDeviceLastGeodata(new GeoDeviceLastGeodataInfo { ConnectionId = id, ObjectGuid = new Guid("00000000-0000-0000-0000-000000000015") });
                case "GetPartitionGroupsInfos": return hub.GetPartitionGroupsInfos(id);
                case "GetPartitionsInfos": return hub.GetPartitionsInfos(id);
                case "GetOutputGroupsInfos": return hub.GetOutputGroupsInfos(id);
                case "GetFireAutomaticZonesInfos": return hub.GetFireAutomaticZonesInfos(id);
                case "GetAccessAreas": return hub.GetAccessAreas(id);
                case "GetMapObjects": return hub.GetMapObjects(id);
                case "GetAllSchemas": return hub.GetAllSchemas(id);
                case "GetDevicesFromSchema": return hub.GetDevicesFromSchema(schema);
                // GetGeoLinksFromSchema and any name not listed above end up here.
                default: return hub.GetGeoLinksFromSchema(schema);
            }
        }

        /// <summary>
        /// Имена объектов ответа через "|" (для геоданных - две последние цифры Guid'а объекта).
        /// </summary>
        private static string Names(object result)
        {
            // Cases are tried top to bottom, so IEnumerable comes after the element types, and
            // null matches no type pattern and gives null.
            switch (result)
            {
                case Info i: return i.Description;
                case DeviceInfo d: return d.Info.Description;
                case LogicalObjectInfo l: return l.Info.Description;
                case AccessAreaInfo a: return a.Info.Description;
                case GeoObjectInfo g: return g.Info.Description;
                case SchemaDeviceInfo s: return s.Info.Description;
                case LightSchemaDtoInfo s: return s.Name;
                // A Guid string has 36 characters, so Substring(34) keeps the last two, for
                // example "15".
                case Geodata g: return g.ObjectGuid.ToString().Substring(34);
                case ViewerSchemaGeoLinksInfo v: return Names(v.Links);
                // Each element is named recursively, and string.Join writes a null name as an
                // empty string.
                case IEnumerable items: return string.Join("|", items.Cast<object>().Select(Names));
                default: return null;
            }
        }
    }
}
