/*
 * A borderless message window with a title, a message and OK/Cancel buttons that can be dragged by
 * any left-button press. The caller sets the text, then calls ShowMessageBox, which opens the
 * window without waiting, or ShowMessageBoxDialog, which waits. Both return _result, which OK sets
 * to true and Cancel to false.
 */
using System.Windows;
using System.Windows.Input;

namespace CyberCafeMonitorClient.CODE_Utils
{
    /// <summary>
    /// Utils_MessageBox.xaml 的互動邏輯
    /// </summary>
    public partial class Utils_MessageBox : Window
    {
        /// <summary>
        /// Stays false unless OK is clicked, so any close without OK reports false.
        /// </summary>
        private bool _result = false;

        public Utils_MessageBox(string message = "")
        {
            InitializeComponent();

            this.TextBlock_Message.Text = message;
            
        }

        public bool ShowMessageBox(int type = 0, int fontsize = 24)
        {
            // Type 1 shows OK alone; any other value also shows Cancel.
            if(type == 1)
            {
                this.Button_Cancel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Button_Cancel.Visibility = Visibility.Visible;
            }
            this.TextBlock_Message.FontSize = fontsize;
            // Show returns at once, so the value returned is _result as it stands before the user
            // clicks.
            this.Show();
            return this._result;
        }

        public bool ShowMessageBoxDialog(int type = 0, int fontsize = 24)
        {
            if(type == 1)
            {
                this.Button_Cancel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Button_Cancel.Visibility = Visibility.Visible;

            }
            this.TextBlock_Message.FontSize = fontsize;
            ShowDialog();
            return this._result;
        }

        public void SetMessage(string message)
        {
            this.TextBlock_Message.Text = message;
        }

        public void SetTitle(string title , int fontsize = 24)
        {
            this.TextBlock_Title.FontSize = fontsize;
            this.TextBlock_Title.Text = title;
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            this._result = true;
            Close();
        }


        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this._result = false;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With WindowStyle None there is no title bar, so this lets the window be moved by
            // pressing anywhere on it.
            this.DragMove();
        }
    }
}
