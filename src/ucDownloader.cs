/*
 * Flashes Intel HEX firmware images to a reader or its RFID module over the serial link, and dumps
 * device memory back out as an Intel HEX file. Image bytes live in the shared buffer m_imageData,
 * which is filled with 0xFF, loaded by parseHexFile/ParseLine and classified by
 * getImageBootloaderVersion from fixed offsets. Update and Dump each run on the worker thread
 * newThread. That thread sends RCP commands and polls the volatile flags m_rcpAckReceived and
 * m_rcpNackReceived and the m_bytesDump slot, which ParseRsp sets when it is handed a received
 * packet; UI work is marshalled back with Invoke. Before an update the reader's bootloader version
 * is queried with command 182, and it must equal the image's version, because it selects the
 * packet builder and the packet size.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using SReader.Driver;
using SReader.Rcp;
using SReader.Helper;

using Thread = System.Threading.Thread;

namespace SReader.Tools
{
    public partial class ucDownloader : System.Windows.Forms.UserControl
    {
        //====================================================================================================
        // Constants
        //====================================================================================================
        const int PACKET_SIZE_P1_16     = 16;
        const int PACKET_SIZE_P1_1024   = 1024;
        /// <summary>
        /// Payload bytes per data packet for each packet format; UpdateProcess advances
        /// imageAddress by the same amount so consecutive packets cover the image without gaps or
        /// overlap.
        /// </summary>
        const int PACKET_SIZE_S2    = 256;
        const int PACKET_SIZE_S3    = 128;
        const int PACKET_SIZE_S4    = 256;
        
        /// <summary>
        /// Compared both with the 4 bytes read from the image (getImageBootloaderVersion) and with
        /// the value the reader reports (ParseRsp case 182). S2 and S3 share one value, so in every
        /// chain below that tests S2 first, a reader or image with that value takes the S2 path
        /// (256-byte packets, BuildDataImagePacketS2).
        /// </summary>
        const uint BOOTLOADER_VER_P0    = 0xFFFFFFFF;   // XXX.P0 - EC47 or older
        const uint BOOTLOADER_VER_P1    = 0x105AA55Au;  //   1.P1 - D841 or higher
        const uint BOOTLOADER_VER_S1    = 0xA55AA501u;  //   8051 S1
        const uint BOOTLOADER_VER_S2    = 0x01A55AA5u;  //   1.S2
        const uint BOOTLOADER_VER_S3    = 0x01A55AA5u;  //   1.S3
        const uint BOOTLOADER_VER_S4    = 0x0DA55AA5u;  //   1.S4
        
        /// <summary>
        /// Default display and dump length (32768 bytes) set by InitDisplayCode;
        /// getImageBootloaderVersion also classes any image whose lowest address is at or above it
        /// as S4.
        /// </summary>
        const int MAX_CODE_LENGTH_INIT = 32 * 1024;

        //====================================================================================================
        // Variables
        //====================================================================================================
        private uint m_imageAddressMin;
        /// <summary>
        /// With m_imageAddressMin, the byte range covered by the data records of the last parsed
        /// file, max being exclusive; parseHexFile seeds min with the buffer length and max with 0
        /// so the first record replaces both.
        /// </summary>
        private uint m_imageAddressMax;
        
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox textBoxFilename;
        private System.Windows.Forms.Button buttonFileOpen;
        private System.Windows.Forms.TextBox textBoxCodeList;
        private System.Windows.Forms.OpenFileDialog openFileDialogHex;
        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.ProgressBar progressBarUpdate;
        private System.Windows.Forms.Button buttonFileNew;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox textBoxInfo;
        private System.Windows.Forms.Button buttonGetInfo;
        
        private System.Windows.Forms.GroupBox groupBoxImageInfo;
        private System.Windows.Forms.TextBox textImageBoxBootloader;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBoxReaderBootLoader;
        private System.Windows.Forms.Label label5;
        
        System.Windows.Forms.Button buttonDump;


        /// <summary>
        /// monThread runs ThreadReadInfo for Get Info; newThread runs either UpdateProcess or
        /// DumpProcess, and both button handlers check IsAlive so only one of those two runs at a
        /// time.
        /// </summary>
        Thread monThread = null;
        Thread newThread = null;

        /// <summary>
        /// Image indexed by absolute device address (128 KiB); ParseLine, the packet builders,
        /// DumpProcess and SaveDumpData all index it directly, so every address they touch must
        /// stay below 131072.
        /// </summary>
        byte[] m_imageData = new byte[131072];
        /// <summary>
        /// Set only by getImageBootloaderVersion; UpdateProcess requires it to equal
        /// m_readerBootloaderVersion, and eraseValidKey picks its command from it.
        /// </summary>
        uint m_imageBootloaderVersion = 0;

        /// <summary>
        /// Range shown by UpdateDisplayCode; DumpProcess reads the device from 0 up to the max, and
        /// SaveDumpData exports 0 up to the max, so the dump length follows whatever range is
        /// currently shown.
        /// </summary>
        uint m_imageDisplayedAddressMin = 0;
        uint m_imageDisplayedAddressMax = 0;

        /// <summary>
        /// Set by ParseRsp for commands 21/179: false when the reply payload is 3 or 6 bytes, true
        /// when it carries dump data.
        /// </summary>
        bool m_bBootloaderMode = false;
        /// <summary>
        /// Written by getReaderBootloaderVersion, which resets it to P0 as a "no reply yet"
        /// sentinel, and by ParseRsp on a 182 reply; it selects the packet format and address width
        /// used by the update and dump code.
        /// </summary>
        uint m_readerBootloaderVersion = 0;

        /// <summary>
        /// Written by ParseRsp on whatever thread delivers packets and polled by the worker loops;
        /// volatile makes every poll re-read the field. Each sender clears the flag before sending
        /// so an earlier acknowledgement is not taken for the new one.
        /// </summary>
        volatile bool m_rcpAckReceived = false;
        volatile bool m_rcpNackReceived = false;

        /// <summary>
        /// Filled from an S4 version reply: the packet code goes into BuildDataImagePacketS4's
        /// third byte, and the maximum length is both the payload per packet and the address step
        /// in UpdateProcess.
        /// </summary>
        uint m_rcpExtPktCode = 0;
        uint m_rcpExtPktMaxlen = 0;

        /// <summary>
        /// Decoded from bytes 17..24 of an S4 version reply as little-endian 32-bit values; in this
        /// control they are only written to the console.
        /// </summary>
        uint m_rcpExtImgAddLow = 0;
        uint m_rcpExtImgAddHigh = 0;
        uint m_rcpExtImgAddValid = 0;

        /// <summary>
        /// DumpProcess sets this to null before each request, and ParseRsp stores the reply payload
        /// here; a non-null value is the signal that the chunk arrived.
        /// </summary>
        private byte[] m_bytesDump = null;

        private bool m_bDumpMode = true;
        private System.Windows.Forms.RadioButton rbReaderS4;
        private System.Windows.Forms.RadioButton rbReaderS3;
        private System.Windows.Forms.RadioButton rbReaderS2;
        private System.Windows.Forms.RadioButton rbImgS4;
        private System.Windows.Forms.RadioButton rbImgS3;
        private System.Windows.Forms.RadioButton rbImgS2;
        private System.Windows.Forms.RadioButton rbImgP1;
        private System.Windows.Forms.RadioButton rbReaderS1;
        private System.Windows.Forms.RadioButton rbImgS1;
        private System.Windows.Forms.RadioButton rbReaderP1_16;
        private System.Windows.Forms.RadioButton rbReaderP1_1024;
        private System.Windows.Forms.RadioButton rbImgP0;

        /// <summary>
        /// Upper 16 address bits from the last type 04 record, added to the offset of every
        /// following type 00 record; parseHexFile resets it to 0 for each file.
        /// </summary>
        uint m_imageAddressBase = 0;

        //====================================================================================================
        // Constructor
        //====================================================================================================
        public ucDownloader()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        //=====================================================
        
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbTargetReader;
        private System.Windows.Forms.RadioButton rbTargetRFID;

        
        /// <summary>
        /// DesignMode returns early so the designer does not run the buffer setup; an empty reader
        /// bootloader box gets the placeholder "Legacy".
        /// </summary>
        private void FormDownloader_Load(object sender, EventArgs e)
        {
            if (this.DesignMode) return;

            if (textBoxReaderBootLoader.Text == "") textBoxReaderBootLoader.Text = "Legacy";

            InitDisplayCode();
        }

        /// <summary>
        /// Resets the view to a blank 32768-byte image of 0xFF and redraws it; used on load and by
        /// the New button. The parsed range fields and the file name are left as they are.
        /// </summary>
        private void InitDisplayCode()
        {
            m_imageDisplayedAddressMin = 0;
            m_imageDisplayedAddressMax = MAX_CODE_LENGTH_INIT;
            
            // Fills the buffer with 0xFF so addresses no record writes display, export and
            // transmit as FF.
            for (int i = 0; i < m_imageData.Length; i++) m_imageData[i] = 0xFF;
            UpdateDisplayCode();
        }

        private void ucDownloader_VisibleChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Requests one dump chunk with command 179 and reports only whether the packet went out;
        /// the reply is awaited by DumpProcess through m_bytesDump. Non-S4 readers get a 2-byte
        /// big-endian address, S4 readers a 4-byte one: for 0x12345 a non-S4 reader receives 23 45
        /// (bits above 16 are dropped) and an S4 reader 00 01 23 45.
        /// </summary>
        bool SendDumpCommandPacket(uint address)
        {
            ByteBuilder tr = new ByteBuilder();
            if (m_readerBootloaderVersion != BOOTLOADER_VER_S4)
            {
                tr.Append((byte)((address & 0xFF00) >> 8));
                tr.Append((byte)(address & 0xFF));
            }
            else
            {
                tr.Append((byte)((address & 0xFF000000) >> 24));
                tr.Append((byte)((address & 0x00FF0000) >> 16));
                tr.Append((byte)((address & 0x0000FF00) >> 8));
                tr.Append((byte)(address & 0x000000FF));
            }

            m_rcpAckReceived = false;
            if (!RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 179, tr.GetByteArray())))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Runs on newThread. It requests chunks from address 0 until dump_add reaches
        /// m_imageDisplayedAddressMax, copies each reply into m_imageData and formats it as a hex
        /// listing. The chunk size is whatever length the device returns, and dump_add advances by
        /// that length. The text is flushed to the list box in batches, and the buttons are
        /// re-enabled and SaveDumpData offered on the UI thread at the end.
        /// </summary>
        public void DumpProcess()
        {
            // Capacity estimate only; the builder is emptied after every flush, so it never holds
            // the whole dump.
            StringBuilder sb = new StringBuilder(((int)m_imageDisplayedAddressMax * 4));

            bool retStatus = true;

            byte[] recvBytes = new byte[44];
            uint dump_add = 0;

            try
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                {
                    // The progress scale is in bytes, matching the progressBarUpdate.Value =
                    // dump_add updates below.
                    progressBarUpdate.Maximum = (int)m_imageDisplayedAddressMax;
                }));

                while (dump_add < m_imageDisplayedAddressMax)
                {
                    // Cleared before sending so a reply from the previous request cannot be taken
                    // for this one.
                    m_bytesDump = null;

                    if (!SendDumpCommandPacket(dump_add))
                    {
                        retStatus = false;
                        break;
                    }

                    // Waits up to about 2001 polls of 5 ms, roughly 10 s plus scheduling delay,
                    // for ParseRsp to deliver the chunk.
                    int nTimeOut = 0;
                    while (m_bytesDump == null)
                    {
                        if (nTimeOut > 2000)
                        {
                            retStatus = false;
                            break;
                        }
                        Thread.Sleep(5);
                        nTimeOut++;
                    }
                    if (!retStatus) break;

                    nTimeOut = 0;

                    for (int i = 0; i < m_bytesDump.Length; i++)
                    {
                        // Offsets are counted from the chunk start, so the 16-byte rows and their
                        // address prefixes line up only when every reply length is a multiple of
                        // 16.
                        if ((i % 16) == 0) sb.Append(string.Format("{0:X08}   ", dump_add + i));

                        // No bounds check: dump_add + i must stay below m_imageData.Length
                        // (131072), or an IndexOutOfRangeException ends the dump through the
                        // catch.
                        m_imageData[dump_add + i] = m_bytesDump[i];
                        
                        sb.Append(string.Format("{0:X02} ", m_bytesDump[i]));
                        if ((i % 16) == 15) sb.Append("\r\n");
                    }

                    // Flushes when the chunk just processed starts on a 256-byte boundary. With
                    // 16-byte replies, the first flush writes chunk 0, and the next writes chunks
                    // 16 through 256 together.
                    if ((dump_add % 256) == 0)
                    {
                        this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                        {
                            textBoxCodeList.AppendText(sb.ToString());
                            progressBarUpdate.Value = (int)dump_add;
                        }));
                        sb.Remove(0, sb.Length);
                    }

                    // Advancing by the received length lets the device decide the chunk size; the
                    // loop condition compares against the displayed maximum, not a chunk count.
                    dump_add += (uint)m_bytesDump.Length;
                }
            }
            catch (Exception e)
            {
                // Any exception, including the index error noted above, ends the loop; retStatus
                // keeps its value, so the "Dump Falied" message below is not shown for it, and the
                // partial text is still appended.
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            

            // Writes out whatever was gathered since the last 256-byte flush.
            this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
            {
                textBoxCodeList.AppendText(sb.ToString());
                progressBarUpdate.PerformStep();
            }));
            sb.Remove(0, sb.Length);

            if (!retStatus)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                {
                    MessageBox.Show("Dump Falied", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }));
            }
            else if (dump_add >= m_imageDisplayedAddressMax)
            {
                retStatus = true;
            }

            // Runs whether or not the dump succeeded, so the save dialog is offered even after a
            // failure or timeout, with whatever bytes m_imageData holds.
            this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
            {
                progressBarUpdate.Value = 0;

                buttonFileNew.Enabled = true;
                buttonFileOpen.Enabled = true;
                buttonDump.Enabled = true;
                buttonUpdate.Enabled = true;

                SaveDumpData();
            }));
        }

        /// <summary>
        /// Builds an Intel HEX text of m_imageData from address 0 up to m_imageDisplayedAddressMax
        /// in 16-byte type 00 records. A type 04 extended linear address record is written whenever
        /// the upper 16 address bits change, and the text ends with the 01 end record. Each
        /// checksum is the two's complement of the byte sum of the record, computed in a byte so it
        /// wraps modulo 256. The text is written only if the user confirms the save dialog.
        /// </summary>
        private void SaveDumpData()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                {
                    SaveDumpData();
                }));
            }

            uint nAdrsBase = 0;
            StringBuilder sb = new StringBuilder();
            byte length;

            // Start Linear Address Record
            sb.Append(":020000040000FA\r\n");

            // Steps in 16-byte records, so a maximum that is not a multiple of 16 still emits a
            // full last record containing bytes past it.
            for (uint adr = 0; adr < m_imageDisplayedAddressMax; adr += 16)
            {
                // New Linear Address Record
                if (nAdrsBase != ((adr & 0xFFFF0000) >> 16))
                {
                    // At adr 0x10000 the base becomes 1 and the record written is :020000040001F9,
                    // since 02+04+00+01 = 07, ~07 = F8 and F8+1 = F9.
                    nAdrsBase = (adr & 0xFFFF0000) >> 16;

                    sb.Append(":");
                    // Data Length
                    sb.Append(2.ToString("X02"));
                    // Checksum
                    byte chksum = 2;
                    // Address, Record Type
                    sb.Append("000004");
                    // The record's address field 0000 adds nothing to the sum, so only the length
                    // 2, the type 4 and the two data bytes are summed.
                    chksum += 0x04;
                    // Data
                    sb.Append((nAdrsBase & 0xFFFF).ToString("X04"));
                    chksum += (byte)((nAdrsBase & 0xFF00) >> 8);
                    chksum += (byte)(nAdrsBase & 0xFF);
                    // Checksum
                    chksum = (byte)(~chksum);
                    // Negating the byte sum makes the whole record, checksum included, sum to 0
                    // modulo 256, which is what ParseLine checks when reading.
                    chksum += 1;
                    sb.Append(chksum.ToString("X02"));
                    // EOL
                    sb.Append("\r\n");
                }

                // Append Data Records.
                sb.Append(":");

                // Data Length
                sb.Append(16.ToString("X02"));
                // Despite its name, this is the running checksum, seeded with the record's byte
                // count 16.
                length = 16;

                // Address
                sb.Append((adr & 0xFFFF).ToString("X04"));
                length += (byte)((adr & 0xFF00) >> 8);
                length += (byte)(adr & 0xFF);

                // Record Type
                sb.Append("00");

                for (int i = 0; i < 16; i++)
                {
                    sb.Append(m_imageData[adr + i].ToString("X02"));
                    // For adr 0x0010 with all data FF: 16 + 0x00 + 0x10 + 16×0xFF = 4112, which
                    // wraps to 0x10 in the byte; ~0x10 + 1 = 0xF0 is the checksum.
                    length += m_imageData[adr + i];
                }
                length = (byte)(~length);
                length += 1;
                sb.Append(length.ToString("X02"));
                sb.Append("\r\n");
            }

            // End Of Linear Address Record
            sb.Append(":00000001FF\r\n");

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.DefaultExt = "hex";
            sfd.Filter = "HEX (*.hex)|*.hex|All Files(*.*)|*.*";
            sfd.FilterIndex = 0;
            sfd.RestoreDirectory = true;
            // The default file name is "dump_" followed by the current local time as year, month,
            // day, hour, minute and second digits.
            string fn = DateTime.Now.Year.ToString("0000") +
                DateTime.Now.Month.ToString("00") +
                DateTime.Now.Day.ToString("00") +
                DateTime.Now.Hour.ToString("00") +
                DateTime.Now.Minute.ToString("00") +
                DateTime.Now.Second.ToString("00");
            sfd.FileName = "dump_" + fn + ".hex";

            // Cancelling the dialog discards the generated text; nothing is kept for a later save.
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                using (StreamWriter sw = new StreamWriter(sfd.FileName))
                {
                    sw.Write(sb.ToString());
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Decodes one record (already upper-cased by parseHexFile) into aBytes, then verifies and
        /// applies it. All bytes, including the trailing checksum, are summed into a 16-bit short,
        /// and the record is valid when the low byte is 0. For example, :0400100001020304E2 sums to
        /// 0x100 and passes. Type 00 data records are copied into m_imageData and widen the address
        /// range; type 04 sets the base. Every other type, such as the 01 end record, is accepted
        /// and ignored.
        /// </summary>
        void ParseLine(string line)
        {
            uint low_add = 0;

            int record_type = 0;
            short crc = 0;
            // Sized by the line's character count, at least 32, so every hex pair of the record
            // fits.
            byte[] aBytes = new byte[Math.Max(32, line.Length / 2)];

            // An empty line throws an index exception here; like these explicit exceptions, it is
            // reported by parseHexFile with the line number.
            if (line[0] != ':') throw new Exception("Record Mark (:) Error");
            line = line.Remove(0, 1);

            for (int i = 0; i < line.Length / 2; i++)
            {
                // Each character is converted separately; a non-hex character throws a
                // FormatException, and an odd trailing character is ignored by the pair count.
                aBytes[i] = (byte)((Convert.ToByte(line[i * 2].ToString(), 16) << 4) + Convert.ToByte(line[i * 2 + 1].ToString(), 16));
                crc += aBytes[i];
            }

            if ((crc & 0xff) != 0) throw new Exception("Image CRC Error");

            record_type = aBytes[3];
            if (record_type == 0)
            {
                int data_length = aBytes[0];
                // The 16-bit big-endian record offset plus the current base; with a base of
                // 0x00010000 and offset 0x2000, data is stored from 0x12000.
                low_add = (uint)((aBytes[1] << 8) + aBytes[2] + m_imageAddressBase);
                for (int i = 0; i < data_length; i++)
                {
                    // Data goes straight into m_imageData; an address at or beyond its 131072
                    // bytes throws, and parseHexFile reports that as a file error.
                    m_imageData[low_add + i] = aBytes[4 + i];
                }

                // The maximum is an exclusive end; a 4-byte record at 0x10 makes it at least 0x14.
                if (m_imageAddressMax < low_add + data_length) m_imageAddressMax = (uint)(low_add + data_length);
                if (m_imageAddressMin > low_add) m_imageAddressMin = low_add;
            }
            else if (record_type == 0x04)
            {
                // Data bytes 4 and 5 form the upper 16 address bits; :020000040001F9 sets the base
                // to 0x00010000.
                m_imageAddressBase = (uint)((aBytes[4] << 8) + aBytes[5]) << 16;
            }
        }

        /// <summary>
        /// Sends command 108 with 0x01 when the reader reports S2, S3 or S4 (the packet is the same
        /// for all three); for any other version nothing is sent, but the wait still runs. It
        /// returns false on a send failure or when neither an acknowledgement nor a NACK arrives
        /// within about 1.1 s; a NACK also counts as success.
        /// </summary>
        bool activateRfidBootloader()
        {
            m_rcpAckReceived = false;
            m_rcpNackReceived = false;

            if (m_readerBootloaderVersion == BOOTLOADER_VER_S2)
            {
                if (!RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 108, new byte[] { 0x01 })))
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageBox.Show("Failure to send a packet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                    return false;
                }
            }
            else if (m_readerBootloaderVersion == BOOTLOADER_VER_S3)
            {
                if (!RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 108, new byte[] { 0x01 })))
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageBox.Show("Failure to send a packet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                    return false;
                }
            }
            else if (m_readerBootloaderVersion == BOOTLOADER_VER_S4)
            {
                if (!RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 108, new byte[] { 0x01 })))
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageBox.Show("Failure to send a packet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                    return false;
                }
            }

            // nTimeOut is tested before it is incremented, so up to 11 sleeps of 100 ms pass
            // before giving up.
            int nTimeOut = 0;
            while (!m_rcpAckReceived && !m_rcpNackReceived)
            {
                if (nTimeOut > 10) return false;
                nTimeOut++;
                Thread.Sleep(100);
            }

            return true;
        }

        /// <summary>
        /// Runs on newThread for the Update button. The order is: query the reader's bootloader
        /// version; for the RFID target, switch the module into its bootloader and query again;
        /// require the image and reader versions to match; erase the valid key; reconnect the port
        /// for S4. It then streams the image in fixed-size packets, waiting for an acknowledgement
        /// after each, and on success sends the reboot command. Buttons are re-enabled on the UI
        /// thread in every outcome.
        /// </summary>
        void UpdateProcess()
        {
            bool retStatus = true;
            
            uint len;

            // get reader bootloader version
            if (retStatus)
            {
                // getReaderBootloaderVersion fails only when the request cannot be sent; a reader
                // that never answers leaves the version at P0.
                retStatus = getReaderBootloaderVersion();
            }

            if (rbTargetRFID.Checked)
            {
                // The result overwrites retStatus, so on the RFID path a failed first version
                // query is not carried forward.
                retStatus = activateRfidBootloader();
                Thread.Sleep(100);
                if (retStatus)
                {
                    // get reader bootloader version
                    retStatus = getReaderBootloaderVersion();
                }
            }

            // Checked even after an earlier failure; when neither side was recognised, both are P0
            // and this check passes.
            if (m_imageBootloaderVersion != m_readerBootloaderVersion)
            {
                retStatus = false;
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                {
                    MessageBox.Show("Image is not matched with reader bootloader", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }));
            }

            // erase valid key
            if (retStatus)
            {
                retStatus = eraseValidKey();
            }

            // reconnect for reader bootloader
            if (retStatus && m_readerBootloaderVersion == BOOTLOADER_VER_S4)
            {
                // S4 goes through portReconnect before the transfer; the erase step has to come
                // first.
                retStatus = portReconnect();
            }

            if (rbTargetRFID.Checked)
            {
                // These target checks only show a warning; retStatus is not changed, so the update
                // continues.
                if (m_imageBootloaderVersion != BOOTLOADER_VER_P0 && m_imageBootloaderVersion != BOOTLOADER_VER_P1)
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageBox.Show("Invalid Target", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                }
            }
            if (rbTargetReader.Checked)
            {
                if (m_imageBootloaderVersion == BOOTLOADER_VER_P0 || m_imageBootloaderVersion == BOOTLOADER_VER_P1)
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageBox.Show("Invalid Target", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                }
            }

            if (!retStatus)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                {
                    buttonFileNew.Enabled = true;
                    buttonFileOpen.Enabled = true;
                    buttonDump.Enabled = true;
                    buttonUpdate.Enabled = true;

                    progressBarUpdate.Value = 0;
                }));
            }
            else
            {
                // For every format except S4 the transfer starts at address 0, so any bytes below
                // the first record go out as 0xFF filler; S4 starts at the aligned minimum
                // address.
                uint imageAddress = 0;

                len = 0;
                if (m_readerBootloaderVersion == BOOTLOADER_VER_P0)
                {
                    len = 16;   // len for Pega0
                }
                else if (m_readerBootloaderVersion == BOOTLOADER_VER_S2)
                {
                    len = PACKET_SIZE_S2;
                }
                else if (m_readerBootloaderVersion == BOOTLOADER_VER_S3)
                {
                    len = PACKET_SIZE_S3;
                }
                else if (m_readerBootloaderVersion == BOOTLOADER_VER_S4)
                {
                    imageAddress = m_imageAddressMin;
                    // The S4 step comes from the device's version reply; if none was received it
                    // is 0, the len != 0 guard below skips the transfer, and the buttons are
                    // simply re-enabled.
                    len = m_rcpExtPktMaxlen;
                }
                else
                {
                    len = 16;   // len for Pega0
                }
                
                if (len != 0)
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        // One progress step per packet. For example, a range of 0x100..0x8100 sent
                        // in 256-byte packets gives a maximum of 128.
                        progressBarUpdate.Maximum = (int)((m_imageAddressMax - m_imageAddressMin) / len);
                    }));

                    // A fixed 500 ms pause before the first data packet, after the erase, the
                    // reconnect and the bootloader switch.
                    System.Threading.Thread.Sleep(500);
                    try
                    {
                        while (imageAddress < m_imageAddressMax)
                        {
                            byte[] trPacketByte;
                            if (m_readerBootloaderVersion == BOOTLOADER_VER_P0)
                            {
                                trPacketByte = BuildDataImagePacketP0(imageAddress);
                            }
                            else if (m_readerBootloaderVersion == BOOTLOADER_VER_S2)
                            {
                                trPacketByte = BuildDataImagePacketS2(imageAddress);
                            }
                            else if (m_readerBootloaderVersion == BOOTLOADER_VER_S3)
                            {
                                trPacketByte = BuildDataImagePacketS3(imageAddress);
                            }
                            else if (m_readerBootloaderVersion == BOOTLOADER_VER_S4)
                            {
                                trPacketByte = BuildDataImagePacketS4(imageAddress);
                            }
                            else
                            {
                                trPacketByte = BuildDataImagePacketP0(imageAddress);
                            }

                            // Cleared before each packet, so only an acknowledgement that arrives
                            // after this send satisfies the wait below.
                            m_rcpAckReceived = false;
                            // send update command
                            if (!RcpProtocol.Instance.SendBytePktRaw(trPacketByte))
                            {
                                throw new Exception("Failure to send a packet");
                            }
                            // Up to 201 polls of 5 ms (about 1 s) per packet; a timeout throws,
                            // ends the loop with imageAddress short of the maximum, and so leaves
                            // retStatus false.
                            int nTimeOut = 0;
                            while (!m_rcpAckReceived)
                            {
                                if (nTimeOut > 200)
                                {
                                    throw new Exception("Time Out      ");
                                }
                                nTimeOut++;
                                Thread.Sleep(5);
                            }

                            this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                            {
                                progressBarUpdate.PerformStep();
                            }));

                            imageAddress += len;
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }

                    // Success means the loop passed the end of the image; any exception leaves
                    // imageAddress below m_imageAddressMax.
                    if (imageAddress >= m_imageAddressMax)
                    {
                        retStatus = true;
                    }
                    else
                    {
                        retStatus = false;
                    }

                    
                    // reboot reader
                    if (retStatus)
                    {
                        // Command 0x08 is sent with SendBytePkt, and its result does not affect
                        // retStatus.
                        if (!RcpProtocol.Instance.SendBytePkt(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 0x08, null)))
                        {
                        }
    
                        // for sys process and device connection re-initialize
                        System.Threading.Thread.Sleep(100);
    
                        int retry;

                        // After an S4 reboot the serial port is closed and reopened, using the
                        // same retry loop as portReconnect, but the outcome here is not checked.
                        if (m_readerBootloaderVersion == BOOTLOADER_VER_S4)
                        {
                            string portName = Sio.Instance.SioConfig.Port;
                            Sio.Instance.Close();
                            System.Threading.Thread.Sleep(100);

                            retry = 0;
                            // ++retry < 30 allows at most 29 attempts, about 100 ms apart.
                            while (++retry < 30)
                            {
                                if (Sio.Instance.Open())
                                {
                                    // A reopen is accepted only if it lands on the port name saved
                                    // before closing; an open on any other port is closed and the
                                    // loop retries.
                                    if (Sio.Instance.SioConfig.Port == portName)
                                    {
                                        System.Threading.Thread.Sleep(100);
                                        break;
                                    }
                                    else
                                    {
                                        Sio.Instance.Close();
                                    }
                                }
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                    }
                }


                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                {
                    buttonFileNew.Enabled = true;
                    buttonFileOpen.Enabled = true;
                    buttonDump.Enabled = true;
                    buttonUpdate.Enabled = true;

                    progressBarUpdate.Value = 0;
                }));

                // Shown only when the whole image was sent; a failed transfer has shown its error.
                if (retStatus && len != 0)
                {
                    MessageBox.Show("Update complete... " + "Please reset your hardware", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                {
                    // Clears the device information from before the update; Get Info has to be run
                    // again to refresh it.
                    textBoxInfo.Text = "";
                }));
            }
        }

        /// <summary>
        /// Sends the erase command that matches the image's bootloader version. P0 and P1 use
        /// command 177 with 0x0A followed by 0x00 or 0x10; S2/S3 use 108 with 0x00; S4 uses 108
        /// with a 4-byte argument. For S1 or an unmatched version nothing is sent, and the wait
        /// below alone decides the result. It succeeds when ParseRsp reports an acknowledgement
        /// (177 status 0, 108 status 0 or 13, or a generic ack) or a NACK within about 1.1 s.
        /// </summary>
        private bool eraseValidKey()
        {
            m_rcpAckReceived = false;
            m_rcpNackReceived = false;

            if (m_imageBootloaderVersion == BOOTLOADER_VER_P0)
            {
                if (!RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 177, new byte[] { 0x0A, 0x00 })))
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageBox.Show("Failure to send a packet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                    return false;
                }
            }
            else if (m_imageBootloaderVersion == BOOTLOADER_VER_P1)
            {
                if (!RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 177, new byte[] { 0x0A, 0x10 })))
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageBox.Show("Failure to send a packet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                    return false;
                }
            }
            else if (m_imageBootloaderVersion == BOOTLOADER_VER_S2)
            {
                if (!RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 108, new byte[] { 0x00 })))
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageBox.Show("Failure to send a packet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                    return false;
                }
            }
            else if (m_imageBootloaderVersion == BOOTLOADER_VER_S3)
            {
                if (!RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 108, new byte[] { 0x00 })))
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageBox.Show("Failure to send a packet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                    return false;
                }
            }
            else if (m_imageBootloaderVersion == BOOTLOADER_VER_S4)
            {
                if (!RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 108, new byte[] { 0xA5, 0x5A, 0xA5, 0x0D })))
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageBox.Show("Failure to send a packet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                    return false;
                }
            }

            int nTimeOut = 0;
            while (!m_rcpAckReceived && !m_rcpNackReceived)
            {
                if (nTimeOut > 10) return false;
                nTimeOut++;
                Thread.Sleep(100);
            }

            return true;
        }

        /// <summary>
        /// check reader bootloader version and display updated information on textbox
        /// </summary>
        /// <returns></returns>
        private bool getReaderBootloaderVersion()
        {
            // Flushes stale input first, so a queued reply cannot be read as the answer to this
            // request.
            Sio.Instance.Flush();

            // P0 doubles as the "no answer yet" sentinel: any 182 reply changes it, and a NACK
            // means the reader is treated as P0.
            m_readerBootloaderVersion = BOOTLOADER_VER_P0;
            m_rcpNackReceived = false;
            
            if (!RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 182, null)))
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                {
                    MessageBox.Show("Failure to send a packet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }));
                return false;
            }

            // Polls for up to 20 × 100 ms; a timeout still returns true with the version left at
            // P0.
            for (int cnt = 0; cnt < 20; cnt++)
            {
                if (m_readerBootloaderVersion != BOOTLOADER_VER_P0)
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        textBoxReaderBootLoader.Text = "0x" + m_readerBootloaderVersion.ToString("X08");
                    }));
                    break;
                }
                else if (m_rcpNackReceived)
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        textBoxReaderBootLoader.Text = "P0";
                    }));
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }

            return true;
        }

        /// <summary>
        /// after bootloader upgrade for BOOTLOADER_VER_S4, communication reconnection is required
        /// </summary>
        /// <returns></returns>
        private bool portReconnect()
        {
            // Closes the port and reopens it up to 29 times, about 100 ms apart, accepting only
            // the port name used before. It returns false when every attempt failed, which leaves
            // retry at 30.
            int retry = 0;
            string portName = Sio.Instance.SioConfig.Port;
            Sio.Instance.Close();
            System.Threading.Thread.Sleep(100);

            retry = 0;
            while (++retry < 30)
            {
                if (Sio.Instance.Open())
                {
                    if (Sio.Instance.SioConfig.Port == portName)
                    {
                        System.Threading.Thread.Sleep(100);
                        break;
                    }
                    else
                    {
                        Sio.Instance.Close();
                    }
                }
                System.Threading.Thread.Sleep(100);
            }

            if (retry == 30) return false;
            return true;
        }

        /// <summary>
        /// Reloads the image from textBoxFilename: clears the buffer to 0xFF, parses the file,
        /// aligns the range to 16 bytes, copies it to the displayed range, redraws the listing and
        /// classifies the bootloader. The redraw and classification run even when parsing failed,
        /// on whatever records loaded before the bad line. A file without data records leaves min
        /// at 131072 and max at 0, so the displayed range is empty.
        /// </summary>
        bool processImageFile()
        {
            for (int i = 0; i < m_imageData.Length; i++) m_imageData[i] = 0xFF;
            bool parsed = parseHexFile(textBoxFilename.Text);

            // image information update
            if ((m_imageAddressMin & 0x0F) != 0
                && m_imageAddressMin > 0x0F
                )
            {
                // Rounds min down to 16 bytes, e.g. 0x1234 becomes 0x1230; a minimum between 0x01
                // and 0x0F is left unchanged.
                m_imageAddressMin -= (m_imageAddressMin & 0x0F);
            }
            if ((m_imageAddressMax & 0x0F) != 0)
            {
                // Rounds max up to 16 bytes: 0x1235 + 0x0F = 0x1244, and 0x1244 & (0x1244 & ~0xF)
                // = 0x1240. An already aligned max is left alone.
                m_imageAddressMax += 0x0F;
                m_imageAddressMax &= (m_imageAddressMax & 0xFFFFFFF0);
            }

            m_imageDisplayedAddressMin = m_imageAddressMin;
            m_imageDisplayedAddressMax = m_imageAddressMax;

            System.Console.WriteLine("m_nImageAddressMin = {0:X04}", m_imageAddressMin);
            System.Console.WriteLine("m_nImageAddressMax = {0:X04}", m_imageAddressMax);

            UpdateDisplayCode();
            getImageBootloaderVersion();
            return parsed;
        }

        //====================================================================================================
        // "Update" Button
        //====================================================================================================
        private void buttonUpdate_Click(object sender, System.EventArgs e)
        {
            // check reader connection for device information
            if (!Sio.Instance.IsOpened()) return;

            // Update runs only when the serial port is already open; it calls Open again and shows
            // a failure or exception from it. It needs a file name, reparses the file, locks the
            // buttons and starts UpdateProcess on newThread.
            try
            {
                if (!(Sio.Instance.Open()))
                {
                    MessageBox.Show("Failure to open port", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            
            
            if (textBoxFilename.Text == "")
            {
                MessageBox.Show("No file to update", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            
            // The file is parsed again here so edits to the file since Open are picked up; a bad
            // line stops the update.
            if (!processImageFile()) return;

            // Disabled so that no second operation starts while the worker runs; UpdateProcess
            // re-enables them on every path.
            buttonFileNew.Enabled = false;
            buttonFileOpen.Enabled = false;
            buttonDump.Enabled = false;
            buttonUpdate.Enabled = false;

            progressBarUpdate.Minimum = 0;
            // Progress starts at 1 with a step of 1; UpdateProcess sets the maximum to the packet
            // count.
            progressBarUpdate.Value = 1;
            progressBarUpdate.Step = 1;

            if (newThread == null || !newThread.IsAlive)
            {
                newThread = new Thread(new System.Threading.ThreadStart(UpdateProcess));
                newThread.Start();
            }
            else
            {
                MessageBox.Show("Previous command is working", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void buttonFileNew_Click(object sender, EventArgs e)
        {
            InitDisplayCode();
        }

        /// <summary>
        /// Rebuilds the whole listing from m_imageData over the displayed range, 16 bytes per row
        /// with an 8-digit address prefix at each 16-aligned address. An unaligned start, such as
        /// 0x05, makes the first row begin without a prefix and hold only bytes 05..0F. The default
        /// range of 32768 bytes gives 2048 rows.
        /// </summary>
        private void UpdateDisplayCode()
        {
            StringBuilder sb = new StringBuilder();

            for (uint adr = m_imageDisplayedAddressMin; adr < m_imageDisplayedAddressMax; adr++)
            {
                if ((adr % 16) == 0 && adr != m_imageDisplayedAddressMin) sb.AppendLine();
                if ((adr % 16) == 0)
                {
                    sb.Append(string.Format("{0:X08}   ", adr));
                }
                sb.Append(string.Format("{0:X02} ", m_imageData[adr]));
            }

            textBoxCodeList.Clear();
            textBoxCodeList.AppendText(sb.ToString());
            // Moves the caret to the start so the listing shows from its first row.
            textBoxCodeList.Select(0, 0);
            textBoxCodeList.ScrollToCaret();
        }
        
        private void resetImageInformation()
        {
            rbImgP0.Checked     = false;
            rbImgP1.Checked     = false;
            rbImgS1.Checked     = false;
            rbImgS2.Checked     = false;
            rbImgS3.Checked     = false;
            rbImgS4.Checked     = false;
        }

        private void resetReaderInformation()
        {
            rbReaderP1_16.Checked   = false;
            rbReaderP1_1024.Checked = false;
            rbReaderS1.Checked      = false;
            rbReaderS2.Checked      = false;
            rbReaderS3.Checked      = false;
            rbReaderS4.Checked      = false;
            
            // The reader reset also clears the image's bootloader text box.
            textImageBoxBootloader.Text = "";
        }

        /// <summary>
        /// Reads 4-byte big-endian values at fixed image offsets and tests them in the order P1,
        /// S1, S2, S3, S4; the first match sets m_imageBootloaderVersion and the matching radio
        /// button, and an image matching none is P0. Because the buffer is 0xFF-filled, an offset
        /// no record wrote reads 0xFFFFFFFF.
        /// </summary>
        private void getImageBootloaderVersion()
        {
            uint crc = 0;

            resetImageInformation();
            //=================================
            // check bootloader version
            //=================================
            // for PegaP1(SysSoftV)
            crc = (((uint)m_imageData[0x0BFC] << 24)
                   + ((uint)m_imageData[0x0BFD] << 16)
                   + ((uint)m_imageData[0x0BFE] << 8)
                   + ((uint)m_imageData[0x0BFF]));
            if (crc == BOOTLOADER_VER_P1)
            {
                m_imageBootloaderVersion = crc;
                textImageBoxBootloader.Text = "0x" + m_imageBootloaderVersion.ToString("X08");
                rbImgP1.Checked = true;
                return;
            }

            // for 8051 S1
            crc = ((uint)m_imageData[0xF400] << 24)
                + ((uint)m_imageData[0xF401] << 16)
                + ((uint)m_imageData[0xF402] << 8)
                + 1;
            if (crc == BOOTLOADER_VER_S1)
            {
                m_imageBootloaderVersion = crc;
                textImageBoxBootloader.Text = "0x" + m_imageBootloaderVersion.ToString("X08");
                rbImgS1.Checked = true;
                return;
            }

            // for Freescale S2
            crc = (((uint)m_imageData[0x7000] << 24)
                 + ((uint)m_imageData[0x7001] << 16)
                 + ((uint)m_imageData[0x7002] << 8)
                 + ((uint)m_imageData[0x7003]));
            if (crc == BOOTLOADER_VER_S2)
            {
                m_imageBootloaderVersion = crc;
                textImageBoxBootloader.Text = "0x" + m_imageBootloaderVersion.ToString("X08");
                rbImgS2.Checked = true;
                return;
            }
            
            // for Freescale S3
            crc = (((uint)m_imageData[0xE000] << 24)
                 + ((uint)m_imageData[0xE001] << 16)
                 + ((uint)m_imageData[0xE002] << 8)
                 + ((uint)m_imageData[0xE003]));
            if (crc == BOOTLOADER_VER_S3)
            {
                m_imageBootloaderVersion = crc;
                textImageBoxBootloader.Text = "0x" + m_imageBootloaderVersion.ToString("X08");
                rbImgS3.Checked = true;
                return;
            }

            // for Freescale S4
            crc = (((uint)m_imageData[0x0300] << 24)
                 + ((uint)m_imageData[0x0301] << 16)
                 + ((uint)m_imageData[0x0302] << 8)
                 + ((uint)m_imageData[0x0303]));
            // An image whose lowest address is at or above 32768 is forced to S4 even without the
            // marker; this also covers a file with no data records, whose minimum stays at 131072.
            if (crc == BOOTLOADER_VER_S4 || m_imageAddressMin >= MAX_CODE_LENGTH_INIT)    // for blank section clear
            {
                m_imageBootloaderVersion = crc;
                if (m_imageAddressMin >= MAX_CODE_LENGTH_INIT)
                {
                    m_imageBootloaderVersion = BOOTLOADER_VER_S4;
                }
                textImageBoxBootloader.Text = "0x" + m_imageBootloaderVersion.ToString("X08");
                rbImgS4.Checked = true;
                return;
            }

            // for PegaP0
            m_imageBootloaderVersion = BOOTLOADER_VER_P0;
            textImageBoxBootloader.Text = "P0";
            rbImgP0.Checked = true;

            return;
        }

        /// <summary>
        /// Only shows the dialog; loading happens in openFileDialogHex_FileOk, which runs when the
        /// user confirms a file.
        /// </summary>
        private void buttonFileOpen_Click(object sender, EventArgs e)
        {
            openFileDialogHex.ShowDialog();
        }

        //====================================================================================================
        // Dialog [Hex File] processes [OK] Button
        //====================================================================================================
        private void openFileDialogHex_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The name is stored first because processImageFile and the Update button both read
            // the file through textBoxFilename.
            textBoxFilename.Text = openFileDialogHex.FileName;
            processImageFile();
        }

        //====================================================================================================
        bool parseHexFile(string filename)
        {
            // A 1-based count of lines read, so the error message names the line that failed.
            int len = 0;

            // Sentinels: any data record lowers min from the buffer length and raises max from 0.
            m_imageAddressMin = (uint)m_imageData.Length;    // set minimum address
            m_imageAddressMax = 0;   // set maximum address
            m_imageAddressBase = 0;   // clear invalid address base

            // The reader is created outside the try, so a missing or unreadable file throws to the
            // caller instead of showing the line error.
            using (StreamReader sr = new StreamReader(filename))
            {
                try
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        len++;
                        ParseLine(line.ToUpper());
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("HEX file error in Line " + len.ToString() + " : " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            return true;
        }
        //====================================================================================================

        private byte[] BuildDataImagePacketP0(uint address)
        {
            // P0 data packet layout: 0xBB, 0x57, a 16-bit big-endian address, 16 image bytes and
            // 0x7E, followed by the CRC16 of everything before it. Only the low 16 address bits
            // are sent.
            ByteBuilder tempstr = new ByteBuilder();
            // make packet
            tempstr.Append((byte)0xBB);
            tempstr.Append((byte)0x57);
            tempstr.Append((byte)((address & 0xFF00) >> 8));
            tempstr.Append((byte)(address & 0xFF));
            for (int i = 0; i < 16; i++)
            {
                tempstr.Append(m_imageData[address + i]);
            }
            tempstr.Append((byte)0x7E);
            tempstr.Append(CRCCalculator.Cal_CRC16(tempstr.GetByteArray()));

            return tempstr.GetByteArray();
        }

        /// <summary>
        /// Same layout as the P0 packet, but with 0x58 and 1024 image bytes per packet.
        /// </summary>
        private byte[] BuildSendLineEx(uint address)
        {
            ByteBuilder tempstr = new ByteBuilder();
            // make packet
            tempstr.Append((byte)0xBB);
            tempstr.Append((byte)0x58);
            tempstr.Append((byte)((address & 0xFF00) >> 8));
            tempstr.Append((byte)(address & 0xFF));
            for (int i = 0; i < PACKET_SIZE_P1_1024; i++)
            {
                tempstr.Append(m_imageData[address + i]);
            }
            tempstr.Append((byte)0x7E);
            tempstr.Append(CRCCalculator.Cal_CRC16(tempstr.GetByteArray()));

            return tempstr.GetByteArray();
        }

        /// <summary>
        /// S2 data packet: 0xBB, 0x59, a 16-bit address, 256 image bytes, 0x7E and the CRC16.
        /// </summary>
        private byte[] BuildDataImagePacketS2(uint address)
        {
            ByteBuilder tempstr = new ByteBuilder();
            // make packet
            tempstr.Append((byte)0xBB);
            tempstr.Append((byte)0x59);
            tempstr.Append((byte)((address & 0xFF00) >> 8));
            tempstr.Append((byte)(address & 0xFF));
            for (int i = 0; i < PACKET_SIZE_S2; i++)
            {
                tempstr.Append(m_imageData[address + i]);
            }
            tempstr.Append((byte)0x7E);
            tempstr.Append(CRCCalculator.Cal_CRC16(tempstr.GetByteArray()));

            return tempstr.GetByteArray();
        }

        /// <summary>
        /// S3 data packet: 0xBB, 0x60, a 16-bit address, 128 image bytes, 0x7E and the CRC16.
        /// </summary>
        private byte[] BuildDataImagePacketS3(uint address)
        {
            ByteBuilder tempstr = new ByteBuilder();
            // make packet
            tempstr.Append((byte)0xBB);
            tempstr.Append((byte)0x60);
            tempstr.Append((byte)((address & 0xFF00) >> 8));
            tempstr.Append((byte)(address & 0xFF));
            for (int i = 0; i < PACKET_SIZE_S3; i++)
            {
                tempstr.Append(m_imageData[address + i]);
            }
            tempstr.Append((byte)0x7E);
            tempstr.Append(CRCCalculator.Cal_CRC16(tempstr.GetByteArray()));

            return tempstr.GetByteArray();
        }

        /// <summary>
        /// S4 data packet: 0xBB, 0x7E, the device's packet code, a 2-byte big-endian length, a
        /// 4-byte big-endian address, m_rcpExtPktMaxlen image bytes, 0x7E and the CRC16. The length
        /// counts the payload plus the 4 address bytes: 256 bytes of data give 0x01 0x04, and
        /// address 0x8000 is sent as 00 00 80 00. The last packet may extend past m_imageAddressMax
        /// and carry the 0xFF filler.
        /// </summary>
        private byte[] BuildDataImagePacketS4(uint address)
        {
            ByteBuilder packet = new ByteBuilder();
            // make packet
            packet.Append((byte)0xBB);
            packet.Append((byte)0x7E);
            packet.Append((byte)m_rcpExtPktCode);
            packet.Append((byte)((m_rcpExtPktMaxlen + 4) >> 8));
            packet.Append((byte)((m_rcpExtPktMaxlen + 4) & 0xFF));
            packet.Append((byte)((address & 0xFF000000) >> 24));
            packet.Append((byte)((address & 0x00FF0000) >> 16));
            packet.Append((byte)((address & 0x0000FF00) >> 8));
            packet.Append((byte)(address & 0x000000FF));
            for (int i = 0; i < m_rcpExtPktMaxlen; i++)
            { 
                packet.Append(m_imageData[address + i]);
            }
            packet.Append((byte)0x7E);
            packet.Append(CRCCalculator.Cal_CRC16(packet.GetByteArray()));

            return packet.GetByteArray();
        }


        //====================================================================================================
        public void GetReaderInfo()
        {
            // Works only while the control is visible; it clears the reader radio buttons and
            // starts ThreadReadInfo unless the previous one is still running.
            if (!this.Visible) return;

            resetReaderInformation();
            if (monThread == null || !monThread.IsAlive)
            {
                monThread = new Thread(new System.Threading.ThreadStart(ThreadReadInfo));
                monThread.Start();
            }
        }

        //====================================================================================================
        private void ThreadReadInfo()
        {
            // Only sends the 182 version request; ParseRsp handles the reply and follows up with
            // the matching info request (command 3), whose answer is shown by
            // displayReaderInformation.
            m_rcpAckReceived = false;

            RcpProtocol.Instance.SendBytePktNoMsg(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 182, null));
        }

        /// <summary>
        /// Decodes a slice as UTF-8 into a char array as long as the byte count; ASCII text maps
        /// one char per byte. Decoder errors are swallowed, leaving any unfilled chars as '\0'.
        /// </summary>
        private string asciiToString(byte[] bytes, int startIndex, int length)
        {
            char[] chars = new char[length];
            System.Text.Decoder decoder = Encoding.UTF8.GetDecoder();

            try
            {
                decoder.GetChars(bytes, startIndex, length, chars, 0);
            }
            catch { }
            return new string(chars);
        }

        /// <summary>
        /// Both code sets listed per region map to the same label; any other code returns the
        /// fallback text as written.
        /// </summary>
        private string getBandString(byte bandCode)
        {
            string retStr = "Unkown";
            switch (bandCode)
            {
                case 0x01:
                case 0x11:
                    retStr = "KR";
                    break;

                case 0x02:
                case 0x21:
                case 0x22:
                    retStr = "US";
                    break;

                case 0x04:
                case 0x31:
                    retStr = "EU";
                    break;

                case 0x08:
                case 0x41:
                    retStr = "JP";
                    break;

                case 0x52:
                    retStr = "CN";
                    break;

                case 0x71:
                    retStr = "AH";
                    break;

                default:
                    break;
            }
            return retStr;
        }

        /// <summary>
        /// Fills the info box from a command 3 reply according to the reader's bootloader version.
        /// P1 also selects the RFID target and enables Update, and shows band (byte 6) and channel
        /// (byte 7). S2 shows band, battery (byte 7) and space-separated text from byte 8. S4 shows
        /// comma-separated text from byte 6. Both text slices leave out the packet's last three
        /// bytes, and any other version shows nothing. S3 shares S2's value, so it takes the S2
        /// branch.
        /// </summary>
        private void displayReaderInformation(uint bootloaderVersion, byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            if (bootloaderVersion == BOOTLOADER_VER_P1)
            {
                rbTargetRFID.Checked = true;
                buttonUpdate.Enabled = true;

                sb.AppendLine("Band:" + getBandString(bytes[6]));
                sb.AppendLine("Channel:" + bytes[7].ToString());

                textBoxInfo.Text = sb.ToString();
            }
            else if (bootloaderVersion == BOOTLOADER_VER_S2)
            {
                buttonUpdate.Enabled = true;

                sb.AppendLine("Band:" + getBandString(bytes[6]));
                sb.AppendFormat("Battery: {0:00}%\r\n", (int)bytes[7]);

                // Runs of spaces are collapsed before splitting, so "ABC  1.0 2.3" yields the
                // three fields ABC, 1.0 and 2.3; fewer than three fields throws an index
                // exception.
                string t = asciiToString(bytes, 8, bytes.Length - 8 - 3);
                while (t.Contains("  ")) t = t.Replace("  ", " ");
                string[] tempStr = t.Split(' ');
                sb.AppendLine("Model: " + tempStr[0]);
                sb.AppendLine("HW: " + tempStr[1]);
                sb.AppendLine("FW: " + tempStr[2]);

                textBoxInfo.Text = sb.ToString();
            }
            else if (bootloaderVersion == BOOTLOADER_VER_S4)
            {
                string t = asciiToString(bytes, 6, bytes.Length - 6 - 3);
                // Five comma-separated fields are expected; fewer makes the indexing below throw.
                string[] tempStr = t.Split(',');
                sb.AppendLine("Model: " + tempStr[0]);
                sb.AppendLine("HW: " + tempStr[1]);
                sb.AppendLine("FW: " + tempStr[2]);
                sb.AppendLine("Build: " + tempStr[3]);
                sb.AppendLine("Serial: " + tempStr[4]);

                textBoxInfo.Text = sb.ToString();
            }
        }

        /// <summary>
        /// Takes one complete received packet: byte 1 is the type, byte 2 the response id, bytes
        /// 3–4 the big-endian payload length, and the payload starts at byte 5. It runs on the
        /// caller's thread, sets the flags the worker loops poll, and reaches the UI only through
        /// Invoke. A packet of type 0x7F with id 0 is a generic acknowledgement.
        /// </summary>
        internal void ParseRsp(byte[] ReceivedRcpPacket)
        {
            byte packetType = ReceivedRcpPacket[1];
            byte rspId = ReceivedRcpPacket[2];
            int length = (ReceivedRcpPacket[3] << 8) + ReceivedRcpPacket[4];

            if (packetType == 0x7F && rspId == 0x00)
            {
                m_rcpAckReceived = true;
            }
            else
            {
                switch (rspId)
                {
                    // Only status 0 acknowledges; any other status leaves the flag clear, so
                    // eraseValidKey waits until it times out.
                    case 177:
                        byte test = ReceivedRcpPacket[5];
                        if (test == 0x00)
                        {
                            // erase done
                            m_rcpAckReceived = true;
                        }
                        break;

                    // Status 0 and 13 both count as success for activateRfidBootloader and
                    // eraseValidKey.
                    case 108:   // validation done/failed
                        switch (ReceivedRcpPacket[5])
                        {
                            case 0:
                                m_rcpAckReceived = true;
                                break;
                            
                            case 13:
                                m_rcpAckReceived = true;
                                break;
                        }
                        break;

                    case 3:
                        m_rcpAckReceived = true;
                        // B0/B1/B2 are the info sub-requests sent from the 182 handler below; the
                        // reply is shown for the currently known reader version.
                        if (ReceivedRcpPacket[5] == 0xB0
                            || ReceivedRcpPacket[5] == 0xB1
                            || ReceivedRcpPacket[5] == 0xB2
                            )
                        {
                            // RFID Module information parsing
                            this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                            {
                                displayReaderInformation(m_readerBootloaderVersion, ReceivedRcpPacket);
                            }));
                        }
                        break;

                    case 21:
                    case 179:
                        m_rcpAckReceived = true;
                        // A 3- or 6-byte payload is not a dump chunk, so m_bytesDump stays null
                        // and DumpProcess eventually times out on it.
                        if ((length == 3) || (length == 6))
                        {
                            m_bBootloaderMode = false;
                        }
                        else
                        {
                            if (!m_bDumpMode)
                            {
                                m_bDumpMode = true;
                                m_readerBootloaderVersion = ReceivedRcpPacket[5];

                                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                                {
                                }));
                            }

                            m_bBootloaderMode = true;
                            byte[] tBytes = new byte[length];

                            for (int i = 5; i < ReceivedRcpPacket.Length; i++)
                            {
                                // Copies exactly `length` payload bytes; if the packet is shorter,
                                // the remaining bytes of tBytes stay 0.
                                if (i == 5 + length) break;
                                tBytes[i - 5] = ReceivedRcpPacket[i];
                            }
                            // Published only after the copy is complete, so DumpProcess never sees
                            // a half-filled chunk.
                            m_bytesDump = tBytes;
                        }
                        break;

                    case 182:
                        m_rcpAckReceived = true;

                        // When byte 6 is 0x7E, only byte 5 is taken as the version; otherwise
                        // bytes 5..8 form a big-endian value, e.g. 10 5A A5 5A gives 0x105AA55A,
                        // the P1 value.
                        if (ReceivedRcpPacket[6] != 0x7E)
                        {
                            m_readerBootloaderVersion = ((uint)ReceivedRcpPacket[5] << 24)
                                                        + ((uint)ReceivedRcpPacket[6] << 16)
                                                        + ((uint)ReceivedRcpPacket[7] << 8)
                                                        + (uint)ReceivedRcpPacket[8];
                            // Runs on the UI thread. P1, S2/S3 and S4 clear the acknowledgement
                            // flag and request module information with command 3 (sub-codes B0,
                            // B1, B2), whose reply returns through case 3.
                            this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                            {
                                textBoxReaderBootLoader.Text = "0x" + m_readerBootloaderVersion.ToString("X08");
                                if (m_readerBootloaderVersion == BOOTLOADER_VER_P1)
                                {
                                    m_rcpAckReceived = false;
                                    RcpProtocol.Instance.SendBytePkt(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 0x03, new byte[] { 0xB0 }));
                                    
                                    rbReaderP1_16.Checked = true;
                                }
                                else if (m_readerBootloaderVersion == BOOTLOADER_VER_S1)
                                {
                                    rbReaderS1.Checked = true;
                                }
                                else if (m_readerBootloaderVersion == BOOTLOADER_VER_S2
                                        || m_readerBootloaderVersion == BOOTLOADER_VER_S3
                                        )
                                {
                                    rbReaderS2.Checked = true;
                                    m_rcpAckReceived = false;
                                    RcpProtocol.Instance.SendBytePkt(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 0x03, new byte[] { 0xB1 }));
                                }
                                else if (m_readerBootloaderVersion == BOOTLOADER_VER_S4)
                                {
                                    rbReaderS4.Checked = true;
                                    m_rcpAckReceived = false;
                                    RcpProtocol.Instance.SendBytePkt(RcpProtocol.Instance.BuildCmdPacketByte(0x00, 0x03, new byte[] { 0xB2 }));

                                    // S4 reply fields are little-endian: byte 12 is the packet
                                    // code and bytes 13..16 the maximum payload length, so 00 01
                                    // 00 00 gives 256.
                                    m_rcpExtPktCode = ReceivedRcpPacket[12];
                                    m_rcpExtPktMaxlen = (((uint)ReceivedRcpPacket[16] << 24)
                                                        + (uint)((ReceivedRcpPacket[15]) << 16)
                                                        + (uint)((ReceivedRcpPacket[14]) << 8)
                                                        + (uint)ReceivedRcpPacket[13]);
                                    m_rcpExtImgAddLow = (((uint)ReceivedRcpPacket[20] << 24)
                                                        + (uint)((ReceivedRcpPacket[19]) << 16)
                                                        + (uint)((ReceivedRcpPacket[18]) << 8)
                                                        + (uint)ReceivedRcpPacket[17]);
                                    m_rcpExtImgAddHigh = (((uint)ReceivedRcpPacket[24] << 24)
                                                        + (uint)((ReceivedRcpPacket[23]) << 16)
                                                        + (uint)((ReceivedRcpPacket[22]) << 8)
                                                        + (uint)ReceivedRcpPacket[21]);
                                    m_rcpExtImgAddValid = m_rcpExtImgAddHigh;

                                    System.Console.WriteLine("pktVer = {0}", m_rcpExtPktCode);
                                    System.Console.WriteLine("pktlen = {0}", m_rcpExtPktMaxlen);
                                    System.Console.WriteLine("imgAddLow = {0:X8}", m_rcpExtImgAddLow);
                                    System.Console.WriteLine("imgAddHigh = {0:X8}", m_rcpExtImgAddHigh);
                                    System.Console.WriteLine("imgAddValid = {0:X8}", m_rcpExtImgAddValid);
                                }
                            }));
                        }
                        else
                        {
                            m_readerBootloaderVersion = ReceivedRcpPacket[5];
                        }

                        System.Console.WriteLine("m_readerBootloaderVer = " + m_readerBootloaderVersion);
                        break;

                    case 255:
                        {
                            // A NACK ends the waits in getReaderBootloaderVersion,
                            // activateRfidBootloader and eraseValidKey.
                            m_rcpNackReceived = true;
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        private void buttonGetInfo_Click(object sender, EventArgs e)
        {
            this.GetReaderInfo();
        }

        /// <summary>
        /// Opens the port (showing a failure or exception), locks Update and Dump, clears the
        /// listing and starts DumpProcess on newThread. The dump length is the displayed range's
        /// maximum: 32768 after New or load, or the aligned end of the last opened file.
        /// </summary>
        private void buttonDump_Click(object sender, EventArgs e)
        {
            try
            {
                if (!(Sio.Instance.Open()))
                {
                    MessageBox.Show("Failure to open port", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            buttonUpdate.Enabled = false;
            buttonDump.Enabled = false;

            progressBarUpdate.Minimum = 0;
            progressBarUpdate.Value = 1;
            progressBarUpdate.Step = 1;

            // Cleared because DumpProcess only appends to the listing.
            textBoxCodeList.Clear();

            if (newThread == null || !newThread.IsAlive)
            {
                newThread = new Thread(new System.Threading.ThreadStart(DumpProcess));
                newThread.Start();
            }
            else
            {
                MessageBox.Show("Previous command is working", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
