using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EldaTo.Devices;
using EldaTo.Localize;

namespace EldaTo.Devices.Visual
{
    /// <summary>
    /// Interaction logic for EldaToMaster3Settings.xaml
    /// </summary>
    public partial class EldaToMaster3Settings : UserControl
    {
        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public EldaToMaster3 Device { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EldaToMaster3Settings"/> class.
        /// </summary>
        public EldaToMaster3Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EldaToMaster3Settings"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public EldaToMaster3Settings(EldaToMaster3 device)
        {
            // Device is set before InitializeComponent so it is already in place while the XAML
            // loads.
            Device = device;
            InitializeComponent();
        }

        /// <summary>
        /// Gets the localized name.
        /// </summary>
        /// <value>
        /// The localized name.
        /// </value>
        public static string LocalizedName
        {
            // Static, so the name can be read without creating the control.
            get
            {
                return Loki.Localize("str:EldaToMaster3");
            }
        }

        private async void btnAutoSetup_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button keeps a second setup from starting while one is awaited. If
            // OneClickSetupAsync throws, its message is shown and the button and throbber are restored.
            btnAutoSetup.IsEnabled = false;
            thrAutoSetup.Visibility = Visibility.Visible;
            bool success;
            try
            {
                // A false result is reported as no device found.
                success = await Device.OneClickSetupAsync();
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
            if (success)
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
