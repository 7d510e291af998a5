/*
 * Owns the reader's serial link as one shared instance. Open builds a 115200 8N1 port on
 * SioConfig.Port and, on success, starts a background thread that reads up to 1024 bytes at a time
 * and passes each piece to RcpProtocol.Instance.ReceiveBytes. Write sends on the current port and
 * Flush drops unread input. Close closes the port, which makes the read thread's next Read throw,
 * so that thread ends. Open and Close hold a lock on the instance, while the other members read
 * m_port once without it.
 */
using System;
using System.IO.Ports;
using System.Threading;

using SReader.Rcp;

namespace SReader.Driver
{
    //====================================================================================================
    // Serial port settings
    //====================================================================================================
    public class SioConfig
    {
        public string Port;
    }

    //====================================================================================================
    // The reader's serial port, 115200 8N1; a read thread of its own hands received bytes to RcpProtocol
    //====================================================================================================
    public class Sio
    {
        private static readonly Sio m_instance = new Sio();

        private readonly SioConfig m_sioConfig = new SioConfig();
        private SerialPort m_port = null;

        public static Sio Instance
        {
            get { return m_instance; }
        }

        public SioConfig SioConfig
        {
            get { return m_sioConfig; }
        }

        /// <summary>
        /// True when the port is open or could be opened, false when it can't.
        /// </summary>
        public bool Open()
        {
            // Open and Close lock the same object, so a port can't be closed halfway through being
            // opened.
            lock (this)
            {
                if (IsOpened()) return true;

                SerialPort port;
                try
                {
                    port = new SerialPort(m_sioConfig.Port, 115200, Parity.None, 8, StopBits.One);
                    // With no data arriving, Read throws TimeoutException every 100 ms, and the
                    // read thread catches it and tries again.
                    port.ReadTimeout = 100;
                    port.Open();
                }
                catch (Exception)
                {
                    return false;
                }

                m_port = port;
                Thread readThread = new Thread(ReadProcess);
                readThread.IsBackground = true;
                // The thread is given the port itself rather than m_port, so it keeps reading that
                // port until the port is closed, even after Close sets m_port to null.
                readThread.Start(port);
                return true;
            }
        }

        public void Close()
        {
            lock (this)
            {
                if (m_port != null) m_port.Close();
                m_port = null;
            }
        }

        public bool IsOpened()
        {
            // m_port is copied once, so a Close on another thread between the null check and
            // IsOpen can't cause a null dereference.
            SerialPort port = m_port;
            return port != null && port.IsOpen;
        }

        /// <summary>
        /// Drops the input not read yet.
        /// </summary>
        public void Flush()
        {
            SerialPort port = m_port;
            if (port != null && port.IsOpen) port.DiscardInBuffer();
        }

        public bool Write(byte[] bytes)
        {
            try
            {
                // With no port opened, m_port is null and the exception is caught, so the result
                // is false.
                m_port.Write(bytes, 0, bytes.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ReadProcess(object state)
        {
            SerialPort port = (SerialPort)state;
            byte[] buffer = new byte[1024];

            while (true)
            {
                int count;
                try
                {
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    // the port was closed
                    return;
                }

                // A fresh array of exactly count bytes is needed because buffer is reused by the
                // next Read. ReceiveBytes, and with it the frame handler, runs on this thread.
                byte[] received = new byte[count];
                Array.Copy(buffer, received, count);
                RcpProtocol.Instance.ReceiveBytes(received);
            }
        }
    }
}
