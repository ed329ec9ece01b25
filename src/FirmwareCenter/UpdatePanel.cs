/*
 * Panel showing one UpdatePack's comment text. Its Flash button hands that same pack back through
 * the callback Form1 supplied, and links clicked in the text are opened with Process.Start.
 */
using FirmwareCenter.Properties;
using BRALADEX;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace FirmwareCenter
{
    public  partial class UpdatePanel : UserControl
    {

        Form1.UpdatePack updatePack;
        Action<Form1.UpdatePack> onButtonClick;

        public UpdatePanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The pack and callback stored here are what button1_Click later passes back, so Form1
        /// learns which option was chosen.
        /// </summary>
        public UpdatePanel(Form1.UpdatePack updatePack, Action<Form1.UpdatePack> onButtonClick)
        {
            InitializeComponent();
            this.updatePack = updatePack;
            this.onButtonClick = onButtonClick;

            this.richTextBox1.Text = updatePack.comment;

        }


        private void button1_Click(object sender, EventArgs e)
        {
            onButtonClick(updatePack);
        }

        private void richTextBox1_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            Process.Start(e.LinkText);
        }
    }
}
