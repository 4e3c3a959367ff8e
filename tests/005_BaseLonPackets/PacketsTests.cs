/*
 * Tests the byte layout of LON network management packets. GetData gives the full request with a
 * leading command byte and an address header, and GetRawData gives the shorter form. IsReply
 * decides whether a reply answers the packet, and MessageCodeRange matches reply codes to request
 * codes. Node is addressed by its values 1, 5 and node 10, and Neuron by node 0 with a six-byte
 * neuron id.
 */
using System;
using BaseLonPackets.Packets;
using Core;
using Xunit;

namespace Tests.BaseLonPacketsTests
{
    public class PacketsTests
    {
        private static readonly Addres Node = new Addres(1, 5, 10);
        private static readonly Addres Neuron = new Addres(1, 5, 0, new byte[] { 1, 2, 3, 4, 5, 6 });

        /// <summary>
        /// Renders bytes as upper-case hex pairs joined by dashes, for example 01-6F.
        /// </summary>
        private static string Hex(byte[] data) => BitConverter.ToString(data);

        [Fact]
        public void ChecksumRecalculate_BuildsRequestForNodeAndNeuronId()
        {
            // The subnet/node form is 01, message code 6F, header byte 60, then 05 and node 0A
            // from the address, then argument 01. The raw form keeps only the code and the
            // argument.
            var packet = new ChecksumRecalculate(Node, 1);
            Assert.Equal("01-6F-60-05-0A-01", Hex(packet.GetData()));
            Assert.Equal("6F-01", Hex(packet.GetRawData()));

            // With a neuron id, the header byte becomes 78 and the six id bytes follow 05. Here
            // the raw form keeps that address part.
            var byNid = new ChecksumRecalculate(Neuron, 1);
            Assert.Equal("01-6F-78-05-01-02-03-04-05-06-01", Hex(byNid.GetData()));
            Assert.Equal("6F-78-05-01-02-03-04-05-06-01", Hex(byNid.GetRawData()));
        }

        [Fact]
        public void ClearStatus_AddressedFormSendsNmClearStatus_BareFormOnlyAdapterCommand()
        {
            // Auth is requested, so the header byte is 62 rather than 60; the neuron-id form adds
            // the same bit to 78, giving 7A.
            Assert.Equal("01-53-62-05-0A", Hex(new ClearStatus(Node, true).GetData()));
            Assert.Equal("53", Hex(new ClearStatus(Node, true).GetRawData()));
            Assert.Equal("01-53-7A-05-01-02-03-04-05-06", Hex(new ClearStatus(Neuron, true).GetData()));
            // The bare constructor sends only the ClearStatus command byte.
            Assert.Equal(new[] { (byte)CommandType.ClearStatus }, new ClearStatus().GetData());
        }

        [Fact]
        public void GetVersion_ReadsTwoBytesAtZero()
        {
            var packet = new GetVersion();
            // Reads two bytes at address 0, so a reply shorter than two bytes is rejected.
            Assert.Equal(new byte[] { (byte)CommandType.ReadMem, 0, 0, 2 }, packet.GetData());
            Assert.True(packet.IsReply(new byte[] { 1, 0 }));
            Assert.False(packet.IsReply(new byte[] { 1 }));
        }

        [Fact]
        public void LeaveDomain_AddressedFormSendsIndex_BareFormUpdatesDomain()
        {
            Assert.Equal("01-64-62-05-0A-00", Hex(new LeaveDomain(Node, 0, true).GetData()));
            Assert.Equal("01-64-7A-05-01-02-03-04-05-06-01", Hex(new LeaveDomain(Neuron, 1, true).GetData()));
            // The bare form is a different 16-byte command, not an addressed message.
            Assert.Equal("04-00-00-00-00-00-00-00-00-FF-FF-FF-FF-FF-FF-FF", Hex(new LeaveDomain().GetData()));
        }

        [Fact]
        public void MemSet_PacksAreaAddressHighFirstAndSizeLowFirst()
        {
            // Address 0x1F234 becomes A1-F2-34: the top nibble 1 is combined with A0, then the
            // lower two bytes follow high first. Size 0x0110 becomes 10-01, low byte first, then
            // fill value FF. The neuron-id line shows address 8 as A0-00-08.
            Assert.Equal("01-2E-60-05-0A-A1-F2-34-10-01-FF", Hex(new MemSet(Node, 0x1F234, 0x0110, 0xFF, false).GetData()));
            Assert.Equal("2E-A1-F2-34-10-01-FF", Hex(new MemSet(Node, 0x1F234, 0x0110, 0xFF, false).GetRawData()));
            Assert.Equal("01-2E-78-05-01-02-03-04-05-06-A0-00-08-02-00-00", Hex(new MemSet(Neuron, 8, 2, 0, false).GetData()));
        }

