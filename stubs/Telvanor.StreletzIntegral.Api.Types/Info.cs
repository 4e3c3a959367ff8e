// Замена сборки типов API: описание объекта системы для клиента.
using System;

namespace Telvanor.StreletzIntegral.Api.Types
{
    public class Info
    {
        public string Description { get; set; }

        public string Icon { get; set; }

        public int Number { get; set; }

        public string Name { get; set; }

        public Guid ObjectGuid { get; set; }
    }
}
