using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Weldelix.Hardware
{
    /// <summary>
    /// Reads the capabilities and the input reports of an opened HID device.
    /// </summary>
    internal static class HID
    {
        /// <summary>
        /// How long one input report is waited for.
        /// </summary>
        private const int READ_TIMEOUT = 1000; // ms

        public static NativeMethods.HIDP_CAPS GetDeviceCapabilities(SafeFileHandle hidHandle)
        {
            var capabilities = new NativeMethods.HIDP_CAPS();
            IntPtr preparsedData = IntPtr.Zero;
            if (NativeMethods.GetPreparsedData(hidHandle, ref preparsedData))
            {
                NativeMethods.GetCaps(preparsedData, ref capabilities);
                NativeMethods.FreePreparsedData(preparsedData);
            }
            return capabilities;
        }

        /// <summary>
        /// Creates the manual-reset event that signals a completed read, and hands it to the
        /// overlapped structure.
        /// </summary>
        public static void PrepareOverlapped(ref NativeOverlapped hidOverlapped, ref IntPtr eventObject)
        {
            eventObject = NativeMethods.CreateEvent(IntPtr.Zero, true, false, null);
            hidOverlapped.OffsetLow = 0;
            hidOverlapped.OffsetHigh = 0;
            hidOverlapped.EventHandle = eventObject;
        }

        /// <summary>
        /// Reads one input report into buffer. A read that has not completed within READ_TIMEOUT
        /// is cancelled and returns false.
        /// </summary>
        public static bool ReadInputReport(SafeFileHandle readHandle, ref byte[] inputReportBuffer, NativeOverlapped hidOverlapped)
        {
            // The buffer stays pinned until the read has completed or been cancelled.
            GCHandle pinned = GCHandle.Alloc(inputReportBuffer, GCHandleType.Pinned);
            try
            {
                int numberOfBytesRead;
                NativeMethods.ReadFile(readHandle, pinned.AddrOfPinnedObject(), inputReportBuffer.Length, out numberOfBytesRead, ref hidOverlapped);
                if (NativeMethods.WaitForSingleObject(hidOverlapped.EventHandle, READ_TIMEOUT) == NativeMethods.WAIT_OBJECT_0)
                    return true;
                NativeMethods.CancelIo(readHandle);
                return false;
            }
            finally
            {
                pinned.Free();
            }
        }
    }
}
