using System.Windows;
using System.Windows.Controls;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Interaction logic for UcTachoMeasure.xaml
    /// </summary>
    public partial class UcTachoMeasure : UserControl
    {
        /// <summary>
        /// Only shows a message text block; it has no behaviour of its own.
        /// </summary>
        public UcTachoMeasure()
        {
            InitializeComponent();
        }
    }
}
