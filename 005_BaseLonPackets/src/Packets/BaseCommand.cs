/*
 * Turns a command description into bytes. Subclass constructors set messageCode, typeService,
 * typeAddres and data and allocate command; GetData then fills command in place, and BasePacket
 * puts the commandType byte in front. The steps run in a fixed order because SetAddres sets
 * dataOffset for SetData, and SetAuthMode reads the code byte that SetType wrote. Bits in
 * command[1] are only ever ORed in, never cleared. With no Addres, command is sent exactly as the
 * subclass built it.
 */
namespace BaseLonPackets.Packets
{
    using Core;
    using System;
    using Core.Commands.Adapters;

    using System.Diagnostics;

    public abstract class BaseCommand : BasePacket
    {
        protected byte[] data;
        /// <summary>
        /// Buffer that GetData fills in place and passes on; each subclass allocates it with room
        /// for the header plus data.
        /// </summary>
        protected byte[] command;
        protected int dataOffset;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected ServiceType typeService;

        protected AddresType typeAddres;
        protected MessageCode messageCode;
        private readonly bool authMode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected byte cmd;

        public byte Command => cmd;
        public ServiceType TypeService => typeService;

        protected BaseCommand(IAddres addres, bool authMode) : base(addres)
        {
            this.authMode = authMode;
        }

        private void SetType(MessageCode type) => command[0] = (byte)type;

        /// <summary>
        /// The service type goes into bits 5–6 of command[1] as 0x00, 0x20, 0x40 or 0x60; a value
        /// outside the four cases adds nothing.
        /// </summary>
        private void SetServiceType(ServiceType type)
        {
            byte shift = 0;
            switch (type)
            {
                case ServiceType.ACKN:
                    shift = 0;
                    break;
                case ServiceType.UNACKD_RPT:
                    shift = 0x20;
                    break;
                case ServiceType.UNACKD:
                    shift = 0x40;
                    break;
                case ServiceType.REQUEST:
                    shift = 0x60;
                    break;
            }

            command[1] |= shift;
        }

        /// <summary>
        /// Writes the segment and then the node, or the segment and then the Nid, starting at
        /// command[2], and ORs the address form into bits 3–4 of command[1]. NeuronID sets the data
        /// start to 9, after a 6-byte Nid in indexes 3–8; the other forms set it to 4. Returns
        /// false without writing anything for a null Addres or an unhandled type.
        /// </summary>
        protected virtual bool SetAddres(AddresType type)
        {
            if (Addres == null)
                return false;

            byte shift;
            switch (type)
            {
                case AddresType.SubnetNode:
                    shift = 0;
                    command[2] = Addres.SegmentAddres;
                    command[3] = Addres.NodeAddres;
                    dataOffset = 4;
                    break;
                case AddresType.Tag:
                    shift = 8;
                    command[2] = Addres.SegmentAddres;
                    command[3] = 0;
                    dataOffset = 4;
                    break;
                case AddresType.BroadcastGroup:
                    shift = 0x10;
                    command[2] = Addres.SegmentAddres;
                    command[3] = 0x80;
                    dataOffset = 4;
                    break;
                case AddresType.NeuronID:
                    shift = 0x18;
                    command[2] = Addres.SegmentAddres;
                    Array.Copy(Addres.Nid, 0, command, 3, Addres.Nid.Length);
                    dataOffset = 9;
                    break;
                default:
                    return false;
            }

            command[1] |= shift;

            return true;
        }

        /// <summary>
        /// Must run after SetType: bit 0x02 of command[1] is set only for authMode commands whose
        /// code byte is 0x30 or more.
        /// </summary>
        protected void SetAuthMode()
        {
            const byte shift = 0x02;

            if (!authMode)
                return;

            if (command[0] >= 0x30)
                command[1] |= shift;
        }

        /// <summary>
        /// command must have room for dataOffset plus data.Length bytes, or Array.Copy throws.
        /// </summary>
        protected void SetData(byte[] dataArray) => Array.Copy(dataArray, 0, command, dataOffset, dataArray.Length);


        public override byte[] GetData()
        {
            if (Addres != null)
            {
                SetType(messageCode);
                SetServiceType(typeService);
                SetAddres(typeAddres);
                SetAuthMode();
                if (data != null) SetData(data);
            }

            return GetData(command);
        }

        /// <summary>
        /// Returns the code byte followed by data; for example, MemSet gives its code and six body
        /// bytes. GetData runs first so that command[0] is current. With no data, the framed
        /// GetData result is returned, and with NeuronID addressing the header-filled command is
        /// returned.
        /// </summary>
        public byte[] GetRawData()
        {
            var rawData = GetData();
            if (data == null) return rawData;
            if (typeAddres == AddresType.NeuronID) return command;
            var codeAndData = new byte[data.Length + 1];
            codeAndData[0] = command[0];
            Buffer.BlockCopy(data, 0, codeAndData, 1, data.Length);
            return codeAndData;
        }
    }
}
