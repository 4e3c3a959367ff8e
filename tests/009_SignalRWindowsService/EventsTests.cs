/*
 * Queries the event methods of GeoDataHub over the shared model events, checking which indexes
 * come back and which GetEventsErrorCodes are set. Each test signs in its own connection, because
 * a second events request made soon after another on the same connection is refused. One test adds
 * extra events to the model and removes them again in finally.
 */
using System;
using System.Linq;
using Engine;
using Telvanor.StreletzIntegral.Api.Types;
using Xunit;
using static Tests.SignalRWindowsServiceTests.HubHost;

namespace Tests.SignalRWindowsServiceTests
{
    /// <summary>
    /// Запросы событий GeoDataHub (модель EngineModel.xml: события 3001-3007, 3006 - объекта, недоступного оператору).
    /// </summary>
    public class EventsTests
    {
        /// <summary>
        /// Indexes in the order the hub sent them, so the asserts also check ordering.
        /// </summary>
        private static long[] Indexes(EventInfosPack pack) => pack.Events.Select(e => e.Index).ToArray();

        [Fact]
        public void GetEvents_ReturnsLatestEventsOfAllowedObjects()
        {
            var id = SignIn();

            var pack = Call(id, hub => hub.GetEvents(id));

            Assert.Equal(GetEventsErrorCodes.None, pack.ErrorCode);
            // The six allowed events come back in ascending index order.
            Assert.Equal(new long[] { 3001, 3002, 3003, 3004, 3005, 3007 }, Indexes(pack));
            Assert.Equal(6, pack.EventsCount);
            Assert.Equal(3007, Call(id, hub => hub.GetLastEventIndex(id)));
        }

        [Fact]
        public void EventsRequest_SoonAfterAnother_IsRefusedByDdosProtection()
        {
            var id = SignIn();
            // The first request on this connection; both requests after it come too soon and are
            // refused.
            Call(id, hub => hub.GetEvents(id));

            var fromDate = Call(id, hub => hub.GetEventsFromDateTime(id, DateTime.Now.AddDays(-1)));
            var fromIndex = Call(id, hub => hub.GetEventsFromIndex(id, 3003));

            Assert.Equal(GetEventsErrorCodes.DdosProtection, fromDate.ErrorCode);
            Assert.Equal(GetEventsErrorCodes.DdosProtection, fromIndex.ErrorCode);
            // A refused pack still carries an Events list, empty rather than null.
            Assert.Empty(fromIndex.Events);
        }

        [Fact]
        public void GetEventsFromDateTime_EarlierThanTenDaysAgo_StartsTenDaysAgo()
        {
            var id = SignIn();

            // Thirty days back is moved to ten days back, so 3001, which GetEvents does return, is
            // left out.
            var pack = Call(id, hub => hub.GetEventsFromDateTime(id, DateTime.Now.AddDays(-30)));

            Assert.Equal(GetEventsErrorCodes.None, pack.ErrorCode);
            Assert.Equal(new long[] { 3002, 3003, 3004, 3005, 3007 }, Indexes(pack));
        }

        [Fact]
        public void GetEventsFromDateTime_MoreThanMaximum_AnswersTooMuchRequestedWithFirstEvents()
        {
            var id = SignIn();
            var events = ApplicationManager.Instance.Model.Events;
            var last = events.Single(e => e.Index == 3007);
            // 2049 extra events, indexes 4001 to 6049, copy the time and node of 3007, so they are
            // allowed and fall within the last day.
            var added = Enumerable.Range(1, 2049).Select(i => new EngineEvent { Index = 4000 + i, Time = last.Time, NodeGuid = last.NodeGuid, NodeIndex = last.NodeIndex }).ToList();
            events.AddRange(added);
            try
            {
                var pack = Call(id, hub => hub.GetEventsFromDateTime(id, DateTime.Now.AddDays(-1)));

                Assert.Equal(GetEventsErrorCodes.TooMuchRequested, pack.ErrorCode);
                // 3005, 3007 and the 2049 added events give 2051 in total, but only the first 2048
                // are returned.
                Assert.Equal(2051, pack.EventsCount);
                Assert.Equal(new long[] { 3005, 3007, 4001 }, Indexes(pack).Take(3));
                Assert.Equal(2048, pack.Events.Count);
            }
            finally
            {
                // The model is shared, so the added events are removed even when an assert fails.
                events.RemoveAll(added.Contains);
            }
        }

        [Fact]
        public void GetEventsFromIndex_ReturnsLaterEventsOrTooMuchRequested()
        {
            var id = SignIn();
            var tooMuch = Call(id, hub => hub.GetEventsFromIndex(id, 0));
            var pack = Call(id, hub => hub.GetEventsFromIndex(id, 3003));

            Assert.Equal(GetEventsErrorCodes.TooMuchRequested, tooMuch.ErrorCode);
            Assert.Equal(3007, tooMuch.EventsCount);
            Assert.Equal(GetEventsErrorCodes.None, pack.ErrorCode);
            // Only events with an index above 3003 come back, and 3006 is still left out.
            Assert.Equal(new long[] { 3004, 3005, 3007 }, Indexes(pack));
        }

        [Fact]
        public void EventsRequest_WithoutEvents_AnswersNoEvents()
        {
            // The mechanic has no events at all, and nothing follows 3007 for the operator; both
            // cases answer NoEvents.
            var mechanic = SignIn("mechanic", "mechanic1");
            var id = SignIn();

            Assert.Equal(GetEventsErrorCodes.NoEvents, Call(mechanic, hub => hub.GetEvents(mechanic)).ErrorCode);
            Assert.Equal(GetEventsErrorCodes.NoEvents, Call(id, hub => hub.GetEventsFromIndex(id, 3007)).ErrorCode);
        }
    }
}
