/*
 * Builds an NM_checksum_recalc_request carrying one mode byte, sent as a REQUEST packet without
 * auth mode. Node address 0 selects NeuronID addressing with a 10-byte buffer (9 header bytes plus
 * the mode); any other node uses subnet/node addressing with a 5-byte buffer. IsReply rejects a
 * null or empty reply and the single byte 16.
 */
namespace BaseLonPackets.Packets
{
    using Core;
    using Core.Commands.Adapters;

    public class ChecksumRecalculate : BaseCommand, IRequest
    {
        public ChecksumRecalculate(IAddres addres, byte mode) : base(addres, false)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.NM_checksum_recalc_request;

            data = new byte[1];
            data[0] = mode;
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

        public bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length == 0)
                return false;
            if (reply.Length == 1 && reply[0] == 16)
                return false;
            // A second byte of 15 counts as a failed reply; a reply one byte long other than 16
            // has no second byte and is accepted.
            if (reply.Length > 1 && reply[1] == 15)
                return false;
            return true;
        }
    }
}
