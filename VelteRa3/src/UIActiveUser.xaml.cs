/*
 * Shows a user's name and image through two dependency properties, and turns clicks on its two
 * inner buttons into the control's own Click and ClickLogout events. Hosts therefore subscribe to
 * these events rather than to the buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UIActiveUser.xaml
    /// </summary>
    public partial class UIActiveUser : UserControl
    {
        /// <summary>
        /// OnClick raises this when btnGomb is clicked. With no subscriber nothing happens, because
        /// the null-conditional invoke skips the call.
        /// </summary>
        public event EventHandler Click;
        public event EventHandler ClickLogout;

        protected virtual void OnClick()
        {
            Click?.Invoke(this, new EventArgs());
        }

        protected virtual void OnClickLogout()
        {
            ClickLogout?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Until a value is set or bound, UserName reads as "Nobody".
        /// </summary>
        public static readonly DependencyProperty UserNameProperty =
            DependencyProperty.Register("UserName", typeof(string), typeof(UIActiveUser), new PropertyMetadata("Nobody"));

        public string UserName
        {
            get { return (string)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }


        /// <summary>
        /// Registered without metadata, so Image is null until something sets it.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(BitmapImage), typeof(UIActiveUser));

        public BitmapImage Image
        {
            get { return (BitmapImage)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public UIActiveUser()
        {
            this.InitializeComponent();
        }

        private void btnGomb_Click(object sender, RoutedEventArgs e)
        {
            OnClick();
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            OnClickLogout();
        }
    }
}
