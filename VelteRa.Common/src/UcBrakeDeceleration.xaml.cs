/*
 * Shows one deceleration result and picks its layout by whether a required value was supplied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace VelteRa.Common
{
    /// <summary>
    /// Interaction logic for UcBrakeDeceleration.xaml
    /// </summary>
    public partial class UcBrakeDeceleration : UserControl
    {
        public UcBrakeDeceleration(string ae, string a, string speed, string distance, string lsz)
        {
            InitializeComponent();
            tblReq__.Text = ae;
            tblMea__.Text = a;
            tblSpeed.Text = speed;
            tblDist_.Text = distance;
            tblLsz__.Text = lsz;

            // With no required value, the required field and its caption are hidden and lsz is
            // bolded. Otherwise lsz is hidden and the measured value is bolded. Hidden, unlike
            // Collapsed, keeps their space.
            if (ae == null)
            {
                tblReqCp.Visibility = tblReq__.Visibility = Visibility.Hidden;
                tblLsz__.FontWeight = System.Windows.FontWeights.Bold;
            }
            else
            {
                tblLszCp.Visibility = tblLsz__.Visibility = Visibility.Hidden;
                tblMea__.FontWeight = System.Windows.FontWeights.Bold;
            }
        }
    }
}
