/*
 * Code-behind for a user control whose constructor only loads its markup.
 */
using System.Windows.Controls;

namespace VelteRa.Common
{
    /// <summary>
    /// UcWeightAxle.xaml interakciós logikája
    /// </summary>
    public partial class UcWeightAxle : UserControl
    {
        public UcWeightAxle()
        {
            InitializeComponent();
        }
    }
}
