/*
 * A WinForms user control that connects to a Weldelix USB unit, pushes the current UTC date and a
 * license key to it, and shows the values the unit reports back. Plug notifications from the
 * USBEvent watcher drive CheckConnected and Disconnect. A successful connect starts acquisition,
 * sends the date and issues GET requests for serial number, license key, expiration, channel count
 * and sunset status. The _usb events are marshalled to the UI thread, where they update the labels
 * and properties and re-raise the public events. Start must be called before any of this happens;
 * afterwards a ten-minute timer and system clock changes resend the date while connected.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using Weldelix.Hardware;
using JetBrains.Annotations;
using PrileBex;
using PrileBex.Inline;
using Microsoft.Win32;

namespace Monitor_Control
{
    internal partial class MonitorControl : UserControl
    {
        /// <summary>
        /// Leading byte of every command buffer, and the endpoint passed to StartAcquireData.
        /// </summary>
        private const byte ENDPOINT_NUMBER = 0;
        /// <summary>
        /// Multiplied into post-command pauses: SendDate blocks 4×4 = 16 ms and SendLicenseKey 4×8
        /// = 32 ms.
        /// </summary>
        private const byte EEPROM_WRITE_TIME = 4; // ms
        private const int PRIORITY_TIMER_PERIOD = 2000; // ms
        /// <summary>
        /// Created without a due time, so it never fires until SetHighPriority arms it.
        /// </summary>
        private readonly System.Threading.Timer _priorityTimer;
        /// <summary>
        /// True only between a successful Connect in CheckConnected and the next Disconnect; it
        /// guards Disconnect and the periodic date send.
        /// </summary>
        private bool _connected;

        public event EventHandler<SunsetStatusEventArgs> SunsetStatusChanged;
        public event EventHandler<EventArgs<byte>> BadLicenseKey;
        public event EventHandler<EventArgs<string>> LicenseKeyChanged;
        [CLSCompliant(false)]
        public event EventHandler<EventArgs<DateTime>> ExpirationDateChanged;
        public event EventHandler<EventArgs<byte>> NumberChannelsChanged;
        public event EventHandler PolygraphConnected;
        public event EventHandler PolygraphDisconnected;
        [CLSCompliant(false)]
        public event EventHandler<EventArgs<uint>> SerialNumberChanged;

        /// <summary>
        /// Day zero for SendDate's day count and for the expiration day number; it is compared
        /// against UTC time.
        /// </summary>
        public static DateTime BaseTime { get { return new DateTime(2010, 1, 1); } }
        public byte[] LicenseKey { get; private set; }
        [CLSCompliant(false)]
        public uint SerialNumber { get; private set; }
        [CLSCompliant(false)]
        public ushort ExpirationDate { get; private set; }
        public WeldelixUSB.SunsetStatusCode SunsetStatus { get; private set; }
        public byte NumberChannels { get; private set; }

        public MonitorControl()
        {
            InitializeComponent();
            _usb.ExpirationDate += ExpirationDate_Changed;
            _usb.SerialNumber += SerialNumber_Changed;
            _usb.LicenseKey += LicenseKey_Changed;
            _usb.SunsetStatus += SunsetStatus_Changed;
            _usb.NumberChannels += NumberChannels_Changed;
            _usb.BadLicenseKey += OnBadLicenseKey;
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            _priorityTimer = new System.Threading.Timer(PriorityTimer_Tick);
            _dateTimer.Elapsed += DateTimer_Tick;
            // 600000 ms is ten minutes between date resends; the timer is only started in
            // CheckConnected.
            _dateTimer.Interval = 600000;
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            SetHighPriority();
            SendDate();
        }

        public void SendDate()
        {
            // Days since BaseTime and minutes since UTC midnight are each cast to ushort and split
            // low byte first; at 13:45 UTC minutes is 825 = 0x0339, so low = 0x39 and high = 0x03.
            TimeSpan baseDiff = DateTime.UtcNow - BaseTime;
            ushort days = (ushort)baseDiff.Days;
            DateTime now = DateTime.UtcNow;
            TimeSpan midnightDiff = now - now.Date;
            var minutes = (ushort)midnightDiff.TotalMinutes;
            byte low = (byte)(minutes & 0x00FF);
            byte high = (byte)(minutes >> 8);
            byte dayLow = (byte)(days & 0x00FF);
            byte dayHigh = (byte)(days >> 8);
            var commandBuffer = new byte[]
            {
                ENDPOINT_NUMBER,
                (byte)WeldelixUSB.Command.SET_DATE, 
                low, high, // Send minutes since midnight
                dayLow, dayHigh, // Send days since BaseDate
                0,
            };
            // The checksum of bytes 0–5 goes in byte 6, so all seven bytes sum to 0 mod 256.
            commandBuffer[6] = MathHelper.Checksum(commandBuffer, 0, 6);
            _usb.SendCommand(commandBuffer);
            System.Threading.Thread.Sleep(EEPROM_WRITE_TIME * 4);
        }

        public void SendLicenseKey([NotNull] string key)
        {
            // Either caught exception type thrown anywhere in this block, including inside the
            // decoder, is reported as BadLicenseKey with argument 0.
            try
            {
                var encoder = new ZBase32Encoder();
                var bytes = encoder.Decode(key);
                // The decoded bytes go out in reverse order, bytes[7] first, and
                // LicenseKey_Changed reverses the reply back. Fewer than eight decoded bytes
                // throws IndexOutOfRangeException here.
                var commandBuffer = new byte[]
                {
                    ENDPOINT_NUMBER,
                    (byte)WeldelixUSB.Command.SET_LICENSE_KEY, 
                    bytes[7], bytes[6], bytes[5], bytes[4], bytes[3], bytes[2], bytes[1], bytes[0],
                    0,
                };
                commandBuffer[10] = MathHelper.Checksum(commandBuffer, 0, 10);
                SetHighPriority();
                _usb.SendCommand(commandBuffer);
                System.Threading.Thread.Sleep(EEPROM_WRITE_TIME * 8);
                // Requests every value again, so the labels and properties reflect what the unit
                // reports after the write.
                ReadAllInformation();
            }
            catch (IndexOutOfRangeException)
            {
                OnBadLicenseKey(this, new EventArgs<byte>(0));
            }
            catch (KeyNotFoundException)
            {
                OnBadLicenseKey(this, new EventArgs<byte>(0));
            }
        }

        public void Start()
        {
            // Handlers are subscribed before the watcher starts; CheckConnected then looks once
            // for a unit that is already present.
            _events.WeldelixConnected += Weldelix_Connected;
            _events.WeldelixDisconnected += Weldelix_Disconnected;
            _events.Start();
            CheckConnected();
        }

        private void SetHighPriority()
        {
            _usb.SetPriority(System.Diagnostics.ProcessPriorityClass.High);
            // A 2000 ms due time with an infinite period fires once. Each call restarts the
            // countdown, so Normal priority returns two seconds after the last call.
            _priorityTimer.Change(PRIORITY_TIMER_PERIOD, System.Threading.Timeout.Infinite);
        }

        private void PriorityTimer_Tick(object state)
        {
            _usb.SetPriority(System.Diagnostics.ProcessPriorityClass.Normal);
        }

        private void Weldelix_Connected(object sender, EventArgs e)
        {
            CheckConnected();
        }

        private void Weldelix_Disconnected(object sender, EventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// The _connected check skips the send once Disconnect has run.
        /// </summary>
        private void DateTimer_Tick(object sender, EventArgs e)
        {
            if (_connected)
            {
                SetHighPriority();
                SendDate();
            }
        }

        private void OnBadLicenseKey(object sender, EventArgs<byte> e)
        {
            EventUtils.Raise(BadLicenseKey, sender, e);
        }

        private void SunsetStatus_Changed(object sender, [NotNull] SunsetStatusEventArgs e)
        {
            // Replies from _usb may arrive off the UI thread. Invoke re-runs the handler
            // synchronously on the UI thread, and this call then returns; every _usb handler below
            // follows the same pattern.
            if (InvokeRequired)
            {
                Invoke(new EventHandler<SunsetStatusEventArgs>(SunsetStatus_Changed), new object[] { sender, e });
                return;
            }
            SunsetStatus = e.SunsetStatus;
            // Only Demo shows the days-remaining label. Any code other than Full or Demo is shown
            // as expired, with its full status code.
            switch (e.SunsetStatus)
            {
                case WeldelixUSB.SunsetStatusCode.Full:
                    expiresLabel.Visible = false;
                    statusLabel.Text = "Status: Unrestricted.";
                    break;
                case WeldelixUSB.SunsetStatusCode.Demo:
                    expiresLabel.Visible = true;
                    statusLabel.Text = "Status: Licensed.";
                    break;
                default:
                    expiresLabel.Visible = false;
                    statusLabel.Text = "Status: License Expired, " + e.FullStatusCode;
                    break;
            }
            EventUtils.Raise(SunsetStatusChanged, sender, e);
        }

        private void NumberChannels_Changed(object sender, [NotNull] EventArgs<byte> e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler<EventArgs<byte>>(NumberChannels_Changed), new object[] { sender, e });
                return;
            }
            NumberChannels = e.Args;
            numberChannelsLabel.Text = e.Args + " channels";
            EventUtils.Raise(NumberChannelsChanged, sender, e);
        }

        private void LicenseKey_Changed(object sender, [NotNull] EventArgs<byte[]> e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler<EventArgs<byte[]>>(LicenseKey_Changed), new object[] { sender, e });
                return;
            }
            // Reverses the caller's array in place, undoing the byte order SendLicenseKey sends;
            // LicenseKey then holds that same array object.
            Array.Reverse(e.Args);
            LicenseKey = e.Args;
            var encoder = new ZBase32Encoder();
            var str = encoder.Encode(LicenseKey);
            // The key is grouped 4-4-4-rest, so an encoded string shorter than 12 characters
            // throws in Substring.
            licenseKeyLabel.Text = "License Key: " + str.Substring(0, 4) + "-" + str.Substring(4, 4) + "-" + str.Substring(8, 4) + "-" + str.Substring(12);
            EventUtils.Raise(LicenseKeyChanged, sender, new EventArgs<string>(str));
        }

        private void SerialNumber_Changed(object sender, [NotNull] EventArgs<uint> e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler<EventArgs<uint>>(SerialNumber_Changed), new object[] { sender, e });
                return;
            }
            SerialNumber = e.Args;
            serialNumberLabel.Text = "Serial Number: " + e.Args;
            EventUtils.Raise(SerialNumberChanged, sender, e);
        }

        private void ExpirationDate_Changed(object sender, [NotNull] EventArgs<ushort> e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler<EventArgs<ushort>>(ExpirationDate_Changed), new object[] { sender, e });
                return;
            }
            ExpirationDate = e.Args;
            // Remaining days are the expiration day number minus the days elapsed since BaseTime;
            // for example 5000 − 4990 = 10, and the result turns negative once that day has
            // passed.
            expiresLabel.Text = "Days remaining: " + (e.Args - (DateTime.UtcNow - BaseTime).Days);
            EventUtils.Raise(ExpirationDateChanged, sender, new EventArgs<DateTime>(BaseTime + new TimeSpan(ExpirationDate, 0, 0, 0)));
        }

        private void Disconnect()
        {
            // The _connected guard makes repeat calls (from Dispose, CheckConnected or the unplug
            // event) do nothing after the first.
            if (_connected)
            {
                _usb.StopAcquireData(InvokeRequired);
                _usb.Disconnect();
                _connected = false;
                _dateTimer.Stop();
                EventUtils.Raise(PolygraphDisconnected, this, EventArgs.Empty);
            }
        }

        private void CheckConnected()
        {
            // Any existing session is torn down first, so a repeated connect event raises
            // PolygraphDisconnected before PolygraphConnected.
            Disconnect();
            _connected = _usb.Connect(0);
            if (_connected)
            {
                // Acquisition starts and priority is raised before ReadAllInformation sends its
                // requests. The date timer starts, and PolygraphConnected is raised, only after
                // those requests are sent.
                _usb.StartAcquireData(ENDPOINT_NUMBER);
                SetHighPriority();
                ReadAllInformation();
                _dateTimer.Start();
                EventUtils.Raise(PolygraphConnected, this, EventArgs.Empty);
            }
        }

        private void ReadAllInformation()
        {
            // The date is sent first, then five GET requests, with only SendCommand's yield
            // between them.
            SendDate();
            SendCommand(WeldelixUSB.Command.GET_SERIAL_NUMBER);
            SendCommand(WeldelixUSB.Command.GET_LICENSE_KEY);
            SendCommand(WeldelixUSB.Command.GET_EXPIRATION_DATE);
            SendCommand(WeldelixUSB.Command.GET_NUMBER_CHANNELS);
            SendCommand(WeldelixUSB.Command.GET_SUNSET_STATUS);
        }

        private void SendCommand(WeldelixUSB.Command command)
        {
            // A three-byte frame of endpoint, command code and checksum; for command code 5 the
            // checksum is 0x100 − 5 = 0xFB.
            byte[] commandBuffer = { ENDPOINT_NUMBER, (byte)command, 0 };
            commandBuffer[2] = MathHelper.Checksum(commandBuffer, 0, 2);
            _usb.SendCommand(commandBuffer);
            // Sleep(0) only yields the rest of the time slice and adds no fixed delay.
            System.Threading.Thread.Sleep(0);
        }
    }
}
