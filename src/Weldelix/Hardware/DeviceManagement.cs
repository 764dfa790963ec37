using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Weldelix.Hardware
{
    /// <summary>
    /// Finds the device interfaces of a device class through SetupAPI.
    /// </summary>
    internal static class DeviceManagement
    {
        /// <summary>
        /// Returns the paths of the present interfaces of the class, for CreateFile.
        /// </summary>
        public static List<string> FindDevicesFromGuid(Guid classGuid)
        {
            var devicePaths = new List<string>();
            IntPtr deviceInfoSet = NativeMethods.SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero,
                NativeMethods.DIGCF_PRESENT | NativeMethods.DIGCF_DEVICEINTERFACE);
            try
            {
                var interfaceData = new NativeMethods.SP_DEVICE_INTERFACE_DATA();
                interfaceData.cbSize = Marshal.SizeOf(interfaceData);
                for (int index = 0; NativeMethods.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref classGuid, index, ref interfaceData); index++)
                {
                    // The first call asks only for the size of the detail structure.
                    int bufferSize = 0;
                    NativeMethods.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, ref bufferSize, IntPtr.Zero);
                    IntPtr detailData = Marshal.AllocHGlobal(bufferSize);
                    try
                    {
                        // cbSize is that of the structure with one character of the path.
                        Marshal.WriteInt32(detailData, IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize);
                        if (NativeMethods.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, detailData, bufferSize, ref bufferSize, IntPtr.Zero))
                            devicePaths.Add(Marshal.PtrToStringAuto(new IntPtr(detailData.ToInt64() + 4)));
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(detailData);
                    }
                }
            }
            finally
            {
                NativeMethods.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return devicePaths;
        }
    }
}
