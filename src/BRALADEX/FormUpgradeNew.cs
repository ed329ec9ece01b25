/*
 * Guides the user through flashing firmware onto the device's STC8A4K32S2A12 controller through
 * the STC_ISP library. The five designer panels are slid in and out by SwitchDisplay, and
 * forePanel records which one is in front. The first constructor waits for START on panelMain. The
 * second constructor shows the unplug steps and starts ISP after one second. SetDownloadContent
 * must be called before StartISP runs, because StartISP builds its config from the stored port and
 * images. StartISP writes a failed ispInfo to the local config, and only a success callback clears
 * it. While it stays failed, the form refuses to close, and every ISP failure restarts ISP.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

using FirmwareCenter;
using STC_ISP;

namespace BRALADEX
{
    #region new upgrade flow

    public partial class FormUpgradeNew : Form
    {
        /// <summary>
        /// Counts only ISP timeouts and lowers the baud rate of later attempts.
        /// </summary>
        int failTimes;

        byte[] bin;
        byte[] eeprom;
        byte[] prefix;
        string portName;
        string deviceName;
        Panel forePanel;


        public FormUpgradeNew(string deviceName, string currentVersion, string targetVersion)
        {
            InitializeComponent();
            forePanel = panelMain;
            this.deviceName = deviceName;
            string title = $"Flash BRALADEX firmware";
            string message = $"Please confirm\r\nYour device:{deviceName}\r\nCurrent firmware version: {currentVersion}\r\nTarget firmware version: {targetVersion}\r\nClick START button to start upgrade/downgrade.";
            string buttonText = "START";
            string hint = $"flash firmware will take a few seconds.";
            this.SetDisplayContent(title, message, buttonText, hint);
        }
        public FormUpgradeNew(string deviceName)
        {
            InitializeComponent();
            forePanel = panelMain;
            this.deviceName = deviceName;
            SwitchDisplay(this.panelStep1, false);
            Tool.ThreadHelper.RunOnUiThreadDelayed(() =>
            {
                this.StartISP();
            },1000, this);
        }

        private void FormUpdateNew_Load(object sender, EventArgs e)
        {
            // Shrinking the client area to one 540×319 panel hides the other panels, which the
            // designer places at x 590/1181 or y 372.
            this.ClientSize = this.panelMain.Size;
            Tool.WindowHelper.MoveWindowToCenter(this, Form1.formMain);
        }

        /// <summary>
        /// Moves the current panel left in 60 px steps until it is fully off-screen (a 540 px panel
        /// takes 9 steps, then jumps to −540). Then it brings the target in from the right the same
        /// way. With animate false, the loops still run but without delays, so the switch happens
        /// at once.
        /// </summary>
        async void SwitchDisplay(Panel target, bool animate = true)
        {
            var current = forePanel;
            forePanel = target;
            current.Location = Point.Empty;
            for (int i = 0; i < current.Width; i += 60)
            {
                current.Location = new Point(-i, 0);
                if (animate)
                    await Task.Delay(10);
            }
            current.Location = new Point(-(current.Width), 0);
            for (int i = 0; i < target.Width; i += 60)
            {
                target.Location = new Point(target.Width - i, 0);
                if (animate)
                    await Task.Delay(10);
            }
            target.Location = new Point(0, 0);
        }

        public void SetDisplayContent(string title, string message, string buttonText, string hint)
        {
            this.labelTitle.Text = title;
            this.labelMessage.Text = message;
            this.buttonSTART.Text = buttonText;
            this.labelHint.Text = hint;
        }

        public void SetDownloadContent( string portName, byte[] bin, byte[] eeprom, byte[] prefix)
        {
            this.bin = bin;
            this.eeprom = eeprom;
            this.prefix = prefix;
            this.portName = portName;
        }

        private async void buttonSTART_Click(object sender, EventArgs e)
        {
            // Ignores clicks once another panel is in front, so ISP cannot be started twice from
            // this button.
            if (forePanel != panelMain)
                return;
            this.buttonSTART.Enabled = false;
            SwitchDisplay(panelProgress);
            await Task.Delay(500);
            this.StartISP();
            await Task.Delay(1000);
            // If the library is still detecting one second after starting, the device has not
            // answered, so the user is sent to the unplug-power steps.
            if(STC_ISP.ISP.GetInstance().status == STC_ISP.Status.detecting)
            {
                SwitchDisplay(panelStep1);
            }
        }

        void StartISP()
        {
                // The baud rate falls with each timeout: 250000 at first, 125000 after one
                // failure, 83333 after two.
                var setISP = new IspConfig
                {
                    targetMCU = new TargetMCU(MCU.STC8A4K32S2A12),
                    code = this.bin,
                    eeprom = this.eeprom,
                    eepromStartAddress = 0x8000,
                    prefix = this.prefix,
                    portName = this.portName,
                    baudRate = 250000 / (failTimes + 1),
                    isBinEncryped = true
                };
                STC_ISP.Events setEvents = new STC_ISP.Events
                {
                    OnInfoChange = OnInfoChange,
                    OnStatusChange = OnStatusChange,
                    OnProgressChange = OnProgressChange
                };
                var isp = ISP.GetInstance();
                isp.Load(setISP, setEvents);
                isp.Start();

                // Records a failed upgrade before anything has been written. If the program stops
                // mid-flash, the saved config still shows the device as needing an upgrade.
                var ispInfo = new ISP_Info();
                ispInfo.failed = true;
                ispInfo.deviceName = this.deviceName;
                Form1.localConfig.ispInfo = ispInfo;
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(Form1.localConfig);
                File.WriteAllText(Paths.localConfigPath, json);
        }

        public void OnStatusChange(IspResult ispResult, FailReason reason)
        {
            // Library callbacks are handled on the UI thread, because the handlers touch controls,
            // show message boxes and close the form.
            Tool.ThreadHelper.RunOnUiThread(() =>
            {
                if (ispResult == IspResult.success)
                {
                    var ispInfo = new ISP_Info();
                    ispInfo.failed = false;
                    ispInfo.deviceName = this.deviceName;
                    ispInfo.log = "success";
                    Form1.localConfig.ispInfo = ispInfo;
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(Form1.localConfig);
                    File.WriteAllText(Paths.localConfigPath, json);
                    MessageBox.Show("Success!", "Message");
                    this.DialogResult = DialogResult.OK;
                    Close();
                }
                if (ispResult == IspResult.failed)
                {
                    if (reason == FailReason.openPortFailed)
                    {
                        MessageBox.Show("Open port failed, Please make sure USB is connected and try again.", "Try again");
                    }
                    if (reason == FailReason.portCloseAtDeceting)
                    {
                        MessageBox.Show("Plug out power cable, don't plug out power cable, you need try again.", "Don't plug USB cable");
                    }
                    if(reason == FailReason.ispTimeOut)
                    {
                        ++failTimes;
                        this.Text = $"Flash BRALADEX Firmware            with {failTimes} times failed";
                        MessageBox.Show("Please try again.", "Upgrade failed.");
                    }
                    // Every failure, whatever its reason, returns to the first step and starts ISP
                    // again with the current failTimes.
                    SwitchDisplay(panelStep1);
                    StartISP();
                }
            },this);
            
        }

        public void OnProgressChange(int progress)
        {
            this.progressBar1.SetProgress(progress);
            // Reaching progress 2 means flashing has begun, so the progress panel is brought
            // forward even if the user is still on a step panel.
            if (progress == 2 && forePanel != panelProgress)
            {
                Tool.ThreadHelper.RunOnUiThread(() =>
                {
                    this.SwitchDisplay(panelProgress);
                },this);
            }
        }

        public void OnInfoChange(string info)
        {
            Tool.ThreadHelper.RunOnUiThread(() =>
            {
                this.textBox1.AppendText(info);

            },this);
        }

        private void FormUpdateNew_FormClosing(object sender, FormClosingEventArgs e)
        {

            // Blocks closing while the stored upgrade state says failed; only OnStatusChange on
            // success sets it to false.
            if (Form1.localConfig.ispInfo.failed)
            {
                MessageBox.Show("Your device can't use because the upgrade failed. \r\nPlease follow the steps to complete the upgrade.", "Please follow the steps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
            else
            {
                if (this.DialogResult != DialogResult.OK)
                    this.DialogResult = DialogResult.Cancel;
            }
        }

        async private void buttonHavePlugOut_Click(object sender, EventArgs e)
        {
            SwitchDisplay(panelStep2);
            // The ten-second countdown stops early if another panel, such as the progress panel,
            // is brought forward meanwhile. Step 3 is shown only if step 2 is still in front
            // afterwards.
            for (int i = 10; i > 0; i--)
            {
                labelCountDown.Text = $"Wait {i} Seconds";
                await Task.Delay(1000);
                    if (forePanel != panelStep2)
                    return;
            }
            if (forePanel == panelStep2)
            {
                SwitchDisplay(panelStep3);
            }
        }
    }

    #endregion
}
