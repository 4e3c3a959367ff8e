// Замена ядра системы безопасности: выборка сохранённых событий.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    public class EventsLoader
    {
        private readonly List<EngineEvent> events;

        public EventsLoader(List<EngineEvent> events)
        {
            this.events = events;
        }

        /// <summary>
        /// События по возрастанию индекса: не раньше from и не позже to, с индексом больше index и не больше toIndex,
        /// только узлов с ID в БД из nodeIndexs (null - всех); limit > 0 - не более limit последних.
        /// </summary>
        public IEnumerable<EngineEvent> GetEvents(DateTime? from = null, DateTime? to = null, int[] nodeIndexs = null,
            long? index = null, long? toIndex = null, int limit = 0)
        {
            var selected = events.Where(e => (from == null || e.Time >= from) && (to == null || e.Time <= to)
                                             && (index == null || e.Index > index) && (toIndex == null || e.Index <= toIndex)
                                             && (nodeIndexs == null || nodeIndexs.Contains(e.NodeIndex)))
                                 .ToList();
            return limit > 0 && selected.Count > limit ? selected.Skip(selected.Count - limit).ToList() : selected;
        }

        /// <summary>
        /// Индекс последнего события узлов nodeGuids (пустой список - всех узлов); -1, если событий нет.
        /// </summary>
        public long GetLastEventIndex(List<Guid> nodeGuids)
        {
            var selected = events.Where(e => nodeGuids.Count == 0 || nodeGuids.Contains(e.NodeGuid)).ToList();
            return selected.Count == 0 ? -1 : selected.Max(e => e.Index);
        }
    }
}
