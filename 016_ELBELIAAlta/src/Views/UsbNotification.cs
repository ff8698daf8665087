/*
 * Registers a window handle with Windows for device-interface notifications of the USB device
 * class. The returned handle is kept in static state so that UnregisterUsbDeviceNotification can
 * release it later.
 */
using System;
using System.Runtime.InteropServices;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Registers a window for the system's USB device arrival and removal messages (WM_DEVICECHANGE).
    /// </summary>
    internal static class UsbNotification
    {
        private const int DbtDevtypDeviceInterface = 5;
        private static readonly Guid GuidDevInterfaceUsbDevice = new("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        private static IntPtr _notificationHandle;

        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            var filter = new DevBroadcastDeviceInterface
            {
                DeviceType = DbtDevtypDeviceInterface,
                ClassGuid = GuidDevInterfaceUsbDevice,
            };
            // The filter states its own length to the system, so the size is measured once the
            // struct exists and before it is copied to unmanaged memory.
            filter.Size = Marshal.SizeOf(filter);

            var buffer = Marshal.AllocHGlobal(filter.Size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                // Flags 0 means the recipient is a window handle. A failed call returns
                // IntPtr.Zero, which makes a later unregister do nothing.
                _notificationHandle = RegisterDeviceNotification(windowHandle, buffer, 0);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static void UnregisterUsbDeviceNotification()
        {
            // A zero handle means nothing is registered; resetting it after unregistering makes a
            // repeated call harmless.
            if (_notificationHandle == IntPtr.Zero) return;

            UnregisterDeviceNotification(_notificationHandle);
            _notificationHandle = IntPtr.Zero;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        /// <summary>
        /// The sequential layout follows DEV_BROADCAST_DEVICEINTERFACE; Name is the first character
        /// of the device name, which a filter does not use.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastDeviceInterface
        {
            public int Size;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            public short Name;
        }
    }
}
