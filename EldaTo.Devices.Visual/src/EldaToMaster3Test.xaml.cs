/*
 * Drives one EldaToMaster3 from a WPF test panel, using the same object as the master device, as
 * an IRemoteController and as an IPedalPowerMeter. Device events arrive off the UI thread and are
 * passed to Util.RunUiActionAsync before any control is touched. A 1 s status timer runs only
 * while connected: it polls the device's counters and rebuilds the slave list every fifth tick. A
 * 300 ms button timer blanks the last remote button shown. Button handlers read text boxes and
 * combo boxes, fall back to zero or a default on bad input, and forward the values to device
 * commands; the two calibration handlers also derive multipliers from live raw and offset values.
 */
using Microsoft.Win32;
using EldaTo.Localize;
using EldaTo.Log;
using EldaTo.Toolbox;
using EldaTo.Visual;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Timer = System.Timers.Timer;

namespace EldaTo.Devices.Visual {
    /// <summary>
    /// Function:
    ///     RF3® device test user control.
    /// </summary>
    public partial class EldaToMaster3Test : UserControl {
        /// <summary>
        /// Standard gravity in m/s². Pedal calibration multiplies the entered load by it before
        /// dividing by the raw delta, so a load of 10 becomes 98.0665.
        /// </summary>
        private const double g = 9.80665;
        /// <summary>
        /// With the 1000 ms status interval, the slave list is rebuilt about every 5 seconds while
        /// the other fields refresh every second.
        /// </summary>
        private const int deviceListTickDivider = 5;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why both handlers
        /// route their control updates through Util.RunUiActionAsync.
        /// </summary>
        private readonly Timer statusTimer;
        /// <summary>
        /// Acts as a one-shot: its handler stops it first, and each button press restarts it.
        /// </summary>
        private readonly Timer buttonTimer;
        /// <summary>
        /// Cycles 0..4 and is not reset when the timer stops, so the cycle carries over from one
        /// connection to the next.
        /// </summary>
        private int statusTickCounter;

        /// <summary>
        /// Remote and Pedal below hold this same object under its two interface views; every
        /// handler dereferences these fields, so only the device constructor leaves the panel
        /// usable.
        /// </summary>
        private EldaToMaster3 Device;
        private IRemoteController Remote;
        private IPedalPowerMeter Pedal;

        /// <summary>
        /// Creates the timers but attaches no device, so the fields above stay null and the device
        /// constructor must be used before any timer or button fires.
        /// </summary>
        public EldaToMaster3Test() {
            InitializeComponent();
            statusTimer = new Timer(1000);
            statusTimer.Elapsed += statusTimer_Elapsed;
            buttonTimer = new Timer(300);
            buttonTimer.Elapsed += buttonTimer_Elapsed;
        }

        /// <summary>
        /// Subscribes to every device event before painting the indicators. All three indicators
        /// start as Disabled (gray) until events arrive; the pressure indicator is afterwards
        /// refreshed by the status poll, not by an event.
        /// </summary>
        public EldaToMaster3Test(EldaToMaster3 device) : this() {
            Device = device;
            Device.ConnectionStatusChanged += Device_ConnectionStatusChanged;
            Remote = device;
            Remote.StatusChanged += Remote_StatusChanged;
            Remote.ButtonPressed += Remote_ButtonPressed;
            Pedal = device;
            Pedal.StatusChanged += Pedal_StatusChanged;
            Pedal.PedalPowerDataReceived += Pedal_PedalPowerDataReceived;
            tbxActivePressureMeterId.Text = Device.ActiveAirPressureMeterId.ToString();
            SetRectangleByDeviceStatus(rctRemoteStatus, DeviceStatus.Disabled, null);
            SetRectangleByDeviceStatus(rctPedalStatus, DeviceStatus.Disabled, null);
            SetRectangleByDeviceStatus(rctPressureStatus, DeviceStatus.Disabled, null);
        }

