/*
 * Code-behind for a user control that adds nothing beyond loading its markup in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelteRa.Common
{
    /// <summary>
    /// UcSuspensionVehicle.xaml interakciós logikája
    /// </summary>
    public partial class UcSuspensionVehicle : UserControl
    {

        public UcSuspensionVehicle()
        {
            InitializeComponent();
        }
    }
}
