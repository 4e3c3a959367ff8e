/*
 * Tests QuickLonDeviceOnlineCachedChecker over an in-memory adapter. The checker reads a
 * controller type from AbsoluteMemory, then the node's record in ConfigMemory, where 0x80 at the
 * start of a record marks that node offline and 0x7F does not. Positive answers are cached per
 * address and per neuron id. A failed read starts a silence period kept in the private ksgOffline
 * field, during which nodes report offline without reading. Tests reach private state by
 * reflection to expire the cache or end the silence without waiting.
 */
using System;
using System.Reflection;
using System.Threading;
using BaseAdapter;
using BaseAdapter.Exceptions;
using BaseLonPackets;
using Core;
using Xunit;

namespace Tests.BaseLonPacketsTests
{
    public class OnlineCheckerTests
    {
        private const byte ProKsg = 0x01;
        private const byte RropKsg = 0x02;

        /// <summary>
        /// Memory holds 32 zeroed records of recordSize bytes, so every node starts online.
        /// </summary>
        private static MemoryAdapter Ksg(byte type, int recordSize) =>
            new MemoryAdapter { AbsoluteMemory = new[] { type }, ConfigMemory = new byte[recordSize * 32] };

        private static Addres At(byte node, byte[] nid = null) => new Addres(1, 5, node, nid);

        /// <summary>
        /// Writes a private instance field by name; the tests use it to set or clear ksgOffline.
        /// </summary>
        private static void SetPrivate(QuickLonDeviceOnlineCachedChecker checker, string field, object value) =>
            typeof(QuickLonDeviceOnlineCachedChecker).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(checker, value);

        [Fact]
        public void IsOnline_ReadsNodeRecordOfSegmentController()
        {
            var adapter = Ksg(ProKsg, 8);
            // Record 11 starts at 8 * 11 = 88 and is marked offline; record 12 gets 0x7F, which
            // lacks the 0x80 bit.
            adapter.ConfigMemory[8 * 11] = 0x80;
            adapter.ConfigMemory[8 * 12] = 0x7F;
            var checker = new QuickLonDeviceOnlineCachedChecker(adapter);
            Assert.True(checker.IsOnline(At(10)));
            Assert.False(checker.IsOnline(At(11)));
            Assert.True(checker.IsOnline(At(12)));
        }

        [Fact]
        public void IsOnline_RropControllerUsesFiveByteRecords()
        {
            // With the RROP type, node 3's record starts at 5 * 3 = 15.
            var adapter = Ksg(RropKsg, 5);
            adapter.ConfigMemory[5 * 3] = 0x80;
            var checker = new QuickLonDeviceOnlineCachedChecker(adapter);
            Assert.False(checker.IsOnline(At(3)));
            Assert.True(checker.IsOnline(At(4)));
        }

        [Fact]
        public void IsOnline_UnknownControllerTypeDisablesChecks()
        {
            // 0x1F is neither known type, so the offline mark at record 11 is ignored and the node
            // reads online.
            var adapter = Ksg(0x1F, 8);
            adapter.ConfigMemory[8 * 11] = 0x80;
            Assert.True(new QuickLonDeviceOnlineCachedChecker(adapter).IsOnline(At(11)));
        }