        /// <summary>
        /// Maps a status to a fill colour; any unlisted value is gray. The tooltip adds information
        /// only when it is not null: Error with "timeout" gives "Error: timeout", while Error with
        /// null gives just "Error".
        /// </summary>
        private void SetRectangleByDeviceStatus(Rectangle rectangle, DeviceStatus status, string information) {
            SolidColorBrush brush;
            switch (status) {
                case DeviceStatus.Disabled:
                    brush = Brushes.LightGray;
                    break;
                case DeviceStatus.StandBy:
                    brush = Brushes.Orange;
                    break;
                case DeviceStatus.Enabled:
                    brush = Brushes.LimeGreen;
                    break;
                case DeviceStatus.Error:
                    brush = Brushes.Red;
                    break;
                default:
                    brush = Brushes.LightGray;
                    break;
            }
            rectangle.Fill = brush;
            rectangle.ToolTip = status.ToString() + (information != null ? ": " : "") + information;
        }

        /// <summary>
        /// Tries the current culture first, then the invariant culture with commas changed to dots.
        /// Under en-US, "1,5" fails the first parse because NumberStyles.Float does not allow
        /// thousands separators, and it then parses as 1.5; under de-DE it parses as 1.5 at once.
        /// Null text becomes empty, which fails both parses.
        /// </summary>
        private bool TryGetDouble(TextBox textBox, out double value) {
            string text = (textBox.Text ?? "").Trim();
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                || double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Returns 0 for empty, non-numeric or out-of-range text (for example "300"), so a real 0
        /// cannot be told apart from bad input.
        /// </summary>
        private byte GetByte(TextBox textBox) {
            byte value;
            if (!byte.TryParse((textBox.Text ?? "").Trim(), out value)) {
                return 0;
            }
            return value;
        }

        /// <summary>
        /// Returns the enum's zero value when nothing is selected or the item is not an
        /// Rf3DeviceType.
        /// </summary>
        private Rf3DeviceType GetDeviceType(ComboBox comboBox) {
            if (comboBox.SelectedItem is Rf3DeviceType deviceType) {
                return deviceType;
            }
            return default(Rf3DeviceType);
        }

        private Rf3LcdColor GetLcdColor(ComboBox comboBox) {
            if (comboBox.SelectedItem is Rf3LcdColor color) {
                return color;
            }
            return Rf3LcdColor.Black;
        }

        /// <summary>
        /// The counter is raised before the check, so after a fresh start the list is rebuilt on
        /// the 5th, 10th, ... tick, not the first. Index 0 in the version and packet queries is the
        /// master, as in BuildDeviceList.
        /// </summary>
        private async void statusTimer_Elapsed(object sender, ElapsedEventArgs e) {
            if (++statusTickCounter >= deviceListTickDivider) {
                statusTickCounter = 0;
            }
            await Util.RunUiActionAsync(() => {
                tbxFrequency.Text = Device.DataFrequency.ToString();
                tbxByteBufferLoad.Text = Device.ByteBufferLoad.ToString();
                tbxPacketBufferLoad.Text = Device.PacketBufferLoad.ToString();
                tbxMeasureFrequency.Text = Device.MeasureFrequency.ToString();
                rctMaster.Fill = Device.MasterPresent ? Brushes.LimeGreen : Brushes.LightGray;
                tbxMasterVersion.Text = Device.GetSoftwareVersion(0).ToString();
                tbxMasterPackets.Text = Device.GetWaitingPackets(0).ToString();
                SetRectangleByDeviceStatus(rctPressureStatus, Device.AirPressureMeterStatus, null);
                tbxPressureData.Text = Loki.Localize("str:TestPanelMasterPressureData", Device.AirPressure, Device.AirPressureRaw, Device.AirPressureOffset, Device.AirPressureMultiplier);
                if (statusTickCounter == 0) {
                    tbxDevices.Text = BuildDeviceList();
                }
            }, null);
        }

        /// <summary>
        /// Stops before clearing, so the text is blanked once, 300 ms after the latest press, not
        /// periodically.
        /// </summary>
        private async void buttonTimer_Elapsed(object sender, ElapsedEventArgs e) {
            buttonTimer.Stop();
            await Util.RunUiActionAsync(() => {
                tbxRemoteButton.Text = "";
            }, null);
        }

        /// <summary>
        /// Takes the four device lists once at the start. Each installed entry is a byte that
        /// Rf3Util splits into a type and an id; a slave counts as online when its id appears in
        /// any of the three online lists. Master and slave lines use Append, so any line break
        /// after them comes from the localized template.
        /// </summary>
        private string BuildDeviceList() {
            List<byte> installedDevices = Device.InstalledDevices;
            List<byte> remoteControllers = Device.RemoteControllers;
            List<byte> airPressureMeters = Device.AirPressureMeters;
            List<byte> unknownDevices = Device.UnknownDevices;
            StringBuilder builder = new StringBuilder();
            if (!Device.MasterPresent) {
                builder.AppendLine(Loki.Localize("str:TestPanelMasterNotResponding"));
            } else {
                builder.Append(Loki.Localize("str:TestPanelMasterLine", Device.GetSoftwareVersion(0), Device.GetWaitingPackets(0)));
            }
            if (installedDevices.Count == 0) {
                builder.AppendLine(Loki.Localize("str:TestPanelNoSlaveInstalled"));
            } else {
                // Entries are listed in the order the device returns them, with each slave's
                // version and waiting-packet count queried by id.
                foreach (byte installed in installedDevices) {
                    Rf3DeviceType deviceType = Rf3Util.ByteToDeviceType(installed);
                    byte id = Rf3Util.ByteToId(installed);
                    bool online = remoteControllers.Contains(id) || airPressureMeters.Contains(id) || unknownDevices.Contains(id);
                    builder.Append(Loki.Localize("str:TestPanelSlaveLine",
                        deviceType.ToString() + " #" + id.ToString(),
                        Device.GetSoftwareVersion(id),
                        Device.GetWaitingPackets(id),
                        Loki.Localize(online ? "str:TestPanelSlaveOnline" : "str:TestPanelSlaveOffline")));
                }
            }
            // Unknown ids are joined as decimal numbers, for example "12, 40".
            if (unknownDevices.Count > 0) {
                builder.AppendLine(Loki.Localize("str:TestPanelUnknownDevices", string.Join(", ", unknownDevices)));
            }
            return builder.ToString();
        }

        /// <summary>
        /// The outcome is shown only through ConnectionStatusChanged, which starts or stops status
        /// polling.
        /// </summary>
        private async void btnConnect_Click(object sender, RoutedEventArgs e) {
            await Device.ConnectAsync();
        }

        private async void btnDisconnect_Click(object sender, RoutedEventArgs e) {
            await Device.DisconnectAsync();
        }

        /// <summary>
        /// Disconnected stops polling and blanks every polled field; Connecting and Disconnecting
        /// only turn the indicator orange; Connected turns it green and starts the status timer.
        /// </summary>
        private async void Device_ConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e) {
            await Util.RunUiActionAsync(() => {
                switch (e.Status) {
                    case ConnectionStatus.Disconnected:
                        ellConnected.Fill = Brushes.LightGray;
                        statusTimer.Stop();
                        tbxFrequency.Text = tbxByteBufferLoad.Text = tbxPacketBufferLoad.Text = tbxMeasureFrequency.Text = null;
                        tbxMasterVersion.Text = tbxMasterPackets.Text = null;
                        rctMaster.Fill = Brushes.LightGray;
                        tbxDevices.Text = null;
                        break;
                    case ConnectionStatus.Connecting:
                    case ConnectionStatus.Disconnecting:
                        ellConnected.Fill = Brushes.Orange;
                        break;
                    case ConnectionStatus.Connected:
                        ellConnected.Fill = Brushes.LimeGreen;
                        statusTimer.Start();
                        break;
                }
            }, null);
        }

