/*
 * Declares P/Invoke bindings to a native library loaded from the relative path Lib/EsSdk2862.dll.
 * ES_InitializeEngine returns an engine pointer, which is passed to ES_OpenDevice and
 * ES_StartFwUpdate and finally to ES_UninitializeEngine. ES_OpenDevice returns a device pointer,
 * which feeds ES_SetNotifyCallback, ES_SetCustom, ES_GetCustom and ES_CloseDevice.
 * ES_GetSdkVersion and ES_GetFirmwareVersion take neither pointer; the latter picks the device by
 * VID and PID.
 */
using System;
using System.Runtime.InteropServices;

namespace CyberCafeMonitorClient.CODE_EsSdk2862
{
    internal class EsSDK_API_Major
    {
        private const String DLL_PATH = "Lib"+ @"/EsSdk2862.dll";

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ES_GetSdkVersion();

        //初始化引擎
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ES_InitializeEngine();

        //反初始化引擎
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern void ES_UninitializeEngine(IntPtr pEsEngine);
        /// <summary>
        /// This attribute belongs to ES_OpenDevice below. Its optional parameters default the
        /// command and vendor usage pages, usage IDs and report IDs, and open the device
        /// synchronously.
        /// </summary>
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]

        //打开USB设备
        public static extern IntPtr ES_OpenDevice(IntPtr pEsEngine, UInt16 nVid, UInt16 nPid,
            UInt16 cmd_usage_page = 0xFF02, UInt16 cmd_usage_id = 0x0001, Byte cmd_report_id = 0,
            UInt16 vendor_usage_page = 0xFF01, UInt16 vendor_usage_id = 0x0001, Byte vendor_report_id = 0x06, Boolean bAsynchronous = false);

        //关闭USB设备
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern void ES_CloseDevice(IntPtr pEsDevice);

        //设值回调函数
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern void ES_SetNotifyCallback(IntPtr pEsDevice, [MarshalAs(UnmanagedType.FunctionPtr)] CbDataRecv cbDataRecv, IntPtr pUserDefine);

        //回调函数
        public delegate void CbDataRecv(IntPtr pEsDevice, Int32 nLen, [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] Byte[] pData, IntPtr pUserDefine);

        //发送8个Byte的命令SetREPORT  SetFEATURE 任意数据长度
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean ES_SetCustom(IntPtr pEsDevice, UInt32 nCmdLength, Byte[] pCmd, UInt32 nDataLength, Byte[] pData);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]

        //上位机读取数据 GetREPORT GetFEATURE 获取输入数据
        public static extern Boolean ES_GetCustom(IntPtr pEsDevice, UInt32 nCmdLength, Byte[] pCmd, UInt32 nDataLength, Byte[] pData);


        /// <summary>
        /// Marshals as exactly five inline UTF-16 chars, which ES_GetFirmwareVersion fills through
        /// its out parameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct InCharArray
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public Char[] values;
        }

        //获取固件版本
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        internal static extern Boolean ES_GetFirmwareVersion(UInt16 nVid, UInt16 nPid, out UInt16 u16FwVer, out UInt16 u16FwChecksum, out InCharArray pSetting4kVer);

        /// <summary>
        /// A delegate passed to native code must stay referenced from managed code for as long as
        /// the library may call it, or the garbage collector can reclaim it.
        /// </summary>
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        internal static extern void ES_StartFwUpdate(IntPtr pEsEngine, String wszDatFilePath, CbFwUpdate cbFwUpdate, IntPtr pUserDefine);

        public delegate void CbFwUpdate(Boolean bFinished, Int32 nProgress, Int32 nErrorCode, IntPtr pUserDefine);
    }
}
