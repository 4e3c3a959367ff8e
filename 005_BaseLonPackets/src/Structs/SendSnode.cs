/*
 * Exposes a five-byte, single-row table as eight named byte fields; each setter stores the value
 * and writes it into the row item with the same index. GetMap returns the row bytes and SetMap
 * loads new ones without updating the stored field values.
 */
namespace BaseLonPackets.Structs
{
    using Core.Programmers;

    public class SendSnode : DataMapTable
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

        public byte Node
        {
            get => node;
            set
            {
                node = value;
                row.GetItem(1).SetValue(node);
            }
        }

        public byte Domain
        {
            get => domain;
            set
            {
                domain = value;
                row.GetItem(2).SetValue(domain);
            }
        }

        public byte Retry
        {
            get => retry;
            set
            {
                retry = value;
                row.GetItem(3).SetValue(retry);
            }
        }

        public byte Rpt_timer
        {
            get => rpt_timer;
            set
            {
                rpt_timer = value;
                row.GetItem(4).SetValue(rpt_timer);
            }
        }

        public byte Tx_timer
        {
            get => tx_timer;
            set
            {
                tx_timer = value;
                row.GetItem(5).SetValue(tx_timer);
            }
        }

        public byte Rsvd0
        {
            get => rsvd0;
            set
            {
                rsvd0 = value;
                row.GetItem(6).SetValue(rsvd0);
            }
        }

        public byte Subnet
        {
            get => subnet;
            set
            {
                subnet = value;
                row.GetItem(7).SetValue(subnet);
            }
        }

        /// <summary>
        /// The fourth argument is the byte index within the 5-byte row, and the third and fifth
        /// arguments pair up as width and start filling each shared byte. Byte 1 holds Node as 7 at
        /// 0 and Domain as 1 at 7; byte 2 holds Retry and Rpt_timer as 4 at 0 and 4 at 4; byte 3
        /// holds Tx_timer and Rsvd0 the same way. Type and Subnet take bytes 0 and 4 whole, with
        /// width 0 and second argument 1.
        /// </summary>
        public SendSnode() : base(DataMapType.Rows, rowSize, tableOffset, rows)
        {
            SetColumn(0, 1, 0, 0, 0);
            SetColumn(1, 0, 7, 1, 0);
            SetColumn(2, 0, 1, 1, 7);
            SetColumn(3, 0, 4, 2, 0);
            SetColumn(4, 0, 4, 2, 4);
            SetColumn(5, 0, 4, 3, 0);
            SetColumn(6, 0, 4, 3, 4);
            SetColumn(7, 1, 0, 4, 0);
            row = new DataMapRow(this);
            SetRow(0, row);
        }

        private byte type;
        private byte node;
        private byte domain;
        private byte retry;
        private byte rpt_timer;
        private byte tx_timer;
        private byte rsvd0;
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
