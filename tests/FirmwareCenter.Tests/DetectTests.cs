/*
 * Drives the main window's Detect flow against an engraver script or a RawDevice link, then checks
 * the device label, how many UpdatePanel controls were created and the text in label_big. Each UI
 * test first calls NewWorkDir and opens the port device. It then shows the main window, clicks
 * button_connect and disposes the form in finally, so a failed assertion does not leave the window
 * open. The last theory calls Device.DetecDevice directly with hex reply strings and checks either
 * the version name or the failure reason.
 */
using System.Linq;
using System.Windows.Forms;
using BRALADEX;
using Xunit;

namespace FirmwareCenter.Tests
{
    public class DetectTests
    {
        [Fact]
        public void DetectShowsTheMachineAndOnePanelPerPack()
        {
            Ui.NewWorkDir();
            // With the arguments "23 6.2", the script reports the machine that the label check
            // below expects to see as BRALADEX MASTER 2 with firmware 6.2.
            using (new Engraver("COM3", "23 6.2"))
            {
                var form = Ui.ShowMainWindow();
                try
                {
                    Ui.Run(() => Ui.Field<Button>(form, "button_connect").PerformClick());
                    // Detection finishes asynchronously, so the test waits for the model name in
                    // label_device before it reads the full text and the panel count.
                    Assert.True(Ui.WaitFor(() => Ui.Field<Label>(form, "label_device").Text.Contains("MASTER")));
                    Assert.Equal("Your device: BRALADEX MASTER 2  Firmware version: 6.2", Ui.Run(() => Ui.Field<Label>(form, "label_device").Text));
                    Assert.Equal(2, Ui.Run(() => form.Controls.OfType<UpdatePanel>().Count()));
                    // The client width for the two-panel layout is pinned to this fixed sum.
                    Assert.Equal(477 + 453 + 10, Ui.Run(() => form.ClientSize.Width));

                    // A second detection replaces the panels.
                    Ui.Run(() => Ui.Field<Button>(form, "button_connect").PerformClick());
                    // Assert.False means the panel count was still two when the 1000 ms wait ran
                    // out, so detecting again does not add panels beside the old ones.
                    Assert.False(Ui.WaitFor(() => form.Controls.OfType<UpdatePanel>().Count() != 2, 1000));
                }
                finally
                {
                    Ui.Run(() => form.Dispose());
                }
            }
        }

        /// <summary>
        /// Model and version together decide the panel count: the rows with model arguments 22 and
        /// 14 both name MASTER 1, yet "14 5" gets three panels and "14 4" gets none.
        /// </summary>
        [Theory]
        [InlineData("22 6.2", "BRALADEX MASTER 1", 3)]
        [InlineData("14 5", "BRALADEX MASTER 1", 3)]
        [InlineData("14 4", "BRALADEX MASTER 1", 0)]
        [InlineData("20 3", "BRALADEX KZ 2019", 0)]
        public void PanelsFollowModelAndVersion(string engraver, string name, int panels)
        {
            Ui.NewWorkDir();
            using (new Engraver("COM3", engraver))
            {
                var form = Ui.ShowMainWindow();
                try
                {
                    Ui.Run(() => Ui.Field<Button>(form, "button_connect").PerformClick());
                    // The failure message carries label_big's text, so a detection error shows its
                    // reason in the test output.
                    Assert.True(Ui.WaitFor(() => Ui.Field<Label>(form, "label_device").Text.Contains(name)), Ui.Run(() => Ui.Field<Label>(form, "label_big").Text));
                    Assert.Equal(panels, Ui.Run(() => form.Controls.OfType<UpdatePanel>().Count()));
                    // A result of zero panels must also come with the nothing-to-update message.
                    if (panels == 0)
                        Assert.Equal("There is nothing to update for your device.", Ui.Run(() => Ui.Field<Label>(form, "label_big").Text));
                }
                finally
                {
                    Ui.Run(() => form.Dispose());
                }
            }
        }

        [Fact]
        public void FailuresShowTheirReason()
        {
            var dir = Ui.NewWorkDir();
            // COM4 gets no replies, so its reply thread stops at once and the device never
            // answers. COM5 answers the first read with one fixed four-byte reply.
            using (new RawDevice("COM4"))
            using (new RawDevice("COM5", new byte[] { 0xff, 0x02, 99, 0x01 }))
            {
                // COM6 is a symbolic link to a path that does not exist, so opening that port
                // fails.
                System.Diagnostics.Process.Start("ln", "-s /nonexistent-pty " + System.IO.Path.Combine(dir, "COM6")).WaitForExit();
                var form = Ui.ShowMainWindow();
                var combo = Ui.Field<ComboBox>(form, "comboBox1");
                var big = Ui.Field<Label>(form, "label_big");
                try
                {
                    // The same form is reused for all three ports: each one is typed into
                    // comboBox1 and detected, and its own reason must then appear in label_big.
                    foreach (var (port, reason) in new[] {
                        ("COM4", "No response data from device."),
                        ("COM5", "Unsupported device, please update your software."),
                        ("COM6", "Open port failed. Please close other controll software.") })
                    {
                        Ui.Run(() => combo.Text = port);
                        Ui.Run(() => Ui.Field<Button>(form, "button_connect").PerformClick());
                        Assert.True(Ui.WaitFor(() => big.Text == reason), port + ": " + Ui.Run(() => big.Text));
                    }

                    Ui.Run(() => combo.Text = "");
                    // The click is posted rather than run, because an empty port leads to a
                    // message box that the test then reads and closes.
                    Ui.Post(() => Ui.Field<Button>(form, "button_connect").PerformClick());
                    Assert.True(Ui.WaitFor(() => Ui.MessageBoxText() == "port empty."));
                    Ui.CloseMessageBox();
                }
                finally
                {
                    Ui.Run(() => form.Dispose());
                }
            }
        }
    

        [Theory]
        [InlineData("ff 02 17 01 01 05 1e 07", true, "5.0")]
        [InlineData("ff 02 17 01 01 05 03 07", true, "5.3")]
        [InlineData("ff 02 0b 01", true, "0.0")]
        [InlineData("ff 02 17 02 01 06 02 00", false, "Unsupport response data(control version not support), please update your software.")]
        [InlineData("ff 02 17 01 02 06 02 00", false, "Unsupport response data, please update your software.")]
        [InlineData("fe 02 17 01 01 06 02 00", false, "Wrong response data.")]
        [InlineData("ff 02 17 01 01 06", false, "Unsupport response data, please update your software.")]
        [InlineData("ff 02 15 01|ff aa 08", false, "Second respons error.")]
        public async System.Threading.Tasks.Task DetecDeviceDecodesEachReplyForm(string replies, bool success, string versionOrReason)
        {
            Ui.NewWorkDir();
            // Replies are split on '|' and then on spaces as hex bytes. For example, "ff 02 15
            // 01|ff aa 08" becomes two arrays of four and three bytes, sent back for the first and
            // second read.
            var raw = replies.Split('|').Select(r => r.Split(' ').Select(b => System.Convert.ToByte(b, 16)).ToArray()).ToArray();
            using (new RawDevice("COM8", raw))
            {
                var result = await Device.DetecDevice("COM8", true);
                Assert.Equal(success, result.success);
                // Success rows compare firmVerName, and failure rows compare reason.
                Assert.Equal(versionOrReason, success ? result.device.firmVerName : result.reason);
            }
        }
    }
}
