/*
 * Tests bit packing of the five-byte send structures. GetMap builds the bytes from the fields, and
 * SetMap loads bytes so that later setters change only their own bits.
 */
using System;
using BaseLonPackets.Structs;
using Xunit;

namespace Tests.BaseLonPacketsTests
{
    public class StructsTests
    {
        [Fact]
        public void SendSnode_PacksFiveBytes()
        {
            // Node 5 and Domain 1 share byte 1 as 0x85, and Retry 3 and Rpt_timer 2 share byte 2
            // as 0x23.
            var row = new SendSnode { Type = 1, Node = 5, Domain = 1, Retry = 3, Rpt_timer = 2, Tx_timer = 7, Subnet = 9 };
            Assert.Equal("01-85-23-07-09", BitConverter.ToString(row.GetMap()));
        }

        [Fact]
        public void SendGroup_PacksFiveBytes()
        {
            var row = new SendGroup { GrSize = 10, Type = 1, Member = 4, Domain = 0, Retry = 15, Rpt_timer = 1, Tx_timer = 2, Rcv_timer = 3, Group = 200 };
            // GrSize 10 and Type 1 share the first byte as 0x8A, and Group 200 is the last byte,
            // C8.
            Assert.Equal("8A-04-1F-32-C8", BitConverter.ToString(row.GetMap()));
        }

        [Fact]
        public void SendBcast_PacksFiveBytes()
        {
            var row = new SendBcast { Type = 3, Backlog = 2, Rsvd0 = 0, Domain = 1, Retry = 1, Rpt_timer = 2, Tx_timer = 3, Rsvd1 = 0, Subnet = 0 };
            Assert.Equal("03-82-21-03-00", BitConverter.ToString(row.GetMap()));
        }

        [Fact]
        public void SetMap_LoadsRowAndSettersChangeOnlyTheirBits()
        {
            var row = new SendSnode();
            // Domain 0 clears bit 7 of byte 1, leaving 05. Rpt_timer 0x1F keeps only its low four
            // bits, in the high nibble of byte 2, giving F3 while Retry stays 3.
            row.SetMap(new byte[] { 0x01, 0x85, 0x23, 0x07, 0x09 });
            row.Domain = 0;
            row.Rpt_timer = 0x1F;
            Assert.Equal("01-05-F3-07-09", BitConverter.ToString(row.GetMap()));
        }
    }
}
