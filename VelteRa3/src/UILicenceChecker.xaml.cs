/*
 * A check control with two boolean dependency properties, both false by default. IsChecked flips
 * on each mouse-down on tbPipa, and the control hides itself whenever its DataContext is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UILicenceChecker.xaml
    /// </summary>
    public partial class UILicenceChecker : UserControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(UILicenceChecker), new PropertyMetadata(false));

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }


        public static readonly DependencyProperty IsChangeableProperty =
            DependencyProperty.Register("IsChangeable", typeof(bool), typeof(UILicenceChecker), new PropertyMetadata(false));

        public bool IsChangeable
        {
            get { return (bool)GetValue(IsChangeableProperty); }
            set { SetValue(IsChangeableProperty, value); }
        }

        public UILicenceChecker()
        {
            InitializeComponent();
        }

        private void tbPipa_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Inverts IsChecked on every mouse-down. IsChangeable is not consulted in this
            // handler.
            IsChecked = !IsChecked;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hidden rather than Collapsed, so a checker with no data still keeps its layout
            // space. A non-null DataContext makes it visible again.
            if (DataContext == null) Visibility = Visibility.Hidden;
            else Visibility = Visibility.Visible;
        }
    }
}
