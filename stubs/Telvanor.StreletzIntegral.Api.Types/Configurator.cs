// Замена сборки типов API: пользователи, группы пользователей и типы выгружаемой конфигурации.
using System;

namespace Telvanor.StreletzIntegral.Api.Types
{
    public class UserInfo
    {
        public Guid ObjectGuid { get; set; }

        /// <summary>
        /// Номер пользователя (меньше 0 - первый свободный при добавлении).
        /// </summary>
        public int Number { get; set; }

        public string Description { get; set; }
    }

    public class UserGroupInfo
    {
        public Guid ObjectGuid { get; set; }

        /// <summary>
        /// Номер группы (0 и меньше - первый свободный при добавлении).
        /// </summary>
        public int Number { get; set; }

        public string Description { get; set; }
    }

    public class ExportedKeyInfo
    {
        public int Key { get; set; }

        public string Description { get; set; }
    }
}
