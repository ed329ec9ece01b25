/*
 * Main window that detects a device on the serial port chosen in the combo box and offers the
 * firmware images it can take. On load it reads the local config, and if the last flash of a
 * master device failed, it waits for exactly one port and reopens the flash dialog with firmware
 * 7.1. Detect calls Device.DetecDevice, stores the result in device, and rebuilds a row of
 * UpdatePanels for that model. A panel's Flash button calls back into OnUpdatePanelButtonClick,
 * which flashes and then repeats detection. The link label fetches remote JSON and compares its
 * latest version code with versionCode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BRALADEX;
using Newtonsoft.Json;
using Tool;
using FirmwareCenter.Properties;

namespace FirmwareCenter
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// This is compared with latestVersionCode from the remote config, while versionName is
        /// only displayed.
        /// </summary>
        int versionCode = 2;
        string versionName = "V1.1";
        public static BRALADEX.LocalConfig localConfig = new BRALADEX.LocalConfig();
        /// <summary>
        /// Set in the constructor, so it refers to the most recently created Form1.
        /// </summary>
        public static Form1 formMain;
        /// <summary>
        /// This stays null until a detect succeeds, and OnUpdatePanelButtonClick reads it; that is
        /// safe only because panels are created after a successful detect.
        /// </summary>
        BRALADEX.Device device;
        List<UpdatePanel> updatePanels = new List<UpdatePanel>();

        public Form1()
        {
            InitializeComponent();
            formMain = this;
            this.linkLabel_Working.Text = "Version of this software: " + versionName + "   Check Update";
        
            // Clearing first removes the default link over the whole text, so only what SetLink
            // adds stays clickable.
            linkLabel_Working.Links.Clear();
            this.linkLabel_Working.SetLink("Check Update", null);

        }

        private void Form1_Load(object sender, EventArgs e)
        {
            comboBox1.FillPortNameToCombox();

            //检测本地ISP信息文件
            try
            {
                // If the file is absent, empty or null, localConfig keeps its default.
                if (System.IO.File.Exists(Paths.localConfigPath))
                {
                    localConfig = JsonConvert.DeserializeObject<BRALADEX.LocalConfig>(System.IO.File.ReadAllText(Paths.localConfigPath)) ?? localConfig;
                }
            }
            catch
            {
                MessageBox.Show("Read local config failed.", "BRALADEX", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.IO.File.Delete(Paths.localConfigPath);
            }
            //如果升级失败
            if (localConfig.ispInfo.failed)
            {
                //MASTER
                if (localConfig.ispInfo.deviceName == "BRALADEX MASTER 1" || localConfig.ispInfo.deviceName == "BRALADEX MASTER 2")
                {
                    MessageBox.Show("Your device can't be used because the flash failed. \r\nDon't worry. We can repair your device by flash it again.", "Your device is not ready", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    List<string> portNameList;

                    // With zero ports, Cancel exits the app. With one port, the loop breaks. With
                    // several, Cancel breaks with the count still above one; for example, 2 ports
                    // plus Cancel leads to the check below, which exits.
                    while (true)
                    {
                        portNameList = SerialHelper.GetPortNameList();
                        if (portNameList.Count == 0)
                        {
                            if (MessageBox.Show("Please connect your device with USB cable and click ‘Retry’ button.", "No device found", MessageBoxButtons.RetryCancel, MessageBoxIcon.Asterisk) != DialogResult.Retry)
                            {
                                // Application.Exit does not end this method, so the return is
                                // needed to skip the rest.
                                Application.Exit();
                                return;
                            }
                        }
                        else if (portNameList.Count == 1)
                        {
                            break;
                        }
                        else
                        {
                            if (MessageBox.Show($"Your computer is connected {portNameList.Count} device. \r\nPlease remove other devices, leave only ones that need to be repaired, then click Retry’ button.", "Too many devices", MessageBoxButtons.RetryCancel, MessageBoxIcon.Asterisk) != DialogResult.Retry)
                            {
                                break;
                            }
                        }
                    }

                    if (portNameList.Count != 1)
                    {
                        Application.Exit();
                        return;
                    }

                    FormUpgradeNew formUpgradeNew = new BRALADEX.FormUpgradeNew(localConfig.ispInfo.deviceName);
                    // Uses the single detected port and flashes 7.1 together with its EEPROM
                    // image. The prefix starts with 0xff, the same as the MASTER_1 and MASTER_2
                    // packs.
                    formUpgradeNew.SetDownloadContent(portNameList.First(), FirmwareCenter.Properties.Resources.bin_master_7_1, FirmwareCenter.Properties.Resources.master_eeprom, new byte[] { 0xff, 0xaa, 0xaa, 0xaa });
                    formUpgradeNew.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 检测设备并创建下载用的面板
        /// </summary>      
        /// <param name="sender"> 
        /// </param> 
        /// <param name="e"> 
        /// </param>
        private async void button_verify_Click(object sender, EventArgs e)
        {
            // Only empty text is rejected here; any other text is passed on to DetecDevice as the
            // port name.
            if (comboBox1.Text == "")
            {
                MessageBox.Show("port empty.");
                return;
            }

            label_big.Visible = true;
            label_big.Text = "Please wait...";

            var result = await BRALADEX.Device.DetecDevice(comboBox1.Text, true, null, null);

            // Returning here leaves the previous device and its panels in place.
            if (!result.success)
            {
                label_big.Text = result.reason;
                return;
            }

            device = result.device;


            label_device.Text = "Your device: " + device.name + "  Firmware version: " + device.firmVerName;


            // Old panels are removed and disposed first so repeated detections don't stack them.
            foreach (var item in updatePanels)
            {
                this.Controls.Remove(item);
                item.Dispose();
            }
            updatePanels.Clear();

            //创建下载面板
            if (device.model == Model.MASTER_OLD && device.firmVer == 5.0M)
            {
                updatePanels.Add(new UpdatePanel(new UpdatePack("firmware 5.0", 5f, Resources.comment_v5_0, Resources.bin_master_5_0, null, new byte[] { 0xaa, 0xaa, 0xaa, 0xaa }), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new UpdatePack("firmware 6.2", 6.2f, Resources.comment_v6_2, Resources.bin_master_6_2, null, new byte[] { 0xaa, 0xaa, 0xaa, 0xaa }), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new UpdatePack("firmware 7.1", 7.1f, Resources.comment_v7_1, Resources.bin_master_7_1, Resources.master_eeprom, new byte[] { 0xaa, 0xaa, 0xaa, 0xaa }), OnUpdatePanelButtonClick));
            }
            if (device.model == Model.MASTER_1)
            {
                updatePanels.Add(new UpdatePanel(new UpdatePack("firmware 5.0", 5f, Resources.comment_v5_0, Resources.bin_master_5_0, null, new byte[] { 0xff, 0xaa, 0xaa, 0xaa }), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new UpdatePack("firmware 6.2", 6.2f, Resources.comment_v6_2, Resources.bin_master_6_2, null, new byte[] { 0xff, 0xaa, 0xaa, 0xaa }), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new UpdatePack("firmware 7.1", 7.1f, Resources.comment_v7_1, Resources.bin_master_7_1, Resources.master_eeprom, new byte[] { 0xff, 0xaa, 0xaa, 0xaa }), OnUpdatePanelButtonClick));
            }
            if (device.model == Model.MASTER_2)
            {
                updatePanels.Add(new UpdatePanel(new UpdatePack("firmware 6.2", 6.2f, Resources.comment_v6_2, Resources.bin_master_6_2, null, new byte[] { 0xff, 0xaa, 0xaa, 0xaa }), OnUpdatePanelButtonClick));
                updatePanels.Add(new UpdatePanel(new UpdatePack("firmware 7.1", 7.1f, Resources.comment_v7_1, Resources.bin_master_7_1, Resources.master_eeprom, new byte[] { 0xff, 0xaa, 0xaa, 0xaa }), OnUpdatePanelButtonClick));
            }
            // label_big stays visible so this message replaces the wait text.
            if (updatePanels.Count == 0)
            {
                label_big.Text = "There is nothing to update for your device.";
                return;
            }


            Point updatePanelOrigin = new Point(12, 57);
            //添加所有的面板
            for (int i = 0; i < updatePanels.Count; i++)
            {
                // X = 12 + i × (panel 0 width + 12). With the designer width of 453, that gives
                // 12, 477 and 942 for three panels.
                updatePanels[i].Location = new Point((updatePanelOrigin.X + i * (updatePanels[0].Width + 12)), updatePanelOrigin.Y);
                this.Controls.Add(updatePanels[i]);
            }
            label_big.Visible = false;

            // The width is the last panel's right edge plus 10 (for three panels, 942 + 453 + 10 =
            // 1405); the height is unchanged.
            this.ClientSize = new System.Drawing.Size(updatePanels.Last().Location.X + updatePanels.Last().Width + 10, this.ClientSize.Height);
        }

        /// <summary>
        /// 响应每一个面板中下载按钮的方法
        /// </summary>      
        /// <param name="updatePack"> 
        /// </param> 
        private void OnUpdatePanelButtonClick(UpdatePack updatePack)
        {
            FormUpgradeNew formUpgradeNew = new BRALADEX.FormUpgradeNew(device.name, device.firmVerName, updatePack.versionName);
            formUpgradeNew.SetDownloadContent(comboBox1.Text, updatePack.bin, updatePack.eeprom, updatePack.prefix);
            formUpgradeNew.ShowDialog();
            button_verify_Click(null, null);
        }

        private async void linkLabel_Working_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = await Tool.WebHelper.DownloadStringAsync("http://update-server.example/config_v2.json");
            // An empty string is treated as a failed download.
            if (str == "")
            {
                MessageBox.Show("Check update failed, Please try again.", "Failed");
                return;
            }

            try
            {
                // RemoteConfig resolves to FirmwareCenter.RemoteConfig, not BRALADEX.RemoteConfig,
                // because the enclosing namespace wins over the using directive.
                RemoteConfig remoteConfig = JsonConvert.DeserializeObject<RemoteConfig>(str);
                // A missing braladex_firmwareCenter section throws here and ends in "Decode
                // failed". A disabled entry is reported as up to date.
                if (versionCode < remoteConfig.braladex_firmwareCenter.latestVersionCode && remoteConfig.braladex_firmwareCenter.enable)
                {
                    if (MessageBox.Show("update of this software is avaiable, do you want to download?", "update avaiable", MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        Uri linkUri;
                        // Only an absolute http or https address is opened. Anything else gets the
                        // same "Decode failed" message as a parse error.
                        if (Uri.TryCreate(remoteConfig.braladex_firmwareCenter.link, UriKind.Absolute, out linkUri)
                            && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
                        {
                            System.Diagnostics.Process.Start(linkUri.AbsoluteUri);
                        }
                        else
                        {
                            MessageBox.Show("Decode failed.", "Failed");
                        }
                    }
                }
                else
                {
                    MessageBox.Show("no update is avaiable.\r\nyour are using latest version.", "success");
                }
            }
            catch
            {
                MessageBox.Show("Decode failed.", "Failed");
                return;
            }
        }

        private void button_refresh_Click(object sender, EventArgs e)
        {
            comboBox1.FillPortNameToCombox();
        }

        /// <summary>
        /// Bundles one firmware option. Form1 creates it, UpdatePanel shows its comment and returns
        /// it on click, and its bin, eeprom and prefix go to SetDownloadContent.
        /// </summary>
        public class UpdatePack
        {
            public string versionName;
            public float versionCode;
            public byte[] bin;
            public byte[] eeprom;
            public string comment;
            public byte[] prefix;

            /// <summary>
            /// Argument order is name, versionCode, comment, bin, eeprom, prefix; comment comes
            /// before the binaries.
            /// </summary>
            public UpdatePack(string name, float versionCode, string comment, byte[] bin, byte[] eeprom, byte[] prefix)
            {
                versionName = name;
                this.versionCode = versionCode;
                this.bin = bin;
                this.eeprom = eeprom;
                this.prefix = prefix;
                this.comment = comment;
            }
        }
    }
}
