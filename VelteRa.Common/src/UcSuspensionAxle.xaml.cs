/*
 * Code-behind for a user control that adds nothing beyond loading its markup in the constructor.
 */
using System.Windows.Controls;

namespace VelteRa.Common
{
    /// <summary>
    /// UcSuspensionAxle.xaml interakciós logikája
    /// </summary>
    public partial class UcSuspensionAxle : UserControl
    {
        public UcSuspensionAxle()
        {
            InitializeComponent();
        }
    }
}
