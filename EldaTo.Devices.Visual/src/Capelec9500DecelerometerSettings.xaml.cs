using System;
using System.Windows;
using System.Windows.Controls;
using EldaTo.Localize;
using EldaTo.Visual;

namespace EldaTo.Devices.Visual

{
    /// <summary>
    /// Interaction logic for Capelec9500DecelerometerSettings.xaml
    /// </summary>
    public partial class Capelec9500DecelerometerSettings : UserControl
    {
        public Capelec9500Decelerometer Device { get; set; }

        public Capelec9500DecelerometerSettings(Capelec9500Decelerometer device)
        {
            Device = device;
            InitializeComponent();
        }

        public static string LocalizedName => Loki.Localize("str:Capelec9500Decelerometer");

        /// <summary>
        /// The button is disabled and the throbber shown only while the setup runs, so a second
        /// click cannot start an overlapping setup. If OneClickSetupAsync throws, both are
        /// restored and its message is shown.
        /// </summary>
        private async void btnAutoSetup_Click(object sender, RoutedEventArgs e)
        {
            btnAutoSetup.IsEnabled = false;
            thrAutoSetup.Visibility = Visibility.Visible;
            bool deviceFound;
            try
            {
                deviceFound = await Device.OneClickSetupAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                thrAutoSetup.Visibility = Visibility.Hidden;
                btnAutoSetup.IsEnabled = true;
            }

            if (deviceFound)
            {
                MessageBox.Show(Loki.Localize("str:DeviceSetupSucceeded"));
            }
            else
            {
                MessageBox.Show(Loki.Localize("str:DeviceSetupNotFound"));
            }
        }
    }
}
