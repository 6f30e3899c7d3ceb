/*
 * Only loads the XAML-defined layout; this class adds no state, properties or logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace VelteRa.Common
{
    /// <summary>
    /// Interaction logic for UcEmiValues.xaml
    /// </summary>
    public partial class UcEmiValues : UserControl
    {
        public UcEmiValues()
        {
            InitializeComponent();
        }
    }
}
