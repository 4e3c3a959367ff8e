/*
 * Clear-status in two forms. The parameterless one uses the ClearStatus commandType with an empty
 * payload and no address, so BaseCommand.GetData skips every header step. The addressed one is a
 * REQUEST with no body and 9 or 4 header bytes, depending on whether the node address is 0.
 * IsReply accepts anything.
 */
namespace BaseLonPackets.Packets
{
    using Core;
    using Core.Commands.Adapters;

    public class ClearStatus : BaseServiceCommand, IRequest
    {
        public ClearStatus() : base(null, CommandType.ClearStatus, false)
        {
            command = new byte[] { };
        }

        public ClearStatus(IAddres addres, bool authMode) : base(addres, CommandType.SendPacket, authMode)
        {
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.NM_clear_status;

            data = new byte[] { };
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
            return true;
        }
    }
}
