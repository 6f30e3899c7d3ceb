/*
 * Only loads the XAML-defined content; all structure and appearance come from markup, with no
 * other code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace VelteRa.Common
{
    /// <summary>
    /// Interaction logic for UcGraphGrid.xaml
    /// </summary>
    public partial class UcGraphGrid : UserControl
    {
        public UcGraphGrid()
        {
            InitializeComponent();
        }
    }
}
