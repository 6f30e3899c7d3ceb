/*
 * Control that holds a single IsForbidden flag, false by default, and flips it on each mouse-down
 * handled by epMouseDown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace VelteRa3 {
    /// <summary>
    /// Interaction logic for UIFunctionChecker.xaml
    /// </summary>
    public partial class UIFunctionChecker : UserControl {
        public UIFunctionChecker() {
            InitializeComponent();
        }

        public static readonly DependencyProperty IsForbiddenProperty = DependencyProperty.Register("IsForbidden", typeof(bool), typeof(UIFunctionChecker), new PropertyMetadata(false));
        public bool IsForbidden { get { return (bool)GetValue(IsForbiddenProperty); } set { SetValue(IsForbiddenProperty, value); } }

        private void epMouseDown(object sender, MouseButtonEventArgs e) {
            // Setting the dependency property notifies any bindings on IsForbidden of the new
            // value.
            IsForbidden = !IsForbidden;
        }
    }
}
