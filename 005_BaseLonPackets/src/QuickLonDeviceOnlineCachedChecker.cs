/*
 * Decides whether a device is online from its record in the memory of node 1 on the same segment,
 * so one adapter read answers for each device. The first check learns the record size from a
 * one-byte type read; for an unrecognized type, checking is disabled and every answer becomes
 * true. Positive answers are cached in a timed dictionary. Nids seen at node address 0 go into a
 * second dictionary with five times the time to live, and they make matching addresses count as
 * online. A failed read starts a 15-second silence, during which uncached devices read as offline
 * without touching the adapter.
 */
namespace BaseLonPackets
{
    using BaseAdapter.Exceptions;
    using Core;
    using Core.DeviceTypes;
    using Core.Exceptions;
    using Core.tree;
    using log4net;
    using System;
    using System.Linq;
    using Core.SApi.Collections;
    using Core.Utils;

    public class QuickLonDeviceOnlineCachedChecker
    {
        /// <summary>
        /// Length in seconds of the silence after a read failure; IsOnline clears ksgOffline on the
        /// first call after it has passed.
        /// </summary>
        private static int SilencePeriod => 15;

        private static readonly ILog log = LogManager.GetLogger(typeof(QuickLonDeviceOnlineCachedChecker));

        private readonly IAdapter adapter;

        /// <summary>
        /// Keyed by domain, segment and node; the value is the address's Nid, or null when it had
        /// none.
        /// </summary>
        private readonly TimedConcurrentDictionary<AddressDto, NidDto> onlineDevices = new TimedConcurrentDictionary<AddressDto, NidDto> { TimeToLive = 1000 * 60 };
        private readonly TimedConcurrentDictionary<NidDto, NidDto> configuringDevices = new TimedConcurrentDictionary<NidDto, NidDto> { TimeToLive = 1000 * 60 * 5 };
        /// <summary>
        /// initialized turns true only after a type byte was read; disabled is set by Initialize or
        /// by Disable.
        /// </summary>
        private volatile bool initialized;
        private volatile bool disabled;
        private int recordSize;
        /// <summary>
        /// Time of the last read failure; null means reads are allowed.
        /// </summary>
        private DateTime? ksgOffline;
        /// <summary>
        /// Guards the check-and-clear and the setting of ksgOffline across threads.
        /// </summary>
        private readonly object ksgOfflineLock = new object();

        /// <exception cref="ArgumentNullException"><paramref name="lonAdapter"/> is null.</exception>
        public QuickLonDeviceOnlineCachedChecker(IAdapter lonAdapter)
        {
            this.adapter = lonAdapter ?? throw new ArgumentNullException(nameof(lonAdapter));
        }

        /// <exception cref="ArgumentNullException"><paramref name="address"/> is null.</exception>
        /// <exception cref="ReadAdapterException">Ошибка чтения из адаптера.</exception>
        public bool IsOnline(IAddres address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (disabled)
            {
                return true;
            }

            // A failure at time T keeps ksgOffline set until the first call more than 15 s after
            // T, and that call clears it here.
            lock (ksgOfflineLock)
            {
                if (ksgOffline.HasValue && DateTime.Now - ksgOffline.Value > TimeSpan.FromSeconds(SilencePeriod))
                {
                    ksgOffline = null;
                    log.DebugFormat("Возобновление проверок устройств.");
                }
            }

            // Node 1 is where the records are read from, so it counts as online exactly when no
            // silence is active, and no read is made.
            if (address.NodeAddres == 1)
            {
                return ksgOffline == null;
            }

            // Node address 0 is never read; its Nid, when present, is recorded so that other
            // addresses carrying that Nid return true below.
            if (address.NodeAddres == 0)
            {
                if (address.Nid != null)
                {
                    configuringDevices.AddOrUpdate(new NidDto(address.Nid), nidDto => nidDto, (nidDto, _) => nidDto);
                }

                return true;
            }

            var currentDto = new AddressDto(address);
            // A cached positive answer, or a Nid recorded from node address 0, skips the read.
            if (onlineDevices.PeekKey(currentDto))
            {
                return true;
            }

            if (address.Nid != null && configuringDevices.PeekKey(new NidDto(address.Nid)))
            {
                return true;
            }

            // During the silence, an uncached device is reported offline instead of being read.
            if (ksgOffline.HasValue)
            {
                return false;
            }

            var isOnline = false;
            try
            {
                isOnline = InternalIsOnline(address);

                if (isOnline)
                {
                    // An existing entry keeps its stored value.
                    onlineDevices.AddOrUpdate(currentDto, dto => dto.Address.Nid != null ? new NidDto(dto.Address.Nid) : null, (_, nidDto) => nidDto);
                }
                else
                {
                    // A negative answer drops any earlier positive entry at once.
                    onlineDevices.TryRemove(currentDto, out _);
                }

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("КСГ: устройство '{0}' {1}", address, isOnline ? "онлайн" : "не в сети");
                }
            }
            catch (ReadAdapterException)
            {
                // The failure starts the silence and is rethrown, so this caller sees the
                // exception, and later callers within the window get false without a read.
                lock (ksgOfflineLock)
                {
                    ksgOffline = DateTime.Now;
                }
                log.DebugFormat("КСГ не на связи, останавливаем все проверки на {0}с", SilencePeriod);

                throw;
            }

            return isOnline;
        }

