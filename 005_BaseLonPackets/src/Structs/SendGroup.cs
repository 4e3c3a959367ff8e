/*
 * Exposes a five-byte, single-row table as named byte fields; each setter stores the value and
 * writes it into the row item with the same index. GetMap returns the row bytes and SetMap loads
 * new ones, but SetMap leaves the getters' stored values unchanged, so they can differ from the
 * row afterwards.
 */
namespace BaseLonPackets.Structs
{
    using Core.Programmers;

    public class SendGroup : DataMapTable
    {
        public byte GrSize
        {
            get => grsize;
            set
            {
                grsize = value;
                row.GetItem(0).SetValue(grsize);
            }
        }

        public byte Type
        {
            get => type;
            set
            {
                type = value;
                row.GetItem(1).SetValue(type);
            }
        }

        public byte Member
        {
            get => member;
            set
            {
                member = value;
                row.GetItem(2).SetValue(member);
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

        public byte Rcv_timer
        {
            get => rcv_timer;
            set
            {
                rcv_timer = value;
                row.GetItem(7).SetValue(rcv_timer);
            }
        }

        public byte Group
        {
            get => group;
            set
            {
                group = value;
                row.GetItem(8).SetValue(group);
            }
        }

        /// <summary>
        /// The fourth argument is the byte index within the 5-byte row, and the third and fifth
        /// arguments pair up as width and start filling each shared byte. Byte 0 holds GrSize as 7
        /// at 0 and Type as 1 at 7; byte 1 holds Member as 7 at 0 and Domain as 1 at 7; byte 2
        /// holds Retry and Rpt_timer as 4 at 0 and 4 at 4; byte 3 holds Tx_timer and Rcv_timer the
        /// same way. Group takes byte 4 whole, with width 0 and second argument 1.
        /// </summary>
        public SendGroup() : base(DataMapType.Rows, rowSize, tableOffset, rows)
        {
            SetColumn(0, 0, 7, 0, 0);
            SetColumn(1, 0, 1, 0, 7);
            SetColumn(2, 0, 7, 1, 0);
            SetColumn(3, 0, 1, 1, 7);
            SetColumn(4, 0, 4, 2, 0);
            SetColumn(5, 0, 4, 2, 4);
            SetColumn(6, 0, 4, 3, 0);
            SetColumn(7, 0, 4, 3, 4);
            SetColumn(8, 1, 0, 4, 0);
            row = new DataMapRow(this);
            SetRow(0, row);
        }


        private byte grsize;
        private byte type;
        private byte member;
        private byte domain;
        private byte retry;
        private byte rpt_timer;
        private byte tx_timer;
        private byte rcv_timer;
        private byte group;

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