        private async void btnRemoteEnable_Click(object sender, RoutedEventArgs e) {
            await Remote.EnableAsync();
        }

        private async void btnRemoteDisable_Click(object sender, RoutedEventArgs e) {
            await Remote.DisableAsync();
        }

        /// <summary>
        /// Disabling the remote also clears the last button shown.
        /// </summary>
        private async void Remote_StatusChanged(object sender, DeviceStatusChangedEventArgs e) {
            await Util.RunUiActionAsync(() => {
                SetRectangleByDeviceStatus(rctRemoteStatus, e.Status, e.Information);
                if (e.Status == DeviceStatus.Disabled) {
                    tbxRemoteButton.Text = null;
                }
            }, null);
        }

        /// <summary>
        /// Stop followed by Start restarts the 300 ms countdown, so each press keeps its button
        /// visible for a full interval after the latest press.
        /// </summary>
        private async void Remote_ButtonPressed(object sender, RemoteControllerButtonPressedEventArgs e) {
            buttonTimer.Stop();
            buttonTimer.Start();
            await Util.RunUiActionAsync(() => {
                tbxRemoteButton.Text = e.Button.ToString();
            }, null);
        }

        private async void btnPedalEnable_Click(object sender, RoutedEventArgs e) {
            await Pedal.EnableAsync();
        }

