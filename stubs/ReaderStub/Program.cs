// ReaderStub: a stand-in for the serial RFID reader, a device that is not rebuilt here.
// ReaderStub PATH VERSION [MODULE] makes a pseudo-terminal, links its slave at PATH and plays a reader
// whose bootloader is VERSION (P0, P1, S1, S2 or S4) and, with MODULE (P0 or P1), an RFID module behind
// it that 108 [01] switches to. It answers the downloader's commands, keeps a memory that data packets
// write and 179 reads, and prints one line per frame it takes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using SReader.Helper;

namespace ReaderStub
{
    //====================================================================================================
    // One bootloader: its version and its memory
    //====================================================================================================
    class Device
    {
        public readonly uint Version;
        public readonly byte[] Memory = new byte[0x20000];

        public Device(uint version)
        {
            Version = version;
            for (int i = 0; i < Memory.Length; i++) Memory[i] = 0xFF;
        }
    }

    static class Program
    {
        //====================================================================================================
        // Constants
        //====================================================================================================
        const uint VER_P0 = 0xFFFFFFFF;
        const uint VER_S4 = 0x0DA55AA5;

        static readonly Dictionary<string, uint> Versions = new Dictionary<string, uint>
        {
            { "P0", VER_P0 }, { "P1", 0x105AA55A }, { "S1", 0xA55AA501 }, { "S2", 0x01A55AA5 }, { "S4", VER_S4 },
        };

        // The data packet each bootloader takes
        static readonly Dictionary<uint, byte> DataPackets = new Dictionary<uint, byte>
        {
            { VER_P0, 0x57 }, { 0x105AA55A, 0x57 }, { 0x01A55AA5, 0x59 }, { VER_S4, 0x7E },
        };

        const byte S4_PACKET_CODE = 0x02;
        const uint S4_DATA_LENGTH = 256;
        const uint S4_IMAGE_LOW = 0x8000;
        const uint S4_IMAGE_HIGH = 0x1FFFF;
        const int DUMP_CHUNK = 128;

        const byte BAND = 0x02;     // US
        const byte CHANNEL = 5;
        const byte BATTERY = 87;

        const int O_RDWR = 2;
        const int O_NOCTTY = 0x100;

        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int symlink(string target, string path);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        //====================================================================================================
        // Variables
        //====================================================================================================
        static int m_master;
        static Device m_reader;
        static Device m_module;
        static Device m_active;
        static readonly List<byte> m_received = new List<byte>();

        static int Main(string[] args)
        {
            if (args.Length < 2 || !Versions.ContainsKey(args[1]) || (args.Length > 2 && !Versions.ContainsKey(args[2])))
            {
                Console.Error.WriteLine("usage: ReaderStub PATH VERSION [MODULE]   (P0, P1, S1, S2, S4)");
                return 2;
            }
            m_reader = new Device(Versions[args[1]]);
            m_module = (args.Length > 2) ? new Device(Versions[args[2]]) : null;
            m_active = m_reader;

            m_master = posix_openpt(O_RDWR | O_NOCTTY);
            grantpt(m_master);
            unlockpt(m_master);
            string slave = Marshal.PtrToStringAnsi(ptsname(m_master));

            // The stand-in holds the slave open itself, raw, so the pty stays up while the program
            // closes and opens it again.
            int slaveFd = open(slave, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slaveFd, termios);
            cfmakeraw(termios);
            tcsetattr(slaveFd, 0, termios);

            File.Delete(args[0]);
            symlink(slave, args[0]);
            Console.WriteLine("reader {0}{1} on {2}", args[1], (m_module != null) ? " with module " + args[2] : "", args[0]);

            byte[] buffer = new byte[4096];
            while (true)
            {
                int count = (int)read(m_master, buffer, (IntPtr)buffer.Length);
                if (count <= 0)
                {
                    Thread.Sleep(50);
                    continue;
                }
                for (int i = 0; i < count; i++) m_received.Add(buffer[i]);
                TakeFrames();
            }
        }

