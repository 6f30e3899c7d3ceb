/*
 * A connection status control whose connect and disconnect buttons act on whichever Device is its
 * current DataContext. Three bool dependency properties, all defaulting to true, carry the
 * visibility of the device name and of the two buttons. This code only registers and stores them;
 * nothing here reads them. Being dependency properties, they can be set from XAML, styles or
 * bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EldaTo.Localize;

namespace EldaTo.Devices.Visual
{
    /// <summary>
    /// Interaction logic for ConnectionStatusIndicator.xaml
    /// </summary>
    public partial class ConnectionStatusIndicator : UserControl
    {
        /// <summary>
        /// The default of true in PropertyMetadata applies to any instance whose consumer never
        /// sets the property.
        /// </summary>
        public static readonly DependencyProperty IsDeviceNameVisibleProperty =
            DependencyProperty.Register(
                nameof(IsDeviceNameVisible),
                typeof(bool),
                typeof(ConnectionStatusIndicator),
                new PropertyMetadata(true));

        public bool IsDeviceNameVisible
        {
            get => (bool)GetValue(IsDeviceNameVisibleProperty);
            set => SetValue(IsDeviceNameVisibleProperty, value);
        }

        public static readonly DependencyProperty IsConnectButtonVisibleProperty =
            DependencyProperty.Register(
                nameof(IsConnectButtonVisible),
                typeof(bool),
                typeof(ConnectionStatusIndicator),
                new PropertyMetadata(true));

        public bool IsConnectButtonVisible
        {
            get => (bool)GetValue(IsConnectButtonVisibleProperty);
            set => SetValue(IsConnectButtonVisibleProperty, value);
        }

        public static readonly DependencyProperty IsDisconnectButtonVisibleProperty =
            DependencyProperty.Register(
                nameof(IsDisconnectButtonVisible),
                typeof(bool),
                typeof(ConnectionStatusIndicator),
                new PropertyMetadata(true));

        public bool IsDisconnectButtonVisible
        {
            get => (bool)GetValue(IsDisconnectButtonVisibleProperty);
            set => SetValue(IsDisconnectButtonVisibleProperty, value);
        }

        public ConnectionStatusIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext is read on every click, so the button follows whatever device is bound
        /// at that moment; a null context or one that is not a Device makes the click do nothing.
        /// </summary>
        private async void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            Device device = DataContext as Device;
            if (device != null)
            {
                await device.ConnectAsync();
            }
        }

        /// <summary>
        /// Same lookup as for connect: with no Device in the DataContext the click is ignored.
        /// </summary>
        private async void btnDisonnect_Click(object sender, RoutedEventArgs e)
        {
            Device device = DataContext as Device;
            if (device != null)
            {
                await device.DisconnectAsync();
            }
        }
    }
}
