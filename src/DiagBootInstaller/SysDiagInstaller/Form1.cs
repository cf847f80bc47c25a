/*
 * Asks whether to install to USB or to hard disk, and reports the result through static fields on
 * Program. OK stores the USB choice, while Cancel, or closing the window without either button,
 * sets Program.ExitNow.
 */
using System;
using System.Windows.Forms;

namespace Installer
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Set before Close so that Form1_Closed can tell a button exit from the window being
        /// closed some other way.
        /// </summary>
        private bool ButtonPressed;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            USB_RadioButton.Checked = false;
            // HDD is preselected, so pressing OK without changing anything sets UsbInstall to
            // false.
            HDD_RadioButton.Checked = true;
        }

        private void OK_Button_Click(object sender, EventArgs e)
        {
            Program.UsbInstall = USB_RadioButton.Checked;
            ButtonPressed = true;
            Close();
        }

        private void Cancel_Button_Click(object sender, EventArgs e)
        {
            Program.ExitNow = true;
            ButtonPressed = true;
            Close();
        }

        private void Form1_Closed(object sender, EventArgs e)
        {
            if (!ButtonPressed)
                Program.ExitNow = true;
        }

        private void HDD_RadioButton_CheckedChanged_1(object sender, EventArgs e)
        {
        }

        private void USB_RadioButton_CheckedChanged_1(object sender, EventArgs e)
        {
        }
    }
}
