/*
 * Wraps the Windows HID and SetupAPI calls that find HID devices, open handles to them, and read
 * their identity, strings and report sizes. EnumHidDevicePath walks the present HID interfaces by
 * index through GetDevicePath, opens each path, and keeps those whose attributes and capabilities
 * pass the filter. Most other public helpers take a device path and open a handle through
 * OpenDeviceIO. They make one query or feature transfer and close the handle again, so no handle
 * outlives a call. GetInputReportLength(IntPtr) and GetFeatureReportLength(IntPtr) take a handle
 * the caller already owns and leave it open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Hid.Api
{
    public class IO
    {
        /// <summary>
        /// Bit values passed unchanged as the share mode of CreateFile; Exclusive is zero, so
        /// combining it with the others adds nothing.
        /// </summary>
        [Flags]
        public enum ShareMode
        {
            Exclusive = 0x00000000,
            ShareRead = 0x00000001,
            ShareWrite = 0x00000002
        }

        /// <summary>
        /// Chooses whether OpenDeviceIO adds FILE_FLAG_OVERLAPPED to the open flags; NonOverlapped
        /// opens with no flags at all.
        /// </summary>
        public enum DeviceMode
        {
            NonOverlapped = 0x00000000,
            Overlapped = 0x00000001
        }
        /// <summary>
        /// Identity of one device, filled by Get_HidDescriptorIDs: the first three values come from
        /// the HID attributes, and UsagePage and Usage from the top-level capabilities.
        /// </summary>
        public struct DescriptorIDs
        {
            public ushort VendorID { get; set; }
            public ushort ProductID { get; set; }
            public ushort ReleaseNum { get; set; }

            public ushort UsagePage { get; set; }
            public ushort Usage { get; set; }
        }
        /// <summary>
        /// Allowed values per field for EnumHidDevicePath: a null array puts no limit on that
        /// field, while a non-null array, even an empty one, must contain the device's value.
        /// </summary>
        public struct EnumFilter
        {
            public ushort[] VendorID { get; set; }
            public ushort[] ProductID { get; set; }
            public ushort[] ReleaseNum { get; set; }
            public ushort[] UsagePage { get; set; }
            public ushort[] Usage { get; set; }
        }
        /// <summary>
        /// open a device with overlapped ,ShareRead and ShareWrite mode
        /// </summary>
        public static IntPtr OpenDeviceIO(string devicePath, uint deviceAccess)
        {
            // The two-argument overload always opens overlapped and lets other handles read and
            // write the device at the same time.
            return OpenDeviceIO(devicePath, DeviceMode.Overlapped, deviceAccess,ShareMode.ShareRead | ShareMode.ShareWrite);
        }
        public static IntPtr OpenDeviceIO(string devicePath, DeviceMode deviceMode ,uint deviceAccess,ShareMode shareMode)
        {
      
            var security = new NativeMethods.SECURITY_ATTRIBUTES();
            int flags = 0;
            // The unchecked cast keeps the flag's bit pattern when the constant does not fit a
            // signed int.
            if (deviceMode == DeviceMode.Overlapped) flags = unchecked((int)(NativeConstants.FILE_FLAG_OVERLAPPED));
            security.lpSecurityDescriptor = IntPtr.Zero;
            // The handle is marked inheritable, and nLength must hold the marshalled struct size
            // for CreateFile to accept the attributes.
            security.bInheritHandle = true;
            security.nLength = Marshal.SizeOf(security);


            // OPEN_EXISTING makes the call fail instead of creating anything when the path is
            // gone; callers detect failure by comparing against INVALID_HANDLE_VALUE.
            return NativeMethods.CreateFile(devicePath, deviceAccess, (int)shareMode, ref security, NativeConstants.OPEN_EXISTING, flags, NativeConstants.NULL);
        }
        public static void CloseDeviceIO(IntPtr handle)
        {
            // CancelIoEx is called only when the OS major version is above 5. Passing a null
            // OVERLAPPED pointer cancels all pending I/O on the handle before it is closed.
            if (Environment.OSVersion.Version.Major > 5)
                NativeMethods.CancelIoEx(handle, IntPtr.Zero);
            NativeMethods.CloseHandle(handle);
        }
        public static string GetManufacturerString(string devicePath)
        {
            // An access value of 0 asks for no read or write rights, which is enough for the HidD
            // string queries and avoids failing on devices already held for reading.
            IntPtr ptr = OpenDeviceIO(devicePath, 0);
            if (ptr.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
                return "";

            // The buffer capacity of 256 is passed as the length limit, so a longer string is cut
            // off. A failed query returns whatever the empty builder holds.
            StringBuilder sb = new StringBuilder(256);
            NativeMethods.HidD_GetManufacturerString(ptr, sb, sb.Capacity);
            CloseDeviceIO(ptr);
            return sb.ToString();
        }
        public static string GetProductString(string devicePath)
        {
            IntPtr ptr = OpenDeviceIO(devicePath, 0);
            if (ptr.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
                return "";

            StringBuilder sb = new StringBuilder(256);
            NativeMethods.HidD_GetProductString(ptr, sb, sb.Capacity);
            CloseDeviceIO(ptr);
            return sb.ToString();
        }
        public static string GetSerialNumberString(string devicePath)
        {
            IntPtr ptr = OpenDeviceIO(devicePath, 0);
            if (ptr.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
                return "";

            StringBuilder sb = new StringBuilder(256);
            NativeMethods.HidD_GetSerialNumberString(ptr, sb, sb.Capacity);
            CloseDeviceIO(ptr);
            return sb.ToString();

        }
        public static string GetIndexedString(string devicePath,uint uiIndex)
        {
            IntPtr ptr = OpenDeviceIO(devicePath, 0);
            if (ptr.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
                return "";

            StringBuilder sb = new StringBuilder(256);
            NativeMethods.HidD_GetIndexedString(ptr,uiIndex,sb, sb.Capacity);
            CloseDeviceIO(ptr);
            return sb.ToString();
        }
        /// <summary>
        /// Returns the interface path of the device at deviceIndex in the info set. It returns an
        /// empty string once SetupDiEnumDeviceInfo runs past the last device or no HID interface is
        /// found, and that empty string is what ends the loop in EnumHidDevicePath.
        /// </summary>
        private static string GetDevicePath(IntPtr deviceInfoSet, int deviceIndex)
        {
            Guid InterfaceClassGuid;
            // The HID interface class GUID selects which interfaces SetupDiEnumDeviceInterfaces
            // reports for this device.
            NativeMethods.HidD_GetHidGuid(out InterfaceClassGuid);

            NativeMethods.SP_DEVINFO_DATA devinfodata = CreateDeviceInfoData();
            
            if (!NativeMethods.SetupDiEnumDeviceInfo(deviceInfoSet, deviceIndex, ref devinfodata))
            {
                return "";
            }

            NativeMethods.SP_DEVICE_INTERFACE_DATA devInterfaceData = new NativeMethods.SP_DEVICE_INTERFACE_DATA();
            devInterfaceData.cbSize = Marshal.SizeOf(devInterfaceData);
            // Only the first HID interface of each device element (member index 0) is looked at.
            int memberIndex = 0;
            if (!NativeMethods.SetupDiEnumDeviceInterfaces(deviceInfoSet, ref devinfodata, ref InterfaceClassGuid, memberIndex, ref devInterfaceData))
                return "";

            // This is to get the direct path to the hid device(Driver service)


            int bufSize = 0;
            NativeMethods.SP_DEVICE_INTERFACE_DETAIL_DATA spDevInterfaceDetailData = new NativeMethods.SP_DEVICE_INTERFACE_DETAIL_DATA();
            // cbSize must be the fixed part of the native detail struct, not the marshalled size:
            // 4 + 2 = 6 on 32-bit when the default char size is 2, and 8 on 64-bit because of
            // alignment.
            spDevInterfaceDetailData.Size = (IntPtr.Size == 4) ? (4 + Marshal.SystemDefaultCharSize) : 8;


            //getting the required size for the allocatd memory

            NativeMethods.SetupDiGetDeviceInterfaceDetailBuffer(deviceInfoSet,ref devInterfaceData,IntPtr.Zero,0,ref bufSize,IntPtr.Zero);
           
            // This is to get information about the hid device
            if (!NativeMethods.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref devInterfaceData, ref spDevInterfaceDetailData, bufSize, ref bufSize, IntPtr.Zero))
            {
                return null;
            }

            return spDevInterfaceDetailData.DevicePath;
            

        }
        /// <summary>
        /// Returns the paths of present HID devices that pass every non-null filter array, in
        /// enumeration order; an invalid info set gives an empty list. The filter is taken by ref
        /// but only read.
        /// </summary>
        public static List<string> EnumHidDevicePath(ref EnumFilter filterIDs)
        {
            Guid InterfaceClassGuid;
            NativeMethods.HidD_GetHidGuid(out InterfaceClassGuid);
            List<string> devicepath = new List<string>();
            IntPtr deviceInfoSet = NativeMethods.SetupDiGetClassDevs(ref InterfaceClassGuid, null, 0,
                                    NativeConstants.DIGCF_PRESENT | NativeConstants.DIGCF_DEVICEINTERFACE);
            if (deviceInfoSet.ToInt64() == NativeConstants.INVALID_HANDLE_VALUE)
            {
                return devicepath;
            }
            int deviceIndex = 0;
            while (true)
            {

                string devPath = GetDevicePath(deviceInfoSet, deviceIndex);

                if (devPath == "")
                    break;
                // The index is advanced before any skip below, so a device that cannot be opened
                // or queried is passed over instead of retried forever.
                deviceIndex++;

                // Opens for read and write; devices that refuse this access are left out of the
                // result even if they would match the filter.
                IntPtr hidHandle = OpenDeviceIO(devPath, NativeConstants.GENERIC_READ | NativeConstants.GENERIC_WRITE);

                if (hidHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
                    continue;

                NativeMethods.HIDD_ATTRIBUTES hidDevAttrib = new NativeMethods.HIDD_ATTRIBUTES();
                hidDevAttrib.Size = Marshal.SizeOf(hidDevAttrib);

                if(!NativeMethods.HidD_GetAttributes(hidHandle,ref hidDevAttrib))
                {
                    CloseDeviceIO(hidHandle);
                    continue;
                }
                IntPtr pData = new IntPtr();
                if (!NativeMethods.HidD_GetPreparsedData(hidHandle, ref pData))
                {
                    CloseDeviceIO(hidHandle);
                    continue;
                }

                NativeMethods.HIDP_CAPS capabilities = new NativeMethods.HIDP_CAPS();
                NativeMethods.HidP_GetCaps(pData,ref capabilities);

                // Every field must pass. For example, a VendorID array {0x1234} with all other
                // arrays null keeps every device whose vendor is 0x1234, whatever its product,
                // release, usage page and usage.
                if ((filterIDs.VendorID == null || Array.IndexOf(filterIDs.VendorID, hidDevAttrib.VendorID) != -1)
                    && (filterIDs.ProductID == null || Array.IndexOf(filterIDs.ProductID, hidDevAttrib.ProductID) != -1)
                    && (filterIDs.ReleaseNum == null || Array.IndexOf(filterIDs.ReleaseNum, hidDevAttrib.VersionNumber) != -1)
                    && (filterIDs.UsagePage == null || Array.IndexOf(filterIDs.UsagePage, capabilities.UsagePage) != -1)
                    && (filterIDs.Usage == null || Array.IndexOf(filterIDs.Usage, capabilities.Usage) != -1))
                    devicepath.Add(devPath);

                // The preparsed data and the handle are released for every device that got this
                // far, whether or not it matched.
                NativeMethods.HidD_FreePreparsedData(pData);
                CloseDeviceIO(hidHandle);


            }
            NativeMethods.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            return devicepath;
        }

        /// <summary>
        /// Fills descriptorIDs only after the attributes and preparsed data have both been read, so
        /// on a false result the caller's struct is left unchanged.
        /// </summary>
        public static bool Get_HidDescriptorIDs(string devicePath,ref DescriptorIDs descriptorIDs)
        {

            IntPtr deviceHandle = OpenDeviceIO(devicePath, 0);
            if (deviceHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
            {
                return false;
            }
            NativeMethods.HIDD_ATTRIBUTES hidDevAttrib = new NativeMethods.HIDD_ATTRIBUTES();
            hidDevAttrib.Size = Marshal.SizeOf(hidDevAttrib);

            if (!NativeMethods.HidD_GetAttributes(deviceHandle, ref hidDevAttrib))
            {
                CloseDeviceIO(deviceHandle);
                return false;
            }
            IntPtr pData = new IntPtr();
            if (!NativeMethods.HidD_GetPreparsedData(deviceHandle, ref pData))
            {
                CloseDeviceIO(deviceHandle);
                return false;
            }

            NativeMethods.HIDP_CAPS capabilities = new NativeMethods.HIDP_CAPS();
            NativeMethods.HidP_GetCaps(pData, ref capabilities);

            descriptorIDs.VendorID = hidDevAttrib.VendorID;
            descriptorIDs.ProductID = hidDevAttrib.ProductID;
            // The version field holds the device release number.
            descriptorIDs.ReleaseNum = hidDevAttrib.VersionNumber;
            descriptorIDs.UsagePage = capabilities.UsagePage;
            descriptorIDs.Usage = capabilities.Usage;
            NativeMethods.HidD_FreePreparsedData(pData);
            CloseDeviceIO(deviceHandle);

            return true;
        }



        /// <summary>
        /// Sends ReportBuffer as a feature report. The length passed is the device's feature report
        /// size, not the array length, so the buffer must hold at least that many bytes. As
        /// HidD_SetFeature expects, byte 0 is the report ID.
        /// </summary>
        public static bool SetFeature(string devicePath, byte[]ReportBuffer)
        {
            IntPtr deviceHandle = OpenDeviceIO(devicePath,NativeConstants.GENERIC_READ|NativeConstants.GENERIC_WRITE);
            if (deviceHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
                return false;

            // A zero length means the caps lookup failed or the device has no feature report.
            ushort length = GetFeatureReportLength(deviceHandle);
            if (length == 0)
            {
                NativeMethods.CloseHandle(deviceHandle);
                return false;
            }
            
            bool ret = NativeMethods.HidD_SetFeature(deviceHandle, ReportBuffer, length);
            if (!ret)
                Marshal.GetLastWin32Error();


            NativeMethods.CloseHandle(deviceHandle);
            return ret;
        }

        /// <summary>
        /// Reads a feature report into ReportBuffer in place, using the device's feature report
        /// size as the length. Whatever the buffer held before, including a report ID in byte 0,
        /// becomes the request.
        /// </summary>
        public static bool GetFeature(string devicePath, byte[] ReportBuffer)
        {
            IntPtr deviceHandle = OpenDeviceIO(devicePath, NativeConstants.GENERIC_READ | NativeConstants.GENERIC_WRITE);
            if (deviceHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
                return false;
           
            ushort length = GetFeatureReportLength(deviceHandle);
            if (length == 0)
            {
                NativeMethods.CloseHandle(deviceHandle);
                return false;
            }
            bool ret = NativeMethods.HidD_GetFeature(deviceHandle, ReportBuffer,length);
            if (!ret)
                Marshal.GetLastWin32Error();

            NativeMethods.CloseHandle(deviceHandle);
            return ret;
        }

        /// <summary>
        /// Returns the input report size from the top-level capabilities, or 0 when the preparsed
        /// data or caps lookup fails. The handle stays open and belongs to the caller.
        /// </summary>
        public static ushort GetInputReportLength(IntPtr hidHandle)
        {
            IntPtr pData = new IntPtr();
            if (!NativeMethods.HidD_GetPreparsedData(hidHandle, ref pData))
            {
                return 0;
            }

            NativeMethods.HIDP_CAPS capabilities = new NativeMethods.HIDP_CAPS();
            if (NativeMethods.HidP_GetCaps(pData, ref capabilities) != NativeConstants.HIDP_STATUS_SUCCESS)
            {
                NativeMethods.HidD_FreePreparsedData(pData);
                return 0;
            }

            // The preparsed data is freed on both the success and the caps-failure path, because
            // it is allocated per call.
            NativeMethods.HidD_FreePreparsedData(pData);

            return capabilities.InputReportByteLength;
        }

        /// <summary>
        /// Opens its own read/write handle, so it returns 0 both when the device cannot be opened
        /// and when the lookup fails.
        /// </summary>
        public static ushort GetInputReportLength(string devicePath)
        {
            IntPtr deviceHandle = OpenDeviceIO(devicePath, NativeConstants.GENERIC_READ | NativeConstants.GENERIC_WRITE);
            if (deviceHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
                return 0;

            ushort length = GetInputReportLength(deviceHandle);

            NativeMethods.CloseHandle(deviceHandle);
            return length;
        }

        /// <summary>
        /// Returns 0 on failure; the caller still owns the handle and closes it.
        /// </summary>
        public static ushort GetFeatureReportLength(IntPtr hidHandle)
        {
            IntPtr pData = new IntPtr();
            if (!NativeMethods.HidD_GetPreparsedData(hidHandle, ref pData))
            {
                return 0;
            }

            NativeMethods.HIDP_CAPS capabilities = new NativeMethods.HIDP_CAPS();
            if (NativeMethods.HidP_GetCaps(pData, ref capabilities) != NativeConstants.HIDP_STATUS_SUCCESS)
            {
                NativeMethods.HidD_FreePreparsedData(pData);
                return 0;
            }

            NativeMethods.HidD_FreePreparsedData(pData);

            return capabilities.FeatureReportByteLength;
        }

        /// <summary>
        /// Opens and closes its own handle around the handle overload; a failure to open and a
        /// failed caps lookup both show up as 0.
        /// </summary>
        public static ushort GetFeatureReportLength(string devicePath)
        {
            IntPtr deviceHandle = OpenDeviceIO(devicePath, NativeConstants.GENERIC_READ | NativeConstants.GENERIC_WRITE);
            if (deviceHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
                return 0;

            ushort length = GetFeatureReportLength(deviceHandle);
            
            NativeMethods.CloseHandle(deviceHandle);
            return length;
        }
        /// <summary>
        /// Gives an SP_DEVINFO_DATA with cbSize set to the marshalled size, which
        /// SetupDiEnumDeviceInfo needs before it will fill the record; all other fields start
        /// zeroed.
        /// </summary>
        private static NativeMethods.SP_DEVINFO_DATA CreateDeviceInfoData() 
        {
            NativeMethods.SP_DEVINFO_DATA spDevInfoData = new NativeMethods.SP_DEVINFO_DATA();
            
            spDevInfoData.cbSize = Marshal.SizeOf(spDevInfoData);
            spDevInfoData.DevInst = 0;
            spDevInfoData.ClassGuid = Guid.Empty; // GUID_NULL
            spDevInfoData.Reserved = IntPtr.Zero;
            
            return spDevInfoData;
        }
    }
}
