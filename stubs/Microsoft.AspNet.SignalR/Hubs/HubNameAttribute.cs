// Замена сервера SignalR 2: имя хаба для клиентов.
using System;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            // Empty names pass here; SignalR throws.
            HubName = hubName;
        }

        public string HubName { get; }
    }
}
