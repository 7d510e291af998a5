/*
 * Feeds hand-built command frames to the shared RcpProtocol instance in pieces, with junk and a
 * frame whose last byte is corrupted in between. It checks that only whole valid frames reach the
 * response handler, in order, and that CRCCalculator gives the standard check value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SReader.Helper;
using SReader.Rcp;
using Xunit;

namespace SReader.Tests
{
    public class RcpProtocolTests
    {
        [Fact]
        public void Frames_are_reassembled_across_reads_after_junk_and_bad_CRC_frames_are_skipped()
        {
            RcpProtocol protocol = RcpProtocol.Instance;
            List<byte[]> received = new List<byte[]>();
            protocol.RspPacketHandler = received.Add;
            try
            {
                byte[] version = protocol.BuildCmdPacketByte(0x01, 182, new byte[] { 0x01, 0xA5, 0x5A, 0xA5 });
                byte[] ack = protocol.BuildCmdPacketByte(0x7F, 0x00, null);
                byte[] bad = protocol.BuildCmdPacketByte(0x01, 108, new byte[] { 0x00 });
                bad[bad.Length - 1] ^= 0xFF;

                // Six bytes are not a whole frame, so nothing may be handed on yet.
                protocol.ReceiveBytes(version.Take(6).ToArray());
                Assert.Empty(received);
                // The rest of the first frame, three junk bytes, the corrupted frame and the ack
                // all arrive in one read; the handler must get exactly the two good frames.
                protocol.ReceiveBytes(version.Skip(6).Concat(new byte[] { 0x00, 0x7E, 0x12 }).Concat(bad).Concat(ack).ToArray());

                Assert.Equal(new[] { version, ack }, received);
                // CRC-16/CCITT's check value
                Assert.Equal(new byte[] { 0x29, 0xB1 }, CRCCalculator.Cal_CRC16(Encoding.ASCII.GetBytes("123456789")));
            }
            finally
            {
                // Instance is shared by every test, so the handler is cleared or later frames
                // would keep landing in this list.
                protocol.RspPacketHandler = null;
            }
        }
    }
}
