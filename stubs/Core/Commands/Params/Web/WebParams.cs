// Замена внешней сборки Core: параметры команд над пользователями и группами пользователей из веб-API.
using System;
using Core.Commands.Params;

namespace Core.Commands.Params.Web
{
    public class WebUser
    {
        public int Number { get; set; }

        public string Name { get; set; }
    }

    public class WebUserGroup
    {
        public int Number { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Группа системных пользователей (иначе - группа пользователей сегмента).
        /// </summary>
        public bool IsSystem { get; set; }
    }

    public class AddUserParams : BaseParams
    {
        /// <param name="name">Имя нового узла, если у пользователя его нет</param>
        /// <param name="groupGuid">Группа пользователей</param>
        /// <param name="user">Пользователь</param>
        /// <param name="keepNumber">Взять номер пользователя (иначе - первый свободный)</param>
        public AddUserParams(string name, Guid groupGuid, WebUser user, bool keepNumber)
        {
            Name = name;
            GroupGuid = groupGuid;
            User = user;
            KeepNumber = keepNumber;
        }

        public string Name { get; }

        public Guid GroupGuid { get; }

        public WebUser User { get; }

        public bool KeepNumber { get; }
    }

    public class UpdateUserParams : BaseParams
    {
        public UpdateUserParams(WebUser user)
        {
            User = user;
        }

        public WebUser User { get; }
    }

    public class AddUserGroupParams : BaseParams
    {
        /// <param name="name">Имя нового узла, если у группы его нет</param>
        /// <param name="parentGuid">Система или сегмент</param>
        /// <param name="group">Группа (номер 0 и меньше - первый свободный)</param>
        public AddUserGroupParams(string name, Guid parentGuid, WebUserGroup group)
        {
            Name = name;
            ParentGuid = parentGuid;
            Group = group;
        }

        public string Name { get; }

        public Guid ParentGuid { get; }

        public WebUserGroup Group { get; }
    }

    public class UpdateUserGroupParams : BaseParams
    {
        public UpdateUserGroupParams(WebUserGroup group)
        {
            Group = group;
        }

        public WebUserGroup Group { get; }
    }
}
