/*
 * A test panel for one Capelec9500Decelerometer. Its buttons connect and disconnect the device,
 * list serial port names by medium, list stored measure ids and show one measurement, all in
 * tblInfo. The device is held twice: as its concrete type for the connection calls, and as
 * IDeceleroMeter for the measurement queries. Both fields point to the same object, set by the
 * device constructor, which also subscribes the handler that recolors ellConnected on each
 * connection status change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EldaTo.Localize;
using EldaTo.Log;
using EldaTo.Toolbox;

namespace EldaTo.Devices.Visual
{
    /// <summary>
    /// Interaction logic for Capelec9500DecelerometerTest.xaml
    /// </summary>
    public partial class Capelec9500DecelerometerTest : UserControl
    {
        private Capelec9500Decelerometer Device;
        /// <summary>
        /// The same instance as Device, typed as the interface so that the list and measurement
        /// queries go through IDeceleroMeter.
        /// </summary>
        private IDeceleroMeter Decelerometer;

        public Capelec9500DecelerometerTest()
        {
            InitializeComponent();
        }

        public Capelec9500DecelerometerTest(Capelec9500Decelerometer device)
            : this()
        {
            Device = device;
            Decelerometer = Device;
            Device.ConnectionStatusChanged += Device_ConnectionStatusChanged;
        }

        private async void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            await Device.ConnectAsync();
        }

        private async void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            await Device.DisconnectAsync();
        }

        private async void Device_ConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            await Util.RunUiActionAsync(() =>
            {
                // Connecting and Disconnecting share orange, so only the end states differ in
                // colour; a status outside these four cases, such as None, leaves the current fill
                // unchanged.
                switch (e.Status)
                {
                    case ConnectionStatus.Disconnected:
                        ellConnected.Fill = Brushes.LightGray;
                        break;

                    case ConnectionStatus.Connecting:
                        ellConnected.Fill = Brushes.Orange;
                        break;

                    case ConnectionStatus.Connected:
                        ellConnected.Fill = Brushes.LimeGreen;
                        break;

                    case ConnectionStatus.Disconnecting:
                        ellConnected.Fill = Brushes.Orange;
                        break;
                }
            });
        }

        private async void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            // The text is built in three sections, each awaited in turn, so tblInfo grows as each
            // port query completes; every name is followed by a space, so ports COM3 and COM5 add
            // "COM3 COM5 ".
            tblInfo.Text = Loki.Localize("str:TestPanelAllPorts");
            foreach (string port in await SerialDevice.GetSerialPortNamesAsync(SerialPortMedium.All))
            {
                tblInfo.Text += port + " ";
            }

            tblInfo.Text += Loki.Localize("str:TestPanelWiredPorts");
            foreach (string port in await SerialDevice.GetSerialPortNamesAsync(SerialPortMedium.Wire))
            {
                tblInfo.Text += port + " ";
            }

            tblInfo.Text += Loki.Localize("str:TestPanelBluetoothPorts");
            foreach (string port in await SerialDevice.GetSerialPortNamesAsync(SerialPortMedium.Bluetooth))
            {
                tblInfo.Text += port + " ";
            }
        }

        private async void btnGetList_Click(object sender, RoutedEventArgs e)
        {
            string[] ids = await Decelerometer.GetMeasureIdsAsync();
            // A null result and an empty array give the same failure message, and in both cases
            // tblInfo keeps its previous text.
            if (ids == null)
            {
                MessageBox.Show(Loki.Localize("str:TestPanelGetListFailed"));
                return;
            }

            if (ids.Length == 0)
            {
                MessageBox.Show(Loki.Localize("str:TestPanelGetListFailed"));
                return;
            }

            // tblInfo is cleared first, then gets one id per line, each ended by CRLF.
            tblInfo.Text = "";
            foreach (string id in ids)
            {
                tblInfo.Text += id + "\r\n";
            }
        }

        private async void btnGetMeas_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DecelerationData meas = await Decelerometer.GetMeasureAsync("01");

                // A null measurement shows nothing and leaves tblInfo unchanged; only exceptions
                // reach the message box below.
                if (meas != null)
                {
                    // The localized template gets six arguments in this order: long date and long
                    // time joined by two spaces, average and maximum deceleration, speed,
                    // distance, and whether a deceleration graph came with the measurement.
                    tblInfo.Text = Loki.Localize(
                        "str:TestPanelMeasureResult",
                        meas.TimeStamp.ToLongDateString() + "  " + meas.TimeStamp.ToLongTimeString(),
                        meas.DecelerationAvg,
                        meas.DecelerationMax,
                        meas.SpeedKmPerHours,
                        meas.DistanceMeters,
                        Loki.Localize(meas.DecelerationGraph == null ? "str:TestPanelNotAvailable" : "str:TestPanelAvailable"));
                }
            }
            catch (Exception ex)
            {
                // The exception is logged before it is shown, so the log keeps it even after the
                // message box is dismissed.
                Log.Log.Add(ex);
                MessageBox.Show(ex.Message, Loki.Localize("str:TestPanelErrorCaption"));
            }
        }
    }
}
