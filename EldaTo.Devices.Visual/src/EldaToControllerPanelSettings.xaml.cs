/*
 * Settings panel for a controller device that shows or hides groups of settings for the car, truck
 * and bike brake testers and for the other tester types, and runs an automatic device setup.
 * OrganizeControls decides every visibility from the current properties of Device. It runs once
 * when the control loads and again on every selection change, so picking a new drive or braking
 * mode shows or hides the matching groups at once. The auto setup button calls the device's
 * one-click setup and reports the result in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EldaTo.Localize;

namespace EldaTo.Devices.Visual
{
    /// <summary>
    /// Interaction logic for EldaToControllerPanelSettings.xaml
    /// </summary>
    public partial class EldaToControllerPanelSettings : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The device whose settings are edited; every visibility rule in OrganizeControls reads
        /// its properties.
        /// </summary>
        public EldaToControllerPanel Device { get; set; }

        public EldaToControllerPanelSettings() { }

        public EldaToControllerPanelSettings(EldaToControllerPanel device)
        {
            // Device is set before InitializeComponent so it is already assigned if a handler
            // wired in the XAML runs while the content is built.
            this.Device = device;
            InitializeComponent();
        }

        /// <summary>
        /// Expression-bodied, so the name is looked up through Loki each time it is read.
        /// </summary>
        new public static string LocalizedName => Loki.Localize("str:EldaToControllerPanel");

        private void OrganizeControls(object sender, RoutedEventArgs e)
        {
            // Selection events can fire while the XAML is still loading; this guard skips them
            // until the control is loaded, and UserControl_Loaded then runs the full pass.
            if (!this.IsLoaded)
                return;
            #region Car
            // Control visibilities based on drivemode
            stpCarBrake.Visibility = Device.CarBrakeTesterSupported ? Visibility.Visible : Visibility.Collapsed;
            // Depends only on the reverse-start flag, not on CarBrakeTesterSupported.
            stpCarReverseSequences.Visibility = Device.CarBrakeTesterReverseStartSupported ? Visibility.Visible : Visibility.Collapsed;
            // The braking sequence settings are only shown for the static braking
            // modes; any other mode collapses them.
            stpCarBrakingSequence.Visibility = new BrakeTesterBrakingMode[] { BrakeTesterBrakingMode.StaticOnDrivenAxles, BrakeTesterBrakingMode.StaticOnDrivenAxlesOnAwdAlso, BrakeTesterBrakingMode.StaticOnAllAxles, BrakeTesterBrakingMode.StaticOnAllAxlesOnAwdAlso }.Contains(Device.CarBrakeTesterBrakingMode) ? Visibility.Visible : Visibility.Collapsed;
            // Relay and inverter panels exclude each other; a drive mode that is neither collapses
            // both.
            stpCarRelayDriveModeSettings.Visibility = Device.CarBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Relay ? Visibility.Visible : Visibility.Collapsed;
            stpCarInverterDriveModeSettings.Visibility = Device.CarBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter ? Visibility.Visible : Visibility.Collapsed;
            #endregion
            #region Truck
            // Control visibilities based on drivemode
            stpTruckBrake.Visibility = Device.TruckBrakeTesterSupported ? Visibility.Visible : Visibility.Collapsed;
            stpTruckReverseSequences.Visibility = Device.TruckBrakeTesterReverseStartSupported ? Visibility.Visible : Visibility.Collapsed;
            // Same four static modes as the car section.
            stpTruckBrakingSequence.Visibility = new BrakeTesterBrakingMode[] { BrakeTesterBrakingMode.StaticOnDrivenAxles, BrakeTesterBrakingMode.StaticOnDrivenAxlesOnAwdAlso, BrakeTesterBrakingMode.StaticOnAllAxles, BrakeTesterBrakingMode.StaticOnAllAxlesOnAwdAlso }.Contains(Device.TruckBrakeTesterBrakingMode) ? Visibility.Visible : Visibility.Collapsed;
            stpTruckRelayDriveModeSettings.Visibility = Device.TruckBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Relay ? Visibility.Visible : Visibility.Collapsed;
            stpTruckInverterDriveModeSettings.Visibility = Device.TruckBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter ? Visibility.Visible : Visibility.Collapsed;
            #endregion
            #region Bike
            // Control visibilities based on drivemode
            stpBikeBrake.Visibility = Device.BikeBrakeTesterSupported ? Visibility.Visible : Visibility.Collapsed;
            // One chained assignment gives all these bike panels and the cbxBikeX2 box the same
            // visibility: when BikeBrakeTesterUsingCarTester is true, all of them collapse; when
            // it is false, all are visible.
            stpBikeChannels.Visibility = stpBikeMaxCircumference.Visibility = stpBikeMaxPayload.Visibility = stpBikeMultiplier.Visibility = stpBikeSlipSensorCircumference.Visibility = stpBikeSpeed.Visibility = stpBikeSwaps.Visibility = stpBikeWheelSensingMode.Visibility = cbxBikeX2.Visibility = stpBikeZero.Visibility = !Device.BikeBrakeTesterUsingCarTester ? Visibility.Visible : Visibility.Collapsed;
            stpBikeBrakingSequence.Visibility = new BrakeTesterBrakingMode[] { BrakeTesterBrakingMode.StaticOnDrivenAxles, BrakeTesterBrakingMode.StaticOnDrivenAxlesOnAwdAlso, BrakeTesterBrakingMode.StaticOnAllAxles, BrakeTesterBrakingMode.StaticOnAllAxlesOnAwdAlso }.Contains(Device.BikeBrakeTesterBrakingMode) ? Visibility.Visible : Visibility.Collapsed;
            stpBikeRelayDriveModeSettings.Visibility = Device.BikeBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Relay ? Visibility.Visible : Visibility.Collapsed;
            stpBikeInverterDriveModeSettings.Visibility = Device.BikeBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter ? Visibility.Visible : Visibility.Collapsed;
            #endregion
            #region Suspension
            stpSuspension.Visibility = Device.SuspensionTesterSupported ? Visibility.Visible : Visibility.Collapsed;
            #endregion
            #region Track
            stpTrackTester.Visibility = Device.TrackTesterSupported ? Visibility.Visible : Visibility.Collapsed;
            #endregion
            #region Weight
            stpWeight.Visibility = Device.WeightTesterSupported ? Visibility.Visible : Visibility.Collapsed;
            #endregion
            #region Pedal
            stpPedal.Visibility = Device.PedalPowerMeterSupported ? Visibility.Visible : Visibility.Collapsed;
            #endregion
            #region Pressure
            stpPressure.Visibility = Device.AirPressureMeterSupported ? Visibility.Visible : Visibility.Collapsed;
            #endregion
        }

        /// <summary>
        /// sender and e are not used by OrganizeControls, so passing null for the event args is
        /// harmless.
        /// </summary>
        private void SelectionChanged(object sender, SelectionChangedEventArgs e) => OrganizeControls(this, null);

        private void UserControl_Loaded(object sender, RoutedEventArgs e) => OrganizeControls(this, null);

        private async void btnAutoSetup_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled so a second setup cannot start while one is still awaited,
            // and the progress element is shown.
            btnAutoSetup.IsEnabled = false;
            thrAutoSetup.Visibility = Visibility.Visible;

            bool found;
            try
            {
                // async void handler, so any exception from the setup has to be caught here;
                // nothing above this handler would see it.
                found = await Device.OneClickSetupAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // The return keeps found definitely assigned at the check below. The finally block
                // runs only after the modal message box closes, so the button stays disabled until
                // then.
                return;
            }
            finally
            {
                // Runs on success and on failure, restoring the button and hiding the progress
                // element.
                thrAutoSetup.Visibility = Visibility.Hidden;
                btnAutoSetup.IsEnabled = true;
            }
            // A false result means the setup completed without finding the device, which is
            // reported differently from an exception.
            if (found)
                MessageBox.Show(Loki.Localize("str:DeviceSetupSucceeded"));
            else
                MessageBox.Show(Loki.Localize("str:DeviceSetupNotFound"));
        }
    }
}
