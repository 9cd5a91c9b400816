/*
 * Sends vendor commands to a HID device named by its path and reads back replies. Every command
 * goes out as a feature report through IO.SetFeature. The getters open the device, start an
 * overlapped ReadFile into unmanaged memory, then send a command and wait a fixed time for the
 * read's event, copying the reply out when it arrives. CancelRead and CloseRead end those reads so
 * no late reply lands in released memory. SetPairData and SetDebounceData send a command, then
 * write a whole buffer with an overlapped WriteFile that is waited for without a timeout.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Hid.Api;

namespace CyberCafeMonitorClient.CODE_EsSdk2862
{
    /// <summary>
    /// Has no fields, so calls share no state; each method that reads or writes data opens and
    /// closes its own device handle and event.
    /// </summary>
    internal class EsSDK_API_CMD
    {
        /// <summary>
        /// Builds a 9-byte feature report: byte 0 is report ID 0 and bytes 1 to 8 are the command
        /// bytes in order, so WriteCMD(p, 7, 6, 64, 0, 0, 0, 2, 0) sends 00 07 06 40 00 00 00 02
        /// 00. It returns IO.SetFeature's success flag, which in this class only GetPairData
        /// checks.
        /// </summary>
        public static bool WriteCMD(String devicePath, Byte cmd0, Byte cmd1, Byte cmd2, Byte cmd3, Byte cmd4, Byte cmd5, Byte cmd6, Byte cmd7)
        {
            var data = new Byte[9];
            data[0] = 0x00;
            data[1] = cmd0;
            data[2] = cmd1;
            data[3] = cmd2;
            data[4] = cmd3;
            data[5] = cmd4;
            data[6] = cmd5;
            data[7] = cmd6;
            data[8] = cmd7;
            return IO.SetFeature(devicePath, data);
        }

        /// <summary>
        /// Pads data with zeros to a 65-byte report, and data[0] is sent as the report ID, so the
        /// caller supplies it. Data longer than 65 bytes makes Buffer.BlockCopy throw
        /// ArgumentException, and null data throws before anything is sent.
        /// </summary>
        public static bool WriteCMD(String devicePath, Byte[] data)
        {
            var internalData = new Byte[65];
            Buffer.BlockCopy(data, 0, internalData, 0, data.Length);
            return IO.SetFeature(devicePath, internalData);
        }

        /// <summary>
        /// Command 1 carries the rate byte unchanged; the 100 ms sleep after it spaces this command
        /// from whatever the caller sends next.
        /// </summary>
        public static void SetReportRate(String devicePath, Byte Reportrate)
        {
            WriteCMD(devicePath, 1, Reportrate, 0, 0, 0, 0, 0, 0);
            Thread.Sleep(100); 
        }

        /// <summary>
        /// Returns byte 2 of the reply to command 129. It returns 0 when the device can't be
        /// opened, when the read fails with error 1167 or 6, when no reply arrives within 100 ms,
        /// or when the reply is empty, so a rate of 0 can't be told apart from a failure.
        /// </summary>
        public static Int32 GetReportRate(String devicePath)
        {
            Int32 Reportrate = 0;
            IntPtr readHandle;
            readHandle = IO.OpenDeviceIO(devicePath, NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE);
            // Only this handle value counts as an open failure here; IntPtr.Zero is not checked,
            // unlike in GetPairData.
            if (readHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
            {
                return 0;
            }
            var security = new NativeMethods.SECURITY_ATTRIBUTES();
            security.lpSecurityDescriptor = IntPtr.Zero;
            security.bInheritHandle = true;
            security.nLength = Marshal.SizeOf(security);
            // The event is manual-reset and starts unsignalled, so it stays set once the read
            // completes and the wait below still sees it even if the reply came before the wait
            // began.
            var hEventReadOverlapped = NativeMethods.CreateEvent(ref security,
            Convert.ToInt32(false), Convert.ToInt32(true), String.Empty);
            var overlapped = new NativeOverlapped();
            overlapped.OffsetHigh = 0;
            overlapped.OffsetLow = 0;
            // Setting EventHandle makes the pending ReadFile signal this event when it completes.
            overlapped.EventHandle = hEventReadOverlapped;
            var readBuffer = new Byte[65];
            // The read targets unmanaged memory because a managed array could move while the read
            // is pending; from here on, every exit path frees this memory through CloseRead.
            var unmanagedReadBuffer = Marshal.AllocHGlobal(readBuffer.Length);
            uint totalRead = 0;
            // The read is started before the command is sent, so a read is already waiting when
            // the reply arrives. ReadFile normally returns false with a pending status; only
            // errors 1167 and 6 end the call here, and any other error falls through to the wait.
            if (!NativeMethods.ReadFile(readHandle, unmanagedReadBuffer, Convert.ToUInt32(readBuffer.Length),
                                  out totalRead, ref overlapped))
            {
                Int32 lastError = Marshal.GetLastWin32Error();
                if (lastError == 1167) 
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return 0;
                }
                if (lastError == 6) 
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return 0;
                }
            }
            // Command 129 is sent while the read is pending, and its reply, if any, completes that
            // read.
            WriteCMD(devicePath, 129, 0, 0, 0, 0, 0, 0, 0);
            // A result of 0 means the event was signalled within 100 ms; on a timeout Reportrate
            // stays 0 and CloseRead cancels the still-pending read.
            if (NativeMethods.WaitForSingleObject(overlapped.EventHandle, 100) == 0)
            {
                // bWait is false because the event is already set; totalRead then holds the reply
                // length.
                NativeMethods.GetOverlappedResult(readHandle, ref overlapped, out totalRead, false);
                if (totalRead == 0)
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return 0;
                }
                Marshal.Copy(unmanagedReadBuffer, readBuffer, 0, (Int32)totalRead);
                // Byte 0 of the read is the report ID, so this is the second data byte; a reply
                // shorter than 3 bytes leaves the array's initial 0 here.
                Reportrate = readBuffer[2];
            }
            CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
            return Reportrate;
        }

        public static void SetSoftwareReady(String devicePath)
        {
            // Sends command 128 with argument 221 and, unlike most setters here, does not sleep
            // afterwards.
            WriteCMD(devicePath, 128, 221, 0, 0, 0, 0, 0, 0);
        }

        public static void SetDPIValue(String devicePath, Int32 dpi, Int32 index)
        {
            // Splits dpi into big-endian bytes: 1600 is 0x0640, giving dpiHigh 6 and dpiLow 64. A
            // dpi above 65535 or below 0, or an index outside 0 to 255, makes Convert.ToByte throw
            // OverflowException before anything is sent.
            Byte dpiHigh = Convert.ToByte(dpi >> 8);
            Byte dpiLow = Convert.ToByte(dpi & 255);
            Byte slotIndex = Convert.ToByte(index);
            // The slot index travels in the seventh command byte, after three zero bytes.
            WriteCMD(devicePath, 7, dpiHigh, dpiLow, 0, 0, 0, slotIndex, 0);
            Thread.Sleep(100); 
        }

        public static void SetTXpower(String devicePath, Byte power)
        {
            // Command 10 passes the power byte unchecked, followed by the same 100 ms pause as
            // SetReportRate.
            WriteCMD(devicePath, 10, power, 0, 0, 0, 0, 0, 0);
            Thread.Sleep(100); 
        }

        /// <summary>
        /// Returns bytes 1 to 6 of the reply to command 141 as 12 uppercase hex digits, so 12 AB 00
        /// FF 01 02 becomes "12AB00FF0102". Every failure path and the 1000 ms timeout return "".
        /// Setup and cleanup follow GetReportRate step for step.
        /// </summary>
        public static String GetRollingCode(String devicePath)
        {
            String serial = "";
            IntPtr readHandle;
            readHandle = IO.OpenDeviceIO(devicePath, NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE);
            if (readHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
            {
                return "";
            }
            var security = new NativeMethods.SECURITY_ATTRIBUTES();
            security.lpSecurityDescriptor = IntPtr.Zero;
            security.bInheritHandle = true;
            security.nLength = Marshal.SizeOf(security);
            var hEventReadOverlapped = NativeMethods.CreateEvent(ref security,
            Convert.ToInt32(false), Convert.ToInt32(true), String.Empty);
            var overlapped = new NativeOverlapped();
            overlapped.OffsetHigh = 0;
            overlapped.OffsetLow = 0;
            overlapped.EventHandle = hEventReadOverlapped;
            var readBuffer = new Byte[65];
            var unmanagedReadBuffer = Marshal.AllocHGlobal(readBuffer.Length);
            uint totalRead = 0;
            if (!NativeMethods.ReadFile(readHandle, unmanagedReadBuffer, Convert.ToUInt32(readBuffer.Length),
                                  out totalRead, ref overlapped))
            {
                Int32 lastError = Marshal.GetLastWin32Error();
                if (lastError == 1167) 
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return "";
                }
                if (lastError == 6) 
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return "";
                }
            }
            WriteCMD(devicePath, 141, 0, 0, 0, 0, 0, 0, 0);
            // Waits up to 1000 ms for the reply to command 141; without one the call gives "".
            if (NativeMethods.WaitForSingleObject(overlapped.EventHandle, 1000) == 0)
            {
                NativeMethods.GetOverlappedResult(readHandle, ref overlapped, out totalRead, false);
                if (totalRead == 0)
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return "";
                }
                Marshal.Copy(unmanagedReadBuffer, readBuffer, 0, (Int32)totalRead);
                // Byte 0, the report ID, is skipped. Bytes past totalRead keep their initial 0, so
                // a short reply still yields 12 digits padded with "00" pairs.
                serial = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
                                                readBuffer[1],
                                                readBuffer[2],
                                                readBuffer[3],
                                                readBuffer[4],
                                                readBuffer[5],
                                                readBuffer[6]);
            }
            CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
            return serial;
        }

        /// <summary>
        /// Fills buffer with the raw reply to command 128, with the report ID at index 0. buffer is
        /// always a fresh 65-byte array, so after any failure or timeout the caller receives all
        /// zeros and no error sign.
        /// </summary>
        public static void GetLasMouseSpec(String devicePath, out Byte[] buffer)
        {
            buffer = new Byte[65];
            // The unmanaged buffer is allocated before the device is opened, so the open-failure
            // path frees it directly instead of going through CloseRead, which would also close
            // handles.
            var unmanagedReadBuffer = Marshal.AllocHGlobal(buffer.Length);
            IntPtr readHandle;
            readHandle = IO.OpenDeviceIO(devicePath, NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE);
            if (readHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
            {
                Marshal.FreeHGlobal(unmanagedReadBuffer);
                return;
            }
            var security = new NativeMethods.SECURITY_ATTRIBUTES();
            security.lpSecurityDescriptor = IntPtr.Zero;
            security.bInheritHandle = true;
            security.nLength = Marshal.SizeOf(security);
            var hEventReadOverlapped = NativeMethods.CreateEvent(ref security,
            Convert.ToInt32(false), Convert.ToInt32(true), String.Empty);
            var overlapped = new NativeOverlapped();
            overlapped.OffsetHigh = 0;
            overlapped.OffsetLow = 0;
            overlapped.EventHandle = hEventReadOverlapped;
            uint totalRead = 0;
            if (!NativeMethods.ReadFile(readHandle, unmanagedReadBuffer, Convert.ToUInt32(buffer.Length),
                                  out totalRead, ref overlapped))
            {
                Int32 lastError = Marshal.GetLastWin32Error();
                if (lastError == 1167) 
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return;
                }
                if (lastError == 6) 
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return;
                }
            }
            WriteCMD(devicePath, 128, 0, 0, 0, 0, 0, 0, 0);
            // Waits up to 1000 ms, as in GetRollingCode.
            if (NativeMethods.WaitForSingleObject(overlapped.EventHandle, 1000) == 0)
            {
                NativeMethods.GetOverlappedResult(readHandle, ref overlapped, out totalRead, false);
                if (totalRead == 0)
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return ;
                }
                // Only totalRead bytes are copied; the rest of buffer stays 0.
                Marshal.Copy(unmanagedReadBuffer, buffer, 0, (Int32)totalRead);
            }
            CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
        }

        /// <summary>
        /// Uses the same read-then-command pattern for command 142 with argument 1, but all cleanup
        /// sits in one finally block. Early returns and the thrown exceptions therefore all cancel
        /// any pending read and release the buffer, handle and event. buffer ends up holding the
        /// raw reply or zeros.
        /// </summary>
        public static void GetPairData(string devicePath, out byte[] buffer)
        {
            buffer = new byte[65];
            IntPtr unmanagedReadBuffer = IntPtr.Zero;
            IntPtr readHandle = IntPtr.Zero;
            IntPtr hEventReadOverlapped = IntPtr.Zero;
            var overlapped = new NativeOverlapped();

            // Allocate unmanaged memory for the buffer
            unmanagedReadBuffer = Marshal.AllocHGlobal(buffer.Length);

            try
            {
                // Open the device
                readHandle = IO.OpenDeviceIO(devicePath, NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE);
                // IntPtr.Zero also counts as an open failure here. Returning goes through finally,
                // which frees the buffer and skips closing the handle.
                if (readHandle == IntPtr.Zero || readHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
                {
                    return;
                }

                // Create security attributes and event
                var security = new NativeMethods.SECURITY_ATTRIBUTES
                {
                    lpSecurityDescriptor = IntPtr.Zero,
                    bInheritHandle = true,
                    nLength = Marshal.SizeOf(typeof(NativeMethods.SECURITY_ATTRIBUTES))
                };

                hEventReadOverlapped = NativeMethods.CreateEvent(ref security,
                                                                  Convert.ToInt32(false), // Initially not signaled
                                                                  Convert.ToInt32(true), // Manual reset
                                                                  String.Empty);

                // A failed event creation throws here instead of continuing; finally still frees
                // the buffer and closes the device handle.
                if (hEventReadOverlapped == IntPtr.Zero)
                {
                    throw new InvalidOperationException("Failed to create event.");
                }

                // Set up OVERLAPPED structure
                overlapped = new NativeOverlapped
                {
                    OffsetHigh = 0,
                    OffsetLow = 0,
                    EventHandle = hEventReadOverlapped
                };

                uint totalRead = 0;

                // Perform the asynchronous read
                if (!NativeMethods.ReadFile(readHandle, unmanagedReadBuffer, (uint)buffer.Length, out totalRead, ref overlapped))
                {
                    // Any error other than 997 returns at once, a wider exit than the 1167 and 6
                    // checks in the other getters. A read that completes immediately returns true
                    // and skips this block.
                    Int32 lastError = Marshal.GetLastWin32Error();
                    if (lastError != 997) // Ignore "IO Pending" errors
                    {
                        return;
                    }
                }

                // Send the write command after the read initiated
                if (!WriteCMD(devicePath,
                              142,
                              1,
                              0,
                              0,
                              0,
                              0,
                              0,
                              0))
                {
                    // The pending read is left to the finally block, which cancels it.
                    throw new InvalidOperationException("WriteCMD failed.");
                }

                // Wait up to 1000 ms for the read to complete
                if (NativeMethods.WaitForSingleObject(overlapped.EventHandle, 1000) == 0)
                {
                    // bWait is false because the event has already been signalled.
                    NativeMethods.GetOverlappedResult(readHandle, ref overlapped, out totalRead, false);
                    if (totalRead == 0)
                    {
                        return;
                    }

                    // Ensure buffer is large enough for totalRead
                    if (totalRead > (uint)buffer.Length)
                    {
                        throw new InvalidOperationException("Read data exceeds buffer size.");
                    }

                    // Copy the read data from unmanaged memory to the buffer
                    Marshal.Copy(unmanagedReadBuffer, buffer, 0, (Int32)totalRead);
                }
            }
            finally
            {
                // Clean up unmanaged memory and handles to ensure no memory leaks; a read still
                // pending is cancelled first, so that it can't write into the freed buffer.
                if (readHandle != IntPtr.Zero && readHandle.ToInt32() != NativeConstants.INVALID_HANDLE_VALUE)
                    CancelRead(readHandle, ref overlapped);

                if (unmanagedReadBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(unmanagedReadBuffer);

                if (readHandle != IntPtr.Zero && readHandle.ToInt32() != NativeConstants.INVALID_HANDLE_VALUE)
                    NativeMethods.CloseHandle(readHandle);

                // The event is closed last, after CancelRead has waited on the overlapped read
                // that signals it.
                if (hEventReadOverlapped != IntPtr.Zero)
                    NativeMethods.CloseHandle(hEventReadOverlapped);
            }
        }

        /// <summary>
        /// Sends command 14, then writes data as one overlapped WriteFile and returns true only
        /// when every byte was written. The command is sent before the argument checks run, so it
        /// goes out even when a check then throws ArgumentException for an empty path or empty
        /// data.
        /// </summary>
        public static Boolean SetPairData(String devicePath, Byte[] data)
        {
            WriteCMD(devicePath, 14, 0, 0, 0, 0, 0, 0, 0);
            if (String.IsNullOrEmpty(devicePath))
            {
                throw new ArgumentException("Device path cannot be null or empty.", nameof(devicePath));
            }
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("Data buffer cannot be null or empty.", nameof(data));
            }
            // Opens the device for writing only. Every failure after this point is printed to the
            // console and returns false instead of throwing.
            IntPtr writeHandle = IO.OpenDeviceIO(devicePath, NativeMethods.GENERIC_WRITE);
            if (writeHandle == IntPtr.Zero || writeHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
            {
                System.Console.WriteLine("Failed to open device. Error: {0}", Marshal.GetLastWin32Error());
                return false;
            }
            IntPtr hEventWriteOverlapped = IntPtr.Zero;
            GCHandle pinnedData = new GCHandle();
            try
            {
                var security = new NativeMethods.SECURITY_ATTRIBUTES();
                security.lpSecurityDescriptor = IntPtr.Zero;
                security.bInheritHandle = true;
                security.nLength = Marshal.SizeOf(security);
                hEventWriteOverlapped = NativeMethods.CreateEvent(
                    ref security,
                    Convert.ToInt32(false),
                    Convert.ToInt32(true),
                    String.Empty);
                if (hEventWriteOverlapped == IntPtr.Zero)
                {
                    System.Console.WriteLine("Failed to create event. Error: {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                var overlapped = new NativeOverlapped
                {
                    OffsetLow = 0,
                    OffsetHigh = 0,
                    EventHandle = hEventWriteOverlapped
                };
                uint totalWritten;
                // data stays pinned until the finally block, since the device may read it after
                // WriteFile returns, while the write is pending.
                pinnedData = GCHandle.Alloc(data, GCHandleType.Pinned);
                // WriteFile is given the pinned array. Error 997 means the write is pending and is
                // waited for below; any other error ends the call.
                if (!NativeMethods.WriteFile(
                    writeHandle,
                    data,
                    (uint)data.Length,
                    out totalWritten,
                    ref overlapped))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    if (lastError != 997)
                    {
                        System.Console.WriteLine("WriteFile failed with error: {0}", lastError);
                        return false;
                    }
                }
                // -1 waits with no timeout, so this thread blocks until the write completes. Any
                // result other than 0 (signalled) returns false.
                uint waitResult = NativeMethods.WaitForSingleObject(overlapped.EventHandle, -1);
                if (waitResult != 0)
                {
                    System.Console.WriteLine("WaitForSingleObject failed.");
                    return false;
                }
                // The event is already set, so waiting here returns at once. Success needs
                // totalWritten to equal data.Length, for example 65 of 65.
                NativeMethods.GetOverlappedResult(writeHandle, ref overlapped, out totalWritten, true);
                if (totalWritten != data.Length)
                {
                    System.Console.WriteLine("Mismatch in the number of bytes written.");
                    return false;
                }
                return true;
            }
            finally
            {
                // Runs on every return after a successful open, including the early false returns:
                // it closes the event and the handle, then unpins data.
                if (hEventWriteOverlapped != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(hEventWriteOverlapped);
                }
                if (writeHandle != IntPtr.Zero && writeHandle.ToInt32() != NativeConstants.INVALID_HANDLE_VALUE)
                {
                    NativeMethods.CloseHandle(writeHandle);
                }
                if (pinnedData.IsAllocated)
                {
                    pinnedData.Free();
                }
            }
        }

        /// <summary>
        /// Returns whether byte 2 of the reply to command 139 is nonzero, or null when no reply
        /// arrives within 258 ms. An open failure, error 1167 or 6, or an empty reply also returns
        /// false, so false alone does not show the device answered.
        /// </summary>
        public static Boolean? GetAutoPairEnable(String devicePath)
        {
            Boolean? state = false;
            IntPtr readHandle;
            readHandle = IO.OpenDeviceIO(devicePath, NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE);
            if (readHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
            {
                return false;
            }
            var security = new NativeMethods.SECURITY_ATTRIBUTES();
            security.lpSecurityDescriptor = IntPtr.Zero;
            security.bInheritHandle = true;
            security.nLength = Marshal.SizeOf(security);
            var hEventReadOverlapped = NativeMethods.CreateEvent(ref security,
            Convert.ToInt32(false), Convert.ToInt32(true), String.Empty);
            var overlapped = new NativeOverlapped();
            overlapped.OffsetHigh = 0;
            overlapped.OffsetLow = 0;
            overlapped.EventHandle = hEventReadOverlapped;
            var readBuffer = new Byte[65];
            var unmanagedReadBuffer = Marshal.AllocHGlobal(readBuffer.Length);
            uint totalRead = 0;
            if (!NativeMethods.ReadFile(readHandle, unmanagedReadBuffer, Convert.ToUInt32(readBuffer.Length),
                                  out totalRead, ref overlapped))
            {
                Int32 lastError = Marshal.GetLastWin32Error();
                if (lastError == 1167) 
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return false;
                }
                if (lastError == 6) 
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return false;
                }
            }
            WriteCMD(devicePath, 139, 0, 0, 0, 0, 0, 0, 0);
            if (NativeMethods.WaitForSingleObject(overlapped.EventHandle, 258) == 0)
            {
                NativeMethods.GetOverlappedResult(readHandle, ref overlapped, out totalRead, false);
                if (totalRead == 0)
                {
                    CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
                    return false;
                }
                Marshal.Copy(unmanagedReadBuffer, readBuffer, 0, (Int32)totalRead);
                // Any nonzero byte counts as enabled, so 1 and 255 both give true.
                state = readBuffer[2] != 0;
            }
            else
            {
                state = null;
            }
            CloseRead(readHandle, ref overlapped, unmanagedReadBuffer);
            return state;
        }

        public static void SetAutoPairEnable(String devicePath, Byte enable)
        {
            // Command 11 carries the enable byte as given, with no pause afterwards.
            WriteCMD(devicePath, 11, enable, 0, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Follows the same write flow as SetPairData, first sending command 2 with a 1 in its
        /// fourth byte. Unlike SetPairData, an empty path or empty data returns false instead of
        /// throwing, again after the command has already been sent.
        /// </summary>
        public static Boolean SetDebounceData(String devicePath, Byte[] data)
        {
            WriteCMD(devicePath, 2, 0, 0, 1, 0, 0, 0, 0);
            if (String.IsNullOrEmpty(devicePath))
            {
                return false;
            }
            if (data == null || data.Length == 0)
            {
                return false;
            }
            IntPtr writeHandle = IO.OpenDeviceIO(devicePath, NativeMethods.GENERIC_WRITE);
            if (writeHandle == IntPtr.Zero || writeHandle.ToInt32() == NativeConstants.INVALID_HANDLE_VALUE)
            {
                System.Console.WriteLine("Failed to open device. Error: {0}", Marshal.GetLastWin32Error());
                return false;
            }
            IntPtr hEventWriteOverlapped = IntPtr.Zero;
            GCHandle pinnedData = new GCHandle();
            try
            {
                var security = new NativeMethods.SECURITY_ATTRIBUTES();
                security.lpSecurityDescriptor = IntPtr.Zero;
                security.bInheritHandle = true;
                security.nLength = Marshal.SizeOf(security);
                hEventWriteOverlapped = NativeMethods.CreateEvent(
                    ref security,
                    Convert.ToInt32(false),
                    Convert.ToInt32(true),
                    String.Empty);
                if (hEventWriteOverlapped == IntPtr.Zero)
                {
                    System.Console.WriteLine("Failed to create event. Error: {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                var overlapped = new NativeOverlapped
                {
                    OffsetLow = 0,
                    OffsetHigh = 0,
                    EventHandle = hEventWriteOverlapped
                };
                uint totalWritten;
                // data stays pinned until the finally block, since the device may read it after
                // WriteFile returns, while the write is pending.
                pinnedData = GCHandle.Alloc(data, GCHandleType.Pinned);
                if (!NativeMethods.WriteFile(
                    writeHandle,
                    data,
                    (uint)data.Length,
                    out totalWritten,
                    ref overlapped))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    if (lastError != 997)
                    {
                        System.Console.WriteLine("WriteFile failed with error: {0}", lastError);
                        return false;
                    }
                }
                uint waitResult = NativeMethods.WaitForSingleObject(overlapped.EventHandle, -1);
                if (waitResult != 0)
                {
                    System.Console.WriteLine("WaitForSingleObject failed.");
                    return false;
                }
                NativeMethods.GetOverlappedResult(writeHandle, ref overlapped, out totalWritten, true);
                if (totalWritten != data.Length)
                {
                    System.Console.WriteLine("Mismatch in the number of bytes written.");
                    return false;
                }
                return true;
            }
            finally
            {
                if (hEventWriteOverlapped != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(hEventWriteOverlapped);
                }
                if (writeHandle != IntPtr.Zero && writeHandle.ToInt32() != NativeConstants.INVALID_HANDLE_VALUE)
                {
                    NativeMethods.CloseHandle(writeHandle);
                }
                if (pinnedData.IsAllocated)
                {
                    pinnedData.Free();
                }
            }
        }

        public static void SetMousePowerdownTime(String devicePath, Byte time)
        {
            // Command 9 carries the time byte unchanged, followed by the same 100 ms pause as the
            // other sleeping setters.
            WriteCMD(devicePath, 9, time, 0, 0, 0, 0, 0, 0);
            Thread.Sleep(100); 
        }

        /// <summary>
        /// Cancels a read on readHandle that is still pending and waits for it to end, so that a late
        /// reply can't reach its buffer or overlapped structure once they are released.
        /// </summary>
        private static void CancelRead(IntPtr readHandle, ref NativeOverlapped overlapped)
        {
            uint cancelledRead;
            // Passing IntPtr.Zero cancels every pending request on the handle. If nothing was
            // pending, CancelIoEx returns false and the wait is skipped.
            if (NativeMethods.CancelIoEx(readHandle, IntPtr.Zero))
            {
                // With bWait true this blocks until the cancelled read has actually ended, which
                // must happen before the caller frees the buffer or closes the event.
                NativeMethods.GetOverlappedResult(readHandle, ref overlapped, out cancelledRead, true);
            }
        }

        /// <summary>
        /// Ends a read of GetReportRate, GetRollingCode, GetLasMouseSpec or GetAutoPairEnable: cancels
        /// it if it is still pending, closes the device handle and the event and frees the buffer.
        /// </summary>
        private static void CloseRead(IntPtr readHandle, ref NativeOverlapped overlapped, IntPtr unmanagedReadBuffer)
        {
            // The order matters: the cancel must finish before the event it signals is closed and
            // before the buffer it writes into is freed.
            CancelRead(readHandle, ref overlapped);
            NativeMethods.CloseHandle(overlapped.EventHandle);
            NativeMethods.CloseHandle(readHandle);
            Marshal.FreeHGlobal(unmanagedReadBuffer);
        }
    }
}
