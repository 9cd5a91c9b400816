/*
 * The main window. It keeps the dongle's vendor command path and product ID current: it looks for
 * the dongle when it loads and again on every device arrival or removal, and opens the
 * advanced-settings dialog, which sends its commands to that path.
 */
using CyberCafeMonitorClient.CODE_Dialog;
using Hid.Api;
using Hid.Mgmt;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace CyberCafeMonitorClient
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// DonglePath is null while no dongle is found. No mouse path is looked up here, so
        /// MousePath stays null and the dialog writes the dongle alone.
        /// </summary>
        public struct DeviceInfomation
        {
            public string DonglePath;
            public string MousePath;
            public ushort DonglePID;
        }

        public DeviceInfomation DeviceInfo;

        /// <summary>
        /// Kept so that its message hook lives as long as the window.
        /// </summary>
        private DeviceNotification _deviceNotification;

        public MainWindow()
        {
            InitializeComponent();

            this.Title += " " + App.Attribute.AppInfo.BuildDateVersion;
        }

        /// <summary>
        /// Finds the dongle's vendor command collection by the usage page and usage that
        /// EsSDK_API_Major.ES_OpenDevice selects by default, and reads its product ID.
        /// </summary>
        private void FindDongle()
        {
            IO.EnumFilter filter = new IO.EnumFilter();
            filter.UsagePage = new ushort[] { 0xFF02 };
            filter.Usage = new ushort[] { 0x0001 };
            List<string> donglePaths = IO.EnumHidDevicePath(ref filter);

            IO.DescriptorIDs descriptorIDs = new IO.DescriptorIDs();
            if (donglePaths.Count > 0 && IO.Get_HidDescriptorIDs(donglePaths[0], ref descriptorIDs))
            {
                this.DeviceInfo.DonglePath = donglePaths[0];
                this.DeviceInfo.DonglePID = descriptorIDs.ProductID;
            }
            else
            {
                this.DeviceInfo.DonglePath = null;
                this.DeviceInfo.DonglePID = 0;
            }
        }

        private void DeviceChanged(string devicePath, uint action)
        {
            FindDongle();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FindDongle();

            // The window's handle exists once it has loaded, so the notification can hook it.
            HwndSource hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            _deviceNotification = new DeviceNotification(hwndSource, DeviceChanged);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            RegisterNotification.UnregisterUsbDeviceNotification();
        }

        private void Button_AdvSettings_Click(object sender, RoutedEventArgs e)
        {
            FORM_AdvSettingsDialog advSettingsDialog = new FORM_AdvSettingsDialog();
            advSettingsDialog.Owner = this;
            advSettingsDialog.ShowDialog();
        }
    }
}
