/*
 * Runs firmware updates and dumps between the main window and a simulated Reader created with a
 * bootloader label, checking what that reader logged. The reader's Lines record commands and data
 * packets as text, which the tests compare with expected sequences. Each test opens an image,
 * starts Update, dismisses the result dialog and waits for the background worker before checking
 * lines or dumping, since the log is only complete once the worker ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

using SReader.Driver;
using Xunit;

namespace SReader.Tests
{
    public class UpdateAndDumpTests
    {
        private static string[] DataLines(Reader reader)
        {
            // Keeping "refused" lines in the filtered result makes any packet the reader rejects
            // break the sequence comparison.
            return reader.Lines.Where(l => l.StartsWith("data") || l == "refused").ToArray();
        }

        private static IEnumerable<string> Packets(string type, uint from, uint to, int size)
        {
            // Addresses run from from up to, but not including, to, in size steps. For 0 to 0x7010
            // by 256 this gives 0x71 lines, the last at 0x7000, still labelled 256 bytes.
            for (uint address = from; address < to; address += (uint)size)
            {
                yield return string.Format("data {0} at {1:X08}, {2} bytes", type, address, size);
            }
        }

        [Fact]
        public void Update_writes_an_S2_image_into_the_reader_and_Dump_reads_it_back_and_saves_it()
        {
            byte[] image = Hex.Image(0x7010, 0x7000, 0x01A55AA5);
            // A random name in the temp folder keeps runs from colliding.
            string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hex");

            using (Reader reader = new Reader("S2"))
            using (Window window = new Window())
            {
                window.Open(Hex.Write(0, image));
                window.Click("buttonUpdate");
                Assert.Equal("Update complete... Please reset your hardware", Window.CloseMessage("Information"));
                window.WaitForWorker();

                Assert.Equal(Packets("59", 0, 0x7010, 256), DataLines(reader));
                // The last logged line must be command 8, sent after all data.
                Assert.Equal("command 8 []", reader.Lines.Last());

                window.DumpAndSave(saved);
                Assert.Contains("command 179 [70-00]", reader.Lines);
                string listing = window.Text("textBoxCodeList");
                Assert.All(Hex.Rows(0, image), row => Assert.Contains(row, listing));
                // Subset lets the saved file hold extra lines beyond the image's own records, such
                // as memory read past its end.
                Assert.Subset(new HashSet<string>(File.ReadAllLines(saved)), new HashSet<string>(Hex.DataRecords(0, image)));
            }
        }

        [Fact]
        public void Update_of_an_S4_reader_erases_reconnects_and_sends_extended_packets_from_the_image_start()
        {
            byte[] image = Hex.Image(0x1000, 0, 0);

            using (Reader reader = new Reader("S4"))
            using (Window window = new Window())
            {
                // The private port object is read by reflection so the test can tell afterwards
                // whether the connection was replaced.
                FieldInfo port = typeof(Sio).GetField("m_port", BindingFlags.NonPublic | BindingFlags.Instance);
                object before = port.GetValue(Sio.Instance);

                window.Open(Hex.Write(0x8000, image));
                window.Click("buttonUpdate");
                Window.CloseMessage("Information");
                window.WaitForWorker();

                Assert.Contains("command 108 [A5-5A-A5-0D]", reader.Lines);
                // The image was written at 0x8000 and is 0x1000 long, so 16 packets cover exactly
                // 0x8000 to 0x8FFF.
                Assert.Equal(Packets("7E", 0x8000, 0x9000, 256), DataLines(reader));
                // A different port object that is still open shows the update closed and reopened
                // the connection.
                Assert.NotSame(before, port.GetValue(Sio.Instance));
                Assert.True(Sio.Instance.IsOpened());

                window.DumpAndSave(null);
                Assert.Contains("command 179 [00-00-8F-80]", reader.Lines);
                string listing = window.Text("textBoxCodeList");
                Assert.All(Hex.Rows(0x8000, image), row => Assert.Contains(row, listing));
            }
        }

        [Fact]
        public void Update_of_the_RFID_module_passes_to_it_erases_and_sends_16_byte_packets()
        {
            byte[] image = Hex.Image(0x0C00, 0x0BFC, 0x105AA55A);

            using (Reader reader = new Reader("S2 P1"))
            using (Window window = new Window())
            {
                window.Open(Hex.Write(0, image));
                window.On(() => window.Field<RadioButton>("rbTargetRFID").Checked = true);
                window.Click("buttonUpdate");
                Window.CloseMessage("Information");
                window.WaitForWorker();

                // Command 3 lines are dropped so only the steps of the module update are compared.
                string[] commands = reader.Lines.Where(l => l.StartsWith("command") && !l.StartsWith("command 3 ")).ToArray();
                Assert.Equal(new[] { "command 182 []", "command 108 [01]", "command 182 []", "command 177 [0A-10]", "command 8 []" }, commands);
                Assert.Equal("0x105AA55A", window.Text("textBoxReaderBootLoader"));
                // 0x0C00 bytes in 16-byte steps gives 192 packets.
                Assert.Equal(Packets("57", 0, 0x0C00, 16), DataLines(reader));

                window.DumpAndSave(null);
                string listing = window.Text("textBoxCodeList");
                Assert.All(Hex.Rows(0, image), row => Assert.Contains(row, listing));
            }
        }

        [Fact]
        public async Task Update_refuses_without_a_file_with_an_image_for_another_bootloader_and_with_a_bad_line()
        {
            using (Reader reader = new Reader("S2"))
            using (Window window = new Window())
            {
                // With no file the error dialog blocks Click, so Click runs on another task.
                Task click = Task.Run(() => window.Click("buttonUpdate"));
                Assert.Equal("No file to update", Window.CloseMessage("Error"));
                await click;

                // An image with no marker at 0x8000 does not suit the S2 reader, so Update must
                // refuse it.
                window.Open(Hex.Write(0x8000, Hex.Image(0x400, 0, 0)));
                window.Click("buttonUpdate");
                Assert.Equal("Image is not matched with reader bootloader", Window.CloseMessage("Error"));
                window.WaitForWorker();

                // an S2 image whose line 1801, past the marker, is bad
                List<string> lines = Hex.DataRecords(0, Hex.Image(0x7100, 0x7000, 0x01A55AA5));
                lines[1800] = lines[1800].Substring(0, lines[1800].Length - 2) + "00";
                Task open = Task.Run(() => window.Open(Hex.Write(lines)));
                // Opening the bad image already reports the error; this dialog is dismissed so the
                // Update attempt can be checked on its own.
                Window.CloseMessage("Error");
                await open;
                click = Task.Run(() => window.Click("buttonUpdate"));
                Assert.Equal("HEX file error in Line 1801 : Image CRC Error", Window.CloseMessage("Error"));
                await click;
                window.WaitForWorker();

                // nothing erased or written: only the version was asked
                Assert.Equal(new[] { "command 182 []" }, reader.Lines.Where(l => l.StartsWith("command") && !l.StartsWith("command 3 ")));
                Assert.Empty(DataLines(reader));
            }
        }

        [Fact]
        public void Update_that_loses_the_reader_midway_shows_the_error_and_no_completion()
        {
            using (Reader reader = new Reader("S2"))
            using (Window window = new Window())
            {
                window.Open(Hex.Write(0, Hex.Image(0xFFF0, 0x7000, 0x01A55AA5)));
                window.Click("buttonUpdate");
                // The 0xFFF0-byte image needs 256 packets of 256 bytes, so after 16 packets the
                // update is surely still running when the reader stops.
                Window.WaitFor(() => DataLines(reader).Length >= 16, "the first packets");
                reader.Stop();

                Window.CloseMessage("Error");
                window.WaitForWorker();
                // No Information dialog may remain, so completion was never announced.
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "Information");
            }
        }
    }
}
