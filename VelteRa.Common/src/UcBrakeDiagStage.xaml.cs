using System.Windows.Controls;

namespace VelteRa.Common
{
    /// <summary>
    /// Interaction logic for UcBrakeDiagStage.xaml
    /// </summary>
    public partial class UcBrakeDiagStage : UserControl
    {
        /// <summary>
        /// Only builds the XAML layout; no values are set here.
        /// </summary>
        public UcBrakeDiagStage()
        {
            InitializeComponent();
        }
    }
}
