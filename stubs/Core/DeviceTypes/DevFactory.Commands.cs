// Замена внешней сборки Core: команды ядра над пользователями и группами пользователей и их доступность.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Commands;
using Core.Managment;

namespace Core.DeviceTypes
{
    public partial class DevFactory
    {
        public static readonly Guid AddUserCommandID = new Guid("{07E7B9D5-6338-4499-B410-129045C967CF}");
        public static readonly Guid UpdateUserCommandID = new Guid("{A1146F2B-1D29-463E-8EDD-81E44B12C077}");
        public static readonly Guid UpdateUserGroupCommandID = new Guid("{9D7D95FE-BD97-4259-953E-1B319076CB9B}");
        public static readonly Guid AddSysUserGroupCommandID = new Guid("{1EA523F0-793C-4D77-A1D9-B3FDC94F792E}");
        public static readonly Guid DeleteCommandID = new Guid("{B30D926B-34D8-4251-9593-F746170220B5}");
        public static readonly Guid MoveCommandID = new Guid("{420DE18D-AC0D-4FC8-BD59-EF46BD4ABA94}");
        public static readonly Guid AddUserGroupCommandID = new Guid("{632EBA7D-BC36-4672-9382-97CAD5A7D8F0}");

        /// <summary>
        /// Команды и описания объектов, к которым они применимы.
        /// </summary>
        private static readonly Dictionary<Guid, Type[]> commandTargets = new Dictionary<Guid, Type[]>
        {
            [AddUserCommandID] = new[] { typeof(HWUserGroup) },
            [UpdateUserCommandID] = new[] { typeof(HWUser) },
            [UpdateUserGroupCommandID] = new[] { typeof(HWUserGroup) },
            [AddSysUserGroupCommandID] = new[] { typeof(BaseCustomInfo) },
            [AddUserGroupCommandID] = new[] { typeof(BaseCustomInfo) },
            [DeleteCommandID] = new[] { typeof(HWUser), typeof(HWUserGroup) },
            [MoveCommandID] = new[] { typeof(HWUser) }
        };

        /// <summary>
        /// Новая команда; null, если команда неизвестна.
        /// </summary>
        public BaseCommand GetCommand(Guid commandID)
        {
            return commandTargets.ContainsKey(commandID) ? new BaseCommand(commandID) : null;
        }

        /// <summary>
        /// Применима ли команда к объекту с описанием info (уровень доступа accessLevel, пользователь userGuid).
        /// </summary>
        public bool GetCommandEnabled(Guid commandID, BaseCustomInfo info, int accessLevel, Guid userGuid)
        {
            return info != null && commandTargets.TryGetValue(commandID, out var targets) && targets.Any(t => t.IsInstanceOfType(info));
        }
    }
}
