using System;
using System.Windows.Forms;

using SReader.Driver;

namespace SReader
{
    static class Program
    {
        /// <summary>
        /// SReader.exe PORT: opens the serial port PORT and shows the window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0) Sio.Instance.SioConfig.Port = args[0];
            Sio.Instance.Open();

            Application.Run(new MainForm());

            Sio.Instance.Close();
        }
    }
}
