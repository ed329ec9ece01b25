/*
 * Runs a flash end to end: Detect in the main window, an UpdatePanel's button, then FormUpgradeNew
 * and its START button. Each test then checks the message boxes, the visible step panel, the
 * config file and the image in "<port>.flash". xUnit builds a new instance for each test, so the
 * dir field gives every test its own work folder. Dispose then resets the shared state: the ISP
 * singleton, the static Form1.localConfig, open upgrade windows, pending message boxes and the
 * main window. Windows that show dialogs are opened by posting, so the test can keep answering
 * message boxes while they are up.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BRALADEX;
using FirmwareCenter.Properties;
using Xunit;

namespace FirmwareCenter.Tests
{
    public class FlashTests : IDisposable
    {
        /// <summary>
        /// The saved flash state, which the tests read with File.ReadAllText and compare as JSON
        /// text.
        /// </summary>
        const string ConfigFile = "C:\\BRALADEX\\config.json";
        readonly string dir = Ui.NewWorkDir();
        /// <summary>
        /// Set only by tests that open the main window; Dispose skips it when it is null.
        /// </summary>
        Form1 main;

        public void Dispose()
        {
            // The flash window first, so that what its retry loop still posts is dropped.
            STC_ISP.ISP.GetInstance().Dispose();
            // Form1.localConfig is static, so without this reset a failed state from one test
            // would carry into the next.
            Form1.localConfig = new LocalConfig();
            foreach (var f in Ui.OpenForms().OfType<FormUpgradeNew>())
                Ui.Post(() => f.Dispose());
            // Closes message boxes one by one until none shows up within 500 ms.
            while (Ui.WaitFor(() => Ui.MessageBoxText() != null, 500))
                Ui.CloseMessageBox();
            if (main != null)
                Ui.Run(() => main.Dispose());
        }

        static T Get<T>(Form form, string name) => Ui.Run(() => Ui.Field<T>(form, name));

        /// <summary>
        /// Returns null when no upgrade window is open; SingleOrDefault throws if two are open.
        /// </summary>
        FormUpgradeNew Upgrade() => Ui.OpenForms().OfType<FormUpgradeNew>().SingleOrDefault();

        /// <summary>Main window, Detect, then Flash on the panel for the given version and START.</summary>
        FormUpgradeNew FlashFromMainWindow(string packVersion)
        {
            main = Ui.ShowMainWindow();
            Ui.Run(() => Ui.Field<Button>(main, "button_connect").PerformClick());
            Assert.True(Ui.WaitFor(() => main.Controls.OfType<UpdatePanel>().Any()));
            // Picks the panel whose text starts with "Firmware " plus the wanted version, so "7.1"
            // selects the 7.1 pack from the panels that detection created.
            var panel = Ui.Run(() => main.Controls.OfType<UpdatePanel>().Single(p => Ui.Field<RichTextBox>(p, "richTextBox1").Text.StartsWith("Firmware " + packVersion)));
            // The click is posted because it opens the upgrade window, and the test keeps working
            // while that window is open.
            Ui.Post(() => Ui.Field<Button>(panel, "button1").PerformClick());
            Assert.True(Ui.WaitFor(() => Upgrade() != null));
            var upgrade = Upgrade();
            Assert.Contains("Target firmware version: firmware " + packVersion, Get<Label>(upgrade, "labelMessage").Text);
            Ui.Run(() => Get<Button>(upgrade, "buttonSTART").PerformClick());
            return upgrade;
        }

        static void ExpectMessage(string text, DialogResult answer = DialogResult.OK)
        {
            // If the expected box never appears, the failure shows the text of whatever box is up.
            // Otherwise the expected box is answered with the given button.
            Assert.True(Ui.WaitFor(() => Ui.MessageBoxText() == text, 15000), "message box: " + Ui.MessageBoxText());
            Ui.CloseMessageBox(answer);
        }

        /// <summary>
        /// True once the panel held in forePanel is the same object as the named step panel.
        /// </summary>
        bool ShowsPanel(FormUpgradeNew upgrade, string panel) => Ui.WaitFor(() => Ui.Field<Panel>(upgrade, "forePanel") == Ui.Field<Panel>(upgrade, panel));

        /// <summary>
        /// Pads with 0xFF up to a whole number of 512-byte blocks. For example, 700 bytes get 324
        /// more to reach 1024, while 512 bytes get none because of the outer % 512.
        /// </summary>
        static byte[] Padded(byte[] data) => data.Concat(Enumerable.Repeat((byte)0xFF, (512 - data.Length % 512) % 512)).ToArray();

        void AssertFlashed(string port, byte[] code, byte[] eeprom)
        {
            var image = File.ReadAllBytes(Path.Combine(dir, port + ".flash"));
            // Both images are compared after padding, so the flashed file must hold 0xFF in the
            // tail of the last block.
            Assert.Equal(Padded(code), image.Take(Padded(code).Length));
            // When eeprom data is given, it is expected at offset 0x8000 in the same image file.
            if (eeprom != null)
                Assert.Equal(Padded(eeprom), image.Skip(0x8000).Take(Padded(eeprom).Length));
        }

        [Fact]
        public void FlashFromThePanelSucceedsAndClearsTheSavedState()
        {
            using (var engraver = new Engraver("COM3", "23 6.2"))
            {
                var upgrade = FlashFromMainWindow("7.1");
                // While the flash runs, the file already records failed true, which is the state
                // RepairAtStartFlashesTheMachineWhoseLastFlashFailed starts from.
                Assert.True(Ui.WaitFor(() => File.Exists(ConfigFile) && File.ReadAllText(ConfigFile).Contains("\"failed\":true")));
                ExpectMessage("Success!");
                Assert.True(Ui.WaitFor(() => Upgrade() == null));
                // After success the whole file is rewritten with failed false, the device name and
                // the log text, in this exact field order.
                Assert.Equal("{\"ispInfo\":{\"failed\":false,\"deviceName\":\"BRALADEX MASTER 2\",\"log\":\"success\"}}", File.ReadAllText(ConfigFile));
                AssertFlashed("COM3", Resources.bin_master_7_1, Resources.master_eeprom);
                // The eeprom is erased at the next flash unless asked not to.
                Assert.Equal(255, File.ReadAllBytes(Path.Combine(dir, "COM3.option"))[37]);
                // The log box still holds the boot output after the window has closed.
                Assert.Contains("Booting", Get<TextBox>(upgrade, "textBox1").Text);
            }
        }

        [Fact]
        public void OldMasterRestartsWithItsOwnPrefix()
        {
            using (var engraver = new Engraver("COM3", "14 5"))
            {
                FlashFromMainWindow("6.2");
                // For the "14 5" machine, the restart is confirmed from the script's own output,
                // and only the code image is compared afterwards.
                Assert.True(engraver.WaitForOutput("restarting into the bootloader"));
                ExpectMessage("Success!");
                AssertFlashed("COM3", Resources.bin_master_6_2, null);
            }
        }

        [Fact]
        public void TimeOutCountsTheFailureAndRetriesSlowerAfterAPowerCycle()
        {
            using (var engraver = new Engraver("COM3", "23 6.2 --silent-after 3"))
            {
                var upgrade = FlashFromMainWindow("7.1");
                ExpectMessage("Please try again.");
                // The first attempt fails, the window title counts one failure, and the window
                // falls back to step one.
                Assert.Equal("Flash BRALADEX Firmware            with 1 times failed", Ui.Run(() => upgrade.Text));
                Assert.True(ShowsPanel(upgrade, "panelStep1"));

                // Closing is refused while the saved state says failed.
                Ui.Post(() => upgrade.Close());
                // The posted Close is refused with this message, and the window stays open.
                ExpectMessage("Your device can't use because the upgrade failed. \r\nPlease follow the steps to complete the upgrade.");
                Assert.NotNull(Upgrade());

                engraver.PowerCycle();
                ExpectMessage("Success!");
                // After the power cycle, the retry goes through at the baud rate shown in the log.
                Assert.Contains("Setting download baudrate:125000bps", Get<TextBox>(upgrade, "textBox1").Text);
            }
        }

        [Fact]
        public void MachineThatIgnoresThePrefixIsFlashedAfterItsPowerIsCycled()
        {
            using (var engraver = new Engraver("COM3", "23 6.2 --ignore-prefix"))
            {
                var upgrade = FlashFromMainWindow("7.1");
                Assert.True(ShowsPanel(upgrade, "panelStep1"));
                // With --ignore-prefix the window stays on the manual steps. buttonHavePlugOut
                // moves to panelStep2 and its countdown, and a power cycle during that countdown
                // lets the flash finish.
                Ui.Run(() => Get<Button>(upgrade, "buttonHavePlugOut").PerformClick());
                Assert.True(ShowsPanel(upgrade, "panelStep2"));
                Assert.True(Ui.WaitFor(() => Ui.Field<Label>(upgrade, "labelCountDown").Text == "Wait 9 Seconds"));
                engraver.PowerCycle();
                ExpectMessage("Success!");
            }
        }

        [Fact]
        public void AnotherChipIsRefused()
        {
            using (new Engraver("COM3", "23 6.2 --mcu F652"))
            {
                var upgrade = FlashFromMainWindow("7.1");
                // The chip id is reported in hex beside the expected part, and the window returns
                // to step one.
                Assert.True(Ui.WaitFor(() => Ui.Field<TextBox>(upgrade, "textBox1").Text.Contains("MCU not match, expect:STC8A4K32S2A12, now:0xf652")));
                Assert.True(ShowsPanel(upgrade, "panelStep1"));
            }
        }

        [Fact]
        public void NoDeviceOnTheLink()
        {
            main = Ui.ShowMainWindow();
            // Built directly, without Detect, from the device name, the current version and the
            // target text.
            var upgrade = Ui.Run(() => new FormUpgradeNew("BRALADEX MASTER 2", "6.2", "firmware 7.1"));
            // The port, code image, eeprom image and four extra bytes are set before the window is
            // shown.
            Ui.Run(() => upgrade.SetDownloadContent("COM3", Resources.bin_master_7_1, Resources.master_eeprom, new byte[] { 0xff, 0xaa, 0xaa, 0xaa }));
            Ui.Post(() => upgrade.ShowDialog());
            Assert.True(Ui.WaitFor(() => Upgrade() != null));
            Ui.Run(() => Get<Button>(upgrade, "buttonSTART").PerformClick());
            Assert.True(Ui.WaitFor(() => Ui.MessageBoxText() == "Open port failed, Please make sure USB is connected and try again."));
            // Plugged in now: the retry that follows the message goes through.
            using (new Engraver("COM3", "23 6.2"))
            {
                // The engraver is started before the message closes, so the retry that follows
                // finds the port.
                Ui.CloseMessageBox();
                ExpectMessage("Success!");
            }
        }

        [Fact]
        public void RepairAtStartFlashesTheMachineWhoseLastFlashFailed()
        {
            // Writes the state of a failed flash before Form1 is created, so the window offers a
            // repair at start.
            File.WriteAllText(Path.Combine(dir, ConfigFile), "{\"ispInfo\":{\"failed\":true,\"deviceName\":\"BRALADEX MASTER 2\"}}");
            // Posted, so the test can read and answer the messages the new window raises.
            Ui.Post(() => { main = new Form1(); main.Show(); });
            ExpectMessage("Your device can't be used because the flash failed. \r\nDon't worry. We can repair your device by flash it again.");
            Assert.True(Ui.WaitFor(() => Ui.MessageBoxText() == "Please connect your device with USB cable and click ‘Retry’ button."));
            // COM3 runs with --bootloader and COM4 runs normally; while both exist, answering
            // Retry brings up the two-device message.
            using (new Engraver("COM3", "23 6.2 --bootloader"))
            {
                using (new Engraver("COM4", "23 6.2"))
                {
                    Ui.CloseMessageBox(DialogResult.Retry);
                    Assert.True(Ui.WaitFor(() => Ui.MessageBoxText() == "Your computer is connected 2 device. \r\nPlease remove other devices, leave only ones that need to be repaired, then click Retry’ button."));
                }
                // Answers whichever message is up with Retry once COM4 is gone, leaving only COM3
                // to repair.
                ExpectMessage(Ui.MessageBoxText(), DialogResult.Retry);
                ExpectMessage("Success!");
                // The upgrade window closes and the main window becomes visible again.
                Assert.True(Ui.WaitFor(() => Upgrade() == null && main.Visible));
                Assert.Contains("\"failed\":false", File.ReadAllText(ConfigFile));
                AssertFlashed("COM3", Resources.bin_master_7_1, Resources.master_eeprom);
            }
        }
    }
}
