/*
 * Loads its XAML content, then passes the inspection qualification to the embedded control once,
 * at construction; this class offers no way to change it later.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace VelteRa.Common
{
    /// <summary>
    /// Interaction logic for UcEmiControl.xaml
    /// </summary>
    public partial class UcEmiControl : UserControl
    {
        public UcEmiControl(string inspQualification)
        {
            InitializeComponent();
            uctInspQualification.Qualification = inspQualification;
        }
    }
}