        /// <exception cref="ArgumentNullException"><paramref name="address"/> is null.</exception>
        /// <exception cref="ReadAdapterException">Ошибка чтения из адаптера.</exception>
        private bool InternalIsOnline(IAddres address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // The type is read from node 1 of the queried device's segment, and only once for the
            // whole checker, not once per segment.
            if (!initialized)
            {
                Initialize(GetKsgAddress(address));
            }

            if (disabled)
            {
                return true;
            }

            // Initialize sets initialized before recordSize, so another thread can see a zero size
            // here; the device then counts as online instead of reading zero bytes.
            if (recordSize == 0)
            {
                return true;
            }

            // Records are indexed by node number: with 8-byte records, node 5 reads 8 bytes at
            // config-relative offset 40.
            var offset = address.NodeAddres * recordSize;
            var ksgAddress = GetKsgAddress(address);
            var size = recordSize;
            var onlineCheckReply = adapter.Read(ksgAddress, size, offset, AdapterMemoryOperations.ConfigRelative);
            if (onlineCheckReply?.Data?.Length != size)
            {
                throw new ReadAdapterException();
            }

            // The device is online when its record is all zeros or bit 7 of the first byte is
            // clear; a record starting with 0x81 is offline.
            return onlineCheckReply.Data.All(b => b == 0) || (onlineCheckReply.Data[0] & 0x80) == 0;
        }

        private static IAddres GetKsgAddress(IAddres address)
        {
            var segmentControllerAddress = address.ToIAddres();
            segmentControllerAddress.NodeAddres = 1;
            segmentControllerAddress.Nid = null;
            segmentControllerAddress.Pid = null;
            return segmentControllerAddress;
        }

        /// <exception cref="ReadAdapterException">Ошибка чтения из адаптера.</exception>
        private DeviceDescriptionLite GetSegmentControllerDescription(IAddres ksgAddress)
        {
            // Reads one byte at absolute address 0: the low 5 bits are the type and the top 3 bits
            // the subtype, so 0x43 gives type 3, subtype 2. Any reply that is not exactly one byte
            // gives null.
            var ksgDescriptionReply = adapter.Read(ksgAddress, 1, 0, AdapterMemoryOperations.Absolute);
            if (ksgDescriptionReply?.Data?.Length == 1)
            {
                var type = ksgDescriptionReply.Data[0] & 0x1f;
                var subType = ksgDescriptionReply.Data[0] >> 5;

                return new DeviceDescriptionLite(type, subType);
            }

            return null;
        }

        /// <exception cref="ReadAdapterException">Ошибка чтения из адаптера.</exception>
        private void Initialize(IAddres ksgAddress)
        {
            var segmentController = GetSegmentControllerDescription(ksgAddress);
            // No reply, or a reply that is not one byte, is a failed read: the flag stays false and
            // the next check reads the type again.
            if (segmentController == null)
            {
                throw new ReadAdapterException();
            }

            // Set before the type branch, so an unrecognized type disables checking after one read
            // and is not read again.
            initialized = true;
            if (segmentController.IsProKSG())
            {
                recordSize = 8;
                disabled = false;
            }
            else if (segmentController.IsRropKSG())
            {
                recordSize = 5;
                disabled = false;
            }
            else
            {
                recordSize = 0;
                disabled = true;
            }
        }

        /// <summary>
        /// After this, IsOnline returns true at its start, before any silence handling or read.
        /// </summary>
        public void Disable() => disabled = true;

        /// <summary>
        /// Key that compares Nids by content; the hash is taken once at construction, so the array
        /// must not change while the key is in a dictionary.
        /// </summary>
        private class NidDto : IEquatable<NidDto>
        {
            /// <exception cref="ArgumentNullException"><paramref name="nid"/> is null.</exception>
            public NidDto(byte[] nid)
            {
                Nid = nid ?? throw new ArgumentNullException(nameof(nid));
                hashCode = Arrays.GetHashCode(nid);
            }

            public byte[] Nid { get; }

            #region Equality members

            public bool Equals(NidDto other)
            {
                if (ReferenceEquals(null, other))
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // The same array instance matches without comparing bytes.
                if (Equals(Nid, other.Nid))
                {
                    return true;
                }

                return Arrays.Equal(Nid, other.Nid);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                return obj.GetType() == GetType() && Equals((NidDto)obj);
            }

            private readonly int hashCode;

            public override int GetHashCode() => hashCode;

            #endregion
        }

        /// <summary>
        /// Key compared through IAddres.IsEqual; its hash covers only domain, segment and node.
        /// </summary>
        private class AddressDto : IEquatable<AddressDto>
        {
            /// <exception cref="ArgumentNullException"><paramref name="address"/> is null.</exception>
            public AddressDto(IAddres address)
            {
                Address = address ?? throw new ArgumentNullException(nameof(address));
                // For example, domain 1, segment 2, node 3 gives 0xBEEF ^ 0x01000000 ^ 0x020000 ^
                // 0x0300 = 0x0102BDEF, because shifts bind tighter than ^.
                hashCode = 0xBEEF ^ address.ShortDomenAddres << 24 ^ address.SegmentAddres << 16 ^ address.NodeAddres << 8;
            }

            public IAddres Address { get; }

            #region Equality members

            public bool Equals(AddressDto other)
            {
                if (ReferenceEquals(null, other))
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                if (Equals(Address, other.Address))
                {
                    return true;
                }

                return Address.IsEqual(other.Address);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                return obj.GetType() == GetType() && Equals((AddressDto)obj);
            }

            private readonly int hashCode;

            public override int GetHashCode() => hashCode;

            #endregion
        }
    }
}
