/*
 * Drives the main window through opening HEX text built by the Hex helper and clearing it again,
 * reading results back through control names. A fresh window, File New, an image's listing rows,
 * its bootloader name and radio button, and a corrupted record are each checked against the
 * listing or an error dialog.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xunit;

namespace SReader.Tests
{
    public class OpenAndNewTests
    {
        [Fact]
        public void Start_shows_the_blank_listing_and_New_brings_it_back_after_Open()
        {
            using (Window window = new Window())
            {
                string blank = window.Text("textBoxCodeList");
                Assert.Equal("Legacy", window.Text("textBoxReaderBootLoader"));
                // 2048 lines holding 32768 "FF " entries means 16 bytes per row, which is 32 KB of
                // erased memory.
                Assert.Equal(2048, blank.Split('\n').Length);
                Assert.Equal(32768, Regex.Matches(blank, "FF ").Count);

                // Captured before any Open, so the comparison after New proves the listing is
                // rebuilt exactly rather than merely non-empty.
                window.Open(Hex.Write(0, Hex.Image(0x7010, 0x7000, 0x01A55AA5)));
                Assert.NotEqual(blank, window.Text("textBoxCodeList"));

                window.Click("buttonFileNew");
                Assert.Equal(blank, window.Text("textBoxCodeList"));
            }
        }

        [Theory]
        [InlineData(0x0000, 0x7000, 0x01A55AA5u, "0x01A55AA5", "rbImgS2")]   // S2 marker
        [InlineData(0x10000, 0x0000, 0x00000000u, "0x0DA55AA5", "rbImgS4")]  // above 32 KB, by a type-04 record
        [InlineData(0x0000, 0x0000, 0x00000000u, "P0", "rbImgP0")]          // no marker
        public void Open_lists_the_image_and_names_its_bootloader(uint address, int markerOffset, uint marker, string bootloader, string radioButton)
        {
            byte[] image = Hex.Image(0x7010, markerOffset, marker);
            using (Window window = new Window())
            {
                window.Open(Hex.Write(address, image));

                string listing = window.Text("textBoxCodeList");
                // Every row the helper expects for the image at its load address must appear, so
                // the 0x10000 case also checks that the type-04 record shifted the addresses.
                Assert.All(Hex.Rows(address, image), row => Assert.Contains(row, listing));
                Assert.Equal(bootloader, window.Text("textImageBoxBootloader"));
                Assert.True(window.Checked(radioButton));
            }
        }

        [Fact]
        public async Task A_bad_line_gives_the_HEX_file_error_with_its_number()
        {
            string[] lines = Hex.DataRecords(0, Hex.Image(0x40, 0, 0)).ToArray();
            lines[2] = lines[2].Substring(0, lines[2].Length - 2) + ((lines[2].EndsWith("00")) ? "01" : "00");

            using (Window window = new Window())
            {
                // The error dialog blocks Open, so Open runs on another task while CloseMessage
                // reads and dismisses the dialog on this one.
                Task open = Task.Run(() => window.Open(Hex.Write(lines)));
                Assert.Equal("HEX file error in Line 3 : Image CRC Error", Window.CloseMessage("Error"));
                await open;
            }
        }
    }
}
