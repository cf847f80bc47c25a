namespace Installer
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.HDD_RadioButton = new System.Windows.Forms.RadioButton();
            this.USB_RadioButton = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.SysDiag_CancelButton = new System.Windows.Forms.Button();
            this.SysDiag_OkButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // HDD_RadioButton
            // 
            this.HDD_RadioButton.AutoSize = true;
            this.HDD_RadioButton.Location = new System.Drawing.Point(29, 43);
            this.HDD_RadioButton.Name = "HDD_RadioButton";
            this.HDD_RadioButton.Size = new System.Drawing.Size(227, 17);
            this.HDD_RadioButton.TabIndex = 0;
            this.HDD_RadioButton.TabStop = true;
            this.HDD_RadioButton.Text = "EFI Partition on Hard Drive (recommended)";
            this.HDD_RadioButton.UseVisualStyleBackColor = true;
            this.HDD_RadioButton.CheckedChanged += new System.EventHandler(this.HDD_RadioButton_CheckedChanged_1);
            // 
            // USB_RadioButton
            // 
            this.USB_RadioButton.AutoSize = true;
            this.USB_RadioButton.Location = new System.Drawing.Point(29, 66);
            this.USB_RadioButton.Name = "USB_RadioButton";
            this.USB_RadioButton.Size = new System.Drawing.Size(103, 17);
            this.USB_RadioButton.TabIndex = 1;
            this.USB_RadioButton.TabStop = true;
            this.USB_RadioButton.Text = "USB Flash Drive";
            this.USB_RadioButton.UseVisualStyleBackColor = true;
            this.USB_RadioButton.CheckedChanged += new System.EventHandler(this.USB_RadioButton_CheckedChanged_1);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(492, 31);
            this.label1.TabIndex = 2;
            this.label1.Text = "IXVEVO System Diagnostics UEFI can be installed to the EFI Partition on the Hard Driv" +
                "e or to a USB Drive.  Please select which one you would like to use below:";
            // 
            // SysDiag_CancelButton
            // 
            this.SysDiag_CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.SysDiag_CancelButton.Location = new System.Drawing.Point(417, 88);
            this.SysDiag_CancelButton.Name = "SysDiag_CancelButton";
            this.SysDiag_CancelButton.Size = new System.Drawing.Size(75, 23);
            this.SysDiag_CancelButton.TabIndex = 4;
            this.SysDiag_CancelButton.Text = "Cancel";
            this.SysDiag_CancelButton.UseVisualStyleBackColor = true;
            this.SysDiag_CancelButton.Click += new System.EventHandler(this.Cancel_Button_Click);
            // 
            // SysDiag_OkButton
            // 
            this.SysDiag_OkButton.Location = new System.Drawing.Point(336, 88);
            this.SysDiag_OkButton.Name = "SysDiag_OkButton";
            this.SysDiag_OkButton.Size = new System.Drawing.Size(75, 23);
            this.SysDiag_OkButton.TabIndex = 5;
            this.SysDiag_OkButton.Text = "OK";
            this.SysDiag_OkButton.UseVisualStyleBackColor = true;
            this.SysDiag_OkButton.Click += new System.EventHandler(this.OK_Button_Click);
            // 
            // Form1
            // 
            this.AcceptButton = this.SysDiag_OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.SysDiag_CancelButton;
            this.ClientSize = new System.Drawing.Size(496, 112);
            this.Controls.Add(this.SysDiag_OkButton);
            this.Controls.Add(this.SysDiag_CancelButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.USB_RadioButton);
            this.Controls.Add(this.HDD_RadioButton);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(512, 150);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(512, 150);
            this.Name = "Form1";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "IXVEVO System Diagnostics Installer";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Closed += new System.EventHandler(this.Form1_Closed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton HDD_RadioButton;
        private System.Windows.Forms.RadioButton USB_RadioButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button SysDiag_CancelButton;
        private System.Windows.Forms.Button SysDiag_OkButton;
    }
}
