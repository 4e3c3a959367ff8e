// Замена сборки типов API: события системы и пакет ответа на их запрос.
using System;
using System.Collections.Generic;

namespace Telvanor.StreletzIntegral.Api.Types
{
    public class EventInfo
    {
        public long Index { get; set; }

        public DateTime Time { get; set; }

        public Guid ObjectGuid { get; set; }

        public int Code { get; set; }

        public string Description { get; set; }
    }

    public enum GetEventsErrorCodes
    {
        None,
        DdosProtection,
        NoEvents,
        NoRights,
        TooMuchRequested
    }

    public class EventInfosPack
    {
        public List<EventInfo> Events { get; set; }

        public long EventsCount { get; set; }

        public GetEventsErrorCodes ErrorCode { get; set; }

        public string ErrorDescription { get; set; }
    }
}
