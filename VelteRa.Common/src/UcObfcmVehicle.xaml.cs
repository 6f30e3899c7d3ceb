/*
 * Shows one vehicle's readout result. The constructor either shows a bold failure heading and
 * hides all data, or fills the text fields from the passed totals and qualification and then picks
 * which row groups are visible from the dataset kind.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelteRa.Common
{
    /// <summary>
    /// UcObfcmVehicle.xaml interakciós logikája
    /// </summary>
    public partial class UcObfcmVehicle : UserControl
    {

        /// <summary>
        /// All values arrive through the constructor, so the control shows a fixed snapshot; when
        /// success is false every other argument is ignored.
        /// </summary>
        public UcObfcmVehicle(bool success, ObfcmDataset dataset, string vin, double kmSum, double literSum, double kmDepEngOn, double kmDepEngOff, double literDepSum, double kmChargeSum, double literChargeSum, double kWhSum, string qualification)
        {
            this.InitializeComponent();

            if (!success)
            {
                this.uctHeader.FontWeight = FontWeights.Bold;
                this.uctHeader.Text = "KIOLVASÁS SIKERTELEN";

                this.stpData.Visibility = Visibility.Collapsed;
                return;
            }

            this.tblVIN.Text = vin;
            // Numbers use double.ToString with the current culture and no fixed precision, so 12.5
            // may appear as "12,5" under a culture with a decimal comma.
            this.tblKmSum.Text = kmSum.ToString();
            this.tblLiterSum.Text = literSum.ToString();
            this.tblDepEngOnKmSum.Text = kmDepEngOn.ToString();
            this.tblDepEngOffKmSum.Text = kmDepEngOff.ToString();
            this.tblDepLiterSum.Text = literDepSum.ToString();
            this.tblChargeKmSum.Text = kmChargeSum.ToString();
            this.tblChargeLiterSum.Text = literChargeSum.ToString();
            this.tblkWhSum.Text = kWhSum.ToString();

            this.uctQualification.Qualification = qualification;

            // Runs only on success and after the fields are filled, since the failure path has
            // already hidden the whole data panel.
            SetVisibleRowsByDataset(dataset);
        }

        /// <summary>
        /// Electric hides the fuel row and NonHybridOrMildHybrid hides the kWh row. Only PluginHybrid shows the
        /// charge-depleting and charge-increasing rows.
        /// </summary>
        private void SetVisibleRowsByDataset(ObfcmDataset dataset)
        {
            this.stpLiter.Visibility = dataset == ObfcmDataset.Electric ? Visibility.Collapsed : Visibility.Visible;
            this.stpPluginOnly.Visibility = dataset == ObfcmDataset.PluginHybrid ? Visibility.Visible : Visibility.Collapsed;
            this.stpKWh.Visibility = dataset == ObfcmDataset.NonHybridOrMildHybrid ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
