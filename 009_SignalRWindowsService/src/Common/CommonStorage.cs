using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Core;

using Telvanor.StreletzIntegral.Api.Types;

namespace SignalRWindowsService.Common
{
    /// <summary>
    /// Общее для всех хабов хранилище состояния соединений (по ID соединения)
    /// </summary>
    public static partial class CommonStorage
    {
        /// <summary>
        /// События, разрешённые для рассылки; соединение с таким списком авторизовано
        /// </summary>
        private static readonly ConcurrentDictionary<string, List<string>> conIdAllowedEvents = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Guid'ы объектов, доступных пользователю соединения
        /// </summary>
        private static readonly ConcurrentDictionary<string, List<Guid>> conIdAllowedObjectGuids = new ConcurrentDictionary<string, List<Guid>>();
        /// <summary>
        /// Пользователь, авторизованный в соединении
        /// </summary>
        private static readonly ConcurrentDictionary<string, Guid> connectedUsers = new ConcurrentDictionary<string, Guid>();
        /// <summary>
        /// Время последнего запроса событий
        /// </summary>
        private static readonly ConcurrentDictionary<string, DateTime> lastRequestTimes = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// Начальные геоданные объектов
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, BaseGeodata> baseGeodataInitial = new ConcurrentDictionary<Guid, BaseGeodata>();

        public static IEnumerable<string> GetConIdAllowedEventsListKeys()
        {
            return conIdAllowedEvents.Keys;
        }

        public static void AddConIdAllowedEventsList(string connectionId, List<string> allowedEvents)
        {
            conIdAllowedEvents[connectionId] = allowedEvents?.ToList() ?? new List<string>();
        }

        public static bool IsAutheniticatedForEvents(string connectionId)
        {
            return connectionId != null && conIdAllowedEvents.ContainsKey(connectionId);
        }

        public static void AddConIdAllowedObjectGuidsList(string connectionId, List<Guid> allowedObjectGuids)
        {
            conIdAllowedObjectGuids[connectionId] = allowedObjectGuids.Distinct().ToList();
        }

        public static IEnumerable<string> GetConIdAllowedObjectGuidsListKeys()
        {
            return conIdAllowedObjectGuids.Keys;
        }

        /// <summary>
        /// Копия списка Guid'ов объектов, доступных соединению (пустой для неизвестного соединения)
        /// </summary>
        public static List<Guid> GetAllowedObjectGuidsList(string connectionId)
        {
            return connectionId != null && conIdAllowedObjectGuids.TryGetValue(connectionId, out var guids) ? guids.ToList() : new List<Guid>();
        }

        public static bool IsObjectAloowed(string connectionId, Info info)
        {
            return info != null && IsObjectAloowed(connectionId, info.ObjectGuid);
        }

        public static bool IsObjectAloowed(string connectionId, Geodata geodata)
        {
            return geodata != null && IsObjectAloowed(connectionId, geodata.ObjectGuid);
        }

        public static bool IsObjectAloowed(string connectionId, SchemaDeviceInfo schemaDeviceInfo)
        {
            return schemaDeviceInfo != null && IsObjectAloowed(connectionId, schemaDeviceInfo.Info);
        }

        private static bool IsObjectAloowed(string connectionId, Guid objectGuid)
        {
            return connectionId != null && conIdAllowedObjectGuids.TryGetValue(connectionId, out var guids) && guids.Contains(objectGuid);
        }

        public static void SetConnectedUser(string connectionId, Guid userGuid)
        {
            connectedUsers[connectionId] = userGuid;
        }

        public static Guid GetLoggedUser(string connectionId)
        {
            return connectionId != null && connectedUsers.TryGetValue(connectionId, out var userGuid) ? userGuid : Guid.Empty;
        }

        /// <summary>
        /// Время последнего запроса событий (DateTime.MinValue, если запросов не было)
        /// </summary>
        public static DateTime GetLastRequestTime(string connectionId)
        {
            return connectionId != null && lastRequestTimes.TryGetValue(connectionId, out var time) ? time : DateTime.MinValue;
        }

        public static void AddLastRequestTime(string connectionId, DateTime time)
        {
            lastRequestTimes[connectionId] = time;
        }

        /// <summary>
        /// Снимок ключей начальных геоданных
        /// </summary>
        public static IEnumerable<Guid> GetBaseGeodataInitialDictionaryKeys()
        {
            return baseGeodataInitial.Keys;
        }

        public static void AddBaseGeodataInitialDictionary(Guid key, BaseGeodata value)
        {
            baseGeodataInitial[key] = value;
        }

        public static void RemoveBaseGeodataInitialDictionary(Guid key)
        {
            baseGeodataInitial.TryRemove(key, out _);
        }

        /// <summary>
        /// Забывает всё, что хранится для соединения
        /// </summary>
        public static void ClearConection(string connectionId)
        {
            if (connectionId == null)
                return;
            conIdAllowedEvents.TryRemove(connectionId, out _);
            conIdAllowedObjectGuids.TryRemove(connectionId, out _);
            connectedUsers.TryRemove(connectionId, out _);
            lastRequestTimes.TryRemove(connectionId, out _);
        }
    }
}
