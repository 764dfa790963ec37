/*
 * Drives the Monitor window and its MonitorControl through the states a user meets: started with
 * or without "show", connected, expired, given refused keys, unplugged and replugged, and hidden
 * to the tray. Each test builds a fresh window through WithMonitor and waits for the connection by
 * polling the status label. Each test instance owns a UnitFile and a WeldelixProcess, released
 * after the test, so a test can rewrite or unplug the unit mid-run. ProgramTests instead starts
 * the built executable under mono and checks when that process exits.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Monitor_Control;
using PrileBex.Controls;
using Weldelix.Hardware;
using Xunit;

namespace JalreVia.Tests
{
    /// <summary>
    /// Jobs 2 to 7: the monitor window as Program creates it, on the unit stand-in. The Weldelix
    /// stand-in runs meanwhile, so that closing only hides the window.
    /// </summary>
    public class MonitorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and calls Dispose after it, so each test gets
        /// its own process and a unit with serial 4321 and six channels, which the label tests
        /// below expect.
        /// </summary>
        private readonly WeldelixProcess _weldelix = new WeldelixProcess();
        private readonly UnitFile _unit = new UnitFile(serial: 4321, channels: 6);

        public void Dispose()
        {
            _unit.Dispose();
            _weldelix.Dispose();
        }

        /// <summary>
        /// Builds the window from args, hands it and its MonitorControl to the test, and always
        /// tears both down afterwards, even when an assertion fails.
        /// </summary>
        private static void WithMonitor(string[] args, Action<Monitor, MonitorControl> test)
        {
            Ui.Run(() =>
            {
                var monitor = new Monitor(args);
                var control = Ui.Field<MonitorControl>(monitor, "monitorControl");
                try
                {
                    test(monitor, control);
                }
                finally
                {
                    // Stops the reader thread, which would take the next test's replies.
                    Ui.Call(control, "Disconnect");
                    // The window's timer is stopped before disposing, so it cannot tick during
                    // teardown.
                    Ui.Field<Timer>(monitor, "_weldelixTimer").Stop();
                    monitor.Dispose();
                }
            });
        }

        private static string Text(MonitorControl control, string label)
        {
            return Ui.Field<Label>(control, label).Text;
        }

        private static bool Connected(MonitorControl control)
        {
            // The prefix "Status: L" matches both "Status: Licensed." and "Status: License
            // Expired, …", so this is true once the unit has been read, whatever its state, and
            // false if the wait gives up.
            return Ui.WaitFor(() => Text(control, "statusLabel").StartsWith("Status: L"));
        }

        [Fact]
        public void ShowOpensTheWindowCentredWithTheFocusInTheKeyBox()
        {
            WithMonitor(new[] { "show" }, (monitor, control) =>
            {
                // Gives the window time to show and take the focus before its state is checked.
                Ui.Pump(200);
                Assert.True(monitor.Visible);
                Assert.Same(Ui.Field<LicenseKeyTextBox>(monitor, "licenseKeyTextBox"), monitor.ActiveControl);
                Rectangle area = Screen.FromControl(monitor).WorkingArea;
                // Checks horizontal centring to within a pixel of rounding: in a working area at
                // left 0 and 1920 wide, a window 600 wide must have Left between 659 and 661.
                Assert.InRange(monitor.Left - area.Left - (area.Width - monitor.Width) / 2, -1, 1);
            });
            // Without "show", the monitor connects but stays hidden.
            WithMonitor(new string[0], (monitor, control) =>
            {
                Assert.True(Connected(control));
                Assert.False(monitor.Visible);
            });
        }

        [Fact]
        public void ConnectingReadsTheUnitIntoTheLabels()
        {
            WithMonitor(new[] { "show" }, (monitor, control) =>
            {
                // Waits on the days label, then expects the other labels already set from the same
                // read.
                Assert.True(Ui.WaitFor(() => Text(control, "expiresLabel") == "Days remaining: 500"));
                Assert.Equal("License Key: bydo-cber-ycby-n", Text(control, "licenseKeyLabel"));
                Assert.Equal("Serial Number: 4321", Text(control, "serialNumberLabel"));
                Assert.Equal("6 channels", Text(control, "numberChannelsLabel"));
                Assert.Equal("Status: Licensed.", Text(control, "statusLabel"));
                // A connected unit enables the key box and puts an icon in the tray.
                Assert.True(Ui.Field<LicenseKeyTextBox>(monitor, "licenseKeyTextBox").Enabled);
                Assert.NotNull(Ui.Field<NotifyIcon>(monitor, "_notifyIcon"));
            });
        }

        [Fact]
        public void AnExpiredUnitShowsTheWindowAndItsStatus()
        {
            // Rewrites the unit so that its expiry lies 10 days before UnitFile.Today, before the
            // window is built.
            _unit.Write(4321, UnitFile.Today - 10, 6);
            WithMonitor(new string[0], (monitor, control) =>
            {
                // Even without "show", an expired unit makes the window appear.
                Assert.True(Ui.WaitFor(() => monitor.Visible));
                Assert.True(Connected(control));
                // The status ends in "02" and Today twice as four upper-case hex digits; if Today
                // were 6699 (0x1A2B), the label would read "Status: License Expired, 021A2B1A2B".
                Assert.Equal("Status: License Expired, 02" + UnitFile.Today.ToString("X4") + UnitFile.Today.ToString("X4"),
                             Text(control, "statusLabel"));
                Assert.NotNull(Ui.Field<NotifyIcon>(monitor, "_notifyIcon"));

                // A status that arrives on another thread is shown on the window's own.
                monitor.Hide();
                // With cross-thread checking on, a handler that touched the window from the worker
                // thread without going through the UI thread would throw InvalidOperationException
                // into error; the old setting is restored in finally so later tests run as before.
                bool checking = Control.CheckForIllegalCrossThreadCalls;
                Control.CheckForIllegalCrossThreadCalls = true;
                Exception error = null;
                var worker = new System.Threading.Thread(() =>
                {
                    // Delivers a TimeLate status to the window's handler from the worker thread.
                    try { Ui.Call(monitor, "MonitorControl_SunsetStatusChanged", control, new SunsetStatusEventArgs(WeldelixUSB.SunsetStatusCode.TimeLate, 0)); }
                    catch (Exception e) { error = e; }
                });
                try
                {
                    worker.Start();
                    Assert.True(Ui.WaitFor(() => !worker.IsAlive));
                }
                finally
                {
                    Control.CheckForIllegalCrossThreadCalls = checking;
                }
                Assert.Null(error);
                // The hidden window is shown again in answer to that status.
                Assert.True(monitor.Visible);
            });
        }

        [Fact]
        public void DisposingTheWindowReleasesTheUnitAndItsTimers()
        {
            // A control that never connected must dispose without throwing.
            new MonitorControl().Dispose();
            Ui.Run(() =>
            {
                var monitor = new Monitor(new string[0]);
                var control = Ui.Field<MonitorControl>(monitor, "monitorControl");
                Ui.Field<Timer>(monitor, "_weldelixTimer").Stop();
                Assert.True(Connected(control));
                var reader = Ui.Field<PrileBex.Threading.TypeSafeThread>(Ui.Field<WeldelixUSB>(control, "_usb"), "_dataAcquisitionThread");
                var dateTimer = Ui.Field<System.Timers.Timer>(control, "_dateTimer");
                // Only Dispose is called here, with no Disconnect, so it alone must stop the date
                // timer and end the reader thread of the control's WeldelixUSB.
                monitor.Dispose();
                Assert.False(dateTimer.Enabled);
                // The thread may take a moment to leave its loop, so its end is waited for rather
                // than asserted at once.
                Assert.True(Ui.WaitFor(() => !reader.IsAlive));
            });
        }

        [Fact]
        public void AKeyIsSentFromThirteenCharactersAndARefusalShowsTheWarning()
        {
            WithMonitor(new[] { "show" }, (monitor, control) =>
            {
                var box = Ui.Field<LicenseKeyTextBox>(monitor, "licenseKeyTextBox");
                var image = Ui.Field<Label>(monitor, "validImageLabel");
                var refusedBy = new ConcurrentQueue<object>();
                // Collects each sender of BadLicenseKey, which tells whether the unit or the
                // control refused the key; the queue is concurrent because the event may arrive on
                // another thread.
                control.BadLicenseKey += (sender, e) => refusedBy.Enqueue(sender);
                Assert.True(Connected(control));

                // Five characters show the image at index 1 but send nothing: after 300 ms no
                // refusal has come.
                box.Text = "abcde";
                Assert.True(image.Visible);
                Assert.Equal(1, image.ImageIndex);
                Ui.Pump(300);
                Assert.Empty(refusedBy);

                // Thirteen characters are grouped by the box as four, four, four and one, then
                // sent and refused by the unit, so the refusal comes from WeldelixUSB and has to
                // be waited for.
                box.Text = "abcdefgh8jkmc";
                Assert.Equal("abcd-efgh-8jkm-c", box.Text);
                Assert.True(Ui.WaitFor(() => refusedBy.Count == 1));
                Assert.IsType<WeldelixUSB>(refusedBy.ToArray()[0]);
                Assert.True(Ui.WaitFor(() => image.ImageIndex == 1));

                // 'l' is not a z-base-32 character (UtilityTests shows Decode throwing on it), so
                // the control refuses this key itself; the test expects its event at once, with no
                // wait.
                box.Text = "abcdefgh8jkml";
                Assert.IsType<MonitorControl>(refusedBy.ToArray()[1]);
                Assert.Equal(1, image.ImageIndex);
            });
        }

        [Fact]
        public void UnpluggingDisconnectsAndPluggingReadsTheUnitAgain()
        {
            WithMonitor(new[] { "show" }, (monitor, control) =>
            {
                var box = Ui.Field<LicenseKeyTextBox>(monitor, "licenseKeyTextBox");
                Assert.True(Connected(control));
                // Unplugging disables the key box and removes the tray icon.
                _unit.Unplug();
                Assert.True(Ui.WaitFor(() => !box.Enabled));
                Assert.Null(Ui.Field<NotifyIcon>(monitor, "_notifyIcon"));

                // Writing a new unit plugs it back; the control reconnects and reads serial 777.
                _unit.Write(777, UnitFile.Today + 500, 6);
                Assert.True(Ui.WaitFor(() => box.Enabled && Text(control, "serialNumberLabel") == "Serial Number: 777"));
            });
        }

        [Fact]
        public void TheDateIsSentEveryTenMinutesWhileConnected()
        {
            WithMonitor(new string[0], (monitor, control) =>
            {
                var dateTimer = Ui.Field<System.Timers.Timer>(control, "_dateTimer");
                Assert.True(Connected(control));
                Assert.True(dateTimer.Enabled);
                // 600000 ms is ten minutes.
                Assert.Equal(600000, dateTimer.Interval);
                _unit.Unplug();
                // Losing the unit stops the timer, so no date is sent while disconnected.
                Assert.True(Ui.WaitFor(() => !dateTimer.Enabled));
            });
        }

        [Fact]
        public void TheTrayShowsTheWindowAndCloseHidesItWhileWeldelixRuns()
        {
            WithMonitor(new string[0], (monitor, control) =>
            {
                var menu = Ui.Field<ContextMenuStrip>(monitor, "contextMenuStrip");
                Assert.True(Connected(control));
                // The tray menu holds only "Show".
                Assert.Equal(1, menu.Items.Count);
                Assert.Equal("Show", menu.Items[0].Text);
                menu.Items[0].PerformClick();
                Assert.True(monitor.Visible);

                // Close only hides the window, as this test's WeldelixProcess is still running.
                Ui.Field<Button>(monitor, "closeButton").PerformClick();
                Assert.True(Ui.WaitFor(() => !monitor.Visible));

                var icon = Ui.Field<NotifyIcon>(monitor, "_notifyIcon");
                // NotifyIcon has no public way to raise a double click, so its protected
                // OnDoubleClick is called by reflection; the window must reappear.
                typeof(NotifyIcon).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                                  .Invoke(icon, new object[] { EventArgs.Empty });
                Assert.True(monitor.Visible);
            });
        }
    }

    /// <summary>
    /// Job 1 as users start it: the program in a process of its own.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Starts the built program under mono with no arguments, so it starts hidden; it must
        /// still be running after 12 s while the Weldelix process lives, then exit with code 0
        /// within 15 s of that process ending. A process that overstays is killed so that it does
        /// not outlive the test run.
        /// </summary>
        [Fact]
        public void AHiddenStartRunsWhileWeldelixRunsAndEndsAfterIt()
        {
            using (new UnitFile())
            {
                var weldelix = new WeldelixProcess();
                // The path is quoted so that a base directory containing spaces stays one
                // argument; UseShellExecute false starts mono directly.
                var monitor = Process.Start(new ProcessStartInfo("mono", "\"" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalreVia.exe") + "\"") { UseShellExecute = false });
                try
                {
                    // WaitForExit returning false means the program was still running after 12 s.
                    Assert.False(monitor.WaitForExit(12000));
                }
                finally
                {
                    weldelix.Dispose();
                }
                bool ended = monitor.WaitForExit(15000);
                if (!ended) monitor.Kill();
                Assert.True(ended);
                Assert.Equal(0, monitor.ExitCode);
            }
        }
    }
}
