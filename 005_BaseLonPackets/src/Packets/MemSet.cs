/*
 * Builds a MemSet REQUEST with six body bytes: a flag byte with bits 7 and 5 set and the area
 * number in the low 5 bits, the middle and low bytes of the offset, the size low byte first, and
 * the mask. Node address 0 selects NeuronID addressing; other nodes use subnet/node addressing.
 */
namespace BaseLonPackets.Packets
{
    using Core;
    using Core.Commands.Adapters;

    public class MemSet : BaseCommand, IRequest
    {
        public MemSet(IAddres addres, int offset, short size, byte mask, bool authMode) : base(addres, authMode)
        {
            typeService = ServiceType.REQUEST;
            commandType = CommandType.SendPacket;
            messageCode = MessageCode.MemSet;
            data = new byte[6];
            // For example, offset 0x012345 gives data[0] = 0x01 | 0x80 | 0x20 = 0xA1, data[1] =
            // 0x23 and data[2] = 0x45.
            data[0] = (byte) ((offset >> 16) & 0x1f); //номер области
            data[0] |= 0x80;
            data[0] |= 0x20; //16 битный адрес
            data[1] = (byte) ((offset >> 8) & 0xff); //2 - й байт адреса
            data[2] = (byte) (offset & 0xff); //3 - й байт адреса
            // Size 0x0102 is stored as 0x02, 0x01.
            data[3] = (byte) (size & 0xff);
            data[4] = (byte) ((size >> 8) & 0xff);
            data[5] = mask;

            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                command = new byte[data.Length + 9];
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
            return true;
        }
    }
}
