/*
 * Turns window device-change messages into callbacks that receive a device path and an arrival or
 * removal code. The constructor attaches a message hook to the given window and registers that
 * window's handle for USB notifications, so it needs an HwndSource whose handle already exists.
 * The hook reads the broadcast structure behind lParam and keeps only device-interface broadcasts.
 * It trims the interface name at its first NUL and passes it to the registered handler.
 */
using System.Windows.Interop;

namespace Hid.Mgmt
{

   public class  DeviceNotification
    {

        /// <summary>
        /// action is DEVICEARRIVAL or DEVICEREMOVECOMPLETE from this class, not the raw event code
        /// in wParam.
        /// </summary>
        public delegate void DeviceChangeEventHandler(string devicePath,uint action);

        /// <summary>
        /// These are this class's own codes. The hook translates the window event codes 0x8000 and
        /// 0x8004 into them.
        /// </summary>
        public const uint DEVICEARRIVAL = 0;
        public const uint DEVICEREMOVECOMPLETE = 1;

        DeviceChangeEventHandler DeviceChangeProcPtr;
        public DeviceNotification(HwndSource hwndSource, DeviceChangeEventHandler deviceChangeProcPtr)
        {
            DeviceChangeProcPtr += deviceChangeProcPtr;

            

            // Without this hook, WM_DEVICECHANGE messages for the window never reach
            // DeviceChangeProc.
            hwndSource.AddHook(DeviceChangeProc);

            Hid.Api.RegisterNotification.RegisterUsbDeviceNotification(hwndSource.Handle);
        }

        private System.IntPtr DeviceChangeProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {

            // Always returns zero and never sets handled, so other hooks and the window's default
            // processing still receive every message.
            if (msg == Hid.Api.NativeMethods.WM_DEVICECHANGE)
            {
                int Event = (int)wParam;


                switch (Event)
                {
                    case 0x8000: //DBT_DEVICEARRIVAL
                        {
                            Hid.Api.NativeMethods.DEV_BROADCAST_HDR hdr = new Hid.Api.NativeMethods.DEV_BROADCAST_HDR();
                            // This PtrToStructure overload fills an existing object, so these
                            // broadcast types must be classes. The header is read first to learn
                            // which fuller structure lParam points to.
                            System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, hdr);

                            if (hdr.dbch_devicetype == Hid.Api.NativeMethods.DBT_DEVTYP_DEVICEINTERFACE)
                            {
                               

                                Hid.Api.NativeMethods.DEV_BROADCAST_DEVICEINTERFACE_1 deviceInterface = new Hid.Api.NativeMethods.DEV_BROADCAST_DEVICEINTERFACE_1();

                                System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, deviceInterface);

                                // dbcc_name is a fixed-size character array. The path ends at the
                                // first NUL, and if no NUL is found no callback is raised.
                                string devicePath = new string(deviceInterface.dbcc_name);
                                int strend = devicePath.IndexOf('\0');
                                if (strend != -1) 
                                {
                                    devicePath = devicePath.Substring(0,strend);

                                    DeviceChangeProcPtr?.Invoke(devicePath, DEVICEARRIVAL);
                                }

                            }


                            break;
                        }




                    case 0x8001: //DBT_DEVICEQUERYREMOVE
                        // On a query-remove broadcast, pending I/O on the handle in the message is
                        // cancelled, the handle is closed and its notification registration is
                        // dropped. No callback is raised.
                        Hid.Api.NativeMethods.DEV_BROADCAST_HANDLE db = new Hid.Api.NativeMethods.DEV_BROADCAST_HANDLE();

                        System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, db);
                        Hid.Api.NativeMethods.CancelIo(db.dbch_handle);
                        Hid.Api.NativeMethods.CloseHandle(db.dbch_handle);
                        Hid.Api.NativeMethods.UnregisterDeviceNotification(db.dbch_hdevnotify);


                        break;
                    case 0x8004: //DBT_DEVICEREMOVECOMPLETE
                        
                        Hid.Api.NativeMethods.DEV_BROADCAST_HDR hdr1 = new Hid.Api.NativeMethods.DEV_BROADCAST_HDR();
                        System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, hdr1);
                        if (hdr1.dbch_devicetype == Hid.Api.NativeMethods.DBT_DEVTYP_DEVICEINTERFACE)
                        {


                            Hid.Api.NativeMethods.DEV_BROADCAST_DEVICEINTERFACE_1 deviceInterface = new Hid.Api.NativeMethods.DEV_BROADCAST_DEVICEINTERFACE_1();

                            System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, deviceInterface);

                       
                            
                            string devicePath = new string(deviceInterface.dbcc_name);
                            int strend = devicePath.IndexOf('\0');
                            if (strend != -1)
                            {
                                devicePath = devicePath.Substring(0, strend);
                                DeviceChangeProcPtr?.Invoke(devicePath, DEVICEREMOVECOMPLETE);
                            }

                        }

                        break;

                    default:
                        break;
                }
            }

            return System.IntPtr.Zero;
        }


    }
}
