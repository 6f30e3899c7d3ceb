using System.Windows.Controls;

namespace VelteRa.Common
{
    /// <summary>
    /// Interaction logic for UcBrakeDiagAxle.xaml
    /// </summary>
    public partial class UcBrakeDiagAxle : UserControl
    {
        /// <summary>
        /// Only builds the XAML layout; no values are set here.
        /// </summary>
        public UcBrakeDiagAxle()
        {
            InitializeComponent();
        }
    }
}
