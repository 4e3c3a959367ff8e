/*
 * Builds an unaddressed ReadMem packet with the 3-byte payload 0, 0 and the read size 2. While no
 * address is set, IsReply accepts only a 2-byte reply.
 */
namespace BaseLonPackets.Packets
{
    using Core;
    using Core.Commands.Adapters;

    internal class GetVersion : BaseCommand, IRequest
    {
        public GetVersion() : base(null, false)
        {
            commandType = CommandType.ReadMem;
            command = new byte[3];
            command[0] = 0;
            command[1] = 0;
            command[2] = size;
        }

        public bool IsReply(byte[] reply)
        {
            if ((Addres == null) && (reply.Length != 2))
                return false;
            return true;
        }

        private const byte size = 0x02;
    }
}