        [Fact]
        public void NeuronIdHeader_TakesNineBytesAgainstFourForSubnetNode()
        {
            // One command byte, four header bytes and the argument, against nine header bytes with
            // a neuron id, which puts the argument at index 10.
            Assert.Equal(1 + 4 + 1, new LeaveDomain(Node, 7, false).GetData().Length);
            var byNid = new LeaveDomain(Neuron, 7, false).GetData();
            Assert.Equal(1 + 9 + 1, byNid.Length);
            Assert.Equal(7, byNid[10]);
        }

        [Fact]
        public void AuthBit_SetOnlyWhenRequestedAndCodeAtLeast0x30()
        {
            // ClearStatus, code 53, gets bit 02 only when auth is true; MemSet, code 2E, stays at
            // 60 even with auth true.
            Assert.Equal(0x60, new ClearStatus(Node, false).GetData()[2]);
            Assert.Equal(0x62, new ClearStatus(Node, true).GetData()[2]);
            Assert.Equal(0x60, new MemSet(Node, 0, 1, 0, true).GetData()[2]);
        }

        [Fact]
        public void IsReply_RejectsEmptyAndFailureReplies()
        {
            var checksum = new ChecksumRecalculate(Node, 1);
            // Null, the single byte 16, and 2F followed by a nonzero byte are rejected; 2F
            // followed by 0 is accepted.
            Assert.False(checksum.IsReply(null));
            Assert.False(checksum.IsReply(new byte[] { 16 }));
            Assert.False(checksum.IsReply(new byte[] { 0x2F, 15 }));
            Assert.True(checksum.IsReply(new byte[] { 0x2F, 0 }));

            var memSet = new MemSet(Node, 0, 1, 0, false);
            Assert.False(memSet.IsReply(new byte[0]));
            Assert.False(memSet.IsReply(new byte[] { 16 }));
            Assert.True(memSet.IsReply(new byte[] { 0x0E }));

            // The addressed LeaveDomain accepts no reply at all, but a reply it does get must be
            // 80 then 24, so 00-24 and 80-25 fail. The bare form accepts the byte 16 that the
            // others reject.
            var leave = new LeaveDomain(Node, 0, false);
            Assert.True(leave.IsReply(null));
            Assert.False(leave.IsReply(new byte[] { 16 }));
            Assert.False(leave.IsReply(new byte[] { 0x00, 0x24 }));
            Assert.False(leave.IsReply(new byte[] { 0x80, 0x25 }));
            Assert.True(leave.IsReply(new byte[] { 0x80, 0x24 }));
            Assert.True(new LeaveDomain().IsReply(new byte[] { 16 }));

            Assert.True(new ClearStatus(Node, false).IsReply(null));
        }

        [Fact]
        public void IsReply_OneByteReplyGetsVerdict()
        {
            // A single 2F byte is enough for ChecksumRecalculate, while A4 alone is refused by
            // LeaveDomain.
            Assert.True(new ChecksumRecalculate(Node, 1).IsReply(new byte[] { 0x2F }));
            Assert.False(new LeaveDomain(Node, 0, false).IsReply(new byte[] { 0xA4 }));
        }

        [Fact]
        public void MessageCodeRange_MatchesReplyByClassMask()
        {
            // The second argument is the reply code. 97 ^ 0x60 is 1, 81 ^ 0x40 is 0x11 and 46 ^
            // 0x40 is 0x6E, and each must fall outside its range.
            Assert.True(MessageCodeRange.Includes((int)MessageCode.NM_query_status, 0x31));
            Assert.True(MessageCodeRange.Includes((int)MessageCode.NM_query_id, 33));
            Assert.False(MessageCodeRange.Includes((int)MessageCode.NM_query_id, 97 ^ 0x60));
            Assert.False(MessageCodeRange.Includes((int)MessageCode.NM_query_status, 81 ^ 0x40));
            Assert.False(MessageCodeRange.Includes((int)MessageCode.MemSet, 46 ^ 0x40));
        }
    }
}
