using System.Collections.Generic;
using System.Linq;

using Core.Commands.Params.Web;
using Core.tree;

using Telvanor.StreletzIntegral.Api.Types;

namespace SignalRWindowsService.Common
{
    /// <summary>
    /// Преобразования пользователей и групп пользователей между ядром и API конфигуратора
    /// </summary>
    public static partial class Utilities
    {
        public static WebUser ConvertUserInfo(UserInfo userInfo)
        {
            return new WebUser { Number = userInfo.Number, Name = userInfo.Description };
        }

        public static WebUserGroup ConvertSysUserGroupInfo(UserGroupInfo userGroupInfo)
        {
            return new WebUserGroup { Number = userGroupInfo.Number, Name = userGroupInfo.Description, IsSystem = true };
        }

        public static WebUserGroup ConvertUserGroupInfo(UserGroupInfo userGroupInfo)
        {
            return new WebUserGroup { Number = userGroupInfo.Number, Name = userGroupInfo.Description, IsSystem = false };
        }

        /// <summary>
        /// Описания и состояния узлов (узлы, которых нет, пропускаются)
        /// </summary>
        public static IEnumerable<DeviceInfo> CreateBaseInfos(CustomTreeNode[] nodes)
        {
            return nodes.Where(node => node != null).Select(CreateBaseInfos).ToList();
        }

        public static List<UserGroupInfo> GetUserGroupApiInfos(this IEnumerable<CustomTreeNode> groups)
        {
            return groups.Select(group => new UserGroupInfo { ObjectGuid = group.Guid, Number = group.Info.Number, Description = group.CustomName }).ToList();
        }

        public static List<UserInfo> GetUserInfos(this IEnumerable<HWUserTreeNode> users)
        {
            return users.Select(user => new UserInfo { ObjectGuid = user.Guid, Number = user.Info.Number, Description = user.CustomName }).ToList();
        }

        public static List<Info> CreateInfos(this IEnumerable<CustomTreeNode> nodes)
        {
            return nodes.Select(CreateInfo).ToList();
        }
    }
}
