/*
 * A modal prompt that collects one line of input, shown either as a plain text box or as a masked
 * password box in the same grid row. The caller sets the prompt text, calls one Show method, and
 * gets the box's content back once the window closes.
 */
using System.Windows;
using System.Windows.Input;

namespace CyberCafeMonitorClient.CODE_Utils
{
    /// <summary>
    /// Utils_InputBox.xaml 的互動邏輯
    /// </summary>
    public partial class Utils_InputBox : Window
    {
        public Utils_InputBox(string message = "")
        {
            InitializeComponent();

            this.TextBlock_Message.Text = message;
        }

        public string ShowInputBox()
        {
            // Both boxes share row 1, so the other one is collapsed.
            this.PasswordBox_Message.Visibility = Visibility.Collapsed;

            this.TextBox_Message.Visibility = Visibility.Visible;
            this.TextBox_Message.Focus();
            // ShowDialog blocks until OK, Cancel or Enter closes the window, so the text is read
            // after input ends.
            ShowDialog();

            return this.TextBox_Message.Text;
        }

        public string ShowPasswordBox()
        {
            this.PasswordBox_Message.Visibility = Visibility.Visible;

            this.TextBox_Message.Visibility = Visibility.Collapsed;
            this.PasswordBox_Message.Focus();
            ShowDialog();

            return this.PasswordBox_Message.Password;
        }

        public void SetMessage(string message)
        {
            this.TextBlock_Message.Text = message;
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.TextBox_Message.Text = "";
            this.PasswordBox_Message.Password = "";

            Close();
        }

        private void TextBox_Message_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter closes the window without clearing anything, just like OK.
            if(e.Key == Key.Return)
            {
                Close();
            }
        }
    }
}
