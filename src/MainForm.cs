/*
 * Builds the main window around a single ucDownloader page, sizes the window to that page and
 * makes the page's ParseRsp the receiver of every whole frame from the reader.
 */
using System.Windows.Forms;

using SReader.Rcp;
using SReader.Tools;

namespace SReader
{
    //====================================================================================================
    // The window: hosts the downloader page and hands it the reader's frames
    //====================================================================================================
    public class MainForm : Form
    {
        private readonly ucDownloader m_downloader = new ucDownloader();

        public MainForm()
        {
            Text = "SReader Downloader";
            ClientSize = m_downloader.Size;
            Controls.Add(m_downloader);

            // ParseRsp is called on the serial read thread, because ReceiveBytes runs there.
            RcpProtocol.Instance.RspPacketHandler = m_downloader.ParseRsp;
        }
    }
}
