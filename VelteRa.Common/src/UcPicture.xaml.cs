/*
 * Code-behind for a user control whose constructor only loads its markup.
 */
using System.Windows.Controls;

namespace VelteRa.Common
{
    /// <summary>
    /// UcPicture.xaml interakciós logikája
    /// </summary>
    public partial class UcPicture : UserControl
    {
        public UcPicture()
        {
            InitializeComponent();
        }
    }
}