        private async void btnPedalDisable_Click(object sender, RoutedEventArgs e) {
            await Pedal.DisableAsync();
        }

        /// <summary>
        /// Disabling the pedal meter clears its last readings.
        /// </summary>
        private async void Pedal_StatusChanged(object sender, DeviceStatusChangedEventArgs e) {
            await Util.RunUiActionAsync(() => {
                SetRectangleByDeviceStatus(rctPedalStatus, e.Status, e.Information);
                if (e.Status == DeviceStatus.Disabled) {
                    tbxPedalData.Text = null;
                }
            }, null);
        }

        /// <summary>
        /// Shows the received power and analog value next to the device's current offset and
        /// multiplier, so a calibration can be checked right after it is set.
        /// </summary>
        private async void Pedal_PedalPowerDataReceived(object sender, PedalPowerDataReceivedEventArgs e) {
            await Util.RunUiActionAsync(() => {
                tbxPedalData.Text = Loki.Localize("str:TestPanelPedalCalibData", e.PedalPowerData.PedalPower, e.PedalPowerData.PedalPowerAnalog, Device.PedalPowerOffset, Device.PedalPowerMultiplier);
            }, null);
        }

        /// <summary>
        /// In direct mode the entered value is the multiplier. Otherwise multiplier = load * g /
        /// (raw - offset): load 20, raw 1200, offset 200 gives delta 1000 and multiplier 0.196133.
        /// A zero delta is refused, since it would divide by zero. The result is narrowed to float
        /// before it is sent.
        /// </summary>
        private void btnPedalSetMultiplier_Click(object sender, RoutedEventArgs e) {
            double load;
            if (!TryGetDouble(tbxPedalLoad, out load)) {
                MessageBox.Show(Loki.Localize("str:TestPanelLoadNotANumber"), Loki.Localize("str:TestPanelErrorCaption"));
                return;
            }
            double multiplier;
            if (cbxPedalDirectMultiplier.IsChecked.GetValueOrDefault()) {
                multiplier = load;
            } else {
                double delta = Device.PedalPowerRaw - Device.PedalPowerOffset;
                if (delta == 0d) {
                    MessageBox.Show(Loki.Localize("str:TestPanelNoDataForFactor"), Loki.Localize("str:TestPanelErrorCaption"));
                    return;
                }
                multiplier = load * g / delta;
            }
            if (!Device.SetPedalPowerMultiplier((float)multiplier)) {
                MessageBox.Show(Loki.Localize("str:TestPanelNoRemoteController"), Loki.Localize("str:TestPanelErrorCaption"));
            }
        }

