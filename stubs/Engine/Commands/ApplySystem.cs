// Замена ядра системы безопасности: команда применения систем (запись конфигурации в приборы).
using System;

namespace Engine.Commands
{
    public class ApplySystem
    {
        public static readonly Guid CommandID = new Guid("{5C2F0A8E-3B61-4D2A-9E57-1A7C4F0B6D93}");
    }
}
