/*
 * Plain window whose only logic is a button handler that closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VelteRa3 {
    public partial class WinFindHostFailed : Window {

        public WinFindHostFailed() {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
