namespace FirmwareCenter
{
    partial class Form1
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label_device = new System.Windows.Forms.Label();
            this.button_connect = new System.Windows.Forms.Button();
            this.button_refresh = new System.Windows.Forms.Button();
            this.label_big = new System.Windows.Forms.Label();
            this.linkLabel_Working = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.Font = new System.Drawing.Font("Courier New", 9F);
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(67, 12);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(83, 23);
            this.comboBox1.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 15);
            this.label1.TabIndex = 2;
            this.label1.Text = "Port:";
            // 
            // label_device
            // 
            this.label_device.AutoSize = true;
            this.label_device.Location = new System.Drawing.Point(314, 18);
            this.label_device.Name = "label_device";
            this.label_device.Size = new System.Drawing.Size(189, 15);
            this.label_device.TabIndex = 59;
            this.label_device.Text = "Your device: not connected";
            // 
            // button_connect
            // 
            this.button_connect.Location = new System.Drawing.Point(230, 13);
            this.button_connect.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.button_connect.Name = "button_connect";
            this.button_connect.Size = new System.Drawing.Size(68, 24);
            this.button_connect.TabIndex = 58;
            this.button_connect.Text = "Detect";
            this.button_connect.UseVisualStyleBackColor = true;
            this.button_connect.Click += new System.EventHandler(this.button_verify_Click);
            // 
            // button_refresh
            // 
            this.button_refresh.Location = new System.Drawing.Point(156, 13);
            this.button_refresh.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.button_refresh.Name = "button_refresh";
            this.button_refresh.Size = new System.Drawing.Size(68, 24);
            this.button_refresh.TabIndex = 56;
            this.button_refresh.Text = "Refresh";
            this.button_refresh.UseVisualStyleBackColor = true;
            this.button_refresh.Click += new System.EventHandler(this.button_refresh_Click);
            // 
            // label_big
            // 
            this.label_big.Font = new System.Drawing.Font("Arial", 20F);
            this.label_big.Location = new System.Drawing.Point(162, 196);
            this.label_big.Name = "label_big";
            this.label_big.Size = new System.Drawing.Size(665, 156);
            this.label_big.TabIndex = 61;
            this.label_big.Text = "Click \"Detect\" button detect your device";
            this.label_big.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // linkLabel_Working
            // 
            this.linkLabel_Working.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkLabel_Working.AutoSize = true;
            this.linkLabel_Working.Location = new System.Drawing.Point(12, 587);
            this.linkLabel_Working.Name = "linkLabel_Working";
            this.linkLabel_Working.Size = new System.Drawing.Size(189, 15);
            this.linkLabel_Working.TabIndex = 63;
            this.linkLabel_Working.TabStop = true;
            this.linkLabel_Working.Text = "Version of this software: ";
            this.linkLabel_Working.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_Working_LinkClicked);
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(942, 611);
            this.Controls.Add(this.linkLabel_Working);
            this.Controls.Add(this.label_big);
            this.Controls.Add(this.label_device);
            this.Controls.Add(this.button_connect);
            this.Controls.Add(this.button_refresh);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox1);
            this.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "Form1";
            this.ShowIcon = false;
            this.Text = "BRALADEX Firmware Center";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label_device;
        private System.Windows.Forms.Button button_connect;
        private System.Windows.Forms.Button button_refresh;
        private System.Windows.Forms.Label label_big;
        private System.Windows.Forms.LinkLabel linkLabel_Working;
    }
}
