/*
 * Frames outgoing payloads and validates reply frames. An outgoing frame is 0xD9, the payload
 * length, 0x04, the payload, then the XOR of all preceding bytes, so it is always four bytes
 * longer than the payload. A reply must start with 0x9D, end with a matching XOR, and have a
 * length byte equal to its size minus 4.
 */
namespace BaseLonPackets.Transport
{
    using System;
    using System.Collections.Generic;

    public static class LonTransport
    {
        public static byte[] ToLonData(byte[] data)
        {
            var frame = new byte[data.Length + 4];
            frame[0] = 0xD9;
            frame[1] = (byte) data.Length;
            frame[2] = 0x04;
            Array.Copy(data, 0, frame, 3, data.Length);
            // For the payload {0x01}: 0xD9 ^ 0x01 ^ 0x04 ^ 0x01 = 0xDD, giving the frame D9 01 04
            // 01 DD.
            frame[frame.Length - 1] = GetXOR(frame, frame.Length - 1);
            return frame;
        }

        public static byte GetXOR(byte[] data, int size)
        {
            byte xor = 0;
            for (int i = 0; i < size; ++i)
            {
                xor ^= data[i];
            }

            return xor;
        }

        /// <summary>
        /// Checks the byte at size - 1 against the XOR of the bytes before it; size is the caller's
        /// frame length, not data.Length.
        /// </summary>
        private static bool CheckXOR(IReadOnlyList<byte> data, int size)
        {
            byte xor = 0;
            for (var i = 0; i < size - 1; ++i)
            {
                xor ^= data[i];
            }

            return xor == data[size - 1];
        }

        /// <summary>
        /// lastError starts at 0x04 and keeps that value for malformed frames. A well-formed frame
        /// with bit 7 of byte 2 clear returns false, with lastError taken from the low 7 bits, so
        /// 0x05 gives 5. encryptionMode is set only when the caller asks for the check and bit 0 of
        /// byte 2 is set.
        /// </summary>
        public static bool CheckReply(byte[] data, int size, bool checkEncryption, out int lastError, out bool encryptionMode)
        {
            lastError = 0x04;
            encryptionMode = false;
            if ((data == null) || (data.Length == 0))
            {
                return false;
            }

            if (data.Length < 3)
            {
                return false;
            }

            if ((data[0] != 0x9D) || !CheckXOR(data, size))
            {
                return false;
            }

            var length = data[1] + 4;
            if (size != length)
            {
                return false;
            }

            if ((data[2] & 0x80) == 0)
            {
                lastError = data[2] & 0x7F;
                return false;
            }

            if (checkEncryption && ((data[2] & 0x01) > 0))
            {
                encryptionMode = true;
            }

            return true;
        }

        /// <summary>
        /// Copies as many bytes as the length byte says, starting at index 3; a length of 0 returns
        /// null rather than an empty array.
        /// </summary>
        public static byte[] GetDataFromLonReply(byte[] lonReply)
        {
            var length = lonReply[1];
            if (length == 0)
            {
                return null;
            }

            var payload = new byte[length];
            Array.Copy(lonReply, 3, payload, 0, length);
            return payload;
        }

        /// <summary>
        /// A fixed frame with an empty payload; its last byte 0xDC is the XOR of the first three
        /// bytes.
        /// </summary>
        public static byte[] GetLonResponseCommand()
        {
            return new byte[] { 0xD9, 0x00, 0x05, 0xDC };
        }
    }
}
