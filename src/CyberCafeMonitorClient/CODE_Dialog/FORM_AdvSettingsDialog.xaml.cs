/*
 * Drives an advanced wireless settings window that sends transmit power, power-down time, debounce
 * and auto-pairing through EsSDK_API_CMD to the dongle and, when a mouse path is known, to the
 * mouse. Every handler reads the device paths from DeviceInfo on the application's main window, so
 * that window must be a MainWindow with DeviceInfo filled in before this dialog opens. Transmit
 * power, power-down and debounce are also kept in App.Attribute.AppConfig. Window_Initialized
 * reads them back to restore the controls and resends the values. Auto-pairing is never stored: it
 * is read and probed from the dongle on open, and a reset button restores fixed defaults after
 * confirmation.
 */
using CyberCafeMonitorClient.CODE_EsSdk2862;
using CyberCafeMonitorClient.CODE_Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace CyberCafeMonitorClient.CODE_Dialog
{
    /// <summary>
    /// FORM_AdvSettingsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FORM_AdvSettingsDialog : Window
    {
        public FORM_AdvSettingsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when a transmit power radio button becomes checked. Its Tag is converted to an
        /// integer, and a null Tag gives 0. Levels 0 to 4 are each sent to the dongle, then to the
        /// mouse if its path is not blank, and saved to AppConfig.TXpower; any other level is
        /// ignored. Unchecking has no handler, so each new choice is applied once.
        /// </summary>
        private void RadioButton_TXpower_Checked(object sender, RoutedEventArgs e)
        {
            int selValue = Convert.ToInt32((sender as RadioButton).Tag);
            var mainWindow = Application.Current.MainWindow as MainWindow;
            switch (selValue)
            {
                case 0:
                    EsSDK_API_CMD.SetTXpower(mainWindow.DeviceInfo.DonglePath, 0);
                    if (!string.IsNullOrWhiteSpace(mainWindow.DeviceInfo.MousePath))
                    {
                        EsSDK_API_CMD.SetTXpower(mainWindow.DeviceInfo.MousePath, 0);
                    }
                    App.Attribute.AppConfig.TXpower = 0;
                    break;
                case 1:
                    EsSDK_API_CMD.SetTXpower(mainWindow.DeviceInfo.DonglePath, 1);
                    if (!string.IsNullOrWhiteSpace(mainWindow.DeviceInfo.MousePath))
                    {
                        EsSDK_API_CMD.SetTXpower(mainWindow.DeviceInfo.MousePath, 1);
                    }
                    App.Attribute.AppConfig.TXpower = 1;
                    break;
                case 2:
                    EsSDK_API_CMD.SetTXpower(mainWindow.DeviceInfo.DonglePath, 2);
                    if (!string.IsNullOrWhiteSpace(mainWindow.DeviceInfo.MousePath))
                    {
                        EsSDK_API_CMD.SetTXpower(mainWindow.DeviceInfo.MousePath, 2);
                    }
                    App.Attribute.AppConfig.TXpower = 2;
                    break;
                case 3:
                    EsSDK_API_CMD.SetTXpower(mainWindow.DeviceInfo.DonglePath, 3);
                    if (!string.IsNullOrWhiteSpace(mainWindow.DeviceInfo.MousePath))
                    {
                        EsSDK_API_CMD.SetTXpower(mainWindow.DeviceInfo.MousePath, 3);
                    }
                    App.Attribute.AppConfig.TXpower = 3;
                    break;
                case 4:
                    EsSDK_API_CMD.SetTXpower(mainWindow.DeviceInfo.DonglePath, 4);
                    if (!string.IsNullOrWhiteSpace(mainWindow.DeviceInfo.MousePath))
                    {
                        EsSDK_API_CMD.SetTXpower(mainWindow.DeviceInfo.MousePath, 4);
                    }
                    App.Attribute.AppConfig.TXpower = 4;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies the power-down slider when a drag ends. The cast to byte drops any fraction, so
        /// 59.7 is saved and sent as 59. AppConfig is updated before the device write.
        /// </summary>
        private void Slider_Powerdown_LostMouseCapture(object sender, MouseEventArgs e)
        {
            var slider = sender as Slider;

            App.Attribute.AppConfig.Powerdown = (byte)slider.Value;
            SetMousePowerdownTime((byte)slider.Value);
        }

        /// <summary>
        /// Keyboard counterpart of the drag handler, so changes made with the arrow keys are saved
        /// and sent when the key is released.
        /// </summary>
        private void Slider_Powerdown_KeyUp(object sender, KeyEventArgs e)
        {
            var slider = sender as Slider;

            App.Attribute.AppConfig.Powerdown = (byte)slider.Value;
            SetMousePowerdownTime((byte)slider.Value);
        }

        /// <summary>
        /// Saves the debounce slider value when a drag ends and sends it as a filled buffer through
        /// SetDebounce.
        /// </summary>
        private void Slider_Debounce_LostMouseCapture(object sender, MouseEventArgs e)
        {
            var slider = sender as Slider;

            App.Attribute.AppConfig.Debounce = (byte)slider.Value;
            SetDebounce((byte)slider.Value);
        }

        /// <summary>
        /// Keyboard counterpart, so debounce changes made by key are applied on key release.
        /// </summary>
        private void Slider_Debounce_KeyUp(object sender, KeyEventArgs e)
        {
            var slider = sender as Slider;

            App.Attribute.AppConfig.Debounce = (byte)slider.Value;
            SetDebounce((byte)slider.Value);
        }

        /// <summary>
        /// Auto-pairing is sent only to the dongle, never to the mouse, and is not written to
        /// AppConfig.
        /// </summary>
        private void ToggleButton_AutoPairEnable_Checked(object sender, RoutedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow as MainWindow;
            EsSDK_API_CMD.SetAutoPairEnable(mainWindow.DeviceInfo.DonglePath, 1);
        }

        private void ToggleButton_AutoPairEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow as MainWindow;
            EsSDK_API_CMD.SetAutoPairEnable(mainWindow.DeviceInfo.DonglePath, 0);
        }

        /// <summary>
        /// Restores defaults once the user confirms. Power-down 60 and debounce 20 are set on the
        /// sliders and also sent directly. RadioButton_DefaultTX4 is checked, which
        /// Window_Initialized maps to stored level 4. Auto-pairing is turned on only for dongle
        /// product ID 0x3044. The 16 ms sleeps block the UI thread between consecutive device
        /// commands.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Utils_MessageBox messageBox = new Utils_MessageBox("还原鼠标无线设置至预设值?");
            if (!messageBox.ShowMessageBoxDialog())
            {
                return;
            }

            var mainWindow = Application.Current.MainWindow as MainWindow;
            Slider_Powerdown.Value = 60;
            SetMousePowerdownTime(60);
            System.Threading.Thread.Sleep(16);
            Slider_Debounce.Value = 20;
            SetDebounce(20);
            System.Threading.Thread.Sleep(16);
            RadioButton_DefaultTX4.IsChecked = true;
            System.Threading.Thread.Sleep(16);
            if (mainWindow.DeviceInfo.DonglePID == 0x3044)
            {
                ToggleButton_AutoPairEnable.IsChecked = true;
            }
            else
            {
                ToggleButton_AutoPairEnable.IsChecked = false;
            }

        }

        /// <summary>
        /// Restores the controls from AppConfig and resends power-down and debounce, so the device
        /// matches the stored values. A TXpower outside 0 to 4 checks no radio button.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            var mainWindow = Application.Current.MainWindow as MainWindow;

            byte tx_power = App.Attribute.AppConfig.TXpower;
            switch (tx_power)
            {
                case 0:
                    RadioButton_DefaultTX.IsChecked = true;
                    break;
                case 1:
                    RadioButton_DefaultTX1.IsChecked = true;
                    break;
                case 2:
                    RadioButton_DefaultTX2.IsChecked = true;
                    break;
                case 3:
                    RadioButton_DefaultTX3.IsChecked = true;
                    break;
                case 4:
                    RadioButton_DefaultTX4.IsChecked = true;
                    break;
                default:
                    break;
            }
            System.Threading.Thread.Sleep(16);

            byte Powerdown = App.Attribute.AppConfig.Powerdown;
            Slider_Powerdown.Value = Powerdown;
            SetMousePowerdownTime(Powerdown);
            System.Threading.Thread.Sleep(16);

            byte Debounce = App.Attribute.AppConfig.Debounce;
            Slider_Debounce.Value = Debounce;
            SetDebounce(Debounce);
            System.Threading.Thread.Sleep(16);

            // A null result disables and unchecks the toggle, while true shows it enabled and on.
            bool? AutoPairEnable = EsSDK_API_CMD.GetAutoPairEnable(mainWindow.DeviceInfo.DonglePath);
            if (AutoPairEnable == true)
            {
                ToggleButton_AutoPairEnable.IsEnabled = true;
                ToggleButton_AutoPairEnable.IsChecked = true;
                return;
            }
            else if (AutoPairEnable == false)
            {
                // When the dongle reports off, it is switched on and read back. If the read then
                // gives true, the dongle accepts the setting, so it is switched off again to keep
                // its original state, and the toggle is enabled but unchecked. Otherwise the
                // toggle is disabled.
                EsSDK_API_CMD.SetAutoPairEnable(mainWindow.DeviceInfo.DonglePath, 1);
                System.Threading.Thread.Sleep(16);
                AutoPairEnable = EsSDK_API_CMD.GetAutoPairEnable(mainWindow.DeviceInfo.DonglePath);
                if (AutoPairEnable == true)
                {
                    EsSDK_API_CMD.SetAutoPairEnable(mainWindow.DeviceInfo.DonglePath, 0);
                    ToggleButton_AutoPairEnable.IsEnabled = true;
                    ToggleButton_AutoPairEnable.IsChecked = false;
                }
                else
                {
                    ToggleButton_AutoPairEnable.IsEnabled = false;
                    ToggleButton_AutoPairEnable.IsChecked = false;
                }
            }
            else
            {
                ToggleButton_AutoPairEnable.IsEnabled = false;
                ToggleButton_AutoPairEnable.IsChecked = false;
            }
        }

        /// <summary>
        /// Sends the power-down time to the dongle first, then to the mouse only when
        /// DeviceInfo.MousePath is not blank.
        /// </summary>
        private void SetMousePowerdownTime(byte value)
        {
            var mainWindow = Application.Current.MainWindow as MainWindow;
            EsSDK_API_CMD.SetMousePowerdownTime(mainWindow.DeviceInfo.DonglePath, value);
            if (!string.IsNullOrWhiteSpace(mainWindow.DeviceInfo.MousePath))
            {
                EsSDK_API_CMD.SetMousePowerdownTime(mainWindow.DeviceInfo.MousePath, value);
            }
        }

        private void SetDebounce(byte value)
        {
            var mainWindow = Application.Current.MainWindow as MainWindow;
            // Builds a 65-byte buffer whose first byte stays 0 and whose other 64 bytes all hold
            // the value. For value 20 that is 0 followed by 64 bytes of 20. The same buffer goes
            // to the dongle and, if its path is not blank, to the mouse.
            byte[] debounceData = new byte[65];
            for (int i = 1; i < debounceData.Length; i++)
            {
                debounceData[i] = value;
            }

            EsSDK_API_CMD.SetDebounceData(mainWindow.DeviceInfo.DonglePath, debounceData);
            if (!string.IsNullOrWhiteSpace(mainWindow.DeviceInfo.MousePath))
            {
                EsSDK_API_CMD.SetDebounceData(mainWindow.DeviceInfo.MousePath, debounceData);
            }
        }
    }
}
