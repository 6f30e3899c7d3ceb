/*
 * User control that shows a user name and picture through two dependency properties and turns
 * three button clicks into public events: a general click, going inactive and logging out. Each
 * XAML click handler calls a protected virtual On method, which raises the matching event, so a
 * subclass can change how events are raised. Each event starts with an empty delegate, so it can
 * be raised without a null check even when nothing subscribes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace VelteRa3 {
    /// <summary>
    /// Interaction logic for UIActiveUser.xaml
    /// </summary>
    public partial class UIActiveUser : UserControl {
        public UIActiveUser() {
            InitializeComponent();
        }

        public event EventHandler Click = delegate { };
        protected virtual void OnClick() {
            Click(this, new EventArgs());
        }

        public event EventHandler ClickInactive = delegate { };
        protected virtual void OnClickInactive() {
            ClickInactive(this, new EventArgs());
        }

        public event EventHandler ClickLogout = delegate { };
        protected virtual void OnClickLogout() {
            ClickLogout(this, new EventArgs());
        }

        /// <summary>
        /// Unset, UserName reads as "Nobody"; Image has no default in its metadata, so it reads
        /// null until set.
        /// </summary>
        public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register("UserName", typeof(string), typeof(UIActiveUser), new PropertyMetadata("Nobody"));
        public string UserName { get { return (string)GetValue(UserNameProperty); } set { SetValue(UserNameProperty, value); } }
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(BitmapImage), typeof(UIActiveUser));
        public BitmapImage Image { get { return (BitmapImage)GetValue(ImageProperty); } set { SetValue(ImageProperty, value); } }

        private void btnGomb_Click(object sender, RoutedEventArgs e) {
            OnClick();
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e) {
            OnClickLogout();
        }

        private void btnInactive_Click(object sender, RoutedEventArgs e) {
            OnClickInactive();
        }
    }
}
