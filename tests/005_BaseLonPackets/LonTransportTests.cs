/*
 * Tests LonTransport framing. ToLonData wraps a payload, CheckReply validates a reply frame and
 * reports its error code and encryption flag, and GetDataFromLonReply extracts the payload.
 * Parsing of a status block into RetrieveStatusStruct is covered as well.
 */
using System;
using BaseAdapter.Exceptions;
using BaseLonPackets;
using BaseLonPackets.Transport;
using Xunit;

namespace Tests.BaseLonPacketsTests
{
    public class LonTransportTests
    {
        /// <summary>
        /// Builds a reply frame by appending one byte that GetXOR computes over all body bytes, so
        /// tests only write header, length, flag and payload bytes.
        /// </summary>
        private static byte[] Reply(params byte[] body)
        {
            var reply = new byte[body.Length + 1];
            Array.Copy(body, reply, body.Length);
            reply[body.Length] = LonTransport.GetXOR(reply, body.Length);
            return reply;
        }

        [Fact]
        public void ToLonData_FramesPayloadWithHeaderAndXor()
        {
            // The expected frame for payload 10 20 is three header bytes, the payload, and then
            // the XOR of every byte before it.
            Assert.Equal(new byte[] { 0xD9, 0x02, 0x04, 0x10, 0x20, 0xD9 ^ 0x02 ^ 0x04 ^ 0x10 ^ 0x20 }, LonTransport.ToLonData(new byte[] { 0x10, 0x20 }));
            var response = LonTransport.GetLonResponseCommand();
            // The response command's fourth byte must be the XOR of its first three.
            Assert.Equal(response[3], LonTransport.GetXOR(response, 3));
        }

        [Fact]
        public void CheckReply_AcceptsGoodFrameAndGivesPayload()
        {
            // Frame 9D, length 02, flag byte 81 and two payload bytes. CheckReply must accept it,
            // report error 0x04 and set encryption.
            var reply = Reply(0x9D, 0x02, 0x81, 0x2F, 0x00);
            Assert.True(LonTransport.CheckReply(reply, reply.Length, true, out var error, out var encryption));
            Assert.Equal(0x04, error);
            Assert.True(encryption);
            Assert.Equal(new byte[] { 0x2F, 0x00 }, LonTransport.GetDataFromLonReply(reply));
        }

        [Fact]
        public void CheckReply_RejectsBadFrames()
        {
            // Null and a two-byte frame are both too short to pass.
            Assert.False(LonTransport.CheckReply(null, 0, false, out _, out _));
            Assert.False(LonTransport.CheckReply(new byte[] { 0x9D, 0 }, 2, false, out _, out _));

            var badXor = Reply(0x9D, 0x01, 0x80, 0x2F);
            // Flipping one bit of the trailing checksum must fail the check.
            badXor[4] ^= 1;
            Assert.False(LonTransport.CheckReply(badXor, badXor.Length, false, out _, out _));

            var badHeader = Reply(0x9E, 0x01, 0x80, 0x2F);
            Assert.False(LonTransport.CheckReply(badHeader, badHeader.Length, false, out _, out _));

            // The length byte claims two payload bytes but only one is present. The check fails,
            // while error is still set to 0x04.
            var badLength = Reply(0x9D, 0x02, 0x80, 0x2F);
            Assert.False(LonTransport.CheckReply(badLength, badLength.Length, false, out var error, out _));
            Assert.Equal(0x04, error);
        }

        [Fact]
        public void CheckReply_ReportsAdapterErrorCode()
        {
            // Length 00 with 0x13 in the third position: the check fails, 0x13 comes back as the
            // error, and there is no payload.
            var reply = Reply(0x9D, 0x00, 0x13);
            Assert.False(LonTransport.CheckReply(reply, reply.Length, false, out var error, out _));
            Assert.Equal(0x13, error);
            Assert.Null(LonTransport.GetDataFromLonReply(reply));
        }

        [Fact]
        public void RetrieveStatusStruct_ReadsBigEndianCounters()
        {
            // 29 bytes is the accepted size. Bytes 0 and 1 read as 0x0102 = 258; the 5 in byte 16
            // is read as a low byte, and the 1 in byte 19 as a high byte, giving 256.
            var data = new byte[29];
            data[0] = 1;
            data[1] = 2;
            data[16] = 5;
            data[19] = 1;
            var status = new RetrieveStatusStruct(data);
            Assert.Equal(258, status.TransmissionErrors);
            Assert.Equal(5, status.Layer2Received);
            Assert.Equal(256, status.Layer3Transmitted);
        }

        [Fact]
        public void RetrieveStatusStruct_WrongLengthIsReadFailure()
        {
            // One byte short and null both fail as a read error rather than with another exception
            // type.
            Assert.Throws<ReadAdapterException>(() => new RetrieveStatusStruct(new byte[28]));
            Assert.Throws<ReadAdapterException>(() => new RetrieveStatusStruct(null));
        }
    }
}
