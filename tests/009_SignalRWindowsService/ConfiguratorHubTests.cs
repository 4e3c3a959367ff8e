/*
 * Runs ConfiguratorHub jobs through HubHost against the one EngineModel held by
 * ApplicationManager, which every test shares and changes. Fixed model nodes are addressed by
 * Guids from Node, and each test that adds groups or users deletes them again at its end. Refusals
 * are checked through ErrorCode, cast to ConfiguratorHubErrors. The apply and save tests hold
 * Model.SyncRoot to keep the system busy, then wait up to 5 s for client callbacks or the database
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Core.tree;
using Engine;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using SignalRWindowsService.Common;
using SignalRWindowsService.Hubs;
using Telvanor.StreletzIntegral.Api.Types;
using Telvanor.StreletzIntegral.Api.Types.CommadResults;
using Xunit;
using static SignalRWindowsService.Common.ConfiguratorHubErrors;
using static Telvanor.StreletzIntegral.Api.Types.CommadResults.CommandResultEnum;
using static Tests.SignalRWindowsServiceTests.HubHost;

namespace Tests.SignalRWindowsServiceTests
{
    /// <summary>
    /// Задания ConfiguratorHub над моделью ядра (EngineModel.xml); изменяются только узлы, созданные тестом.
    /// </summary>
    public class ConfiguratorHubTests
    {
        /// <summary>
        /// One command token for all jobs; the apply test finds its callback by this token.
        /// </summary>
        private static readonly Guid Token = Guid.NewGuid();
        private static readonly Guid Segment1 = Node(10);
        private static readonly Guid Partition1 = Node(11);
        private static readonly Guid Guards = Node(30);
        private static readonly Guid SegmentGroup1 = Node(80);
        private static readonly Guid SegmentRoot = Node(81);
        private static readonly Guid SystemGroup1 = Node(90);
        private static readonly Guid SystemRoot = Node(91);

        /// <summary>
        /// Guid узла модели с номером n в конце.
        /// </summary>
        private static Guid Node(int n) => new Guid($"00000000-0000-0000-0000-{n:D12}");

        /// <summary>
        /// Read anew on each use from the singleton, so every test sees changes made by the others.
        /// </summary>
        private static EngineModel Model => ApplicationManager.Instance.Model;

        private static T Cfg<T>(string connectionId, Func<ConfiguratorHub, T> call) => Call(connectionId, call);

        /// <summary>
        /// Success is asserted first, so a refused add fails with its result rather than inside
        /// Single, which also requires exactly one added node.
        /// </summary>
        private static Guid Added(ApiAddCommandResult result)
        {
            Assert.Equal(Success, result.Result);
            return result.AddedNodes.Single().NodeGuid;
        }

        private static Guid AddSysGroup(string id, string name) =>
            Added(Cfg(id, hub => hub.AddSysUserGroup(id, Token, new UserGroupInfo { Description = name })));

        private static ConfiguratorHubErrors Code(ApiBaseCommandResult result) => (ConfiguratorHubErrors)result.ErrorCode;

        /// <summary>
        /// Sorted by name, so the result does not depend on the model's order; for example "Сегмент
        /// 1|Сегмент 2".
        /// </summary>
        private static string Names(IEnumerable<Info> infos) => string.Join("|", infos.Select(i => i.Description).OrderBy(n => n));

        [Fact]
        public void NotSignedIn_EveryJobIsRefused()
        {
            var id = Guid.NewGuid().ToString();
            var group = new UserGroupInfo { ObjectGuid = SegmentGroup1, Description = "Чужая" };
            var user = new UserInfo { ObjectGuid = SystemRoot, Number = -1, Description = "Чужой" };

            // Without sign-in the type list is empty and the XML is an empty string, while every
            // listing below is null.
            Assert.Empty(Cfg(id, hub => hub.GetConfigurationTypes(id)));
            Assert.Equal("", Cfg(id, hub => hub.GetXmlConfiguration(id)));
            Assert.All(Cfg(id, hub => new object[] { hub.GetSysUserGroups(id), hub.GetSysUsers(id, Guards), hub.GetSegments(id),
                hub.GetSegmentUserGroups(id, Segment1), hub.GetSegmentUsers(id, SegmentGroup1), hub.GetPartitions(id, Segment1),
                hub.GetRelayGroups(id, Segment1), hub.GetAccessAreas(id), hub.GetGeoDevices(id) }), Assert.Null);
            // Delete and move report IncorrectConnectionId; the adds and updates after them are
            // only checked for an Error result.
            Assert.All(Cfg(id, hub => new[] { hub.DeleteUser(id, Token, SystemRoot), hub.MoveUser(id, Token, SystemRoot, Guards),
                hub.DeleteGroup(id, Token, SegmentGroup1) }), r => Assert.Equal(IncorrectConnectionId, Code(r)));
            Assert.All(Cfg(id, hub => new ApiBaseCommandResult[] { hub.AddUser(id, Token, Guards, user), hub.UpdateUser(id, Token, user),
                hub.AddSysUserGroup(id, Token, group), hub.UpdateUserGroup(id, Token, group),
                hub.AddSegmentGroup(id, Token, Segment1, group) }), r => Assert.Equal(Error, r.Result));
            Assert.False(Cfg(id, hub => hub.ApplySystem(id, Token)));
            Assert.False(Cfg(id, hub => hub.SaveSystem(id, Token)));
        }

        [Fact]
        public void ConfigurationTypesAndXml_ComeFromTheModelWithoutPasswords()
        {
            var id = SignIn<ConfiguratorHub>();

            // Keys must be exactly 1 and 2, in that order.
            Assert.Equal(new[] { 1, 2 }, Cfg(id, hub => hub.GetConfigurationTypes(id)).Select(k => k.Key));
            var xml = XDocument.Parse(Cfg(id, hub => hub.GetXmlConfiguration(id)));
            Assert.Contains(xml.Descendants("Partition"), e => (string)e.Attribute("name") == "Раздел 1. Склад");
            // No element anywhere in the returned XML may carry a password attribute.
            Assert.Empty(xml.Descendants().Attributes("password"));
        }

        [Fact]
        public void Users_AreListedBySystemAndSegmentGroups()
        {
            var id = SignIn<ConfiguratorHub>();

            Assert.Contains(Cfg(id, hub => hub.GetSysUserGroups(id)), g => g.ObjectGuid == Guards && g.Number == 2 && g.Description == "Охрана");
            Assert.Equal("Оператор", Cfg(id, hub => hub.GetSysUsers(id, Guards)).Single().Description);
            Assert.Contains(Cfg(id, hub => hub.GetSegmentUserGroups(id, Segment1)), g => g.ObjectGuid == SegmentGroup1);
            Assert.Equal(0, Cfg(id, hub => hub.GetSegmentUsers(id, SegmentGroup1)).Single().Number);
        }

        [Fact]
        public void SystemObjects_AreListedBySegment()
        {
            var id = SignIn<ConfiguratorHub>();

            Assert.Equal("Сегмент 1|Сегмент 2", Names(Cfg(id, hub => hub.GetSegments(id))));
            Assert.Equal("Раздел 1. Склад|Раздел 2. Офис", Names(Cfg(id, hub => hub.GetPartitions(id, Segment1))));
            Assert.Equal("Сирены", Names(Cfg(id, hub => hub.GetRelayGroups(id, Segment1))));
            Assert.Equal("Архив|Проходная", Names(Cfg(id, hub => hub.GetAccessAreas(id))));
            Assert.Equal("Инкассатор|Патруль 1|Патруль 2|Патруль 3", Names(Cfg(id, hub => hub.GetGeoDevices(id))));
        }

        [Fact]
        public void User_IsAddedUpdatedMovedAndDeletedInTheModel()
        {
            var id = SignIn<ConfiguratorHub>();
            // Two fresh groups, so the user test touches only nodes it created.
            var from = AddSysGroup(id, "Тест откуда");
            var to = AddSysGroup(id, "Тест куда");

            // Number -1 is sent, and the number the model actually stored is read back so the
            // update below can carry it.
            var user = Added(Cfg(id, hub => hub.AddUser(id, Token, from, new UserInfo { Number = -1, Description = "Тест" })));
            var number = Model.Find(user).Info.Number;
            Assert.Equal(Success, Cfg(id, hub => hub.UpdateUser(id, Token, new UserInfo { ObjectGuid = user, Number = number, Description = "Тест 2" })).Result);
            Assert.Equal("Тест 2", Cfg(id, hub => hub.GetSysUsers(id, from)).Single().Description);
            Assert.Equal(Success, Cfg(id, hub => hub.MoveUser(id, Token, user, to)).Result);
            // The move is checked in the model itself, through the user's new parent node.
            Assert.Equal(to, Model.Find(user).ParentNode.Guid);
            Assert.Equal(Success, Cfg(id, hub => hub.DeleteUser(id, Token, user)).Result);

            Assert.Null(Model.Find(user));
            Assert.Empty(Cfg(id, hub => hub.GetSysUsers(id, to)));
            // Cleanup only; the results of deleting the groups are not checked.
            Cfg(id, hub => new[] { hub.DeleteGroup(id, Token, from), hub.DeleteGroup(id, Token, to) });
        }

        [Fact]
        public void Groups_AreAddedUpdatedWithDescriptionCutTo16AndDeleted()
        {
            var id = SignIn<ConfiguratorHub>();
            var systemGroup = AddSysGroup(id, "Тест система");
            var segmentGroup = Added(Cfg(id, hub => hub.AddSegmentGroup(id, Token, Segment1, new UserGroupInfo { Description = "Тест сегмент" })));
            // A system group becomes a SYSUserGroupTreeNode, and a segment group becomes an
            // HWUserGroupTreeNode under Segment1.
            Assert.IsType<SYSUserGroupTreeNode>(Model.Find(systemGroup));
            Assert.Equal(Segment1, Assert.IsType<HWUserGroupTreeNode>(Model.Find(segmentGroup)).ParentNode.Guid);

            var update = new UserGroupInfo { ObjectGuid = segmentGroup, Number = Model.Find(segmentGroup).Info.Number, Description = "Группа длиннее шестнадцати" };
            Assert.Equal(Success, Cfg(id, hub => hub.UpdateUserGroup(id, Token, update)).Result);
            // The 26-character description keeps its first 16 characters: "Группа" (6), a space,
            // "длиннее" (14), a space and "ш" (16).
            Assert.Equal("Группа длиннее ш", Model.Find(segmentGroup).CustomName);

            Assert.All(Cfg(id, hub => new[] { hub.DeleteGroup(id, Token, systemGroup), hub.DeleteGroup(id, Token, segmentGroup) }),
                r => Assert.Equal(Success, r.Result));
            Assert.Null(Model.Find(systemGroup));
            Assert.Null(Model.Find(segmentGroup));
        }

        [Fact]
        public void Commands_AreRefusedForRootUsersAndGroupsOtherGroupKindTakenNumberAndForbiddenCommand()
        {
            var id = SignIn<ConfiguratorHub>();
            var group = AddSysGroup(id, "Тест отказы");
            var user = Added(Cfg(id, hub => hub.AddUser(id, Token, group, new UserInfo { Number = -1, Description = "Тест" })));

            Assert.Equal(TryingDeleteSystemUserRoot, Code(Cfg(id, hub => hub.DeleteUser(id, Token, SystemRoot))));
            Assert.Equal(TryingDeleteSegmentUserRoot, Code(Cfg(id, hub => hub.DeleteUser(id, Token, SegmentRoot))));
            // MoveUser reuses the delete codes: moving the system root gives the system code, and
            // moving a user into a segment group gives the segment code.
            Assert.Equal(TryingDeleteSystemUserRoot, Code(Cfg(id, hub => hub.MoveUser(id, Token, SystemRoot, group))));
            Assert.Equal(TryingDeleteSegmentUserRoot, Code(Cfg(id, hub => hub.MoveUser(id, Token, user, SegmentGroup1))));
            // A partition is not a user; DeleteUser answers DeleteCommandForbidden for it, while
            // DeleteGroup answers INodeNotFound below.
            Assert.Equal(DeleteCommandForbidden, Code(Cfg(id, hub => hub.DeleteUser(id, Token, Partition1))));
            // Number 1 is already taken in the model, so the add is refused with this exact
            // message.
            var taken = Cfg(id, hub => hub.AddUser(id, Token, group, new UserInfo { Number = 1, Description = "Тест" }));
            Assert.Equal("Unable to add user with number 1", taken.ErrorMessage);

            Assert.Equal(TryingDeleteSystemUserRoot, Code(Cfg(id, hub => hub.DeleteGroup(id, Token, SystemGroup1))));
            Assert.Equal(TryingDeleteSegmentUserRoot, Code(Cfg(id, hub => hub.DeleteGroup(id, Token, SegmentGroup1))));
            Assert.Equal(INodeNotFound, Code(Cfg(id, hub => hub.DeleteGroup(id, Token, Partition1))));

            // None of the refused commands changed the model: the roots and partition remain, the
            // user stays in its group, and the group holds only that user.
            Assert.All(new[] { SystemRoot, SegmentRoot, Partition1, SystemGroup1, SegmentGroup1 }, guid => Assert.NotNull(Model.Find(guid)));
            Assert.Equal(group, Model.Find(user).ParentNode.Guid);
            Assert.Single(Model.Find(group).Nodes);
            Cfg(id, hub => hub.DeleteGroup(id, Token, group));
        }

        [Fact]
        public void ApplySystem_KeepsSystemBusyUntilAppliedAndSendsResultToClients()
        {
            var id = SignIn<ConfiguratorHub>();
            // The apply callback is sent through the global hub context, so its calls are read
            // from there; the cast throws if that context's Clients is not a
            // HostConnectionContext.
            var hubClients = (HostConnectionContext)GlobalHost.ConnectionManager.GetHubContext<ConfiguratorHub>().Clients;

            // While this thread holds SyncRoot the apply cannot finish: ApplySystem returns true
            // at once, later jobs answer SystemBusy and SaveSystem is refused.
            Monitor.Enter(Model.SyncRoot);
            try
            {
                Assert.True(Cfg(id, hub => hub.ApplySystem(id, Token)));
                // DeleteUser on Guid.Empty serves only as a probe for the busy state.
                Assert.True(SpinWait.SpinUntil(() => Code(Cfg(id, hub => hub.DeleteUser(id, Token, Guid.Empty))) == SystemBusy, 5000));
                Assert.False(Cfg(id, hub => hub.SaveSystem(id, Token)));
            }
            finally
            {
                Monitor.Exit(Model.SyncRoot);
            }

            ClientCall callback = null;
            // The lambda stores the matching call in callback; the search waits up to 5 s for a
            // callback carrying this test's token.
            Assert.True(SpinWait.SpinUntil(() => (callback = hubClients.Calls.FirstOrDefault(c => c.Method == "onReceiveCommandCallbacks"
                && ((ApiCommandTokenResult[])c.Arguments[0])[0].CommandToken == Token)) != null, 5000));
            Assert.Equal(Success, ((ApiCommandTokenResult[])callback.Arguments[0])[0].Result);
            // The configuration applied for the first system now holds the operator user.
            Assert.Contains(Model.AppliedConfiguration(Model.Systems[0].Guid).Descendants("User"), e => (string)e.Attribute("login") == "operator");
            Assert.True(SpinWait.SpinUntil(() => Code(Cfg(id, hub => hub.DeleteUser(id, Token, Guid.Empty))) != SystemBusy, 5000));
        }

        [Fact]
        public void SaveSystem_WaitsForRunningCommandAndWritesTheModelToTheDatabaseFile()
        {
            var id = SignIn<ConfiguratorHub>();
            // database.xml sits beside the ApplicationManager assembly; it is deleted first so
            // that only a new write can pass the check below.
            var file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ApplicationManager).Assembly.CodeBase).LocalPath), "database.xml");
            File.Delete(file);
            // Waits up to 5 s for any command still running, such as an earlier apply, before the
            // save starts.
            Assert.True(SpinWait.SpinUntil(() => Code(Cfg(id, hub => hub.DeleteUser(id, Token, Guid.Empty))) != SystemBusy, 5000));

            var held = new ManualResetEventSlim();
            // The task signals only after it holds SyncRoot and keeps it for 300 ms, so SaveSystem
            // is called while the model is locked. It is still accepted, and the file appears
            // after the lock is released.
            var holder = System.Threading.Tasks.Task.Run(() => { lock (Model.SyncRoot) { held.Set(); Thread.Sleep(300); } });
            held.Wait();

            Assert.True(Cfg(id, hub => hub.SaveSystem(id, Token)));
            holder.Wait();
            Assert.True(SpinWait.SpinUntil(() =>
            {
                // The file may be missing or half written while the save runs, so IO and XML
                // errors mean try again until the 5 s run out.
                try { return XDocument.Load(file).Descendants("User").Any(e => (string)e.Attribute("login") == "operator"); }
                catch (Exception e) when (e is IOException || e is XmlException) { return false; }
            }, 5000));
        }
    }
}
