using CyberCafeMonitorClient.CODE_EsSdk2862;
using Hid.Api;
using Hid.Cmd;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xunit;

namespace CyberCafeMonitorClient.Tests
{
    /// <summary>
    /// Runs the program's HID code on the dongle stand-in built from stubs/. Every test must leave
    /// as many handles open as it found.
    /// </summary>
    public class DongleTests : IDisposable
    {
        private const string UnknownPath = @"\\?\hid#vid_0000&pid_0000#none";

        [DllImport("kernel32.dll")]
        private static extern void stub_leave_unanswered(int count);

        [DllImport("kernel32.dll")]
        private static extern int stub_open_handles();

        private readonly int openHandles = stub_open_handles();

        public void Dispose()
        {
            Assert.Equal(openHandles, stub_open_handles());
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct OneByte
        {
            public byte Value;
        }

        /// <summary>
        /// Finds the dongle as the main window does: its vendor command collection.
        /// </summary>
        private static string DonglePath()
        {
            IO.EnumFilter filter = new IO.EnumFilter();
            filter.UsagePage = new ushort[] { 0xFF02 };
            filter.Usage = new ushort[] { 0x0001 };
            return Assert.Single(IO.EnumHidDevicePath(ref filter));
        }

        private static List<string> Enumerate(IO.EnumFilter filter)
        {
            return IO.EnumHidDevicePath(ref filter);
        }

        [Fact]
        public void EnumerationFiltersByEveryListedValue()
        {
            List<string> all = Enumerate(new IO.EnumFilter());
            Assert.Equal(2, all.Count);

            Assert.Equal(new[] { DonglePath() }, Enumerate(new IO.EnumFilter { ProductID = new ushort[] { 0x1234, 0x3044 } }));
            Assert.Empty(Enumerate(new IO.EnumFilter { ProductID = new ushort[] { 0x3044 }, UsagePage = new ushort[] { 0xFF01 } }));
            Assert.Empty(Enumerate(new IO.EnumFilter { VendorID = new ushort[0] }));
        }

        [Fact]
        public void DescriptorStringsAndReportLengthsComeFromTheDevice()
        {
            string path = DonglePath();
            IO.DescriptorIDs ids = new IO.DescriptorIDs();

            Assert.True(IO.Get_HidDescriptorIDs(path, ref ids));
            Assert.Equal(0x3044, ids.ProductID);
            Assert.Equal(0xFF02, ids.UsagePage);
            Assert.Equal(1, ids.Usage);
            Assert.Equal("Wireless Mouse Dongle", IO.GetProductString(path));
            Assert.Equal("Stub Devices", IO.GetManufacturerString(path));
            Assert.Equal("SD30440001", IO.GetSerialNumberString(path));
            Assert.Equal(IO.GetProductString(path), IO.GetIndexedString(path, 2));
            Assert.Equal(9, IO.GetFeatureReportLength(path));
            Assert.Equal(65, IO.GetInputReportLength(path));
        }

        [Fact]
        public void UnknownPathGivesEmptyResults()
        {
            IO.DescriptorIDs ids = new IO.DescriptorIDs();

            Assert.Equal("", IO.GetProductString(UnknownPath));
            Assert.False(IO.Get_HidDescriptorIDs(UnknownPath, ref ids));
            Assert.Equal(0, IO.GetFeatureReportLength(UnknownPath));
            Assert.False(IO.SetFeature(UnknownPath, new byte[9]));
            Assert.Equal(0, EsSDK_API_CMD.GetReportRate(UnknownPath));
            Assert.Equal("", EsSDK_API_CMD.GetRollingCode(UnknownPath));
            Assert.False(EsSDK_API_CMD.GetAutoPairEnable(UnknownPath));
            Assert.False(EsSDK_API_CMD.SetDebounceData(UnknownPath, new byte[65]));
            Assert.False(EsSDK_API_CMD.SetPairData(UnknownPath, new byte[65]));
            EsSDK_API_CMD.GetPairData(UnknownPath, out byte[] pairData);
            Assert.All(pairData, b => Assert.Equal(0, b));
        }

        [Fact]
        public void ReportRateIsReadBackAfterItIsSet()
        {
            string path = DonglePath();

            EsSDK_API_CMD.SetReportRate(path, 3);

            Assert.Equal(3, EsSDK_API_CMD.GetReportRate(path));
        }

        [Fact]
        public void AutoPairStateIsReadBackInBothStates()
        {
            string path = DonglePath();

            EsSDK_API_CMD.SetAutoPairEnable(path, 1);
            Assert.True(EsSDK_API_CMD.GetAutoPairEnable(path));

            EsSDK_API_CMD.SetAutoPairEnable(path, 0);
            Assert.False(EsSDK_API_CMD.GetAutoPairEnable(path));
        }

        [Fact]
        public void AdvancedSettingsReachTheDongleAndShowInItsSpec()
        {
            string path = DonglePath();
            // The advanced-settings dialog's debounce table: index 0 stays 0, then 64 copies.
            byte[] debounce = new byte[65];
            for (int i = 1; i < debounce.Length; i++)
            {
                debounce[i] = 12;
            }

            EsSDK_API_CMD.SetSoftwareReady(path);
            EsSDK_API_CMD.SetReportRate(path, 4);
            EsSDK_API_CMD.SetTXpower(path, 2);
            EsSDK_API_CMD.SetMousePowerdownTime(path, 45);
            EsSDK_API_CMD.SetDPIValue(path, 1600, 2);
            Assert.True(EsSDK_API_CMD.SetDebounceData(path, debounce));
            Assert.Throws<OverflowException>(() => EsSDK_API_CMD.SetDPIValue(path, 70000, 0));

            EsSDK_API_CMD.GetLasMouseSpec(path, out byte[] spec);

            Assert.Equal(new byte[] { 0, 128, 1, 4, 2, 45, 0, 12, 0x06, 0x40, 2 }, spec.Take(11).ToArray());
        }

        [Fact]
        public async Task ReadCommandsWithoutAReplyEndWithEmptyResults()
        {
            string path = DonglePath();

            Task reads = Task.Run(() =>
            {
                stub_leave_unanswered(1);
                Assert.Equal(0, EsSDK_API_CMD.GetReportRate(path));
                stub_leave_unanswered(1);
                Assert.Null(EsSDK_API_CMD.GetAutoPairEnable(path));
                stub_leave_unanswered(1);
                Assert.Equal("", EsSDK_API_CMD.GetRollingCode(path));
                stub_leave_unanswered(1);
                EsSDK_API_CMD.GetLasMouseSpec(path, out byte[] spec);
                Assert.All(spec, b => Assert.Equal(0, b));
                stub_leave_unanswered(1);
                EsSDK_API_CMD.GetPairData(path, out byte[] pairData);
                Assert.All(pairData, b => Assert.Equal(0, b));
            });

            // A read command left without a reply must still return.
            Assert.Same(reads, await Task.WhenAny(reads, Task.Delay(TimeSpan.FromSeconds(10))));
            await reads;
        }

        [Fact]
        public void PairDataIsReadBackAndGivesTheRollingCode()
        {
            string path = DonglePath();
            byte[] pairData = new byte[65];
            for (int i = 1; i < pairData.Length; i++)
            {
                pairData[i] = (byte)(0xA0 + i);
            }

            Assert.True(EsSDK_API_CMD.SetPairData(path, pairData));
            EsSDK_API_CMD.GetPairData(path, out byte[] readBack);

            Assert.Equal(pairData, readBack);
            Assert.Equal("A1A2A3A4A5A6", EsSDK_API_CMD.GetRollingCode(path));
        }

        [Fact]
        public void HeaderEchoReadsGiveWhatWasWritten()
        {
            string path = DonglePath();
            byte value = 0;
            object structure = new OneByte();

            Assert.True(BasicCMD.Write(path, 0, 5, 0, 0, 0, 0, 0, 0, 42));
            Assert.True(BasicCMD.ReadData(path, 0, 0x85, 0, 0, 0, 0, 0, 0, ref value));
            Assert.Equal(42, value);

            Assert.True(BasicCMD.WriteUnmanagedStruct(path, 0, 6, 0, 0, 0, 0, 0, 0, new OneByte { Value = 7 }));
            Assert.True(BasicCMD.ReadUnmanagedStruct(path, 0, 0x86, 0, 0, 0, 0, 0, 0, ref structure));
            Assert.Equal(7, ((OneByte)structure).Value);
        }

        [Fact]
        public void ReplyWithAnotherHeaderIsRejected()
        {
            string path = DonglePath();
            byte value = 99;

            EsSDK_API_CMD.SetReportRate(path, 2);

            Assert.False(BasicCMD.ReadData(path, 0, 129, 0, 0, 0, 0, 0, 0, ref value));
            Assert.Equal(99, value);
        }
    }
}
