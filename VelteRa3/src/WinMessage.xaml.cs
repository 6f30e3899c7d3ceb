/*
 * A modal replacement for MessageBox: each static Show overload builds the window, waits in
 * ShowDialog and returns the result the clicked button stored. The window refuses to close until a
 * button has run, so title-bar close and Alt+F4 are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using EldaTo.Xml;
using VelteRa3.Config;


namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinMessage.xaml
    /// </summary>
    public partial class WinMessage : Window
    {
        /// <summary>
        /// Set only by the three button handlers, each right before it closes the window.
        /// </summary>
        public MessageBoxResult result;

        /// <summary>
        /// Stays true until a button is clicked; Window_Closing cancels every close attempt while
        /// it is true.
        /// </summary>
        private bool cancel = true;

        public static MessageBoxResult Show(string Message)
        {
            return WinMessage.Show("",Message, MessageBoxButton.OK);
        }
        public static MessageBoxResult Show(string Header, string Message)
        {
            return WinMessage.Show(Header, Message, MessageBoxButton.OK);
        }
        public static MessageBoxResult Show(string Message, MessageBoxButton Buttons)
        {
            return WinMessage.Show("", Message, Buttons);
        }

        public static MessageBoxResult Show(string Header, string Message, MessageBoxButton Buttons)
        {
            WinMessage win = new WinMessage(Header, Message, Buttons);
            win.ShowDialog();
            return win.result;
        }

        /// <summary>
        /// Protected, so callers go through Show; YesNoCancel and any other value keep all three
        /// buttons with their XAML content.
        /// </summary>
        protected WinMessage(string Header, string Message, MessageBoxButton Buttons)
        {
            InitializeComponent();
            this.Title = Header;
            tbMessage.Text = Message;

            switch (Buttons)
            {
                case MessageBoxButton.OK:
                    // The Yes button doubles as OK by taking this label, which btnYes_Click reads
                    // back.
                    btnYes.Content = "OK";
                    btnNo.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.OKCancel:
                    btnYes.Content = "OK";
                    btnNo.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    btnCancel.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }


        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // OK and Yes are told apart only by the label the constructor set.
            if ((string)btnYes.Content == "OK")
            {
                result = MessageBoxResult.OK;
            }
            else
            {
                result = MessageBoxResult.Yes;
            }
            
            cancel = false;
            this.Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.No;
            cancel = false;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.Cancel;
            cancel = false;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = cancel;
        }
    }
}
