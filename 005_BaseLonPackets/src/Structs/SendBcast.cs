/*
 * Exposes a five-byte, single-row table as named byte fields. Each setter stores the value and
 * writes it into the row item with the same index. GetMap returns the row bytes and SetMap loads
 * new ones. The fields keep their own copies, so SetMap changes what GetMap returns but not what
 * the getters report.
 */
namespace BaseLonPackets.Structs
{
    using Core.Programmers;

    public class SendBcast : DataMapTable
    {
        public byte Type
        {
            get => type;
            set
            {
                type = value;
                row.GetItem(0).SetValue(type);
            }
        }

        public byte Backlog
        {
            get => backlog;
            set
            {
                backlog = value;
                row.GetItem(1).SetValue(backlog);
            }
        }

        public byte Rsvd0
        {
            get => rsvd0;
            set
            {
                rsvd0 = value;
                row.GetItem(2).SetValue(rsvd0);
            }
        }

        public byte Domain
        {
            get => domain;
            set
            {
                domain = value;
                row.GetItem(3).SetValue(domain);
            }
        }

        public byte Retry
        {
            get => retry;
            set
            {
                retry = value;
                row.GetItem(4).SetValue(retry);
            }
        }

        public byte Rpt_timer
        {
            get => rpt_timer;
            set
            {
                rpt_timer = value;
                row.GetItem(5).SetValue(rpt_timer);
            }
        }

        public byte Tx_timer
        {
            get => tx_timer;
            set
            {
                tx_timer = value;
                row.GetItem(6).SetValue(tx_timer);
            }
        }

        public byte Rsvd1
        {
            get => rsvd1;
            set
            {
                rsvd1 = value;
                row.GetItem(7).SetValue(rsvd1);
            }
        }

        public byte Subnet
        {
            get => subnet;
            set
            {
                subnet = value;
                row.GetItem(8).SetValue(subnet);
            }
        }

        /// <summary>
        /// The fourth argument runs over the byte indexes 0–4 of the 5-byte row. Where columns
        /// share a byte, the third and fifth arguments pair up as width and start and fill its 8
        /// bits: in byte 1, Backlog is 6 at 0, Rsvd0 1 at 6 and Domain 1 at 7; in byte 2, Retry is
        /// 4 at 0 and Rpt_timer 4 at 4; byte 3 holds Tx_timer and Rsvd1 the same way. Type and
        /// Subnet take bytes 0 and 4 whole, with width 0 and second argument 1.
        /// </summary>
        public SendBcast() : base(DataMapType.Rows, rowSize, tableOffset, rows)
        {
            SetColumn(0, 1, 0, 0, 0);
            SetColumn(1, 0, 6, 1, 0);
            SetColumn(2, 0, 1, 1, 6);
            SetColumn(3, 0, 1, 1, 7);
            SetColumn(4, 0, 4, 2, 0);
            SetColumn(5, 0, 4, 2, 4);
            SetColumn(6, 0, 4, 3, 0);
            SetColumn(7, 0, 4, 3, 4);
            SetColumn(8, 1, 0, 4, 0);
            row = new DataMapRow(this);
            SetRow(0, row);
        }

        private byte type;
        private byte backlog;
        private byte rsvd0;
        private byte domain;
        private byte retry;
        private byte rpt_timer;
        private byte tx_timer;
        private byte rsvd1;
        private byte subnet;

        private readonly DataMapRow row;
        private const int rowSize = 5;
        private const int tableOffset = 0;
        private const int rows = 1;

        public override byte[] GetMap()
        {
            return row.Data;
        }

        public override void SetMap(byte[] arr)
        {
            row.SetMap(arr);
        }
    }
}
