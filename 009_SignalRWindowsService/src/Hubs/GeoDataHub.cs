using Telvanor.StreletzIntegral.Api.Types;
using Core;
using Core.Managment;
using Core.SApi;
using Core.tree;

using log4net;

using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;


namespace SignalRWindowsService.Hubs
{
    [HubName("GeoDataHub")]
    public class GeoDataHub : BaseHub
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GeoDataHub));

        private const int maxEventsRequest = 2048;

        readonly int minEventsRequestDelaySec;

        public GeoDataHub()
        {
            string timeoutParameter = Telvanor.Configuration.Configuration.Instance.GetParameter("DdosProtectionTimeoutSec");
            int timeoutSec;
            // The delay falls back to 60 s when the parameter is missing, blank or not an integer.
            // A parsed 0 or negative value is kept as is, and then the events throttle never
            // blocks because remainingTimeout is never positive after the last request.
            minEventsRequestDelaySec = !string.IsNullOrWhiteSpace(timeoutParameter) && int.TryParse(timeoutParameter, out timeoutSec) ? timeoutSec : 60;
        }

        // Вызывается периодически с клиента
        public void Heartbeat()
        {
            // Специально для того, чтобы возвращал поток в пул потоков IIS
            // Также прерывался поток вызова на стороне клиента, если не получает от сервера ответ (таймаут)
            Task.Factory.StartNew(() =>
            {
                // This broadcasts to every connected client, not just the caller.
                this.Clients.All.heartbeat();
            });
        }

        /// <summary>
        /// Вызывается при установке соединения
        /// </summary>
        public override Task OnConnected()
        {
            // Runs before the base handler so request data is read before the connection counts as
            // opened.
            ReadRequestForm();
            return base.OnConnected();
        }

        /// <summary>
        /// Запрос времени сервера в формате UTC
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        /// <returns>Текущее время сервера в формате UTC</returns>
        public string GetServerTime(string connectionId)
        {
            if (!IsCallerConnectionAllowed(connectionId))
                // Не найден, вовращаем null
                return null;

            // The callback runs on a pool thread, so an exception in it never reaches the caller.
            // UtcNow is read twice, so the pushed and returned times can differ slightly; both use
            // the invariant culture so the client can parse them the same way.
            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(connectionId).getCurrentServerTime(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            });

            return DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
        }

        internal override void SaveCustomCredintals(string connectionId, IWebHwUserInfo user)
        {
            HWUser hwUser = user as HWUser;
            // For a user that is not an HWUser, or has no Owner, this method stores nothing for
            // the connection, so the rights check that follows it fails for that connection.
            if (hwUser == null || hwUser.Owner == null)
            {
                return;
            }
            var hwUserSysUserGroupTreeNode = hwUser.Owner.ParentNode as SYSUserGroupTreeNode;
            if (hwUserSysUserGroupTreeNode != null)
            {
                var userGroup = hwUserSysUserGroupTreeNode.Info as HWUserGroup;
                if (userGroup != null)
                {
                    // AllowDevices on the passed user is extended in place, so calling this twice
                    // for the same user appends the partitions and output groups again.
                    user.AllowDevices.AddRange(Dc.GetManagmentPartitions(userGroup).Select(node => new Core.IndicatedItems.IndicatedItem(node.Guid)));  // Список охранных таблиц пользователя
                    user.AllowDevices.AddRange(Dc.GetManagmentOutGroups(userGroup).Select(node => new Core.IndicatedItems.IndicatedItem(node.Guid)));  // Список выходных групп пользователя
                }
            }
            // The stored list is allowed devices followed by access areas; duplicates are not
            // removed.
            List<Guid> connectionAllowedObjectGuids = user.AllowDevices.Select(item => item.Guid).ToList();
            connectionAllowedObjectGuids.AddRange(user.AccessAreasList.ToList());
            SignalRWindowsService.Common.CommonStorage.AddConIdAllowedObjectGuidsList(connectionId, connectionAllowedObjectGuids);
        }

        /// <summary>
        /// Запрос списка Guid'ов всех объектов (DeviceInfo.Info.Guid) - любых геокаротографируемых прибоов
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        /// <returns>Список Guid'ов объектов в формате DeviceInfo</returns>
        public List<DeviceInfo> GetAllGeoDevices(string connectionId)
        {
            if (!IsCallerConnectionAllowed(connectionId))
                // Не найден, вовращаем null
                return null;

            Guid[] geoDevices = Dc.GetAllGeoDevices().ToArray();

            // Формируем структуру информации для пользовательского интерфейса
            List<DeviceInfo> allGeoDeviceGuids = new List<DeviceInfo>();

            foreach (Guid geoDeviceGuid in geoDevices)
            {
                var baseInfo = Common.Utilities.CreateBaseInfos(Dc.GetNode(this, geoDeviceGuid));

                // Nodes for which no base info can be built are logged and left out instead of
                // failing the whole list.
                if (baseInfo == null)
                {
                    log.Error("baseInfo is null Utilities.CreateBaseInfos");
                    continue;
                }

                allGeoDeviceGuids.Add(new DeviceInfo { Info = baseInfo.Info, State = baseInfo.State });
            }

            // Фильтруем по объектам, доступным пользователю
            List<DeviceInfo> deviceInfoListFiltered = allGeoDeviceGuids.FindAll(di => SignalRWindowsService.Common.CommonStorage.IsObjectAloowed(connectionId, di.Info));

            // Отправляем сообщение
            if (deviceInfoListFiltered.Count > 0)
            {
                Task.Factory.StartNew(() =>
                {
                    this.Clients.Client(connectionId).getAllGeoDevicesInfos(deviceInfoListFiltered);
                });

                return deviceInfoListFiltered;
            }
            // Не отправляем сообщение
            return null;
        }

        /// <summary>
        /// Запрос списка геокаротографируемых объектов в заданном состоянии (GnssOn)
        /// </summary>
        /// <param name="gnssOnInfo">ID соединения (HubID) и запрошенное состояние GNSS</param>
        /// <returns>Список геокаротографируемых объектов</returns>
        public List<DeviceInfo> GetGeoDevices(GnssOnInfo gnssOnInfo)
        {
            // A null request is treated the same as a caller without rights and yields null.
            if (gnssOnInfo == null || !IsCallerConnectionAllowed(gnssOnInfo.ConnectionId))
                // Не найден, вовращаем null
                return null;

            Guid[] geoDevices = Dc.GetAllGeoDevices().ToArray();

            // Формируем структуру информации для пользовательского интерфейса
            List<DeviceInfo> allGeoDeviceGuids = new List<DeviceInfo>();

            // Devices with no geodata entry at all are skipped as well, whatever GnssOn state was
            // requested.
            List<Guid> guidsWithExistingGeodata = Engine.ApplicationManager.Instance.GetDataController().
                GetGeoFor(geoDevices).
                ToList().
                Where(b => b.GnssOn == gnssOnInfo.GnssOn).
                Select(b => b.NodeGuid).
                ToList();


            foreach (Guid geoDeviceGuid in geoDevices)
            {
                // пропускаем девайсы для которых GNSS состояние не совпадает с запрошенным
                if (!guidsWithExistingGeodata.Contains(geoDeviceGuid))
                    continue;

                var baseInfo = Common.Utilities.CreateBaseInfos(Dc.GetNode(this, geoDeviceGuid));

                if (baseInfo == null)
                {
                    log.Error("baseInfo is null Utilities.CreateBaseInfos");
                    continue;
                }

                allGeoDeviceGuids.Add(new DeviceInfo { Info = baseInfo.Info, State = baseInfo.State });
            }

            // Фильтруем выбранный по объектам, доступным пользователю
            List<DeviceInfo> deviceInfoListFiltered = allGeoDeviceGuids.FindAll(di => SignalRWindowsService.Common.CommonStorage.IsObjectAloowed(gnssOnInfo.ConnectionId, di.Info));

            // Отправляем сообщение
            if (deviceInfoListFiltered.Count > 0)
            {
                Task.Factory.StartNew(() =>
                {
                    this.Clients.Client(gnssOnInfo.ConnectionId).getGeoDevicesInfos(deviceInfoListFiltered);
                });

                return deviceInfoListFiltered;
            }
            // Не отправляем сообщение
            return null;
        }

        /// <summary>
        /// Запрос начальной информации списка геокаротографируемых объектов. Метод вызывается один раз до запроса информации по данному списку объектов
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        /// <returns>Список геоданных объектов</returns>
        public List<Geodata> GetInitialGeodataInfoItems(string connectionId)
        {
            if (!IsCallerConnectionAllowed(connectionId))
                // Не найден, вовращаем null
                return null;

            var geoDevices = (Dc.GetAllGeoDevices());
            var initialBaseGeodatas = Engine.ApplicationManager.Instance.GetDataController().GetGeoFor(geoDevices).ToList();
            var keys2Remove = new List<Guid>();
            // The initial geodata dictionary is keyed by node Guid, not by connection, so every
            // caller shares it. Keys whose node no longer has geodata are collected first and
            // removed afterwards, so the key set is not changed while it is being enumerated.
            foreach (Guid bgd in SignalRWindowsService.Common.CommonStorage.GetBaseGeodataInitialDictionaryKeys())
            {
                if (initialBaseGeodatas.All(bg => bg.NodeGuid != bgd))
                    keys2Remove.Add(bgd);
            }
            foreach (Guid key2Remove in keys2Remove)
            {
                SignalRWindowsService.Common.CommonStorage.RemoveBaseGeodataInitialDictionary(key2Remove);
            }
            foreach (var bg in initialBaseGeodatas)
            {
                // Only nodes missing from the dictionary are added; an existing entry keeps its
                // earlier value even when fresher geodata was just loaded.
                if (!SignalRWindowsService.Common.CommonStorage.GetBaseGeodataInitialDictionaryKeys().Contains(bg.NodeGuid))
                {
                    SignalRWindowsService.Common.CommonStorage.AddBaseGeodataInitialDictionary(bg.NodeGuid, bg);
                }
            }

            List<Geodata> geoDataInfoItems = SignalRWindowsService.Common.Utilities.TransformBaseGeodataToGeodata(initialBaseGeodatas).ToList();

            // Фильтруем выбранный по объектам, доступным пользователю
            List<Geodata> geoDataInfoItemsFiltered = geoDataInfoItems.FindAll(gd => SignalRWindowsService.Common.CommonStorage.IsObjectAloowed(connectionId, gd));

            // Отправляем сообщение
            if (geoDataInfoItemsFiltered.Count > 0)
            {
                Task.Factory.StartNew(() =>
                {
                    this.Clients.Client(connectionId).getGeoDataInitial(geoDataInfoItemsFiltered);
                });

                return geoDataInfoItemsFiltered;
            }
            // Не отправляем сообщение
            return null;
        }

        /// <summary>
        /// Запрос последних геоданных объекта
        /// </summary>
        /// <param name="geoDeviceLastGeodataInfo">ID соединения (HubID) и Guid объекта</param>
        /// <returns>Последние геоданные объекта</returns>
        public Geodata GetGeoDeviceLastGeodata(GeoDeviceLastGeodataInfo geoDeviceLastGeodataInfo)
        {
            if (!IsCallerConnectionAllowed(geoDeviceLastGeodataInfo.ConnectionId))
                // Не найден, вовращаем null
                return null;

            // The requested Guid is matched against the caller's allowed list, so a Guid outside
            // that list leads to an empty request and a null result with an error logged.
            var requestedGuids = SignalRWindowsService.Common.CommonStorage.GetAllowedObjectGuidsList(geoDeviceLastGeodataInfo.ConnectionId).
                Where(item => item == geoDeviceLastGeodataInfo.ObjectGuid);
            List<BaseGeodata> requestedBaseGeodatas = Engine.ApplicationManager.Instance.GetDataController().GetGeoFor(requestedGuids).ToList();
            List<Geodata> geoDataInfoItems = SignalRWindowsService.Common.Utilities.TransformBaseGeodataToGeodata(requestedBaseGeodatas).ToList();
            // If the Guid occurs more than once in the allowed list, only the first converted
            // geodata is returned and sent.
            var geoDataInfo = geoDataInfoItems.FirstOrDefault();

            if (geoDataInfo == null)
            {
                log.Error("geoDataInfo is null from Utilities.TransformBaseGeodataToGeodata");
                return null;
            }

            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(geoDeviceLastGeodataInfo.ConnectionId).getLastGeoDataInfo(geoDataInfo);
            });
            return geoDataInfo;
        }

        /// <summary>
        /// Запрос списка информации об охранной таблице ResourceManagerObjectList
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        /// <returns>Список информации об охранной таблице ResourceManagerObjectList</returns>
        public List<LogicalObjectInfo> GetPartitionGroupsInfos(string connectionId)
        {
            if (!IsCallerConnectionAllowed(connectionId))
                // Не найден, вовращаем null
                return null;
            
            List<CustomTreeNode> groups = new List<CustomTreeNode>();
            // Only the first system tree node is used; with no system node an empty list is still
            // sent and returned.
            var system = (Dc.GetSystemTreeNodes()?.FirstOrDefault());
            if (system != null)
            {
                groups.AddRange(Dc.GetGlobalPartitionGroups(system.Guid));
            }
            var objectInfoItems = Common.Utilities.CreateLogicalObjectInfos(groups);

            // Отправляем сообщение
            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(connectionId).getPartitionGroupsItems(objectInfoItems);
            });
            return objectInfoItems;
        }

        /// <summary>
        /// Запрос списка информации об охранной таблице ResourceManagerObject
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        /// <returns>Список информации об охранной таблице ResourceManagerObject</returns>
        public List<LogicalObjectInfo> GetPartitionsInfos(string connectionId)
        {
            if (!IsCallerConnectionAllowed(connectionId))
                // Не найден, вовращаем null
                return null;

            List<LogicalObjectInfo> objectInfoItems = Common.Utilities.CreateLogicalObjectInfos(Dc.GetManagmentPartitions().ToList());

            // Фильтруем выбранный по объектам, доступным пользователю
            List<LogicalObjectInfo> objectInfoItemsFiltered = objectInfoItems.FindAll(oii => SignalRWindowsService.Common.CommonStorage.IsObjectAloowed(connectionId, oii.Info));

            // Отправляем сообщение
            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(connectionId).getPartitionsItems(objectInfoItemsFiltered);
            });
            return objectInfoItemsFiltered;
        }

        /// <summary>
        /// Запрос списка информации об охранной таблице ResourceManagerObjectOutList
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        /// <returns>Список информации об охранной таблице ResourceManagerObjectOutList</returns>
        public List<LogicalObjectInfo> GetOutputGroupsInfos(string connectionId)
        {
            if (!IsCallerConnectionAllowed(connectionId))
                // Не найден, вовращаем null
                return null;

            List<CustomTreeNode> segmentTreeNodes = Dc.GetSegments(this).ToList();

            List<CustomTreeNode> groups = new List<CustomTreeNode>();
            foreach (CustomTreeNode segmentTreeNode in segmentTreeNodes)
            {
                List<CustomTreeNode> outputGroupTreeNodes = Dc.GetOutputGroups(segmentTreeNode.SegmentGuid).ToList();
                groups.AddRange(outputGroupTreeNodes);
            }
            var objectInfoItems = Common.Utilities.CreateLogicalObjectInfos(groups);

            // Фильтруем выбранный по объектам, доступным пользователю
            List<LogicalObjectInfo> objectInfoItemsFiltered = objectInfoItems.FindAll(oii => SignalRWindowsService.Common.CommonStorage.IsObjectAloowed(connectionId, oii.Info));

            // Отправляем сообщение
            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(connectionId).getOutputGroupsItems(objectInfoItemsFiltered);
            });
            return objectInfoItemsFiltered;
        }

        /// <summary>
        /// Запрос списка информации об охранной таблице ResourceManagerObjectExtinguisherZone
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        /// <returns>Список информации об охранной таблице ResourceManagerObjectExtinguisherZone</returns>
        public List<LogicalObjectInfo> GetFireAutomaticZonesInfos(string connectionId)
        {
            if (!IsCallerConnectionAllowed(connectionId))
                // Не найден, вовращаем null
                return null;

            List<CustomTreeNode> segmentTreeNodes = Dc.GetSegments(this).ToList();

            List<CustomTreeNode> groups = new List<CustomTreeNode>();
            foreach (CustomTreeNode segmentTreeNode in segmentTreeNodes)
            {
                List<CustomTreeNode> extinguisherZoneTreeNodes = Dc.GetExtinguisherZones(segmentTreeNode.SegmentGuid);
                groups.AddRange(extinguisherZoneTreeNodes);
            }

            var objectInfoItems = Common.Utilities.CreateLogicalObjectInfos(groups);

            // Отправляем сообщение
            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(connectionId).getFireAutomaticZonesItems(objectInfoItems);
            });
            return objectInfoItems;
        }

        /// <summary>
        /// Запрос списка информации об охранной таблице AccessArea
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        public List<AccessAreaInfo> GetAccessAreas(string connectionId)
        {
            if (!IsCallerConnectionAllowed(connectionId))
                // Не найден, вовращаем null
                return null;

            // Union drops entries equal to one already taken from the access areas. An entry is
            // kept only when its Info, cast to BaseGeoArea, passes the IsActive check, with false
            // as the fallback passed to Return.
            List<AccessAreaInfo> accessAreaInfos = Common.Utilities.CreateAccessAreaInfos(
                (Dc.GetAccessAreas(this).Union(Dc.GetGeoAreas(this)))
                .Where(zn => (zn.Info as BaseGeoArea).Return(zni => zni.IsActive(), false))
                .ToList());

            // Фильтруем выбранный по объектам, доступным пользователю
            List<AccessAreaInfo> accessAreaInfoItemsFiltered = accessAreaInfos.FindAll(aai => SignalRWindowsService.Common.CommonStorage.IsObjectAloowed(connectionId, aai.Info));

            // Отправляем сообщение
            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(connectionId).getAccessAreasItems(accessAreaInfoItemsFiltered);
            });
            return accessAreaInfoItemsFiltered;
        }

        /// <summary>
        /// Запрос списка информации об охранной таблице MapObject
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        public List<GeoObjectInfo> GetMapObjects(string connectionId)
        {
            if (!IsCallerConnectionAllowed(connectionId))
                // Не найден, вовращаем null
                return null;

            List<CustomTreeNode> mapObjectTreeNodes = Dc.GetMapObjects(this).ToList();

            List<GeoObjectInfo> geoObjects = Common.Utilities.CreateGeoObjectInfos(mapObjectTreeNodes);

            // Отправляем сообщение
            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(connectionId).getGeoObjectItems(geoObjects);
            });
            return geoObjects;
        }

        /// <summary>
        /// Запрос списка схем
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        public List<LightSchemaDtoInfo> GetAllSchemas(string connectionId)
        {
            if (!IsCallerConnectionAllowed(connectionId))
                // Не найден, вовращаем null
                return null;

            List<LightSchemaDto> schemasLight = Dc.GetAllLightSchemaDto().ToList();

            List<LightSchemaDtoInfo> schemaInfos = Common.Utilities.ConvertLightSchemaDtoToInfo(schemasLight);

            // Отправляем сообщение
            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(connectionId).getAllSchemas(schemaInfos);
            });
            return schemaInfos;
        }

        /// <summary>
        /// Запрос списка объектов со схемы
        /// </summary>
        /// <param name="request">ID соединения (HubID) и параметры схемы</param>
        public List<SchemaDeviceInfo> GetDevicesFromSchema(DevicesFromSchemaRequest request)
        {
            if (!IsCallerConnectionAllowed(request.ConnectionId))
                // Не найден, вовращаем null
                return null;

            List<SchemaDeviceInfo> infos = Common.Utilities.CreateSchemaDeviceInfos(
                    Dc.GetSchemaDevices(request.SchemaId, request.OnlyLocation));

            // Фильтруем выбранный по объектам, доступным пользователю
            List<SchemaDeviceInfo> filteredInfos = infos.FindAll(inf => SignalRWindowsService.Common.CommonStorage.IsObjectAloowed(request.ConnectionId, inf));

            // Отправляем сообщение
            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(request.ConnectionId).getSchemaDevices(filteredInfos);
            });
            return filteredInfos;
        }

        /// <summary>
        /// Запрос списка связей со схем
        /// </summary>
        /// <param name="request">ID соединения (HubID) и параметры схемы</param>
        public ViewerSchemaGeoLinksInfo GetGeoLinksFromSchema(DevicesFromSchemaRequest request)
        {
            if (!IsCallerConnectionAllowed(request.ConnectionId))
                return null;

            var links = Dc.GetGeoLinksFromSchema(request.SchemaId);

            ViewerSchemaGeoLinksInfo linkInfos = Common.Utilities.CreateSchemaGeoLinkInfos(links);

            // Отправляем сообщение
            Task.Factory.StartNew(() =>
            {
                this.Clients.Client(request.ConnectionId).getGeoLinksOfSchema(linkInfos);
            });
            return linkInfos;
        }

        /// <summary>
        /// Loads up to maxEventsRequest events with no node filter and no throttle check.
        /// </summary>
        private EventInfosPack GetAllEvents(string connectionId)
        {
            EventInfosPack eventsPack = new EventInfosPack { Events = new List<EventInfo>(), EventsCount = 0 };

            var events = Engine.ApplicationManager.Instance.GetEventsLoader().GetEvents(null, null, null, null, null, maxEventsRequest).
                Select(EventPanel.EventsPanel.EventInfoBy).
                Where(info => (info != null))
                .ToList();


            eventsPack.ErrorCode = GetEventsErrorCodes.None;
            eventsPack.ErrorDescription = "Ok";
            eventsPack.Events.AddRange(events);
            eventsPack.EventsCount = events.Count;
            return eventsPack;
        }

        /// <summary>
        /// Запрос последних событий в системе, не более 2048
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        public EventInfosPack GetEvents(string connectionId)
        {
            EventInfosPack eventsPack = new EventInfosPack { Events = new List<EventInfo>(), EventsCount = 0 };

            // Контроль DDoS - проверка интервала между запросами
            TimeSpan remainingTimeout = SignalRWindowsService.Common.CommonStorage.GetLastRequestTime(connectionId) + TimeSpan.FromSeconds(minEventsRequestDelaySec) - DateTime.Now;
            if(remainingTimeout > TimeSpan.Zero)
            {
                eventsPack.ErrorCode = GetEventsErrorCodes.DdosProtection;
                eventsPack.ErrorDescription = string.Format("DDoS protection. Ask again in {0:F1} sec.", remainingTimeout.TotalSeconds);
                return eventsPack;
            }

            if (IsCallerConnectionAllowed(connectionId))
            {
                // Фильтруем по объектам, доступным пользователю
                List<Guid> allowedGuids = SignalRWindowsService.Common.CommonStorage.GetAllowedObjectGuidsList(connectionId);

                // Events are filtered by node DatabaseID, so only allowed Guids that resolve to
                // nodes contribute an index.
                int[] nodeIndexs = Dc.GetNodes(this, allowedGuids).Select(node => node.DatabaseID).ToArray();
                // Необходимо в функцию передавать список int[] nodeIndexs - ID в БД
                var events = Engine.ApplicationManager.Instance.GetEventsLoader().
                    GetEvents(null, null, nodeIndexs, null, null, maxEventsRequest).
                    Select(EventPanel.EventsPanel.EventInfoBy).
                    Where(info => (info != null))
                    .ToList();

                //Запоминаем время обращения к серверу
                SignalRWindowsService.Common.CommonStorage.AddLastRequestTime(connectionId, DateTime.Now);

                if (!events.Any())
                {
                    eventsPack.ErrorCode = GetEventsErrorCodes.NoEvents;
                    eventsPack.ErrorDescription = "No events";
                    return eventsPack;
                }

                eventsPack.ErrorCode = GetEventsErrorCodes.None;
                eventsPack.ErrorDescription = "Ok";
                eventsPack.Events.AddRange(events);
                eventsPack.EventsCount = events.Count;
                return eventsPack;
            }

            eventsPack.ErrorCode = GetEventsErrorCodes.NoRights;
            eventsPack.ErrorDescription = "No rights";
            return eventsPack;
        }

        /// <summary>
        /// Запрос последних событий в системе, не более 2048
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        public EventInfosPack GetEventsFromDateTime(string connectionId, DateTime from)
        {
            EventInfosPack eventsPack = new EventInfosPack { Events = new List<EventInfo>(), EventsCount = 0 };

            // Контроль DDoS - проверка интервала между запросами
            TimeSpan remainingTimeout = SignalRWindowsService.Common.CommonStorage.GetLastRequestTime(connectionId) + TimeSpan.FromSeconds(minEventsRequestDelaySec) - DateTime.Now;
            if (remainingTimeout > TimeSpan.Zero)
            {
                eventsPack.ErrorCode = GetEventsErrorCodes.DdosProtection;
                eventsPack.ErrorDescription = string.Format("DDoS protection. Ask again in {0:F1} sec.", remainingTimeout.TotalSeconds);
                return eventsPack;
            }

            if (IsCallerConnectionAllowed(connectionId))
            {
                var eventsLoader = Engine.ApplicationManager.Instance.GetEventsLoader();
                // Фильтруем по объектам, доступным пользователю
                List<Guid> allowedGuids = SignalRWindowsService.Common.CommonStorage.GetAllowedObjectGuidsList(connectionId);

                int[] nodeIndexs = Dc.GetNodes(this, allowedGuids).Select(node => node.DatabaseID).ToArray();

                // В БД мы не можем получить события ранее, чем на 10 дней назад от сегодняшнего числа. Это необходимо проверить.
                var now = DateTime.Now;
                var minDateTimeDefault = now.AddDays(-10);
                // Example: a request for 30 days back is moved to now minus 10 days, so events
                // older than that are never asked for.
                if (from < minDateTimeDefault)
                    from = minDateTimeDefault;
                
                // Необходимо в функцию передавать список int[] nodeIndexs - ID в БД
                var events = eventsLoader.GetEvents(from, nodeIndexs: nodeIndexs).
                    Select(EventPanel.EventsPanel.EventInfoBy).
                    Where(info => (info != null))
                    .ToList();

                //Запоминаем время обращения к серверу
                SignalRWindowsService.Common.CommonStorage.AddLastRequestTime(connectionId, DateTime.Now);
                if (!events.Any())
                {
                    eventsPack.ErrorCode = GetEventsErrorCodes.NoEvents;
                    eventsPack.ErrorDescription = "No events";
                    return eventsPack;
                }
                
                // On TooMuchRequested the first maxEventsRequest events are still returned,
                // together with the full count.
                eventsPack.Events.AddRange(events.Take(maxEventsRequest));
                //EventsCount должно быть исходное количество событий для возможности определить TooMuchRequested
                eventsPack.EventsCount = events.Count;
                if (eventsPack.EventsCount > maxEventsRequest)
                {
                    eventsPack.ErrorCode = GetEventsErrorCodes.TooMuchRequested;
                    eventsPack.ErrorDescription = string.Format("Too much events requested (max {0:D})", maxEventsRequest);
                }
                else
                {
                    eventsPack.ErrorCode = GetEventsErrorCodes.None;
                    eventsPack.ErrorDescription = "Ok";
                }

                return eventsPack;
            }

            eventsPack.ErrorCode = GetEventsErrorCodes.NoRights;
            eventsPack.ErrorDescription = "No rights";
            return eventsPack;
        }

        /// <summary>
        /// Запрос событий в системе, начиная с заданного индекса
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        public EventInfosPack GetEventsFromIndex(string connectionId, long eventIndex)
        {
            EventInfosPack eventsPack = new EventInfosPack { Events = new List<EventInfo>(), EventsCount = 0 };

            // Контроль DDoS - проверка интервала между запросами
            TimeSpan remainingTimeout = SignalRWindowsService.Common.CommonStorage.GetLastRequestTime(connectionId) + TimeSpan.FromSeconds(minEventsRequestDelaySec) - DateTime.Now;
            if (remainingTimeout > TimeSpan.Zero)
            {
                eventsPack.ErrorCode = GetEventsErrorCodes.DdosProtection;
                eventsPack.ErrorDescription = string.Format("DDoS protection. Ask again in {0:F1} sec.", remainingTimeout.TotalSeconds);
                return eventsPack;
            }

            if (IsCallerConnectionAllowed(connectionId))
            {
                var eventsLoader = Engine.ApplicationManager.Instance.GetEventsLoader();
                // Фильтруем по объектам, доступным пользователю
                List<Guid> allowedGuids = SignalRWindowsService.Common.CommonStorage.GetAllowedObjectGuidsList(connectionId);

                int[] nodeIndexs = Dc.GetNodes(this, allowedGuids).Select(node => node.DatabaseID).ToArray();

                // This call passes an empty Guid list, while the public GetLastEventIndex passes
                // the caller's allowed Guids, so the two can report different last indexes.
                long lastEventIdx = eventsLoader.GetLastEventIndex(new List<Guid>());

                // A negative last index means the loader has no events at all.
                if (lastEventIdx < 0)
                {
                    eventsPack.ErrorCode = GetEventsErrorCodes.NoEvents;
                    eventsPack.ErrorDescription = "No events";
                    return eventsPack;
                }

                // An eventIndex equal to the last index counts as nothing new, so the client is
                // expected to pass the last index it already holds.
                if (lastEventIdx <= eventIndex)
                {
                    eventsPack.ErrorCode = GetEventsErrorCodes.NoEvents;
                    eventsPack.ErrorDescription = "No events";
                    return eventsPack;
                }

                // Слишком много запросошено по индексам
                long difEventsIdx = lastEventIdx - eventIndex;
                // Throttling on the index gap allows 300 indexes of slack over maxEventsRequest,
                // so the cut-off is 2348. Example: eventIndex 1000 and last index 3400 give a gap
                // of 2400, which is over 2348, so no events are loaded and EventsCount carries the
                // gap of 2400 rather than a real event count.
                if (difEventsIdx > (maxEventsRequest + 300))
                {
                    eventsPack.ErrorCode = GetEventsErrorCodes.TooMuchRequested;
                    eventsPack.ErrorDescription = string.Format("Too much events requested (max {0:D})", maxEventsRequest);
                    eventsPack.EventsCount = difEventsIdx;
                    return eventsPack;
                }

                // Необходимо в функцию передавать список int[] nodeIndexs - ID в БД
                var events = eventsLoader.GetEvents(limit: maxEventsRequest + 500, index: eventIndex, nodeIndexs: nodeIndexs).
                    Select(EventPanel.EventsPanel.EventInfoBy).
                    Where(info => (info != null))
                    .ToList();

                //Запоминаем время обращения к серверу
                SignalRWindowsService.Common.CommonStorage.AddLastRequestTime(connectionId, DateTime.Now);

                if (!events.Any())
                {
                    eventsPack.ErrorCode = GetEventsErrorCodes.NoEvents;
                    eventsPack.ErrorDescription = "No events";
                    return eventsPack;
                }

                eventsPack.ErrorCode = GetEventsErrorCodes.None;
                eventsPack.ErrorDescription = "Ok";
                eventsPack.Events.AddRange(events);
                eventsPack.EventsCount = events.Count;
                return eventsPack;
            }

            eventsPack.ErrorCode = GetEventsErrorCodes.NoRights;
            eventsPack.ErrorDescription = "No rights";
            return eventsPack;
        }

        /// <summary>
        /// Запрос последнего индекса события в системе
        /// </summary>
        /// <param name="connectionId">ID соединения (HubID)</param>
        public long GetLastEventIndex(string connectionId)
        {
            if (IsCallerConnectionAllowed(connectionId))
            {
                var eventsLoader = Engine.ApplicationManager.Instance.GetEventsLoader();
                // Фильтруем по объектам, доступным пользователю
                List<Guid> allowedGuids = SignalRWindowsService.Common.CommonStorage.GetAllowedObjectGuidsList(connectionId);
                return eventsLoader.GetLastEventIndex(allowedGuids);
            }

            // The value -1 signals no rights, the same value the loader uses when it has no
            // events.
            return -1;
        }

        /// <summary>
        /// Проверяет, что ID соединения принадлежит вызывающему клиенту и для него сохранены права
        /// </summary>
        private bool IsCallerConnectionAllowed(string connectionId)
        {
            // When there is no hub Context, the match against the caller's own connection id is
            // skipped and only the stored-rights lookup decides. The match is ordinal, so the id
            // must be passed exactly as SignalR issued it.
            if (Context != null && !string.Equals(connectionId, Context.ConnectionId, StringComparison.Ordinal))
                return false;

            // A connection passes only after SaveCustomCredintals or another path has stored an
            // allowed list for it. Every public method here relies on this check before touching
            // per-connection data.
            return SignalRWindowsService.Common.CommonStorage.GetConIdAllowedObjectGuidsListKeys().Contains(connectionId);
        }
    }
}
