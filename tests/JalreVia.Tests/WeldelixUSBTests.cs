/*
 * Drives WeldelixUSB against a UnitFile: connecting without one, each command's reply arriving as
 * its event, and sampling in which some channels keep fewer samples. Commands are built by Send
 * with a trailing checksum, and Await subscribes before sending so that a fast reply cannot be
 * missed. Every test that connects stops acquisition and disconnects afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using PrileBex;
using PrileBex.Inline;
using Weldelix.Hardware;
using Xunit;

namespace JalreVia.Tests
{
    /// <summary>
    /// Job 8 and the HID driver: WeldelixUSB on the unit stand-in.
    /// </summary>
    public class WeldelixUSBTests
    {
        /// <summary>
        /// Builds the 24-byte command: byte 0 stays 0, the fields start at byte 1, and the checksum
        /// of bytes 0 to fields.Length follows them, so Send(usb, 7) gives 0, 7, the checksum, then
        /// zeros.
        /// </summary>
        private static void Send(WeldelixUSB usb, params byte[] fields)
        {
            var command = new byte[24];
            fields.CopyTo(command, 1);
            command[fields.Length + 1] = MathHelper.Checksum(command, 0, fields.Length + 1);
            usb.SendCommand(command);
        }

        /// <summary>
        /// Returns the args of the first event raised after send, and fails the test if none
        /// arrives within 3 s.
        /// </summary>
        private static T Await<T>(Action<EventHandler<T>> subscribe, Action send) where T : EventArgs
        {
            T result = null;
            var arrived = new ManualResetEvent(false);
            subscribe((sender, e) => { result = e; arrived.Set(); });
            send();
            Assert.True(arrived.WaitOne(3000));
            return result;
        }

        [Fact]
        public void WithoutTheUnitConnectFails()
        {
            // Names a unit file that does not exist; Connect then returns false.
            Environment.SetEnvironmentVariable("WELDELIX_UNIT_FILE", Ui.TempPath("absent.txt"));
            Assert.False(new WeldelixUSB().Connect(0));
        }

        [Fact]
        public void TheUnitsRepliesRaiseTheirEvents()
        {
            using (new UnitFile(serial: 0x123456, expiry: 6100, channels: 5))
            {
                var usb = new WeldelixUSB();
                Assert.True(usb.Connect(0));
                Assert.Equal(ProductId.EVAL_CyPressC, usb.ProductID);
                usb.StartAcquireData(0);
                try
                {
                    // Every one of several handlers is called.
                    var second = new ManualResetEvent(false);
                    usb.SerialNumber += (sender, e) => second.Set();
                    // Commands 7, 8, 9 and 12 are answered with the serial, key, expiry and
                    // channel count of the unit file.
                    Assert.Equal(0x123456u, Await<EventArgs<uint>>(h => usb.SerialNumber += h, () => Send(usb, 7)).Args);
                    Assert.True(second.WaitOne(3000));
                    Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, Await<EventArgs<byte[]>>(h => usb.LicenseKey += h, () => Send(usb, 8)).Args);
                    Assert.Equal(6100, Await<EventArgs<ushort>>(h => usb.ExpirationDate += h, () => Send(usb, 9)).Args);
                    Assert.Equal(5, Await<EventArgs<byte>>(h => usb.NumberChannels += h, () => Send(usb, 12)).Args);

                    // Command 10 carries Today, low byte first; asked with 13, the unit then
                    // reports TimeLate with that date as the last valid one.
                    Send(usb, 10, 0, 0, (byte)UnitFile.Today, (byte)(UnitFile.Today >> 8));
                    var status = Await<SunsetStatusEventArgs>(h => usb.SunsetStatus += h, () => Send(usb, 13));
                    Assert.Equal(WeldelixUSB.SunsetStatusCode.TimeLate, status.SunsetStatus);
                    Assert.Equal(UnitFile.Today, status.LastValidDate);

                    // Command 11 with eight key bytes is answered by BadLicenseKey.
                    Await<EventArgs<byte>>(h => usb.BadLicenseKey += h, () => Send(usb, 11, 1, 2, 3, 4, 5, 6, 7, 8));
                }
                finally
                {
                    usb.StopAcquireData(true);
                    usb.Disconnect();
                }
            }
        }

        [Fact]
        public void AcquisitionKeepsEverySampleOfChannelTwoAndEverySecondOfTheOthers()
        {
            using (new UnitFile())
            {
                var usb = new WeldelixUSB();
                Assert.True(usb.Connect(0));
                usb.StartAcquireData(3);
                // Data is read under its lock while acquisition runs, until channel 2 holds 40
                // samples.
                Assert.True(SpinWait.SpinUntil(() => { lock (usb.Data) return usb.Data[2].Count >= 40; }, 5000));
                usb.StopAcquireData(true);
                usb.Disconnect();

                double[][] data = usb.Data.OrderBy(pair => pair.Key).Select(pair => pair.Value.ToArray()).ToArray();
                // Channels 0 and 1 keep every second sample, counting the first: 41 samples on
                // channel 2 mean 21 on each.
                Assert.Equal((data[2].Length + 1) / 2, data[0].Length);
                Assert.Equal(data[0].Length, data[1].Length);
                // Channel c of sample n is (n * (c + 1)) mod 65536, over 65536.
                for (int i = 1; i < data[2].Length; i++)
                    Assert.Equal(3.0 / 65536, (data[2][i] - data[2][i - 1] + 1) % 1, 9);
                // Channel 2, with factor 3, steps 3/65536 per sample; channel 0 steps 1/65536 but
                // keeps every second sample, so 2/65536. Adding 1 before % 1 turns a wrap such as
                // 2/65536 - 1 back into 2/65536.
                for (int i = 1; i < data[0].Length; i++)
                    Assert.Equal(2.0 / 65536, (data[0][i] - data[0][i - 1] + 1) % 1, 9);
            }
        }
    }
}
