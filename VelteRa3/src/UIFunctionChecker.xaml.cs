/*
 * A toggle control. Its IsForbidden dependency property is false by default and flips on each
 * mouse-down routed to epMouseDown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UIFunctionChecker.xaml
    /// </summary>
    public partial class UIFunctionChecker : UserControl
    {
        public static readonly DependencyProperty IsForbiddenProperty =
            DependencyProperty.Register("IsForbidden", typeof(bool), typeof(UIFunctionChecker), new PropertyMetadata(false));

        public bool IsForbidden
        {
            get { return (bool)GetValue(IsForbiddenProperty); }
            set { SetValue(IsForbiddenProperty, value); }
        }

        public UIFunctionChecker()
        {
            InitializeComponent();
        }

        private void epMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each press inverts the value, so two presses restore the original state. Bindings on
            // IsForbidden see every change.
            IsForbidden = !IsForbidden;
        }
    }
}
