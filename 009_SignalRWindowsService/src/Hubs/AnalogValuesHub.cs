/*
 * A SignalR hub that serves sensor analog readings to authenticated connections, filtered per
 * connection. BaseHub authentication stores the connection's allowed event list in CommonStorage,
 * and SaveCustomCredintals adds the user's allowed device Guids. MonitoringFor and
 * GetIntialAnalogValues then read that stored state so they return only the readings the caller
 * may see. GetServerTime and GetIntialAnalogValues answer only connections found among the keys of
 * the allowed-events list, which AuthenticateAndGetClientData fills on success. Otherwise they
 * return null, and when they do answer they also push the same result to the caller through a
 * client callback.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Expressions;

using log4net;

using Core;
using Core.Managment;
using Engine;

using Microsoft.AspNet.SignalR;

using SignalRWindowsService.Common;
using SignalRWindowsService.AnalogValues;
using Telvanor.StreletzIntegral.Api.Types;

namespace SignalRWindowsService.Hubs
{
    public class AnalogValuesHub : BaseHub
    {
        /// <summary>
        /// Broadcasts to every connected client, not only the caller.
        /// </summary>
        public void Heartbeat()
        {
            Clients.All.heartbeat();
        }

        /// <summary>
        /// Keeps only readings whose SensorGuid is in the caller's stored Guid list and projects
        /// each into an anonymous object, so only the listed fields are serialized. The
        /// Where/Select query is deferred and is enumerated when SignalR serializes the return
        /// value.
        /// </summary>
        public object MonitoringFor()
        {
            var allowedGuids = CommonStorage.GetAllowedObjectGuidsList(Context.ConnectionId);
            var analogValuesModels = AnalogValuesEngine.AnalogValuesDataArr.Where(avd => allowedGuids.Contains(avd.SensorGuid)).Select(avd =>
            new
            {
                avd.Segment,
                avd.Device,
                avd.Sensor,
                avd.SensorIcon,
                avd.SensorType,
                avd.Partition,
                avd.Parent,
                avd.Actuality,
                avd.OP,
                avd.RP,
                avd.Fault,
                avd.DV,
                avd.Temp,
                avd.TypeAnalog1,
                avd.Analog1,
                avd.TypeAnalog2,
                avd.Analog2,
                avd.TypeAnalog3,
                avd.Analog3,
                avd.TypeAnalog4,
                avd.Analog4,
                avd.TimePoint
            });

            return analogValuesModels;
        }

        public override Task OnConnected()
        {
            return base.OnConnected();
        }
        public string GetServerTime(string connectionId)
        {
            // The argument is discarded and replaced by the caller's own connection id, so a
            // client cannot ask on behalf of another connection.
            connectionId = Context.ConnectionId;
            var allowedConnectionIds = CommonStorage.GetConIdAllowedEventsListKeys();

            if (allowedConnectionIds.Contains(connectionId))
            {
                // The time goes out twice, through getCurrentServerTime on a background task and
                // as the return value. The two UtcNow reads can differ slightly.
                Task.Factory.StartNew(() => Clients.Client(connectionId).getCurrentServerTime(DateTime.UtcNow.ToString()));
                return DateTime.UtcNow.ToString();
                
            }
            else
            {
                return null;
                
            }
        }
        /// <summary>
        /// Called from BaseHub only after a successful login; stores the Guids of the user's
        /// AllowDevices for this connection. A null user stores nothing.
        /// </summary>
        internal override void SaveCustomCredintals(string connectionId, IWebHwUserInfo user)
        {
            if (user != null)
                CommonStorage.AddConIdAllowedObjectGuidsList(connectionId, user.AllowDevices.Select(item => item.Guid).ToList());
        }
        public List<AnalogValuesObject> GetIntialAnalogValues(string connectionId)
        {
            // Same rule as GetServerTime: the caller's own id replaces the argument before the
            // allowed-connection check.
            connectionId = Context.ConnectionId;
            var allowedConnectionIds = CommonStorage.GetConIdAllowedEventsListKeys();

            if (allowedConnectionIds.Contains(connectionId))
            {
                // Loads states through LoadStates with a null argument and converts them, then
                // keeps only those IsObjectAloowed accepts for this connection's AvInfo.
                var allAnalogValuesModels = Utilities.ConvertAnalogValuesDataToAnalogValuesBaseModel(AnalogValuesEngine.LoadStates(null));
                var allowedAnalogValuesModels = allAnalogValuesModels.FindAll(av => CommonStorage.IsObjectAloowed(connectionId, av.AvInfo));
                // The filtered list is both pushed through getIntialAnalogValueModels and
                // returned.
                Task.Factory.StartNew(() => Clients.Client(connectionId).getIntialAnalogValueModels(allowedAnalogValuesModels));
                return allowedAnalogValuesModels;

            }

            return null;

        }

    }
}
