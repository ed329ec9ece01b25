/*
 * Tests the main window's update check against a local web server. Each case serves a chosen body,
 * clicks the check link, and returns the text of the message boxes that follow, joined by " / ".
 * Remote builds the JSON that the check decodes, so the enable flag, version code and link can
 * change per case. In the cases, a newer enabled version offers a download; Cancel ends there and
 * OK passes the link on. Version 2 or a disabled entry reports no update, and a missing server or
 * an undecodable answer each gives its own failure text.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace FirmwareCenter.Tests
{
    public class UpdateCheckTests
    {
        /// <summary>
        /// Remote replaces %E, %V and %L. For example, Remote(true, 3, L) yields
        /// {"braladex_firmwareCenter":{"enable":true,"latestVersionCode":3,"link":"L"}}.
        /// </summary>
        const string Config = "{\"braladex_firmwareCenter\":{\"enable\":%E,\"latestVersionCode\":%V,\"link\":\"%L\"}}";

        static string Remote(bool enable, int version, string link) =>
            Config.Replace("%E", enable ? "true" : "false").Replace("%V", version.ToString()).Replace("%L", link);

        /// <summary>Clicks "Check Update" in the main window and answers the first message box.</summary>
        static string CheckUpdate(string body, DialogResult answer = DialogResult.OK)
        {
            Ui.NewWorkDir();
            var form = Ui.ShowMainWindow();
            try
            {
                // A null body starts no server at all, so the check gets no answer and reports
                // failure.
                using (var server = body == null ? null : new WebServer("http://update-server.example:80/"))
                {
                    // Body is read at each request, so setting it after the listener starts still
                    // comes before the click below.
                    if (server != null)
                        server.Body = body;
                    var link = Ui.Field<LinkLabel>(form, "linkLabel_Working");
                    // OnLinkClicked is protected, so reflection raises the click with the label's
                    // first link, as a user would.
                    Ui.Run(() => typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) }));
                    Assert.True(Ui.WaitFor(() => Ui.MessageBoxText() != null));
                    var text = Ui.MessageBoxText();
                    Ui.CloseMessageBox(answer);
                    // A second message follows only when OK hands the link on.
                    if (Ui.WaitFor(() => Ui.MessageBoxText() != null, 1000))
                    {
                        // A box that shows within 1 s counts as the second message. If none shows,
                        // only the first text is returned.
                        text += " / " + Ui.MessageBoxText();
                        Ui.CloseMessageBox();
                    }
                    return text;
                }
            }
            finally
            {
                // The form belongs to the UI thread, so it is disposed there even if an assertion
                // failed.
                Ui.Run(() => form.Dispose());
            }
        }

        [Fact]
        public void NewerVersionIsOfferedAndItsLinkHandedToTheBrowser()
        {
            // The stand-in config of stubs/, as the README serves it.
            // Mono cannot hand a URL to a browser: Process.Start throws, and the handler says so.
            Assert.Equal("update of this software is avaiable, do you want to download? / Decode failed.",
                CheckUpdate(System.IO.File.ReadAllText(System.IO.Path.Combine(Engraver.RepoRoot, "stubs", "config_v2.json"))));
        }

        /// <summary>
        /// With enable true, version 3 is offered but version 2 is not, and enable false hides even
        /// version 3. With OK, an ftp link ends in "Decode failed.".
        /// </summary>
        [Theory]
        [InlineData(true, 3, "http://update-server.example/a.zip", DialogResult.Cancel, "update of this software is avaiable, do you want to download?")]
        [InlineData(true, 3, "ftp://update-server.example/a.zip", DialogResult.OK, "update of this software is avaiable, do you want to download? / Decode failed.")]
        [InlineData(true, 2, "http://update-server.example/a.zip", DialogResult.OK, "no update is avaiable.\r\nyour are using latest version.")]
        [InlineData(false, 3, "http://update-server.example/a.zip", DialogResult.OK, "no update is avaiable.\r\nyour are using latest version.")]
        public void DecisionFollowsTheRemoteConfig(bool enable, int version, string link, DialogResult answer, string expected)
        {
            Assert.Equal(expected, CheckUpdate(Remote(enable, version, link), answer));
        }

        /// <summary>
        /// No server, non-JSON text, and JSON without the braladex_firmwareCenter entry are each
        /// checked against the message the user sees.
        /// </summary>
        [Theory]
        [InlineData(null, "Check update failed, Please try again.")]
        [InlineData("<html>not json</html>", "Decode failed.")]
        [InlineData("{\"other\":1}", "Decode failed.")]
        public void FailuresAreReported(string body, string expected)
        {
            Assert.Equal(expected, CheckUpdate(body));
        }
    

        [Fact]
        public void LinkInPackNotesIsHandedToTheBrowser()
        {
            // The panel is a control, so it is built on the UI thread, with notes taken from the
            // comment_v7_1 resource.
            var panel = Ui.Run(() => new UpdatePanel(new Form1.UpdatePack("firmware 7.1", 6.2f, Properties.Resources.comment_v7_1, null, null, null), p => { }));
            var notes = Ui.Field<RichTextBox>(panel, "richTextBox1");
            Assert.Contains("http://update-server.example/firmware_v7_1.html", Ui.Run(() => notes.Text));
            // Mono cannot hand a URL to a browser: Process.Start(link) throws, so that is where it ends.
            var e = Assert.Throws<TargetInvocationException>(() => Ui.Run(() => typeof(RichTextBox).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(notes, new object[] { new LinkClickedEventArgs("http://update-server.example/firmware_v7_1.html") })));
            // A Win32Exception thrown from Process.Start shows that the link from the notes
            // reached the point of being opened.
            Assert.IsType<System.ComponentModel.Win32Exception>(e.GetBaseException());
            Assert.Contains("Process.Start", e.GetBaseException().StackTrace);
        }
    }
}
