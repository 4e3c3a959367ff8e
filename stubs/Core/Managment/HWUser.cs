// Замена внешней сборки Core: пользователь прибора с правами веб-доступа и группа пользователей.
using System;
using System.Collections.Generic;
using Core.DeviceTypes;
using Core.IndicatedItems;
using Core.tree;

namespace Core.Managment
{
    public interface IWebHwUserInfo
    {
        /// <summary>
        /// Хэш (SHA1) пароля веб-доступа.
        /// </summary>
        string WebPassword { get; }

        /// <summary>
        /// Объекты, доступные пользователю.
        /// </summary>
        List<IndicatedItem> AllowDevices { get; }

        /// <summary>
        /// Зоны доступа пользователя.
        /// </summary>
        List<Guid> AccessAreasList { get; }
    }

    public class HWUser : BaseCustomInfo, IWebHwUserInfo
    {
        public string Login { get; set; }

        public string WebPassword { get; set; }

        /// <summary>
        /// Узел пользователя в дереве.
        /// </summary>
        public CustomTreeNode Owner { get; set; }

        public Guid OwnerGUID => Owner?.Guid ?? Guid.Empty;

        public List<IndicatedItem> AllowDevices { get; } = new List<IndicatedItem>();

        public List<Guid> AccessAreasList { get; } = new List<Guid>();
    }

    public class HWUserGroup : BaseCustomInfo
    {
    }
}
