/*
 * Talks to a USB HID device through Win32 file handles. Connect scans HID device paths, keeps the
 * first whose vendor and product IDs match, and opens a separate overlapped read handle and a
 * synchronous write handle for it. StartAcquireData then runs a background thread that keeps
 * reading input reports: ADC reports go into per-channel queues in Data under a lock, and the
 * other report types become events raised asynchronously. SendCommand writes a fixed-size report
 * on the write handle. Connect has to succeed before acquisition or sending, and StopAcquireData
 * cancels the thread that StartAcquireData started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

using PrileBex;
using PrileBex.Inline;
using PrileBex.Threading;

namespace Weldelix.Hardware
{
    internal class WeldelixUSB
    {
        public enum Command : byte
        {
            GET_SERIAL_NUMBER = 7,
            GET_LICENSE_KEY = 8,
            GET_EXPIRATION_DATE = 9,
            SET_DATE = 10,
            SET_LICENSE_KEY = 11,
            GET_NUMBER_CHANNELS = 12,
            GET_SUNSET_STATUS = 13
        }

        /// <summary>
        /// Byte offsets in an input report where each 16-bit channel's high byte sits; the low byte
        /// follows at offset + 1.
        /// </summary>
        private enum Data16Bits
        {
            P1 = 7,
            P2 = 9,
            Cardio = 11,
            GSR = 13,
            Motion = 15,
            Aux6 = 17,
            Aux7 = 19,
            Aux8 = 21
        }

        /// <summary>
        /// Byte offsets for a 12-bit channel layout, read by GetChannelFromBytes12 as a high byte
        /// plus the upper nibble of the next byte.
        /// </summary>
        private enum Data12Bits
        {
            P1 = 1,
            P2 = 9,
            Cardio = 3,
            Cardio2 = 11,
            GSR = 5,
            Motion = 7
        }

        /// <summary>
        /// Report IDs found in byte 1 of an input report; ReadFromDev picks its branch on them.
        /// </summary>
        public enum Responses : byte
        {
            RES_ID_INVALID_CMD = 101,
            RES_ID_ADC_DATA = 106,
            RES_ID_SERIAL_NUMBER = 107,
            RES_ID_LICENSE_KEY = 108,
            RES_ID_EXPIRATION_DATE = 109,
            RES_ID_SUNSET_STATUS = 110,
            RES_ID_CURRENT_NUMBER_CHANNELS = 111,
            RES_ID_BAD_LICENSE_KEY = 112
        }

        /// <summary>
        /// Status byte found at index 2; only the ADC data branch checks it.
        /// </summary>
        public enum Status : byte
        {
            RC_SUCCESS = 0,
            RC_UNDEFINED = 1,
            RC_INVALID_CMD_ID = 2,
            RC_INVALID_CHKSUM = 3
        }

        public enum SunsetStatusCode : byte
        {
            Full = 0,
            Demo = 1,
            TimeLate = 2,
            TimeEarly = 3,
            NoTime = 4
        }

        /// <summary>
        /// Byte count passed to WriteFile on every SendCommand call, whatever the length of the
        /// command array.
        /// </summary>
        private const int ENDPOINT_SIZE = 24;
        private SafeFileHandle _deviceHandle;
        private SafeFileHandle _readHandle;
        private SafeFileHandle _writeHandle;
        private NativeMethods.HIDP_CAPS _devCaps;
        private NativeMethods.HIDD_ATTRIBUTES _devAttributes;
        private NativeOverlapped _hidOverlapped;
        private ProductId _productID;
        /// <summary>
        /// Per-channel sample queues keyed 0 to numberChannels-1; AcquireData enqueues while
        /// holding lock(_data), so consumers dequeuing at the same time need to take the same lock.
        /// </summary>
        private Dictionary<int, Queue<double>> _data;
        private TypeSafeThread _dataAcquisitionThread;
        /// <summary>
        /// Input buffer count requested from the HID driver; it is kept so that the reconnect
        /// inside ReadFromDev asks for the same count.
        /// </summary>
        private uint _maxNumberReports;

        /// <summary>
        /// The events below are raised from ReadFromDev on the acquisition thread through
        /// EventUtils.BeginRaise, once a matching report passes its checksum.
        /// </summary>
        [CLSCompliant(false)]
        public event EventHandler<EventArgs<byte[]>> LicenseKey;
        [CLSCompliant(false)]
        public event EventHandler<EventArgs<uint>> SerialNumber;
        [CLSCompliant(false)]
        public event EventHandler<EventArgs<ushort>> ExpirationDate;
        public event EventHandler<SunsetStatusEventArgs> SunsetStatus;
        public event EventHandler<EventArgs<byte>> NumberChannels;
        public event EventHandler<EventArgs<byte>> BadLicenseKey;

        public ProductId ProductID
        {
            get { return _productID; }
        }

        public Dictionary<int, Queue<double>> Data
        {
            get { return _data; }
        }

        [CLSCompliant(false)]
        public bool Connect(uint maxNumberReports)
        {
            _maxNumberReports = maxNumberReports;
            return Connect();
        }

        private bool Connect()
        {
            var classGuid = new Guid();
            NativeMethods.GetHidGuid(ref classGuid);
            List<string> lstDevicePath = DeviceManagement.FindDevicesFromGuid(classGuid);
            string strPath = "";

            if (lstDevicePath.Count == 0)
                return false;

            bool blnAnyDevice = false;
            for (int i = 0; i < lstDevicePath.Count; i++)
            {
                // Each candidate path is opened read/write with creation disposition 3
                // (OPEN_EXISTING), so nothing is created.
                _deviceHandle = NativeMethods.CreateFile(
                    lstDevicePath[i],
                    NativeMethods.FileMode.ReadWrite,
                    NativeMethods.FileSharing.ReadWrite,
                    IntPtr.Zero,
                    3,
                    0,
                    IntPtr.Zero);

                // Every rejected or failed handle is closed before moving to the next path, so
                // only the chosen device's handle stays open.
                if (_deviceHandle.IsInvalid)
                {
                    _deviceHandle.Close();
                    continue;
                }

                // The attributes struct must carry its own size before the query fills it.
                _devAttributes.Size = (uint)Marshal.SizeOf(_devAttributes);

                if (!NativeMethods.GetAttributes(_deviceHandle, ref _devAttributes))
                {
                    _deviceHandle.Close();
                    continue;
                }
                if (_devAttributes.VendorID != 0x12B0)
                {
                    _deviceHandle.Close();
                    continue;
                }
                // Only these two product IDs are accepted; the first path that passes every check
                // wins, and the break stops the scan.
                if (_devAttributes.ProductID != (ushort)ProductId.EVAL_CyPressC &&
                    _devAttributes.ProductID != (ushort)ProductId.CUSTOM_CyPressC)
                {
                    _deviceHandle.Close();
                    continue;
                }
                _productID = (ProductId)_devAttributes.ProductID;
                blnAnyDevice = true;
                strPath = lstDevicePath[i];
                break;
            }

            if (blnAnyDevice)
            {
                // The capabilities supply InputReportByteLength, which ReadFromDev uses to size
                // each read buffer.
                _devCaps = HID.GetDeviceCapabilities(_deviceHandle);
                _readHandle = NativeMethods.CreateFile(
                    strPath,
                    NativeMethods.FileMode.Read,
                    NativeMethods.FileSharing.ReadWrite,
                    IntPtr.Zero,
                    3,
                    0x40000000, // Overlapped
                    IntPtr.Zero);
                _writeHandle = NativeMethods.CreateFile(
                    strPath,
                    NativeMethods.FileMode.Write,
                    NativeMethods.FileSharing.ReadWrite,
                    IntPtr.Zero,
                    3,
                    0,
                    IntPtr.Zero);

                // Only the read handle's validity decides success here.
                if (!_readHandle.IsInvalid)
                {
                    uint numberOfInputBuffers = 0;
                    NativeMethods.GetNumInputBuffers(_readHandle, ref numberOfInputBuffers);
                    // Resizes the driver's input report buffer ring to _maxNumberReports when it
                    // holds a different count.
                    if (numberOfInputBuffers != _maxNumberReports)
                    {
                        numberOfInputBuffers = _maxNumberReports;
                        NativeMethods.SetNumInputBuffers(_readHandle, numberOfInputBuffers);
                    }
                    IntPtr eventObject = IntPtr.Zero;
                    _hidOverlapped = new NativeOverlapped();
                    // The overlapped structure is prepared once here and reused by every later
                    // read.
                    HID.PrepareOverlapped(ref _hidOverlapped, ref eventObject);
                }
                else
                {
                    // With an invalid read handle, all three handles are closed and the call
                    // reports failure.
                    Disconnect();
                    blnAnyDevice = false;
                }
            }
            return blnAnyDevice;
        }

        public void Disconnect()
        {
            _readHandle.Close();
            _writeHandle.Close();
            _deviceHandle.Close();
        }

        /// <summary>
        /// Replaces any earlier Data dictionary with fresh empty queues. With zero channels the
        /// thread still runs: ADC reports are dropped, and the other report types still raise
        /// events.
        /// </summary>
        public void StartAcquireData(int numberChannels)
        {
            _data = new Dictionary<int, Queue<double>>();
            for (int i = 0; i < numberChannels; i++)
            {
                _data.Add(i, new Queue<double>());
            }
            if (numberChannels > 0) SetPriority(ProcessPriorityClass.High);
            _dataAcquisitionThread = TypeSafeThread.Start<int>(AcquireData, numberChannels);
            _dataAcquisitionThread.IsBackground = true;
        }

        /// <summary>
        /// The loop checks for cancellation only between reads, so the thread ends once its current
        /// ReadFromDev returns; wait = true spins with Sleep(0) until then.
        /// </summary>
        public void StopAcquireData(bool wait = false)
        {
            SetPriority(ProcessPriorityClass.Normal);
            _dataAcquisitionThread.CancelAsync();
            if (wait) while (_dataAcquisitionThread.IsAlive) Thread.Sleep(0);
        }

        public void SetPriority(ProcessPriorityClass priority)
        {
            try
            {
                Process.GetCurrentProcess().PriorityClass = priority;
            }
            catch (Win32Exception) { } // Insufficient privileges
        }

        /// <summary>
        /// Joins the high and low bytes into an unsigned 16-bit value and divides by 32768, giving
        /// [0, 2); e.g. 0x40, 0x00 gives 16384 / 32768 = 0.5.
        /// </summary>
        private static double GetChannelFromBytes16(IList<byte> data, Data16Bits start)
        {
            short high = data[(int)start];
            short low = data[(int)start + 1];

            return ((high << 8) + low) / (double)(1 << 15);
        }

        /// <summary>
        /// Takes 8 bits from the high byte and the top 4 bits of the low byte, then divides by
        /// 4096, giving [0, 1); e.g. 0x80, 0x30 gives 0x803 = 2051, about 0.5007.
        /// </summary>
        private static double GetChannelFromBytes12(IList<byte> data, Data12Bits start)
        {
            short high = data[(int)start];
            short low = data[(int)start + 1];

            return ((high << 4) + (low >> 4)) / (double)(1 << 12);
        }

        private void AcquireData(TypeSafeThread thread, int numberChannels)
        {
            Thread.CurrentThread.Priority = ThreadPriority.Highest;

            // Per-channel counts of readings seen so far, used to decide which readings to keep.
            var start = new List<int>(numberChannels);
            for (int i = 0; i < numberChannels; i++)
            {
                start.Add(0);
            }

            while (true)
            {
                if (thread.CancellationPending) return;
                List<List<double>> readings = ReadFromDev(numberChannels);
                if (readings.Count != 0)
                {
                    // Clamps the channel count to the number of lists returned, and the lower
                    // count holds for the rest of the loop.
                    if (numberChannels > readings.Count) numberChannels = readings.Count;
                    lock (_data)
                    {
                        for (int channel = 0; channel < numberChannels; channel++)
                        {
                            foreach (double reading in readings[channel])
                            {
                                // Channel 2 keeps every reading; every other channel keeps only
                                // the even-numbered ones, halving its rate; e.g. readings r0, r1,
                                // r2 on channel 0 enqueue r0 and r2.
                                if (channel == 2 || start[channel] % 2 == 0) _data[channel].Enqueue(reading);
                                start[channel]++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one input report. For ADC data it returns one single-sample list per channel; for
        /// any other report it may raise an event and returns an empty list.
        /// </summary>
        private List<List<double>> ReadFromDev(int numChannels)
        {
            var result = new List<List<double>>(8);
            // Skips the read and returns an empty list when the report length is zero or the read
            // handle is invalid.
            if ((_devCaps.InputReportByteLength > 0) && !_readHandle.IsInvalid)
            {
                var inputReportBuffer = new byte[_devCaps.InputReportByteLength];
                bool success = HID.ReadInputReport(_readHandle, ref inputReportBuffer, _hidOverlapped);
                if (!success)
                {
                    // On a failed read it reconnects and then still parses the current buffer.
                    // The old handles are closed once the new ones are open.
                    SafeFileHandle[] oldHandles = { _deviceHandle, _readHandle, _writeHandle };
                    if (Connect(_maxNumberReports))
                        foreach (SafeFileHandle handle in oldHandles) handle.Close();
                }

                var response = (Responses)inputReportBuffer[1];
                var status = (Status)inputReportBuffer[2];
                int packetCnt = ConversionUtils.ToInt32(inputReportBuffer, Endian.LittleEndian, 3);
                if ((response == Responses.RES_ID_ADC_DATA) && (status == Status.RC_SUCCESS))
                {
                    // ADC data
                    if (numChannels <= 0) return result;
                    // The ADC checksum covers bytes 0 to 22 and sits at byte 23; a mismatch drops
                    // the whole report.
                    if (!ValidChecksum(inputReportBuffer, 23)) return result;

                    // Steps through the report two bytes at a time from offset 7; a 24-byte report
                    // gives offsets 7, 9 to 21, the eight Data16Bits values, and halving moves
                    // each sample into [0, 1).
                    for (int i = 7; i < inputReportBuffer.Length - 1; i += 2)
                    {
                        var channelData = new List<double>();
                        channelData.Add(GetChannelFromBytes16(inputReportBuffer, (Data16Bits)i) / 2);
                        result.Add(channelData);
                    }
                }
                else if (response == Responses.RES_ID_SERIAL_NUMBER)
                {
                    // Each report type keeps its checksum at its own index and covers every byte
                    // before it; a mismatch drops the report without raising any event.
                    if (!ValidChecksum(inputReportBuffer, 6)) return result;
                    OnSerialNumber(inputReportBuffer);
                }
                else if (response == Responses.RES_ID_LICENSE_KEY)
                {
                    if (!ValidChecksum(inputReportBuffer, 11)) return result;
                    OnLicenseKey(inputReportBuffer);
                }
                else if (response == Responses.RES_ID_EXPIRATION_DATE)
                {
                    if (!ValidChecksum(inputReportBuffer, 5)) return result;
                    OnExpirationDate(inputReportBuffer);
                }
                else if (response == Responses.RES_ID_SUNSET_STATUS)
                {
                    if (!ValidChecksum(inputReportBuffer, 6)) return result;
                    OnSunsetStatus(inputReportBuffer);
                }
                else if (response == Responses.RES_ID_CURRENT_NUMBER_CHANNELS)
                {
                    if (!ValidChecksum(inputReportBuffer, 4)) return result;
                    OnNumberChannels(inputReportBuffer);
                }
                else if (response == Responses.RES_ID_BAD_LICENSE_KEY)
                {
                    if (!ValidChecksum(inputReportBuffer, 4)) return result;
                    OnBadLicenseKey(inputReportBuffer);
                }
            }
            return result;
        }

        /// <summary>
        /// Holds when the bytes before index plus the byte at index sum to 0 mod 256; e.g. bytes
        /// summing to 0x10 need 0xF0 at index.
        /// </summary>
        private static bool ValidChecksum(IList<byte> data, int index)
        {
            byte calcChecksum = MC_Math.Checksum(data, 0, index);

            if (calcChecksum != data[index]) return false;
            return true;
        }

        private void OnSerialNumber(byte[] inputReportBuffer)
        {
            if (SerialNumber != null)
            {
                // Reads four little-endian bytes from offset 3 and masks them to the low 24 bits,
                // so only bytes 3 to 5 count.
                var args = new EventArgs<uint>(ConversionUtils.ToUInt32(inputReportBuffer, Endian.LittleEndian, 3) & 0x00FFFFFF);

                // The handlers run on the thread pool, not on the acquisition thread.
                EventUtils.BeginRaise(SerialNumber, this, args);
            }
        }

        private void OnLicenseKey(byte[] inputReportBuffer)
        {
            if (LicenseKey != null)
            {
                // Copies the 8 key bytes at offsets 3 to 10 into a new array, so handlers do not
                // share the read buffer.
                var licenseKey = new byte[8];
                Array.Copy(inputReportBuffer, 3, licenseKey, 0, 8);
                
                EventUtils.BeginRaise(LicenseKey, this, new EventArgs<byte[]>(licenseKey));
            }
        }


        private void OnExpirationDate(byte[] inputReportBuffer)
        {
            // The expiration date is the little-endian 16-bit value at offsets 3 and 4.
            if (ExpirationDate != null)
                EventUtils.BeginRaise(ExpirationDate, this, new EventArgs<ushort>(ConversionUtils.ToUInt16(inputReportBuffer, Endian.LittleEndian, 3)));
        }

        private void OnSunsetStatus(IList<byte> inputReportBuffer)
        {
            if (inputReportBuffer == null) throw new ArgumentNullException("inputReportBuffer");

            // Status comes from byte 3, and the date from bytes 4 (low) and 5 (high); e.g. 0x34,
            // 0x12 gives 0x1234.
            if (SunsetStatus != null)
                EventUtils.BeginRaise(SunsetStatus, this, new SunsetStatusEventArgs((SunsetStatusCode)inputReportBuffer[3], (ushort)(inputReportBuffer[4] | inputReportBuffer[5] << 8)));
        }

        private void OnNumberChannels(IList<byte> inputReportBuffer)
        {
            // The channel count is the single byte at offset 3.
            if (NumberChannels != null)
                EventUtils.BeginRaise(NumberChannels, this, new EventArgs<byte>(inputReportBuffer[3]));
        }

        private void OnBadLicenseKey(IList<byte> inputReportBuffer)
        {
            if (BadLicenseKey != null)
                EventUtils.BeginRaise(BadLicenseKey, this, new EventArgs<byte>(inputReportBuffer[3]));
        }
        /// <summary>
        /// Writes ENDPOINT_SIZE bytes synchronously on the write handle, so command needs to hold
        /// at least that many bytes.
        /// </summary>
        public void SendCommand(byte[] command )
        {
            int bytesWritten;
            NativeMethods.WriteFile(_writeHandle, command, ENDPOINT_SIZE, out bytesWritten, IntPtr.Zero);
        }
    }
}
