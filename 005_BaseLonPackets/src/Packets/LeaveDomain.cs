/*
 * Leave-domain in two forms. The addressed one is an NM_leave_domain REQUEST carrying the domain
 * index, with NeuronID addressing when the node address is 0. The parameterless one is an
 * unaddressed UpdateDomain packet whose fixed 15-byte payload is sent as built.
 */
namespace BaseLonPackets.Packets
{
    using Core;
    using Core.Commands.Adapters;

    public class LeaveDomain : BaseServiceCommand, IRequest
    {
        public LeaveDomain(IAddres addres, byte index, bool authMode) : base(addres, CommandType.SendPacket, authMode)
        {
            messageCode = MessageCode.NM_leave_domain;
            typeService = ServiceType.REQUEST;

            data = new byte[1];
            data[0] = index;
            if (addres.NodeAddres == 0x00)
            {
                typeAddres = AddresType.NeuronID;
                command = new byte[this.data.Length + 9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                command = new byte[data.Length + 4];
            }
        }

        public LeaveDomain() : base(null, CommandType.UpdateDomain, false)
        {
            messageCode = MessageCode.NM_update_domain;
            command = new byte[15];
            for (int i = 0; i < 9; ++i)
                command[i] = 0;
            for (int i = 0; i < 6; ++i)
                command[i + 9] = 0xFF;
            // After this line, indexes 0–7 are 0 and indexes 8–14 are 0xFF.
            command[8] = 0xFF;
        }

        /// <summary>
        /// With no address, or with a null or empty reply, the reply is accepted. Otherwise the
        /// first byte needs bit 7 set and a second byte equal to 0x24, so any one-byte reply fails.
        /// </summary>
        public bool IsReply(byte[] reply)
        {
            if ((Addres == null) || reply == null || reply.Length == 0)
                return true;
            if (reply.Length == 1 && reply[0] == 16)
                return false;
            if (((reply[0] & 0x80) == 0) || (reply.Length < 2) || (reply[1] != 0x24))
                return false;

            return true;
        }
    }
}
