/*
 * Shows a deceleration result as required, measured, speed, distance and lsz values. Whether the
 * required value is null decides which values are shown and which one is bold.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace VelteRa3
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

            // With no required value, that value and its caption are hidden and lsz is bolded.
            // Otherwise lsz and its caption are hidden and the measured value is bolded. Hidden
            // still keeps their layout space.
            if (ae == null)
            {
                tblReqCp.Visibility = tblReq__.Visibility = Visibility.Hidden;
                tblLsz__.FontWeight = FontWeights.Bold;
            }
            else
            {
                tblLszCp.Visibility = tblLsz__.Visibility = Visibility.Hidden;
                tblMea__.FontWeight = FontWeights.Bold;
            }
        }
    }
}
