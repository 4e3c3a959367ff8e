/*
 * Parses a 29-byte status reply into three counters, each a big-endian 16-bit value from bytes
 * 0–1, 15–16 and 19–20; bytes 0x01, 0x02 give 258. A null reply or any other length throws
 * ReadAdapterException.
 */
using BaseAdapter.Exceptions;
using Core;
using Core.Attributes;

namespace BaseLonPackets
{
    public class RetrieveStatusStruct : IRetrieveStatus
    {
        /// <summary>
        /// параметр назначается при сериализации
        /// </summary>
        [ByReflection("")]
        public RetrieveStatusStruct()
        {
        }

        public RetrieveStatusStruct(byte[] data)
        {
            if (data == null || data.Length != 29)
                throw new ReadAdapterException();
            TransmissionErrors = 256 * data[0] + data[1];
            Layer2Received = 256 * data[15] + data[16];
            Layer3Transmitted = 256 * data[19] + data[20];
        }
    }
}
