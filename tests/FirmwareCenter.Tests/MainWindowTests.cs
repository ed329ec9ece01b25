/*
 * Checks that the main window fills its port list from the COM entries in the working folder and
 * that the refresh button reads them again. COM3 is created before the window opens and COM7 only
 * after, and the combo box is read on the UI thread through Ui.Run.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FirmwareCenter.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// The combo box belongs to the UI thread, so its items are copied there.
        /// </summary>
        static string[] Ports(Form1 form) =>
            Ui.Run(() => Ui.Field<ComboBox>(form, "comboBox1").Items.Cast<string>().ToArray());

        [Fact]
        public void StartListsPortsAndRefreshFindsNewOnes()
        {
            var dir = Ui.NewWorkDir();
            File.WriteAllText(Path.Combine(dir, "COM3"), "");
            File.WriteAllText(Path.Combine(dir, "C:\\BRALADEX\\config.json"), "");   // an empty saved state
            var form = Ui.ShowMainWindow();
            try
            {
                Assert.Equal(new[] { "COM3" }, Ports(form));
                Assert.False(Form1.localConfig.ispInfo.failed);
                // With one port listed, that port must also be the selected text.
                Assert.Equal("COM3", Ui.Run(() => Ui.Field<ComboBox>(form, "comboBox1").Text));

                File.WriteAllText(Path.Combine(dir, "COM7"), "");
                // COM7 was created after the window opened, so only this click's rescan can list
                // it.
                Ui.Run(() => Ui.Field<Button>(form, "button_refresh").PerformClick());
                Assert.Equal(new[] { "COM3", "COM7" }, Ports(form));
            }
            finally
            {
                // The window lives on the shared UI thread, so it is disposed there even when an
                // assertion fails.
                Ui.Run(() => form.Dispose());
            }
        }
    }
}
