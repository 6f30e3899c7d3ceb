/*
 * The emission control section. The inspection qualification passed to the constructor goes to the
 * uctInspQualification child once the layout has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UcEmiControl.xaml
    /// </summary>
    public partial class UcEmiControl : UserControl
    {
        public UcEmiControl(string inspQualification)
        {
            InitializeComponent();
            this.uctInspQualification.Qualification = inspQualification;
        }
    }
}
