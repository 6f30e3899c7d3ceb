using System.Windows;
using System.Windows.Controls;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Interaction logic for UcTrackMeasure.xaml
    /// </summary>
    public partial class UcTrackMeasure : UserControl
    {
        /// <summary>
        /// Shows the axle display and a horizontal shift gauge; it has no behaviour of its own.
        /// </summary>
        public UcTrackMeasure()
        {
            InitializeComponent();
        }
    }
}