        //====================================================================================================
        // Frames: BB type ... 7E crcHi crcLo; the raw data packets 0x57, 0x59 and 0x60 carry a 16-bit
        // address and a fixed data size, the others a 16-bit length after the code
        //====================================================================================================
        static void TakeFrames()
        {
            while (m_received.Count > 0)
            {
                if (m_received[0] != 0xBB)
                {
                    m_received.RemoveAt(0);
                    continue;
                }
                if (m_received.Count < 5) return;

                int total;
                switch (m_received[1])
                {
                    case 0x57: total = 4 + 16 + 3; break;
                    case 0x59: total = 4 + 256 + 3; break;
                    case 0x60: total = 4 + 128 + 3; break;
                    default: total = 5 + (m_received[3] << 8) + m_received[4] + 3; break;
                }
                if (m_received.Count < total) return;

                byte[] frame = m_received.GetRange(0, total).ToArray();
                byte[] crc = CRCCalculator.Cal_CRC16(m_received.GetRange(0, total - 2).ToArray());
                if (frame[total - 3] != 0x7E || frame[total - 2] != crc[0] || frame[total - 1] != crc[1])
                {
                    Console.WriteLine("bad frame {0:X2}: skipped", frame[1]);
                    m_received.RemoveAt(0);
                    continue;
                }
                m_received.RemoveRange(0, total);

                if (frame[1] == 0x00)
                {
                    byte[] payload = new byte[total - 8];
                    Array.Copy(frame, 5, payload, 0, payload.Length);
                    Command(frame[2], payload);
                }
                else if (frame[1] == 0x7E)
                {
                    uint length = (uint)((frame[3] << 8) + frame[4]) - 4;
                    Data(0x7E, ReadBigEndian(frame, 5, 4), frame, 9, (int)length, frame[2] == S4_PACKET_CODE && length == S4_DATA_LENGTH);
                }
                else
                {
                    Data(frame[1], ReadBigEndian(frame, 2, 2), frame, 4, total - 7, true);
                }
            }
        }

        static void Command(byte code, byte[] payload)
        {
            Console.WriteLine("command {0} [{1}]", code, BitConverter.ToString(payload));

            switch (code)
            {
                case 182:
                    if (m_active.Version == VER_P0)
                    {
                        Reply(255, new byte[] { code });
                        break;
                    }
                    ByteBuilder version = new ByteBuilder();
                    version.Append(BigEndian(m_active.Version));
                    if (m_active.Version == VER_S4)
                    {
                        version.Append(new byte[3]);
                        version.Append(S4_PACKET_CODE);
                        version.Append(BitConverter.GetBytes(S4_DATA_LENGTH));
                        version.Append(BitConverter.GetBytes(S4_IMAGE_LOW));
                        version.Append(BitConverter.GetBytes(S4_IMAGE_HIGH));
                    }
                    Reply(code, version.GetByteArray());
                    break;

                case 0x03:
                    ByteBuilder info = new ByteBuilder();
                    info.Append(payload[0]);
                    if (payload[0] == 0xB0)
                    {
                        info.Append(BAND);
                        info.Append(CHANNEL);
                    }
                    else if (payload[0] == 0xB1)
                    {
                        info.Append(BAND);
                        info.Append(BATTERY);
                        info.Append(Encoding.ASCII.GetBytes("STUB-S2 HW1.2 FW3.4"));
                    }
                    else
                    {
                        info.Append(Encoding.ASCII.GetBytes("STUB-S4,HW2.0,FW5.1,20261213,SN0042"));
                    }
                    Reply(code, info.GetByteArray());
                    break;

                case 108:
                    // 108 [01] passes the port on to the module behind the reader
                    if (payload.Length == 1 && payload[0] == 0x01 && m_module != null) m_active = m_module;
                    Reply(code, new byte[] { 0x00 });
                    break;

                case 177:
                    Reply(code, new byte[] { 0x00 });
                    break;

                case 179:
                    uint address = ReadBigEndian(payload, 0, payload.Length);
                    byte[] chunk = new byte[Math.Min(DUMP_CHUNK, m_active.Memory.Length - (int)address)];
                    Array.Copy(m_active.Memory, address, chunk, 0, chunk.Length);
                    Reply(code, chunk);
                    break;

                case 0x08:
                    // reboot: no answer
                    break;

                default:
                    Reply(255, new byte[] { code });
                    break;
            }
        }

        static void Data(byte type, uint address, byte[] frame, int offset, int length, bool wellFormed)
        {
            Console.WriteLine("data {0:X2} at {1:X8}, {2} bytes", type, address, length);

            byte expected;
            if (!wellFormed || !DataPackets.TryGetValue(m_active.Version, out expected) || expected != type
                || address + length > m_active.Memory.Length)
            {
                Console.WriteLine("refused");
                return;
            }
            Array.Copy(frame, offset, m_active.Memory, address, length);
            Send(0x7F, 0x00, new byte[0]);
        }

        static void Reply(byte code, byte[] payload)
        {
            Send(0x01, code, payload);
        }

        static void Send(byte type, byte code, byte[] payload)
        {
            ByteBuilder frame = new ByteBuilder();
            frame.Append((byte)0xBB);
            frame.Append(type);
            frame.Append(code);
            frame.Append((byte)(payload.Length >> 8));
            frame.Append((byte)(payload.Length & 0xFF));
            frame.Append(payload);
            frame.Append((byte)0x7E);
            frame.Append(CRCCalculator.Cal_CRC16(frame.GetByteArray()));

            byte[] bytes = frame.GetByteArray();
            write(m_master, bytes, (IntPtr)bytes.Length);
        }

        static byte[] BigEndian(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }

        static uint ReadBigEndian(byte[] bytes, int offset, int count)
        {
            uint value = 0;
            for (int i = 0; i < count; i++) value = (value << 8) + bytes[offset + i];
            return value;
        }
    }
}
