/*
 * Drives ConfiguratorHub on one connection: reads before and after an operator login, then
 * creates, renames, moves and deletes a user and a group, tries calls on other nodes, applies a
 * system and saves. The new group and user guids come from AddedNodes in the responses and feed
 * later calls, so the steps must run in this order. After key steps the core model from
 * ApplicationManager is queried directly to show where a node now sits. Only the login waits for a
 * client callback; ApplySystem's callback is read through the global hub context instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Engine;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using SignalRWindowsService.Hubs;
using Telvanor.StreletzIntegral.Api.Types;

namespace Examples
{
    internal static partial class HubsExample
    {
        /// <summary>
        /// Запросы ConfiguratorHub оператора: объекты систем, пользователи и группы (добавление, перемещение, удаление
        /// в модели ядра и отказы), применение систем (результат клиентам через контекст хаба) и сохранение.
        /// </summary>
        private static void RunConfigurator()
        {
            const string id = "cfg-1";
            var model = ApplicationManager.Instance.Model;
            var segment = new Guid("00000000-0000-0000-0000-000000000010");
            var guards = new Guid("00000000-0000-0000-0000-000000000030");
            // Looks the guid up in the core model. A CustomTreeNode prints as its own text and its
            // parent's text; anything else, including a missing node, prints as «нет в модели».
            Func<Guid, string> place = guid => model.Find(guid) is Core.tree.CustomTreeNode node ? "«" + node.Text + "» в «" + node.Parent?.Text + "»" : "нет в модели";

            CallConfigurator(id, "GetSysUserGroups без входа", hub => hub.GetSysUserGroups(id), false);
            CallConfigurator(id, "AuthenticateAndGetClientData", hub => hub.AuthenticateAndGetClientData(
                new Credentials { UserLogin = "operator", UserPassword = "operator1" }), true);
            CallConfigurator(id, "GetConfigurationTypes", hub => hub.GetConfigurationTypes(id), false);
            // Substring(0, 120) needs at least 120 characters of XML, otherwise it throws.
            CallConfigurator(id, "GetXmlConfiguration (начало)", hub => hub.GetXmlConfiguration(id).Substring(0, 120) + "…", false);
            CallConfigurator(id, "GetSysUserGroups", hub => hub.GetSysUserGroups(id), false);
            CallConfigurator(id, "GetSysUsers (Охрана)", hub => hub.GetSysUsers(id, guards), false);
            CallConfigurator(id, "GetSegments", hub => hub.GetSegments(id), false);
            CallConfigurator(id, "GetSegmentUserGroups (Сегмент 1)", hub => hub.GetSegmentUserGroups(id, segment), false);
            CallConfigurator(id, "GetSegmentUsers (Пользователи С1)", hub => hub.GetSegmentUsers(id, new Guid("00000000-0000-0000-0000-000000000080")), false);
            CallConfigurator(id, "GetPartitions (Сегмент 1)", hub => hub.GetPartitions(id, segment), false);
            CallConfigurator(id, "GetRelayGroups (Сегмент 1)", hub => hub.GetRelayGroups(id, segment), false);
            CallConfigurator(id, "GetAccessAreas", hub => hub.GetAccessAreas(id), false);
            CallConfigurator(id, "GetGeoDevices", hub => hub.GetGeoDevices(id), false);

            // The first added node in the response is the new group; its guid becomes the parent
            // for AddUser and the target of the later update and delete.
            var group = CallConfigurator(id, "AddSysUserGroup «Дежурные»", hub => hub.AddSysUserGroup(id, Guid.NewGuid(),
                new UserGroupInfo { Description = "Дежурные" }), false).AddedNodes[0].NodeGuid;
            var user = CallConfigurator(id, "AddUser «Дежурный 1» (первый свободный номер)", hub => hub.AddUser(id, Guid.NewGuid(), group,
                new UserInfo { Number = -1, Description = "Дежурный 1" }), false).AddedNodes[0].NodeGuid;
            Console.WriteLine("    модель ядра: {0}", place(user));
            CallConfigurator(id, "UpdateUser (новое имя)", hub => hub.UpdateUser(id, Guid.NewGuid(),
                new UserInfo { ObjectGuid = user, Number = model.Find(user).Info.Number, Description = "Дежурный Иванов" }), false);
            CallConfigurator(id, "MoveUser в «Охрана»", hub => hub.MoveUser(id, Guid.NewGuid(), user, guards), false);
            Console.WriteLine("    модель ядра: {0}", place(user));
            // These calls aim at nodes other than the new user, and each response is printed as
            // returned.
            CallConfigurator(id, "MoveUser в группу сегмента", hub => hub.MoveUser(id, Guid.NewGuid(), user, new Guid("00000000-0000-0000-0000-000000000080")), false);
            CallConfigurator(id, "DeleteUser 2047", hub => hub.DeleteUser(id, Guid.NewGuid(), new Guid("00000000-0000-0000-0000-000000000091")), false);
            CallConfigurator(id, "DeleteUser 0 сегмента", hub => hub.DeleteUser(id, Guid.NewGuid(), new Guid("00000000-0000-0000-0000-000000000081")), false);
            CallConfigurator(id, "DeleteUser для раздела", hub => hub.DeleteUser(id, Guid.NewGuid(), new Guid("00000000-0000-0000-0000-000000000011")), false);
            CallConfigurator(id, "DeleteUser «Дежурный Иванов»", hub => hub.DeleteUser(id, Guid.NewGuid(), user), false);
            Console.WriteLine("    модель ядра: {0}", place(user));

            CallConfigurator(id, "UpdateUserGroup (описание длиннее 16 символов)", hub => hub.UpdateUserGroup(id, Guid.NewGuid(),
                new UserGroupInfo { ObjectGuid = group, Number = model.Find(group).Info.Number, Description = "Дежурные смены склада" }), false);
            Console.WriteLine("    модель ядра: {0}", place(group));
            var segmentGroup = CallConfigurator(id, "AddSegmentGroup «Смена Б»", hub => hub.AddSegmentGroup(id, Guid.NewGuid(), segment,
                new UserGroupInfo { Description = "Смена Б" }), false).AddedNodes[0].NodeGuid;
            Console.WriteLine("    модель ядра: {0}", place(segmentGroup));
            CallConfigurator(id, "DeleteGroup «Смена Б»", hub => hub.DeleteGroup(id, Guid.NewGuid(), segmentGroup), false);
            // The title quotes the first 16 characters of the description set by UpdateUserGroup.
            CallConfigurator(id, "DeleteGroup «Дежурные смены с»", hub => hub.DeleteGroup(id, Guid.NewGuid(), group), false);
            CallConfigurator(id, "DeleteGroup 1 (Администраторы)", hub => hub.DeleteGroup(id, Guid.NewGuid(), new Guid("00000000-0000-0000-0000-000000000090")), false);

            // The global hub context's Clients must be a HostConnectionContext recorder or the
            // cast throws; its recorded calls are printed below.
            var callbacks = (HostConnectionContext)GlobalHost.ConnectionManager.GetHubContext<ConfiguratorHub>().Clients;
            CallConfigurator(id, "ApplySystem", hub => hub.ApplySystem(id, new Guid("00000000-0000-0000-0000-00000000a991")), false);
            // Waits for the first recorded call before listing them.
            callbacks.WaitForCalls(1);
            foreach (var c in callbacks.Calls)
                Console.WriteLine("    клиенты хаба {0}.{1}({2})", c.Target, c.Method, string.Join(", ", c.Arguments.Select(Describe)));
            // AppliedConfiguration can be null; ?. then prints an empty count instead of throwing.
            Console.WriteLine("    в приборах системы пользователей: {0}", model.AppliedConfiguration(model.Systems[0].Guid)?.Descendants("User").Count());
            Thread.Sleep(100);

            var saved = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database.xml");
            // Takes the write time before saving, or MinValue when the file is absent, so any
            // newly created file counts as changed.
            var before = File.Exists(saved) ? File.GetLastWriteTimeUtc(saved) : DateTime.MinValue;
            CallConfigurator(id, "SaveSystem", hub => hub.SaveSystem(id, Guid.NewGuid()), false);
            // Polls at most 50 times with 100 ms sleeps, about 5 seconds, until the file exists
            // with a new write time. The loop ends either way, and the size prints as 0 if the
            // file never appeared.
            for (var i = 0; i < 50 && (!File.Exists(saved) || File.GetLastWriteTimeUtc(saved) == before); i++)
                Thread.Sleep(100);
            Console.WriteLine("    модель ядра сохранена: {0}, {1} байт", Path.GetFileName(saved), File.Exists(saved) ? new FileInfo(saved).Length : 0);
        }

        /// <summary>
        /// Generic over the result so that responses such as the AddedNodes of add calls stay
        /// typed.
        /// </summary>
        private static T CallConfigurator<T>(string connectionId, string title, Func<ConfiguratorHub, T> call, bool clientCalled) =>
            CallHub(connectionId, title, call, clientCalled);
    }
}
