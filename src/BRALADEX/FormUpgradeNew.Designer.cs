using System.Windows.Forms;

namespace BRALADEX
{
    partial class FormUpgradeNew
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
            // components is null in this form, since InitializeComponent never creates a
            // container.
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
            this.labelMessage = new System.Windows.Forms.Label();
            this.buttonSTART = new System.Windows.Forms.Button();
            this.labelHint = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            this.panelProgress = new System.Windows.Forms.Panel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.progressBar1 = new CustomView.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.panelStep1 = new System.Windows.Forms.Panel();
            this.label11 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonHavePlugOut = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panelStep3 = new System.Windows.Forms.Panel();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.panelStep2 = new System.Windows.Forms.Panel();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.labelCountDown = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.panelMain.SuspendLayout();
            this.panelProgress.SuspendLayout();
            this.panelStep1.SuspendLayout();
            this.panelStep3.SuspendLayout();
            this.panelStep2.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Font = new System.Drawing.Font("Consolas", 12F);
            this.labelMessage.Location = new System.Drawing.Point(5, 52);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(532, 171);
            this.labelMessage.TabIndex = 0;
            this.labelMessage.Text = "你现在的固件版本：5\r\n你的目标版本：6\r\n点下面的按钮开始升级吧\r\n";
            // 
            // buttonSTART
            // 
            this.buttonSTART.Location = new System.Drawing.Point(161, 226);
            this.buttonSTART.Name = "buttonSTART";
            this.buttonSTART.Size = new System.Drawing.Size(205, 53);
            this.buttonSTART.TabIndex = 1;
            this.buttonSTART.Text = "START";
            this.buttonSTART.UseVisualStyleBackColor = true;
            this.buttonSTART.Click += new System.EventHandler(this.buttonSTART_Click);
            // 
            // labelHint
            // 
            this.labelHint.AutoSize = true;
            this.labelHint.Location = new System.Drawing.Point(15, 294);
            this.labelHint.Name = "labelHint";
            this.labelHint.Size = new System.Drawing.Size(161, 14);
            this.labelHint.TabIndex = 2;
            this.labelHint.Text = "这里显示一些提示之类的";
            // 
            // labelTitle
            // 
            this.labelTitle.Font = new System.Drawing.Font("Consolas", 20F);
            this.labelTitle.Location = new System.Drawing.Point(3, 9);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(534, 43);
            this.labelTitle.TabIndex = 3;
            this.labelTitle.Text = "您的设备可以升级";
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.labelTitle);
            this.panelMain.Controls.Add(this.labelMessage);
            this.panelMain.Controls.Add(this.labelHint);
            this.panelMain.Controls.Add(this.buttonSTART);
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(540, 319);
            this.panelMain.TabIndex = 4;
            // 
            // panelProgress
            // 
            this.panelProgress.Controls.Add(this.textBox1);
            this.panelProgress.Controls.Add(this.progressBar1);
            this.panelProgress.Controls.Add(this.label1);
            this.panelProgress.Location = new System.Drawing.Point(590, 0);
            this.panelProgress.Name = "panelProgress";
            this.panelProgress.Size = new System.Drawing.Size(540, 319);
            this.panelProgress.TabIndex = 5;
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(3, 98);
            this.textBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(534, 217);
            this.textBox1.TabIndex = 11;
            // 
            // progressBar1
            // 
            this.progressBar1.BackColor = System.Drawing.Color.White;
            this.progressBar1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.progressBar1.Location = new System.Drawing.Point(3, 52);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(534, 39);
            this.progressBar1.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Consolas", 20F);
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(534, 43);
            this.label1.TabIndex = 3;
            this.label1.Text = "Please Wait...";
            // 
            // panelStep1
            // 
            this.panelStep1.Controls.Add(this.label11);
            this.panelStep1.Controls.Add(this.label4);
            this.panelStep1.Controls.Add(this.buttonHavePlugOut);
            this.panelStep1.Controls.Add(this.label6);
            this.panelStep1.Controls.Add(this.label3);
            this.panelStep1.Controls.Add(this.label2);
            this.panelStep1.Location = new System.Drawing.Point(0, 372);
            this.panelStep1.Name = "panelStep1";
            this.panelStep1.Size = new System.Drawing.Size(540, 319);
            this.panelStep1.TabIndex = 6;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 294);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(420, 14);
            this.label11.TabIndex = 8;
            this.label11.Text = "Your device is not available until the upgrade is complete.";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Consolas", 18F);
            this.label4.Location = new System.Drawing.Point(35, 74);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(130, 34);
            this.label4.TabIndex = 6;
            this.label4.Text = "Step 1:";
            // 
            // buttonHavePlugOut
            // 
            this.buttonHavePlugOut.Font = new System.Drawing.Font("Consolas", 14F);
            this.buttonHavePlugOut.Location = new System.Drawing.Point(81, 165);
            this.buttonHavePlugOut.Name = "buttonHavePlugOut";
            this.buttonHavePlugOut.Size = new System.Drawing.Size(369, 62);
            this.buttonHavePlugOut.TabIndex = 4;
            this.buttonHavePlugOut.Text = "after plug out power cable\r\nplease click this button";
            this.buttonHavePlugOut.UseVisualStyleBackColor = true;
            this.buttonHavePlugOut.Click += new System.EventHandler(this.buttonHavePlugOut_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 275);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(224, 14);
            this.label6.TabIndex = 4;
            this.label6.Text = "NOTE: don\'t plug out USB cable!";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Consolas", 20F);
            this.label3.Location = new System.Drawing.Point(3, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(534, 43);
            this.label3.TabIndex = 5;
            this.label3.Text = "Please do as follows:";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Consolas", 15F);
            this.label2.Location = new System.Drawing.Point(77, 117);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(416, 32);
            this.label2.TabIndex = 3;
            this.label2.Text = "Plug out power cable of your device";
            // 
            // panelStep3
            // 
            this.panelStep3.Controls.Add(this.label8);
            this.panelStep3.Controls.Add(this.label9);
            this.panelStep3.Controls.Add(this.label7);
            this.panelStep3.Controls.Add(this.label10);
            this.panelStep3.Location = new System.Drawing.Point(1181, 372);
            this.panelStep3.Name = "panelStep3";
            this.panelStep3.Size = new System.Drawing.Size(540, 319);
            this.panelStep3.TabIndex = 8;
            // 
            // label8
            // 
            this.label8.Font = new System.Drawing.Font("Consolas", 18F);
            this.label8.Location = new System.Drawing.Point(41, 122);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(130, 34);
            this.label8.TabIndex = 8;
            this.label8.Text = "Step 3:";
            // 
            // label9
            // 
            this.label9.Font = new System.Drawing.Font("Consolas", 15F);
            this.label9.Location = new System.Drawing.Point(83, 165);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(416, 32);
            this.label9.TabIndex = 7;
            this.label9.Text = "Plug in power cable of your device";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 294);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(497, 14);
            this.label7.TabIndex = 4;
            this.label7.Text = "if you plug in power cable but nothing happend, please ask we for help";
            // 
            // label10
            // 
            this.label10.Font = new System.Drawing.Font("Consolas", 20F);
            this.label10.Location = new System.Drawing.Point(3, 9);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(534, 43);
            this.label10.TabIndex = 5;
            this.label10.Text = "Please do as follows:";
            // 
            // panelStep2
            // 
            this.panelStep2.Controls.Add(this.label12);
            this.panelStep2.Controls.Add(this.label13);
            this.panelStep2.Controls.Add(this.labelCountDown);
            this.panelStep2.Controls.Add(this.label15);
            this.panelStep2.Location = new System.Drawing.Point(590, 372);
            this.panelStep2.Name = "panelStep2";
            this.panelStep2.Size = new System.Drawing.Size(540, 319);
            this.panelStep2.TabIndex = 8;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(6, 294);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(336, 14);
            this.label12.TabIndex = 9;
            this.label12.Text = "Please make sure you have plug out power cable.";
            // 
            // label13
            // 
            this.label13.Font = new System.Drawing.Font("Consolas", 18F);
            this.label13.Location = new System.Drawing.Point(34, 119);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(130, 34);
            this.label13.TabIndex = 8;
            this.label13.Text = "Step 2:";
            // 
            // labelCountDown
            // 
            this.labelCountDown.Font = new System.Drawing.Font("Consolas", 15F);
            this.labelCountDown.Location = new System.Drawing.Point(182, 162);
            this.labelCountDown.Name = "labelCountDown";
            this.labelCountDown.Size = new System.Drawing.Size(207, 32);
            this.labelCountDown.TabIndex = 7;
            this.labelCountDown.Text = "Wait 10 Seconds";
            // 
            // label15
            // 
            this.label15.Font = new System.Drawing.Font("Consolas", 20F);
            this.label15.Location = new System.Drawing.Point(3, 9);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(534, 43);
            this.label15.TabIndex = 5;
            this.label15.Text = "Please do as follows:";
            // 
            // FormUpgradeNew
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1733, 735);
            this.Controls.Add(this.panelStep2);
            this.Controls.Add(this.panelStep3);
            this.Controls.Add(this.panelStep1);
            this.Controls.Add(this.panelProgress);
            this.Controls.Add(this.panelMain);
            this.Font = new System.Drawing.Font("Consolas", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpgradeNew";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Flash BRALADEX Firmware";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormUpdateNew_FormClosing);
            this.Load += new System.EventHandler(this.FormUpdateNew_Load);
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.panelProgress.ResumeLayout(false);
            this.panelProgress.PerformLayout();
            this.panelStep1.ResumeLayout(false);
            this.panelStep1.PerformLayout();
            this.panelStep3.ResumeLayout(false);
            this.panelStep3.PerformLayout();
            this.panelStep2.ResumeLayout(false);
            this.panelStep2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Button buttonSTART;
        private System.Windows.Forms.Label labelHint;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Panel panelProgress;
        private System.Windows.Forms.Label label1;
        private CustomView.ProgressBar progressBar1;
        private System.Windows.Forms.Panel panelStep1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonHavePlugOut;
        private System.Windows.Forms.Panel panelStep3;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Panel panelStep2;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label labelCountDown;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
    }
}
