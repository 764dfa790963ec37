/*
 * Runs as a mostly hidden form that watches a polygraph device through the monitor control and
 * ties its own lifetime to a process named Weldelix. Device events from the control are moved onto
 * the UI thread and drive a tray icon, balloon tips and the license-key box. The _systemShutdown
 * flag, set by the session events and by a window message, decides in OnClosing whether a close
 * just hides the form or ends the process. A 10-second timer ends the process once Weldelix is
 * gone and the form is hidden.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Weldelix.Hardware;
using JalreVia.Properties;
using JetBrains.Annotations;
using PrileBex;
using Microsoft.Win32;
using Monitor_Control;

namespace JalreVia
{
    internal partial class Monitor : Form
    {
        /// <summary>
        /// True when the first argument is "show"; the form then comes up centred and focused
        /// instead of hidden.
        /// </summary>
        private readonly bool _ensureVisible;
        private readonly Timer _weldelixTimer = new Timer();
        private NotifyIcon _notifyIcon; 
        /// <summary>
        /// Once true, OnClosing ends the process instead of cancelling the close and hiding.
        /// </summary>
        private bool _systemShutdown;

        public Monitor()
        {
            InitializeComponent();
            Visible = false;

            monitorControl.BadLicenseKey += MonitorControl_BadLicenseKey;
            // Removes the Send Date item set up in the designer, so the tray menu offers only
            // Show.
            contextMenuStrip.Items.RemoveByKey("sendDateToolStripMenuItem");

            // Each session handler sets _systemShutdown before calling Close, so logoff or
            // shutdown exits rather than hiding to the tray.
            SystemEvents.SessionEnded += SystemEvents_SessionEnded;
            SystemEvents.EventsThreadShutdown += SystemEvents_EventsThreadShutdown;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            
            // Showing here raises Load, so OnLoad hides the form and starts the monitor control
            // before the args constructor's body has set _ensureVisible.
            Show();
        }

        public Monitor([NotNull] IList<string> args)
            : this()
        {
            // Only an exact "show" as the first argument shows the form; an empty list or any
            // other value hides it.
            if (args.Count > 0 && args[0] == "show")
            {
                _ensureVisible = true;
                EnsureVisible();
            }
            // Under Mono the Hide in OnLoad does not last, because Show goes on to map the window.
            else Hide();
            
            // Force closing of WinAxSun application when Weldelix is closed.
            _weldelixTimer.Tick += WeldelixTimer_Tick;
            _weldelixTimer.Interval = 10000; // every 10s
            _weldelixTimer.Start();
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            if (_ensureVisible) EnsureVisible();
            else Hide();
            monitorControl.Start();
        }

        protected override void WndProc(ref Message m)
        {
            // On this window message the shutdown flag is set before default processing, so any
            // close that follows takes the exit path in OnClosing.
            if(0x0011 == m.Msg)
                _systemShutdown = true;

            base.WndProc(ref m);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // While Weldelix runs, closing only hides the form so the device keeps being watched.
            // During shutdown, or once Weldelix is gone, the whole process ends.
            if (!_systemShutdown && IsWeldelixRunning)
            {
                e.Cancel = true;
                Hide();
            }
            else
            {
                // Stops the timer and removes the tray icon before Environment.Exit(0), which ends
                // the process rather than returning to the caller of Close.
                _weldelixTimer.Stop();
                HideToolbarIcon();
                System.Environment.Exit(0);
            }
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            _systemShutdown = true;
            Close();
        }

        private void SystemEvents_EventsThreadShutdown(object sender, System.EventArgs e)
        {
            _systemShutdown = true;
            Close();
        }

        private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            _systemShutdown = true;
            Close();
        }

        /// <summary>
        /// Restores a minimized window, centres it, raises it and puts focus in the key box.
        /// </summary>
        private void EnsureVisible()
        {
            Show();
            WindowState = FormWindowState.Normal;
            CenterToScreen();
            BringToFront();
            licenseKeyTextBox.Focus();
        }

        private void WeldelixTimer_Tick(object sender, System.EventArgs e)
        {
            // A visible window keeps the process alive even after Weldelix has stopped. It exits
            // only when both are false.
            if (!IsWeldelixRunning && !Visible)
            {
                HideToolbarIcon();
                System.Environment.Exit(0);
            }
        }

        internal static bool IsWeldelixRunning
        {
            get
            {
                // Any process named Weldelix counts, matched by name without its extension.
                Process[] processes = Process.GetProcessesByName("Weldelix");
                // Disposing frees each Process object only; the array length still counts the
                // matches, so zero matches means not running.
                foreach (Process process in processes)
                    process.Dispose();
                return (processes.Length > 0);
            }
        }

        private void MonitorControl_SunsetStatusChanged(object sender, [NotNull] SunsetStatusEventArgs e)
        {
            // Device events may be raised off the UI thread; the handler re-invokes itself there,
            // and on the second pass InvokeRequired is false.
            if (InvokeRequired)
            {
                Invoke(new System.EventHandler<SunsetStatusEventArgs>(MonitorControl_SunsetStatusChanged), sender, e);
                return;
            }

            if (e.SunsetStatus == WeldelixUSB.SunsetStatusCode.Demo)
            {
                ShowToolbarIcon();
                ushort expirationDate = monitorControl.ExpirationDate;
                // Example: an ExpirationDate of 500 when today is 480 whole days after BaseTime
                // gives 20 days remaining in the balloon.
                int daysRemaining = expirationDate - System.DateTime.UtcNow.Subtract(MonitorControl.BaseTime).Days;
                string msg = "Weldelix Polygraph connected.\r\n" + daysRemaining + " days remaining.";
                _notifyIcon.ShowBalloonTip(0, "Weldelix", msg, ToolTipIcon.Info);
            }
            else if ((byte) e.SunsetStatus != 0 && e.SunsetStatus != WeldelixUSB.SunsetStatusCode.Demo)
            {
                // Any other non-zero status is handled as expired and forces the form into view as
                // well as the tray icon; a zero status changes nothing here.
                EnsureVisible();
                ShowToolbarIcon();
                _notifyIcon.ShowBalloonTip(0, "Weldelix",
                                                  "Weldelix Polygraph connected.\r\n Polygraph has expired.",
                                                  ToolTipIcon.Info);
            }
        }
        
        private void MonitorControl_BadLicenseKey(object sender, System.EventArgs e)
        {
            validImageLabel.ImageIndex = 1;
        }

        private void HideToolbarIcon()
        {
            // Disposing removes the icon from the tray; clearing the field lets ShowToolbarIcon
            // build a new one later.
            if (_notifyIcon != null)
                _notifyIcon.Dispose();
            _notifyIcon = null;
        }

        private void ShowToolbarIcon()
        {
            // The null check comes before marshalling, so at most one icon exists at a time.
            if (_notifyIcon != null)
                return;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(ShowToolbarIcon));
                return;
            }

            // The tray icon reuses the form's icon and context menu, and a double-click brings the
            // form back.
            _notifyIcon = new NotifyIcon();
            _notifyIcon.Icon = Icon;
            _notifyIcon.Visible = true;
            _notifyIcon.ContextMenuStrip = contextMenuStrip;
            _notifyIcon.Text = "Weldelix Polygraph Monitor";
            _notifyIcon.DoubleClick += NotifyIcon_DoubleClick;
        }

        private void NotifyIcon_DoubleClick(object sender, System.EventArgs e)
        {
            EnsureVisible();
        }

        private void LicenseKeyTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Empty text hides the indicator. Fewer than 13 characters shows the warning image
            // (index 1) and sends nothing; 13 or more shows the OK image (index 0) and sends the
            // key to the control, and if the control then raises BadLicenseKey the image returns
            // to the warning.
            if (string.IsNullOrEmpty(licenseKeyTextBox.KeyText))
            {
                validImageLabel.Visible = false;
            }
            else
            {
                validImageLabel.Visible = true;
                if (licenseKeyTextBox.KeyText.Length < 13)
                    validImageLabel.ImageIndex = 1;
                else
                {
                    validImageLabel.ImageIndex = 0;
                    monitorControl.SendLicenseKey(licenseKeyTextBox.KeyText);
                }
            }
        }

        private void SendDateToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            monitorControl.SendDate();
        }

        private void ShowGuiToolStripMenuItem_Click(object sender, System.EventArgs e) { EnsureVisible(); }

        private void CloseButton_Click(object sender, System.EventArgs e) { Close(); }

        private void MonitorControl_PolygraphConnected(object sender, System.EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new System.EventHandler(MonitorControl_PolygraphConnected), sender, e);
                return;
            }

            // The key box is enabled only while a polygraph is connected.
            licenseKeyTextBox.Enabled = true;
        }

        private void MonitorControl_PolygraphDisconnected(object sender, System.EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new System.EventHandler(MonitorControl_PolygraphDisconnected), sender, e);
                return;
            }

            // Disconnecting removes the tray icon and disables the key box until the next connect.
            HideToolbarIcon();
            licenseKeyTextBox.Enabled = false;
        }
    }
}