        [Fact]
        public void IsOnline_CachesPositiveAnswersUntilTheyExpire()
        {
            var adapter = Ksg(ProKsg, 8);
            var checker = new QuickLonDeviceOnlineCachedChecker(adapter);
            Assert.True(checker.IsOnline(At(10)));
            // The record changes after a positive answer, but the cached answer is still returned.
            adapter.ConfigMemory[8 * 10] = 0x80;
            Assert.True(checker.IsOnline(At(10)));

            var cache = typeof(QuickLonDeviceOnlineCachedChecker).GetField("onlineDevices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(checker);
            // TimeToLive on the private cache is set to 1 and the sleep outlasts it, so the next
            // call reads memory again.
            cache.GetType().GetProperty("TimeToLive").SetValue(cache, 1);
            Thread.Sleep(20);
            Assert.False(checker.IsOnline(At(10)));
            // The negative answer was not cached, so clearing the mark gives online at once.
            adapter.ConfigMemory[8 * 10] = 0;
            Assert.True(checker.IsOnline(At(10)));
        }

        [Fact]
        public void IsOnline_NidSeenAtNodeZeroCountsOnlineAtAnyNode()
        {
            var adapter = Ksg(ProKsg, 8);
            adapter.ConfigMemory[8 * 20] = 0x80;
            var checker = new QuickLonDeviceOnlineCachedChecker(adapter);
            // The neuron id found online at node 0 is cached. The same id at node 20 therefore
            // stays online, while another id at node 20 gets false from the record.
            Assert.True(checker.IsOnline(At(0, new byte[] { 1, 2, 3, 4, 5, 6 })));
            Assert.True(checker.IsOnline(At(20, new byte[] { 1, 2, 3, 4, 5, 6 })));
            Assert.False(checker.IsOnline(At(20, new byte[] { 1, 2, 3, 4, 5, 7 })));
        }

        [Fact]
        public void IsOnline_FailedReadStartsSilencePeriod()
        {
            var adapter = Ksg(ProKsg, 8);
            var checker = new QuickLonDeviceOnlineCachedChecker(adapter);
            Assert.True(checker.IsOnline(At(1)));
            var memory = adapter.ConfigMemory;
            // A buffer ending three bytes into record 10 is too short for its read, so the next
            // call throws.
            adapter.ConfigMemory = new byte[8 * 10 + 3];
            Assert.Throws<ReadAdapterException>(() => checker.IsOnline(At(10)));

            adapter.ConfigMemory = memory;
            // With memory restored, node 10, and even node 1 that was cached online, report
            // offline during the silence period.
            Assert.False(checker.IsOnline(At(10)));
            Assert.False(checker.IsOnline(At(1)));

            // A ksgOffline time 16 seconds in the past ends the silence, so both nodes read online
            // again.
            SetPrivate(checker, "ksgOffline", (DateTime?)DateTime.Now.AddSeconds(-16));
            Assert.True(checker.IsOnline(At(10)));
            Assert.True(checker.IsOnline(At(1)));
        }

        [Fact]
        public void IsOnline_FailedControllerTypeReadIsRetried()
        {
            var adapter = Ksg(ProKsg, 8);
            adapter.ConfigMemory[8 * 10] = 0x80;
            // ThrowingOnce fails the first read, which is the controller type read, so the first
            // call throws.
            var checker = new QuickLonDeviceOnlineCachedChecker(new ThrowingOnce(adapter));
            Assert.Throws<ReadAdapterException>(() => checker.IsOnline(At(10)));
            // Clearing ksgOffline skips the silence. The type is read again and was not kept from
            // the failed attempt, so record 10's mark gives false.
            SetPrivate(checker, "ksgOffline", null);
            Assert.False(checker.IsOnline(At(10)));
        }

        [Fact]
        public void IsOnline_NoControllerTypeReplyStartsSilenceAndIsRetried()
        {
            var adapter = Ksg(ProKsg, 8);
            adapter.ConfigMemory[8 * 11] = 0x80;
            var type = adapter.AbsoluteMemory;
            // A null reply to the type read counts as a failed read.
            adapter.AbsoluteMemory = null;
            var checker = new QuickLonDeviceOnlineCachedChecker(adapter);
            Assert.Throws<ReadAdapterException>(() => checker.IsOnline(At(11)));
            // The failure started silence, so node 1 reports offline without a read.
            Assert.False(checker.IsOnline(At(1)));

            // An empty reply also fails the type read.
            adapter.AbsoluteMemory = new byte[0];
            SetPrivate(checker, "ksgOffline", null);
            Assert.Throws<ReadAdapterException>(() => checker.IsOnline(At(11)));

            adapter.AbsoluteMemory = type;
            SetPrivate(checker, "ksgOffline", null);
            // With the type back, node 11's record is read and its mark gives false.
            Assert.False(checker.IsOnline(At(11)));
        }

        /// <summary>
        /// Adapter wrapper that throws ReadAdapterException on its first Read and passes every
        /// later call to the wrapped adapter.
        /// </summary>
        private class ThrowingOnce : IAdapter
        {
            private readonly IAdapter inner;
            private bool thrown;

            public ThrowingOnce(IAdapter inner) => this.inner = inner;

            public AdapterReply Read(IAddres address, int size, int offset, AdapterMemoryOperations operation)
            {
                if (!thrown)
                {
                    thrown = true;
                    throw new ReadAdapterException();
                }

                return inner.Read(address, size, offset, operation);
            }
        }
    }
}
