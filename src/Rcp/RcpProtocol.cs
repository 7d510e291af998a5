/*
 * Builds command frames and turns received bytes back into response frames. BuildCmdPacketByte
 * lays out start byte 0xBB, type, code, a big-endian 16-bit payload length, the payload, end mark
 * 0x7E and a CRC over everything before it. The Send methods pass the result to Sio, and one of
 * them shows a message box on failure. ReceiveBytes, called on the serial read thread, keeps
 * partial frames in m_received between calls and gives each checked frame to RspPacketHandler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SReader.Driver;
using SReader.Helper;

namespace SReader.Rcp
{
    //====================================================================================================
    // Reader frames: BB type code lenHi lenLo payload[len] 7E crcHi crcLo
    //====================================================================================================
    public class RcpProtocol
    {
        private static readonly RcpProtocol m_instance = new RcpProtocol();

        private readonly List<byte> m_received = new List<byte>();

        public static RcpProtocol Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Takes each whole frame received.
        /// </summary>
        public Action<byte[]> RspPacketHandler { get; set; }

        public byte[] BuildCmdPacketByte(byte type, byte code, byte[] payload)
        {
            // A null payload counts as empty, which gives an 8-byte frame.
            int length = (payload == null) ? 0 : payload.Length;

            ByteBuilder packet = new ByteBuilder();
            packet.Append((byte)0xBB);
            packet.Append(type);
            packet.Append(code);
            packet.Append((byte)(length >> 8));
            packet.Append((byte)(length & 0xFF));
            if (payload != null) packet.Append(payload);
            packet.Append((byte)0x7E);
            // The CRC is computed over the bytes appended so far. For a 3-byte payload that is 9
            // bytes, and the whole frame is 11.
            packet.Append(CRCCalculator.Cal_CRC16(packet.GetByteArray()));

            return packet.GetByteArray();
        }

        public bool SendBytePkt(byte[] packet)
        {
            if (SendBytePktRaw(packet)) return true;

            // The message box blocks the calling thread until it is dismissed.
            MessageBox.Show("Failure to send a packet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        public bool SendBytePktNoMsg(byte[] packet)
        {
            return SendBytePktRaw(packet);
        }

        public bool SendBytePktRaw(byte[] packet)
        {
            return Sio.Instance.Write(packet);
        }

        //====================================================================================================
        // Reassembles the received bytes into frames; bytes that don't begin a whole frame with its
        // end mark and CRC are skipped
        //====================================================================================================
        public void ReceiveBytes(byte[] bytes)
        {
            List<byte[]> frames = new List<byte[]>();

            lock (m_received)
            {
                m_received.AddRange(bytes);

                while (m_received.Count > 0)
                {
                    if (m_received[0] != 0xBB)
                    {
                        m_received.RemoveAt(0);
                        continue;
                    }
                    // Five bytes are needed before the length in bytes 3 and 4 can be read.
                    if (m_received.Count < 5) break;

                    // The total is the 5 header bytes, the payload, the end mark and 2 CRC bytes,
                    // so length bytes 00 03 give 11.
                    int total = (m_received[3] << 8) + m_received[4] + 8;
                    if (m_received.Count < total) break;

                    byte[] frame = m_received.GetRange(0, total).ToArray();
                    byte[] crc = CRCCalculator.Cal_CRC16(m_received.GetRange(0, total - 2).ToArray());
                    if (frame[total - 3] != 0x7E || frame[total - 2] != crc[0] || frame[total - 1] != crc[1])
                    {
                        // Only the leading 0xBB is dropped, so a start byte inside the rejected
                        // bytes can begin the next frame.
                        m_received.RemoveAt(0);
                        continue;
                    }

                    m_received.RemoveRange(0, total);
                    frames.Add(frame);
                }
            }

            // Frames are delivered after the lock is released, so a handler never runs while
            // m_received is held.
            foreach (byte[] frame in frames)
            {
                // With no handler set, complete frames are discarded.
                if (RspPacketHandler != null) RspPacketHandler(frame);
            }
        }
    }
}
