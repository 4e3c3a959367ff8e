// Замена ядра системы безопасности: описание события для клиентов.
using Engine;
using Telvanor.StreletzIntegral.Api.Types;

namespace EventPanel
{
    public class EventsPanel
    {
        public static EventInfo EventInfoBy(EngineEvent e)
        {
            if (e == null)
                return null;
            return new EventInfo { Index = e.Index, Time = e.Time, ObjectGuid = e.NodeGuid, Code = e.Code, Description = e.Text };
        }
    }
}