        private async void btnPressureEnable_Click(object sender, RoutedEventArgs e) {
            await Device.EnableAirPressureAsync();
        }

        private async void btnPressureDisable_Click(object sender, RoutedEventArgs e) {
            await Device.DisableAirPressureAsync();
        }

        /// <summary>
        /// Text that is not a valid byte sets meter id 0.
        /// </summary>
        private void btnSetActivePressureMeterId_Click(object sender, RoutedEventArgs e) {
            Device.ActiveAirPressureMeterId = GetByte(tbxActivePressureMeterId);
        }

        /// <summary>
        /// In direct mode the entered value is the multiplier. Otherwise the raw-minus-offset delta
        /// is divided by 100 before use: pressure 2, raw 700, offset 500 gives delta 2 and
        /// multiplier 1. A zero delta is refused. The multiplier goes to
        /// Device.ActiveAirPressureMeterId, which changes only through the button above, not by
        /// editing the text box.
        /// </summary>
        private void btnPressureSetMultiplier_Click(object sender, RoutedEventArgs e) {
            double pressure;
            if (!TryGetDouble(tbxPressureLoad, out pressure)) {
                MessageBox.Show(Loki.Localize("str:TestPanelPressureNotANumber"), Loki.Localize("str:TestPanelErrorCaption"));
                return;
            }
            double multiplier;
            if (cbxPressureDirectMultiplier.IsChecked.GetValueOrDefault()) {
                multiplier = pressure;
            } else {
                double delta = (Device.AirPressureRaw - Device.AirPressureOffset) / 100d;
                if (delta == 0d) {
                    MessageBox.Show(Loki.Localize("str:TestPanelNoDataForFactor"), Loki.Localize("str:TestPanelErrorCaption"));
                    return;
                }
                multiplier = pressure / delta;
            }
            if (!Device.SetAirPressureMultiplier((float)multiplier, Device.ActiveAirPressureMeterId)) {
                MessageBox.Show(Loki.Localize("str:TestPanelPressureMeterNotOnline"), Loki.Localize("str:TestPanelErrorCaption"));
            }
        }

        /// <summary>
        /// Install, uninstall and retype all read the same type and id fields; a bad id becomes 0
        /// and no selection gives the default type.
        /// </summary>
        private void btnInstallSlave_Click(object sender, RoutedEventArgs e) {
            Device.InstallSlave(GetDeviceType(cbxSlaveType), GetByte(tbxSlaveId));
        }

        private void btnUninstallSlave_Click(object sender, RoutedEventArgs e) {
            Device.UninstallSlave(GetDeviceType(cbxSlaveType), GetByte(tbxSlaveId));
        }

        private void btnSetSlaveTypeAndId_Click(object sender, RoutedEventArgs e) {
            Device.SetSlaveTypeAndId(GetDeviceType(cbxSlaveType), GetByte(tbxSlaveId), GetDeviceType(cbxNewSlaveType), GetByte(tbxNewSlaveId));
        }

        /// <summary>
        /// A file ending in .hex, in any letter case, is decoded as Intel HEX; any other file is
        /// sent as raw bytes. A null result from the hex decoder is reported as invalid firmware.
        /// Exceptions from reading, decoding or starting programming are logged and shown instead
        /// of being thrown.
        /// </summary>
        private void btnProgram_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog dialog = new OpenFileDialog {
                DefaultExt = "hex",
                Filter = Loki.Localize("str:TestPanelFirmwareFileFilter"),
                FilterIndex = 0
            };
            if (!dialog.ShowDialog().GetValueOrDefault()) {
                return;
            }
            try {
                byte[] firmware = dialog.FileName.ToLower().EndsWith(".hex")
                    ? Rf3Util.IntelHexFileToByteArray(dialog.FileName)
                    : File.ReadAllBytes(dialog.FileName);
                if (firmware == null) {
                    MessageBox.Show(Loki.Localize("str:TestPanelInvalidFirmware"), Loki.Localize("str:TestPanelErrorCaption"));
                    return;
                }
                Device.StartProgramming(GetDeviceType(cbxProgramType), GetByte(tbxProgramId), firmware);
            } catch (Exception ex) {
                Log.Log.Add(ex);
                MessageBox.Show(ex.Message, Loki.Localize("str:TestPanelErrorCaption"));
            }
        }

