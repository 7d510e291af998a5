/*
 * Checks Get Info against ReaderStub for three bootloaders. After the click, the test waits until
 * the info box shows the expected lines, then checks the bootloader version text and the reader
 * radio button. It also checks that only P1 selects the RFID module target.
 */
using Xunit;

namespace SReader.Tests
{
    public class GetInfoTests
    {
        [Theory]
        [InlineData("S2", "0x01A55AA5", "rbReaderS2", "Band:US|Battery: 87%|Model: STUB-S2|HW: HW1.2|FW: FW3.4")]
        [InlineData("S4", "0x0DA55AA5", "rbReaderS4", "Model: STUB-S4|HW: HW2.0|FW: FW5.1|Build: 20261213|Serial: SN0042")]
        [InlineData("P1", "0x105AA55A", "rbReaderP1_16", "Band:US|Channel:5")]
        public void Get_Info_shows_the_readers_bootloader_and_identity(string version, string bootloader, string radioButton, string info)
        {
            using (Reader reader = new Reader(version))
            using (Window window = new Window())
            {
                window.Click("buttonGetInfo");

                // A bar in the test data separates lines, and each line ends with a newline. CRLF
                // from the box is turned into LF before comparing.
                string expected = info.Replace("|", "\n") + "\n";
                Window.WaitFor(() => window.Text("textBoxInfo").Replace("\r\n", "\n") == expected, "Reader Info " + expected);
                Assert.Equal(bootloader, window.Text("textBoxReaderBootLoader"));
                Assert.True(window.Checked(radioButton));
                Assert.Equal(version == "P1", window.Checked("rbTargetRFID"));
            }
        }
    }
}
