using System;
using System.Collections.Generic;
using System.Linq;

using Core.Managment;

using Telvanor.StreletzIntegral.Api.Types;
using Telvanor.StreletzIntegral.Api.Types.CommadResults;

using SignalRWindowsService.Common;
using SignalRWindowsService.HubProxies;

namespace SignalRWindowsService.Hubs
{
    /// <summary>
    /// Хаб конфигуратора: пользователи и группы пользователей, объекты систем, применение и сохранение систем
    /// </summary>
    public class ConfiguratorHub : BaseHub
    {
        private static ConfiguratorHubProxy Proxy => ConfiguratorHubProxy.Instance;

        internal override void SaveCustomCredintals(string connectionId, IWebHwUserInfo user)
        {
            if (user != null)
                CommonStorage.AddConIdAllowedObjectGuidsList(connectionId, user.AllowDevices.Select(item => item.Guid).ToList());
        }

        public List<ExportedKeyInfo> GetConfigurationTypes(string connectionId) => Proxy.GetConfigurationTypes(connectionId);

        public string GetXmlConfiguration(string connectionId) => Proxy.GetXmlConfiguration(connectionId);

        public ApiBaseCommandResult DeleteUser(string connectionId, Guid commandToken, Guid userGuid) => Proxy.DeleteUser(connectionId, commandToken, userGuid);

        public ApiBaseCommandResult MoveUser(string connectionId, Guid commandToken, Guid userGuid, Guid newUserGroupGuid) =>
            Proxy.MoveUser(connectionId, commandToken, userGuid, newUserGroupGuid);

        public ApiAddCommandResult AddUser(string connectionId, Guid commandToken, Guid userGroupGuid, UserInfo userInfo) =>
            Proxy.AddUser(connectionId, commandToken, userGroupGuid, userInfo);

        public ApiBaseCommandResult UpdateUser(string connectionId, Guid commandToken, UserInfo userInfo) => Proxy.UpdateUser(connectionId, commandToken, userInfo);

        public IEnumerable<UserGroupInfo> GetSysUserGroups(string connectionId, Guid systemGuid = default(Guid)) => Proxy.GetSysUserGroups(connectionId, systemGuid);

        public IEnumerable<UserInfo> GetSysUsers(string connectionId, Guid groupGuid) => Proxy.GetSysUsers(connectionId, groupGuid);

        public ApiAddCommandResult AddSysUserGroup(string connectionId, Guid commandToken, UserGroupInfo userGroupInfo) =>
            Proxy.AddSysUserGroup(connectionId, commandToken, userGroupInfo);

        public ApiBaseCommandResult DeleteGroup(string connectionId, Guid commandToken, Guid groupGuid) => Proxy.DeleteGroup(connectionId, commandToken, groupGuid);

        public ApiBaseCommandResult UpdateUserGroup(string connectionId, Guid commandToken, UserGroupInfo userGroupInfo) =>
            Proxy.UpdateUserGroup(connectionId, commandToken, userGroupInfo);

        public IEnumerable<Info> GetSegments(string connectionId) => Proxy.GetSegments(connectionId);

        public IEnumerable<UserGroupInfo> GetSegmentUserGroups(string connectionId, Guid segmentGuid) => Proxy.GetSegmentUserGroups(connectionId, segmentGuid);

        public IEnumerable<UserInfo> GetSegmentUsers(string connectionId, Guid groupGuid) => Proxy.GetSegmentUsers(connectionId, groupGuid);

        public ApiAddCommandResult AddSegmentGroup(string connectionId, Guid commandToken, Guid segmentGuid, UserGroupInfo userGroupInfo) =>
            Proxy.AddSegmentGroup(connectionId, commandToken, segmentGuid, userGroupInfo);

        public IEnumerable<Info> GetPartitions(string connectionId, Guid segmentGuid) => Proxy.GetPartitions(connectionId, segmentGuid);

        public IEnumerable<Info> GetRelayGroups(string connectionId, Guid segmentGuid) => Proxy.GetRelayGroups(connectionId, segmentGuid);

        public IEnumerable<Info> GetAccessAreas(string connectionId) => Proxy.GetAccessAreas(connectionId);

        public IEnumerable<Info> GetGeoDevices(string connectionId) => Proxy.GetGeoDevices(connectionId);

        /// <summary>
        /// Ставит применение систем в очередь; результат придёт клиентам методом onReceiveCommandCallbacks
        /// </summary>
        public bool ApplySystem(string connectionId, Guid commandToken) => Proxy.ApplySystem(connectionId, commandToken);

        /// <summary>
        /// Сохраняет системы; возвращает признак ожидания (waitReason)
        /// </summary>
        public bool SaveSystem(string connectionId, Guid commandToken)
        {
            Proxy.SaveSystem(connectionId, commandToken, out var waitReason);
            return waitReason;
        }
    }
}
