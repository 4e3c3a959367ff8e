// Замена внешней сборки Core: потокобезопасный словарь, записи которого живут TimeToLive мс с последнего обновления.
namespace Core.SApi.Collections
{
    using System;
    using System.Collections.Concurrent;

    public class TimedConcurrentDictionary<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, Entry> entries = new ConcurrentDictionary<TKey, Entry>();

        /// <summary>
        /// Время жизни записи, мс.
        /// </summary>
        public int TimeToLive { get; set; }

        /// <summary>
        /// Добавляет или обновляет запись; время жизни отсчитывается заново.
        /// </summary>
        public TValue AddOrUpdate(TKey key, Func<TKey, TValue> addValueFactory, Func<TKey, TValue, TValue> updateValueFactory)
        {
            return entries.AddOrUpdate(
                key,
                k => new Entry(addValueFactory(k)),
                (k, old) => new Entry(IsExpired(old) ? addValueFactory(k) : updateValueFactory(k, old.Value))).Value;
        }

        /// <summary>
        /// Есть ли живая запись; время жизни не продлевается.
        /// </summary>
        public bool PeekKey(TKey key) => entries.TryGetValue(key, out var entry) && !IsExpired(entry);

        public bool TryRemove(TKey key, out TValue value)
        {
            if (entries.TryRemove(key, out var entry) && !IsExpired(entry))
            {
                value = entry.Value;
                return true;
            }

            value = default(TValue);
            return false;
        }

        private bool IsExpired(Entry entry) => DateTime.UtcNow - entry.Stamp > TimeSpan.FromMilliseconds(TimeToLive);

        private class Entry
        {
            public Entry(TValue value)
            {
                Value = value;
                Stamp = DateTime.UtcNow;
            }

            public TValue Value { get; }

            public DateTime Stamp { get; }
        }
    }
}
