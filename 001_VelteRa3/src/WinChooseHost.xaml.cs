using System.Windows;
using System.Windows.Controls;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinChooseHost.xaml
    /// </summary>
    public partial class WinChooseHost : Window
    {
        /// <summary>
        /// The window holds no logic of its own beyond its markup.
        /// </summary>
        public WinChooseHost()
        {
            InitializeComponent();
        }
    }
}
