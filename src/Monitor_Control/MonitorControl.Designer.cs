using System.ComponentModel;
using System.Windows.Forms;

namespace Monitor_Control
{
    partial class MonitorControl
    {
        #region Component Designer generated code

        /// <summary>
        ///   Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        ///   Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"><see langword = "true" /> if managed resources should be disposed; otherwise, <see langword = "false" />.</param>
        protected override void Dispose(bool disposing)
        {
            _events.Stop();
            if (disposing && (components != null))
                components.Dispose();
            if (disposing)
            {
                _events.Dispose();
                // The static event would keep the control alive; the unit and both timers are
                // released with it.
                Microsoft.Win32.SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
                Disconnect();
                _dateTimer.Dispose();
                _priorityTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///   Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.statusLabel = new System.Windows.Forms.Label();
            this.numberChannelsLabel = new System.Windows.Forms.Label();
            this.expiresLabel = new System.Windows.Forms.Label();
            this.serialNumberLabel = new System.Windows.Forms.Label();
            this.licenseKeyLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(3, 41);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(161, 13);
            this.statusLabel.TabIndex = 11;
            this.statusLabel.Text = "STATUS WITH STATUS CODE";
            // 
            // numberChannelsLabel
            // 
            this.numberChannelsLabel.AutoSize = true;
            this.numberChannelsLabel.Location = new System.Drawing.Point(3, 28);
            this.numberChannelsLabel.Name = "numberChannelsLabel";
            this.numberChannelsLabel.Size = new System.Drawing.Size(115, 13);
            this.numberChannelsLabel.TabIndex = 10;
            this.numberChannelsLabel.Text = "NUMBER CHANNELS";
            // 
            // expiresLabel
            // 
            this.expiresLabel.AutoSize = true;
            this.expiresLabel.Location = new System.Drawing.Point(3, 54);
            this.expiresLabel.Name = "expiresLabel";
            this.expiresLabel.Size = new System.Drawing.Size(108, 13);
            this.expiresLabel.TabIndex = 9;
            this.expiresLabel.Text = "EXPIRES IN ? DAYS";
            // 
            // serialNumberLabel
            // 
            this.serialNumberLabel.AutoSize = true;
            this.serialNumberLabel.Location = new System.Drawing.Point(3, 15);
            this.serialNumberLabel.Name = "serialNumberLabel";
            this.serialNumberLabel.Size = new System.Drawing.Size(95, 13);
            this.serialNumberLabel.TabIndex = 8;
            this.serialNumberLabel.Text = "SERIAL NUMBER";
            // 
            // licenseKeyLabel
            // 
            this.licenseKeyLabel.AutoSize = true;
            this.licenseKeyLabel.Location = new System.Drawing.Point(3, 2);
            this.licenseKeyLabel.Name = "licenseKeyLabel";
            this.licenseKeyLabel.Size = new System.Drawing.Size(73, 13);
            this.licenseKeyLabel.TabIndex = 7;
            this.licenseKeyLabel.Text = "LICENSEKEY";
            // 
            // MonitorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.numberChannelsLabel);
            this.Controls.Add(this.expiresLabel);
            this.Controls.Add(this.serialNumberLabel);
            this.Controls.Add(this.licenseKeyLabel);
            this.Name = "MonitorControl";
            this.Size = new System.Drawing.Size(167, 67);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private readonly Weldelix.Hardware.WeldelixUSB _usb = new Weldelix.Hardware.WeldelixUSB();
        private readonly System.Timers.Timer _dateTimer = new System.Timers.Timer();
        private readonly USBEvent _events = new USBEvent();
        private Label statusLabel;
        private Label numberChannelsLabel;
        private Label expiresLabel;
        private Label serialNumberLabel;
        private Label licenseKeyLabel;
    }

}
