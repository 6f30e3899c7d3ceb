/*
 * Only loads its markup-defined layout and has no logic of its own.
 */
using System.Windows.Controls;

namespace VelteRa3.Exams
{
    public partial class UcBrakeTesterStarter : UserControl
    {
        public UcBrakeTesterStarter()
        {
            InitializeComponent();
        }
    }
}
