/*
 * Helpers that drive the whole program in tests. Window runs a MainForm with its own message loop
 * on an STA thread and reaches the downloader's non-public fields and handlers by reflection,
 * doing every access on that thread through Invoke. Its static helpers poll with a two-minute
 * limit and find open dialogs and message boxes by caption. Reader starts the ReaderStub program
 * under mono on a fresh pseudo-terminal path and opens the shared Sio port on it. Hex writes Intel
 * HEX files and the listing rows expected for an image. Tests run one at a time because Sio and
 * RcpProtocol are process-wide single instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using SReader.Driver;
using SReader.Rcp;
using SReader.Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SReader.Tests
{
    //====================================================================================================
    // The window as the start builds it, on a UI thread of its own; the downloader's members by name
    //====================================================================================================
    class Window : IDisposable
    {
        private readonly Thread m_thread;
        private MainForm m_form;
        public ucDownloader Downloader;

        public Window()
        {
            // The event is set once the form is shown, so the constructor returns only when m_form
            // exists and can take Invoke calls.
            ManualResetEvent shown = new ManualResetEvent(false);
            m_thread = new Thread(() =>
            {
                m_form = new MainForm();
                m_form.Shown += (s, e) => shown.Set();
                Application.Run(m_form);
            });
            m_thread.SetApartmentState(ApartmentState.STA);
            m_thread.Start();
            Assert.True(shown.WaitOne(60000), "window not shown");
            // The downloader is the form's first control, the only one MainForm adds.
            Downloader = (ucDownloader)m_form.Controls[0];
        }

        public T On<T>(Func<T> function)
        {
            // Control.Invoke runs the function on the UI thread, waits for it and rethrows its
            // exceptions here.
            return (T)m_form.Invoke(function);
        }

        public T Field<T>(string name)
        {
            // Looks the field up by its declared name, such as buttonGetInfo or textBoxInfo, among
            // the downloader's non-public instance fields.
            return On(() => (T)typeof(ucDownloader).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Downloader));
        }

        public string Text(string control)
        {
            // The Invoke inside Field runs at once, since this code is already on the UI thread.
            return On(() => Field<Control>(control).Text);
        }

        public bool Checked(string radioButton)
        {
            return On(() => Field<RadioButton>(radioButton).Checked);
        }

        public void Click(string button)
        {
            On(() => { Field<Button>(button).PerformClick(); return 0; });
        }

        // The Open dialog's OK with the file picked
        public void Open(string path)
        {
            On(() =>
            {
                Field<OpenFileDialog>("openFileDialogHex").FileName = path;
                // Calls the dialog's FileOk handler directly instead of showing the dialog, with a
                // null sender.
                typeof(ucDownloader).GetMethod("openFileDialogHex_FileOk", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Downloader, new object[] { null, new CancelEventArgs() });
                return 0;
            });
        }

        // Waits for the worker thread that Update and Dump share
        public void WaitForWorker()
        {
            // The worker is read from the newThread field at call time, and the wait lasts two
            // minutes at most.
            Thread worker = Field<Thread>("newThread");
            Assert.True(worker.Join(120000), "worker still running");
        }

        public static Form WaitForDialog(string caption)
        {
            Form dialog = null;
            // The lambda keeps the matched form in dialog while polling.
            WaitFor(() => (dialog = OpenForms().FirstOrDefault(f => f.Text == caption)) != null, "dialog " + caption);
            return dialog;
        }

        // Closes the message box with this caption and gives its text
        public static string CloseMessage(string caption)
        {
            Form box = WaitForDialog(caption);
            // The message is read from the private msgbox_text field of the box's form.
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            // Close runs on the box's own thread.
            box.Invoke((MethodInvoker)box.Close);
            // Waits until the box has left OpenForms, so a later search for the same caption can't
            // find it again.
            WaitFor(() => !OpenForms().Contains(box), "closing " + caption);
            return text;
        }

        // Dump, then the save dialog's Save with this path, or its Cancel without one
        public void DumpAndSave(string path)
        {
            Click("buttonDump");
            Form dialog = WaitForDialog("Save As");
            dialog.Invoke((MethodInvoker)delegate
            {
                if (path == null)
                {
                    dialog.Close();
                    return;
                }
                // The file name box is found by its suggested name beginning with dump_, and the
                // path is written over that name before Save is pressed.
                Controls(dialog).OfType<ComboBox>().First(c => c.Text.StartsWith("dump_")).Text = path;
                Controls(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
            });
            // Returns only after the worker that Dump uses has ended.
            WaitForWorker();
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is tried every 50 ms, and after 120 seconds the assertion fails
                // the test.
                Assert.True(watch.Elapsed.TotalSeconds < 120, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        private static Form[] OpenForms()
        {
            try
            {
                // Reading OpenForms while the UI thread opens or closes a form can throw, and an
                // empty result lets WaitFor try again.
                return Application.OpenForms.Cast<Form>().ToArray();
            }
            catch (InvalidOperationException)
            {
                return new Form[0];
            }
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child)) yield return grandChild;
            }
        }

        public void Dispose()
        {
            // The handler is cleared first, so frames arriving while the form closes don't reach
            // its page.
            RcpProtocol.Instance.RspPacketHandler = null;
            m_form.Invoke((MethodInvoker)m_form.Close);
            // Waits up to 10 seconds for the UI thread's message loop to end.
            m_thread.Join(10000);
        }
    }

    //====================================================================================================
    // The reader stand-in on a pseudo-terminal, with the program's port opened on it
    //====================================================================================================
    class Reader : IDisposable
    {
        private readonly Process m_process;
        private readonly List<string> m_lines = new List<string>();
        /// <summary>
        /// A unique path in the temp folder, where ReaderStub places its link to the
        /// pseudo-terminal.
        /// </summary>
        private readonly string m_port = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid().ToString("N"));

        public Reader(string arguments)
        {
            // Four levels up from the test output folder, where stubs/ReaderStub is expected.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}/stubs/ReaderStub/bin/Debug/net48/ReaderStub.exe\" {1} {2}", root, m_port, arguments));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            m_process = Process.Start(start);
            // Output lines arrive on another thread, hence the lock here and in Lines.
            m_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_lines) m_lines.Add(e.Data); };
            m_process.BeginOutputReadLine();
            // ReaderStub prints its first line only after the link exists, so the port can be
            // opened next.
            Window.WaitFor(() => Lines.Length > 0, "the reader stand-in");

            Sio.Instance.SioConfig.Port = m_port;
            // Sio is the program's shared instance, so the program under test uses this port until
            // Dispose closes it.
            Assert.True(Sio.Instance.Open(), "port not opened");
        }

        public string[] Lines
        {
            get { lock (m_lines) return m_lines.ToArray(); }
        }

        // The reader goes away, as when it is unplugged
        public void Stop()
        {
            // Waiting for the exit ensures ReaderStub is gone before the test goes on.
            m_process.Kill();
            m_process.WaitForExit();
        }

        public void Dispose()
        {
            // The port is closed before ReaderStub is killed and its link deleted.
            Sio.Instance.Close();
            if (!m_process.HasExited) m_process.Kill();
            File.Delete(m_port);
        }
    }

    //====================================================================================================
    // Intel HEX images written by the tests, and the listing's rows
    //====================================================================================================
    static class Hex
    {
        // A patterned image with a 4-byte bootloader marker, big-endian, at markerOffset
        public static byte[] Image(int length, int markerOffset, uint marker)
        {
            // Byte i is (i*7+3) mod 256, which gives 3, 10, 17 and so on.
            byte[] image = Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 3)).ToArray();
            // The most significant byte comes first, so 0x01A55AA5 gives 01 A5 5A A5.
            for (int i = 0; i < 4; i++) image[markerOffset + i] = (byte)(marker >> (24 - 8 * i));
            return image;
        }

        public static string Record(int type, uint address, byte[] data)
        {
            List<byte> bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
            bytes.AddRange(data);
            // The checksum is the two's complement of the byte sum. For the end record 00 00 00 01
            // the sum is 1 and the checksum is FF.
            bytes.Add((byte)(0x100 - bytes.Sum(b => b) % 0x100));
            return ":" + BitConverter.ToString(bytes.ToArray()).Replace("-", "");
        }

        // 16-byte data records, after a type-04 record where the image lies above 64 KB
        public static List<string> DataRecords(uint address, byte[] image)
        {
            List<string> lines = new List<string>();
            // The type-04 record carries the upper 16 bits, so 0x18000 gives 00 01. Below 64 KB no
            // such record is written.
            if (address >= 0x10000) lines.Add(Record(4, 0, new byte[] { (byte)(address >> 24), (byte)(address >> 16) }));
            for (int i = 0; i < image.Length; i += 16)
            {
                // Each record holds the low 16 bits of its address, and the last record may have
                // fewer than 16 bytes.
                lines.Add(Record(0, (uint)(address + i) & 0xFFFF, image.Skip(i).Take(16).ToArray()));
            }
            return lines;
        }

        public static string Write(uint address, byte[] image)
        {
            List<string> lines = DataRecords(address, image);
            lines.Add(":00000001FF");
            return Write(lines);
        }

        public static string Write(IEnumerable<string> lines)
        {
            // Each call writes a new temp file, which is left in place.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hex");
            File.WriteAllLines(path, lines);
            return path;
        }

        // The listing's rows ("0000A000   0A 1B ... ") for the image
        public static IEnumerable<string> Rows(uint address, byte[] image)
        {
            for (int i = 0; i < image.Length; i += 16)
            {
                // Eight hex digits of address and three spaces, then each byte as two hex digits
                // followed by a space.
                yield return string.Format("{0:X08}   ", address + i) + string.Concat(image.Skip(i).Take(16).Select(b => b.ToString("X02") + " "));
            }
        }
    }
}
