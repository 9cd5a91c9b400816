using System;
using System.Linq;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Hid.Api
{
    /// <summary>
    /// Both register methods store their result in one shared handle, so each call replaces the
    /// previous one.
    /// </summary>
    class RegisterNotification
    {
        private static IntPtr NotificationHandle = new IntPtr();

        // Registers your window to recieve USB connect/disconnect notifications.
        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            NativeMethods.DEV_BROADCAST_DEVICEINTERFACE notificationFilter = new NativeMethods.DEV_BROADCAST_DEVICEINTERFACE();

            // Set the struct
            notificationFilter.dbcc_size =
                Marshal.SizeOf(notificationFilter);
            // The device type tells Windows which broadcast structure layout the buffer holds.
            notificationFilter.dbcc_devicetype =
                NativeMethods.DBT_DEVICE_TYPE.DBT_DEVTYP_DEVICE_INTERFACE;
            notificationFilter.dbcc_reserved = 0;
            // Only device interfaces of the class this GUID identifies produce notifications.
            notificationFilter.dbcc_classguid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");
            // The buffer is sized from dbcc_size so the native side reads exactly one structure.
            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(notificationFilter.dbcc_size);

            // Marshal the managed structure into the preallocated memory
            Marshal.StructureToPtr(notificationFilter, devBroadcastDeviceInterfaceBuffer, true);

            // Register
            NotificationHandle = NativeMethods.RegisterDeviceNotification(windowHandle, devBroadcastDeviceInterfaceBuffer, NativeMethods.DEVICE_NOTIFY.DEVICE_NOTIFY_WINDOW_HANDLE);

            // Properly cleanup
            Marshal.PtrToStructure(devBroadcastDeviceInterfaceBuffer, notificationFilter);
            // Windows reads the filter only during RegisterDeviceNotification, so the buffer can
            // be freed once the call returns.
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
        }

        // Registers your window to recieve device notifications for the given handle
        public static void RegisterWindowNotification(IntPtr windowHandle, IntPtr notifyHandle)
        {
            NativeMethods.DEV_BROADCAST_HANDLE notificationFilter = new NativeMethods.DEV_BROADCAST_HANDLE();

            // Set the struct
            notificationFilter.dbch_size = Marshal.SizeOf(notificationFilter);
            notificationFilter.dbch_devicetype = NativeMethods.DBT_DEVICE_TYPE.DBT_DEVTYP_HANDLE;
            notificationFilter.dbch_reserved = 0;
            // Notifications are limited to events on this one device handle.
            notificationFilter.dbch_handle = notifyHandle;
            IntPtr devBroadcastHandleBuffer = Marshal.AllocHGlobal(notificationFilter.dbch_size);

            // Marshal the managed structure into the preallocated memory
            Marshal.StructureToPtr(notificationFilter, devBroadcastHandleBuffer, true);

            // Register
            NotificationHandle = NativeMethods.RegisterDeviceNotification(windowHandle, devBroadcastHandleBuffer, NativeMethods.DEVICE_NOTIFY.DEVICE_NOTIFY_WINDOW_HANDLE);

            // Properly cleanup
            Marshal.FreeHGlobal(devBroadcastHandleBuffer);
        }

        // Unregisters your window from recieving USB notifications (i.e. WM_DEVICECHANGE).
        public static void UnregisterUsbDeviceNotification()
        {
            // Releases only the handle stored by the most recent register call, whichever method
            // made it.
            NativeMethods.UnregisterDeviceNotification(NotificationHandle);
        }
    }
}
