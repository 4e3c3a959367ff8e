/*
 * Base of the packets: it holds the destination address and a commandType byte. GetData(payload)
 * puts that byte before the payload, so a 5-byte payload becomes 6 bytes with commandType at index
 * 0.
 */
namespace BaseLonPackets.Packets
{
    using Core;
    using System;

    public abstract class BasePacket
    {
        protected byte[] array;
        private IAddres addres;
        protected CommandType commandType;

        protected BasePacket(IAddres addres)
        {
            this.addres = addres;
        }

        public IAddres Addres
        {
            get => addres;
            set => addres = value;
        }

        public abstract byte[] GetData();

        protected byte[] GetData(byte[] payload)
        {
            array = new byte[payload.Length + 1];
            array[0] = (byte) commandType;
            Buffer.BlockCopy(payload, 0, array, 1, payload.Length);
            return array;
        }
    }
}