        /// <summary>
        /// Sends a refresh on its own; each drawing command below also passes the refresh checkbox
        /// value.
        /// </summary>
        private void btnLcdRefresh_Click(object sender, RoutedEventArgs e) {
            Device.LcdRefresh();
        }

        private void btnLcdClear_Click(object sender, RoutedEventArgs e) {
            Device.LcdClear(cbxLcdRefresh.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// Coordinates come from the shared X1/Y1 (and X2/Y2) boxes as bytes 0..255, with bad input
        /// read as 0; a missing colour selection draws in black.
        /// </summary>
        private void btnLcdPixel_Click(object sender, RoutedEventArgs e) {
            Device.LcdPixel(GetByte(tbxLcdX1), GetByte(tbxLcdY1), GetLcdColor(cbxLcdColor), cbxLcdRefresh.IsChecked.GetValueOrDefault());
        }

        private void btnLcdLine_Click(object sender, RoutedEventArgs e) {
            Device.LcdLine(GetByte(tbxLcdX1), GetByte(tbxLcdY1), GetByte(tbxLcdX2), GetByte(tbxLcdY2), GetLcdColor(cbxLcdColor), cbxLcdRefresh.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// Takes two colours: the line colour from the first combo box and the fill colour from the
        /// second.
        /// </summary>
        private void btnLcdBar_Click(object sender, RoutedEventArgs e) {
            Device.LcdBar(GetByte(tbxLcdX1), GetByte(tbxLcdY1), GetByte(tbxLcdX2), GetByte(tbxLcdY2), GetLcdColor(cbxLcdColor), GetLcdColor(cbxLcdFillColor), cbxLcdRefresh.IsChecked.GetValueOrDefault());
        }

        private void btnLcdRectangle_Click(object sender, RoutedEventArgs e) {
            Device.LcdRectangle(GetByte(tbxLcdX1), GetByte(tbxLcdY1), GetByte(tbxLcdX2), GetByte(tbxLcdY2), GetLcdColor(cbxLcdColor), cbxLcdRefresh.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// Falls back to Large20Hun24 when no font is selected.
        /// </summary>
        private void btnLcdText_Click(object sender, RoutedEventArgs e) {
            byte x = GetByte(tbxLcdX1);
            byte y = GetByte(tbxLcdY1);
            Rf3LcdFont font = cbxLcdFont.SelectedItem is Rf3LcdFont selectedFont ? selectedFont : Rf3LcdFont.Large20Hun24;
            Device.LcdText(x, y, font, tbxLcdText.Text, cbxLcdRefresh.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// Uses X1 and X2 as the horizontal span and Y1 only; alignment falls back to Left.
        /// </summary>
        private void btnLcdTextBar_Click(object sender, RoutedEventArgs e) {
            byte x1 = GetByte(tbxLcdX1);
            byte y = GetByte(tbxLcdY1);
            byte x2 = GetByte(tbxLcdX2);
            Rf3LcdFont font = cbxLcdFont.SelectedItem is Rf3LcdFont selectedFont ? selectedFont : Rf3LcdFont.Large20Hun24;
            Rf3LcdAlign align = cbxLcdAlign.SelectedItem is Rf3LcdAlign selectedAlign ? selectedAlign : Rf3LcdAlign.Left;
            Device.LcdTextBar(x1, y, x2, font, align, tbxLcdText.Text, cbxLcdRefresh.IsChecked.GetValueOrDefault());
        }

        private void btnTestSend_Click(object sender, RoutedEventArgs e) {
        }
    }
}
