using System.Windows;
using System.Windows.Controls;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UcGraphGrid.xaml
    /// </summary>
    public partial class UcGraphGrid : UserControl
    {
        /// <summary>
        /// Only loads the layout; wrpGraphs wraps graphs onto new rows.
        /// </summary>
        public UcGraphGrid()
        {
            InitializeComponent();
        }
    }
}
