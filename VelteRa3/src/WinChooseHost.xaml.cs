using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VelteRa3.Utility;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinChooseHost.xaml
    /// </summary>
    public partial class WinChooseHost : Window
    {
        public WinChooseHost()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the hosts that answered the search; OK connects the client to the chosen one.
        /// </summary>
        public WinChooseHost(List<string> hosts) : this()
        {
            lbHosts.ItemsSource = hosts;
            lbHosts.SelectedIndex = 0;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (lbHosts.SelectedItem == null)
                return;
            wcfBase.HostIP = (string)lbHosts.SelectedItem;
            DialogResult = true;
        }
    }
}
