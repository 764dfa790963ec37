namespace JalreVia
{
    partial class Monitor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Monitor));
            this.closeButton = new System.Windows.Forms.Button();
            this.licenseKeyTextBox = new PrileBex.Controls.LicenseKeyTextBox();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showGUIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendDateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.licenseKeyLabel = new System.Windows.Forms.Label();
            this.validImageLabel = new System.Windows.Forms.Label();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.monitorControl = new Monitor_Control.MonitorControl();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.closeButton.Location = new System.Drawing.Point(217, 125);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "&Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // licenseKeyTextBox
            // 
            this.licenseKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.licenseKeyTextBox.GroupSize = 4;
            this.licenseKeyTextBox.Location = new System.Drawing.Point(12, 125);
            this.licenseKeyTextBox.MaxLength = 16;
            this.licenseKeyTextBox.Name = "licenseKeyTextBox";
            this.licenseKeyTextBox.Size = new System.Drawing.Size(187, 20);
            this.licenseKeyTextBox.TabIndex = 2;
            this.licenseKeyTextBox.TextChanged += new System.EventHandler(this.LicenseKeyTextBox_TextChanged);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showGUIToolStripMenuItem,
            this.sendDateToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(136, 48);
            // 
            // showGUIToolStripMenuItem
            // 
            this.showGUIToolStripMenuItem.Name = "showGUIToolStripMenuItem";
            this.showGUIToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.showGUIToolStripMenuItem.Text = "Show";
            this.showGUIToolStripMenuItem.Click += new System.EventHandler(this.ShowGuiToolStripMenuItem_Click);
            // 
            // sendDateToolStripMenuItem
            // 
            this.sendDateToolStripMenuItem.Name = "sendDateToolStripMenuItem";
            this.sendDateToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this.sendDateToolStripMenuItem.Text = "Send Date";
            this.sendDateToolStripMenuItem.Click += new System.EventHandler(this.SendDateToolStripMenuItem_Click);
            // 
            // licenseKeyLabel
            // 
            this.licenseKeyLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.licenseKeyLabel.AutoSize = true;
            this.licenseKeyLabel.Location = new System.Drawing.Point(12, 109);
            this.licenseKeyLabel.Name = "licenseKeyLabel";
            this.licenseKeyLabel.Size = new System.Drawing.Size(65, 13);
            this.licenseKeyLabel.TabIndex = 4;
            this.licenseKeyLabel.Text = "License Key";
            // 
            // validImageLabel
            // 
            this.validImageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.validImageLabel.ImageIndex = 1;
            this.validImageLabel.ImageList = this.imageList;
            this.validImageLabel.Location = new System.Drawing.Point(235, 88);
            this.validImageLabel.Name = "validImageLabel";
            this.validImageLabel.Size = new System.Drawing.Size(36, 34);
            this.validImageLabel.TabIndex = 5;
            this.validImageLabel.Visible = false;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "OK.bmp");
            this.imageList.Images.SetKeyName(1, "Warning.bmp");
            // 
            // monitorControl
            // 
            this.monitorControl.AutoSize = true;
            this.monitorControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.monitorControl.Location = new System.Drawing.Point(12, 12);
            this.monitorControl.Name = "monitorControl";
            this.monitorControl.Size = new System.Drawing.Size(167, 67);
            this.monitorControl.TabIndex = 3;
            this.monitorControl.SunsetStatusChanged += new System.EventHandler<Weldelix.Hardware.SunsetStatusEventArgs>(this.MonitorControl_SunsetStatusChanged);
            this.monitorControl.PolygraphDisconnected += new System.EventHandler(this.MonitorControl_PolygraphDisconnected);
            this.monitorControl.PolygraphConnected += new System.EventHandler(this.MonitorControl_PolygraphConnected);
            // 
            // Monitor
            // 
            this.AcceptButton = this.closeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(304, 157);
            this.Controls.Add(this.validImageLabel);
            this.Controls.Add(this.licenseKeyLabel);
            this.Controls.Add(this.licenseKeyTextBox);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.monitorControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Monitor";
            this.Text = "Weldelix Monitor";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button closeButton;
        private PrileBex.Controls.LicenseKeyTextBox licenseKeyTextBox;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem sendDateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showGUIToolStripMenuItem;
        private System.Windows.Forms.Label licenseKeyLabel;
        private System.Windows.Forms.Label validImageLabel;
        private System.Windows.Forms.ImageList imageList;
        private Monitor_Control.MonitorControl monitorControl;
    }
}
