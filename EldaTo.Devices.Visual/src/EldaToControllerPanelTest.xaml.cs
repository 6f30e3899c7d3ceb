using System;
using System.Timers;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using EldaTo.Devices;
using EldaTo.Localize;
using EldaTo.Toolbox;
using EldaTo.Visual;

namespace EldaTo.Devices.Visual
{
	/// <summary>
	/// Interaction logic for EldaToControllerPanelTest.xaml
	/// </summary>
	public partial class EldaToControllerPanelTest : UserControl
	{
		#region Variables

		private EldaToControllerPanel Device;

		private IRemoteController Remote;
		private ICarBrakeTester Car;
		private ITruckBrakeTester Truck;
		private IBikeBrakeTester Bike;
		private ISuspensionTester Suspension;
		private ITrackTester Track;
		private IWeightTester Weight;
		private IPedalPowerMeter Pedal;
		private IAirPressureMeter Pressure;

		private Timer freqTimer = new Timer();
		private Timer buttonTimer = new Timer();

		#endregion

		#region Initialization

		/// <summary>
		/// Create a new panel.
		/// </summary>
		public EldaToControllerPanelTest()
		{
			InitializeComponent();

			// Interval is in milliseconds: the rate and buffer loads refresh about ten times a
			// second, and only while connected, because the connection handler starts and stops
			// this timer.
			freqTimer.Interval = 100;
			freqTimer.Elapsed += freqTimer_Elapsed;

			// 300 ms is how long a pressed remote button name stays shown before
			// buttonTimer_Elapsed clears it.
			buttonTimer.Interval = 300;
			buttonTimer.Elapsed += buttonTimer_Elapsed;
		}

		/// <summary>
		/// Create a new panel for controlling the given device.
		/// </summary>
		/// <param name="device"></param>
		public EldaToControllerPanelTest(EldaToControllerPanel device)
			: this()
		{
			// One device object implements every tester interface, so each field below refers to
			// the same instance viewed through a different interface, and every event is wired to
			// it here. The parameterless constructor leaves all of them null, so any button or
			// timer that uses them would then throw.
			Device = device;
			Device.ConnectionStatusChanged += Driver_ConnectionStatusChanged;
			Device.RelaysChanged += Driver_RelaysChanged;

			Remote = device;
			Remote.ButtonPressed += Remote_ButtonPressed;
			Remote.StatusChanged += Remote_StatusChanged;

			Car = device;
			Car.StatusChanged += Car_StatusChanged;
			Car.RollerStatusChanged += Car_RollerStatusChanged;
			Car.WheelSensorStatusChanged += Car_WheelSensorStatusChanged;
			Car.BrakeDataReceived += Car_BrakeDataReceived;

			Truck = device;
			Truck.StatusChanged += Truck_StatusChanged;
			Truck.RollerStatusChanged += Truck_RollerStatusChanged;
			Truck.WheelSensorStatusChanged += Truck_WheelSensorStatusChanged;
			Truck.BrakeDataReceived += Truck_BrakeDataReceived;

			Bike = device;
			Bike.StatusChanged += Bike_StatusChanged;
			Bike.RollerStatusChanged += Bike_RollerStatusChanged;
			Bike.WheelSensorStatusChanged += Bike_WheelSensorStatusChanged;
			Bike.BrakeDataReceived += Bike_BrakeDataReceived;

			Suspension = device;
			Suspension.StatusChanged += Suspension_StatusChanged;
			Suspension.MotorStatusChanged += Suspension_MotorStatusChanged;
			Suspension.SuspensionDataReceived += Suspension_SuspensionDataReceived;

			Track = device;
			Track.StatusChanged += Track_StatusChanged;
			Track.TrackDataReceived += Track_TrackDataReceived;

			Weight = device;
			Weight.StatusChanged += Weight_StatusChanged;
			Weight.WeightDataReceived += Weight_SuspensionDataReceived;

			Pedal = device;
			Pedal.StatusChanged += Pedal_StatusChanged;
			Pedal.PedalPowerDataReceived += Pedal_PedalPowerDataReceived;

			Pressure = device;
			Pressure.StatusChanged += Pressure_StatusChanged;
			Pressure.AirPressureDataReceived += Pressure_AirPressureDataReceived;

			// Update panel
			SetRectangleByDeviceStatus(rctRemoteStatus, DeviceStatus.Disabled);
			// The status rectangles start out Disabled, grey with a Disabled tooltip, until the
			// device raises its first StatusChanged event.
			SetRectangleByDeviceStatus(rctCarStatus, DeviceStatus.Disabled);
			SetRectangleByDeviceStatus(rctTruckStatus, DeviceStatus.Disabled);
			SetRectangleByDeviceStatus(rctBikeStatus, DeviceStatus.Disabled);
			SetRectangleByDeviceStatus(rctSuspensionStatus, DeviceStatus.Disabled);
			SetRectangleByDeviceStatus(rctTrackStatus, DeviceStatus.Disabled);
			SetRectangleByDeviceStatus(rctWeightStatus, DeviceStatus.Disabled);
			SetRectangleByDeviceStatus(rctPedalStatus, DeviceStatus.Disabled);
			SetRectangleByDeviceStatus(rctPressureStatus, DeviceStatus.Disabled);

		}

		#endregion

		#region Timer Events

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread pool thread, so every control access is
		/// marshalled through Util.RunUiActionAsync; the device values are read inside the UI
		/// action, at the moment it runs.
		/// </summary>
		private async void freqTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				tbxFrequency.Text = Device.DataFrequency.ToString();
				tbxByteBufferLoad.Text = Device.ByteBufferLoad.ToString();
				tbxPacketBufferLoad.Text = Device.PacketBufferLoad.ToString();
			});
		}

		/// <summary>
		/// The timer is stopped first so the clear runs once per press; System.Timers.Timer repeats
		/// by default, and only a new button press restarts it.
		/// </summary>
		private async void buttonTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			buttonTimer.Stop();

			await Util.RunUiActionAsync(() =>
			{
				tbxRemoteButton.Text = "";
			});
		}

		#endregion

		#region Visual Methods

		/// <summary>
		/// Sets the given rectangle's color based on the devices status.
		/// </summary>
		/// <param name="rectangle"></param>
		/// <param name="status"></param>
		private void SetRectangleByDeviceStatus(Rectangle rectangle, DeviceStatus status, string information = null)
		{
			switch (status)
			{
				case DeviceStatus.Disabled:
					rectangle.Fill = Brushes.LightGray;
					break;

				case DeviceStatus.StandBy:
					rectangle.Fill = Brushes.Orange;
					break;

				case DeviceStatus.Enabled:
					rectangle.Fill = Brushes.LimeGreen;
					break;

				case DeviceStatus.Error:
					rectangle.Fill = Brushes.Red;
					break;

				// Any status not listed above falls back to the Disabled grey.
				default:
					rectangle.Fill = Brushes.LightGray;
					break;
			}

			// The tooltip shows the status name, followed by ": " and the information only when
			// information is not null. Example: Error with "Timeout" gives "Error: Timeout"; Ready
			// with null gives "Ready".
			rectangle.ToolTip = status.ToString() + (information == null ? "" : ": ") + information;
		}

		/// <summary>
		/// Sets the given rectangle's color based on the rotations status.
		/// </summary>
		/// <param name="rectangle"></param>
		/// <param name="status"></param>
		private void SetRectangleByRotationStatus(Rectangle rectangle, RotationStatus status)
		{
			switch (status)
			{
				case RotationStatus.None:
					rectangle.Fill = Brushes.LightGray;
					break;

				// Speeding up and slowing down share the orange colour, so the tooltip is the only
				// thing that tells them apart.
				case RotationStatus.Starting:
				case RotationStatus.Stopping:
					rectangle.Fill = Brushes.Orange;
					break;

				case RotationStatus.Rotating:
					rectangle.Fill = Brushes.LimeGreen;
					break;

				case RotationStatus.Braking:
					rectangle.Fill = Brushes.Red;
					break;

				// Any rotation status not listed above falls back to the NotAvailable grey.
				default:
					rectangle.Fill = Brushes.LightGray;
					break;
			}

			rectangle.ToolTip = status.ToString();
		}

		#endregion

		#region Connection Methods

		/// <summary>
		/// Start the connection process when the connected button is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnConnect_Click(object sender, RoutedEventArgs e)
		{
			// Async void handler: an exception from ConnectAsync is not caught here and goes to
			// the dispatcher.
			await Device.ConnectAsync();
		}

		/// <summary>
		/// Stop the connection process when the disconnect button is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnDisonnect_Click(object sender, RoutedEventArgs e)
		{
			await Device.DisconnectAsync();
		}

		/// <summary>
		/// Change the panel based on the connection status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Driver_ConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				// Connecting and Disconnecting both show orange, and neither of them touches the
				// timer or the version fields.
				switch (e.Status)
				{
					case ConnectionStatus.Disconnected:
						ellConnected.Fill = Brushes.LightGray;
						tbxVersion.Text = null;
						tbxSerial.Text = null;

						freqTimer.Stop();
						break;

					case ConnectionStatus.Connecting:
						ellConnected.Fill = Brushes.Orange;
						break;

					case ConnectionStatus.Connected:
						ellConnected.Fill = Brushes.LimeGreen;
						// Firmware version and serial number are only read once Connected is
						// reported, and are cleared again on Disconnected.
						tbxVersion.Text = Device.FirmwareVersion.ToString();
						tbxSerial.Text = Device.SerialNumber;

						// The rate and buffer polling runs only while connected, so the device
						// values are never read while the unit is disconnected.
						freqTimer.Start();
						break;

					case ConnectionStatus.Disconnecting:
						ellConnected.Fill = Brushes.Orange;
						break;
				}
			});
		}

		/// <summary>
		/// Toogle the rectangle colors based on the driver relay data.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Driver_RelaysChanged(object sender, TextEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				// Go trough the 16 rectangles
				for (int i = 0; i < 16; i++)
				{
					// The relay string is read by index 0 to 15, so it must hold at least 16
					// characters or the indexer throws; only the character '1' lights a relay, any
					// other character shows it off. Example: "1000000000000001" lights relays 0
					// and 15.
					Rectangle rct = (Rectangle)FindName("rctRelay" + i.ToString());

					// Character i of the string maps to the rectangle named rctRelay plus i, so
					// renaming or removing one of those sixteen rectangles makes FindName return
					// null and the Fill assignment throw.
					if (e.Text[i] == '1')
					{
						// Lok if the bit is set
						rct.Fill = Brushes.Red;
					}
					else
					{
						// Reset the rectangle
						rct.Fill = Brushes.LightGray;
					}
				}
			});
		}

		#endregion

		#region Remote Controller Methods

		/// <summary>
		/// Enable the remote controller.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnRemoteEnable_Click(object sender, RoutedEventArgs e)
		{
			await Remote.EnableAsync();
		}

		/// <summary>
		/// Disable the remote controller.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnRemoteDisable_Click(object sender, RoutedEventArgs e)
		{
			await Remote.DisableAsync();
		}

		/// <summary>
		/// Update the remote controller status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Remote_StatusChanged(object sender, DeviceStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				SetRectangleByDeviceStatus(rctRemoteStatus, e.Status, e.Information);

				// Reset
				if (e.Status == DeviceStatus.Disabled)
				{
					// Clearing the data box on Disabled keeps the last reading from staying on
					// screen after the tester is switched off.
					tbxRemoteButton.Text = null;
				}
			});
		}

		/// <summary>
		/// Update the pressed remote button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Remote_ButtonPressed(object sender, RemoteControllerButtonPressedEventArgs e)
		{
			// Stopping before the update and starting after it restarts the 300 ms countdown, so
			// the button name stays visible for 300 ms after the latest press, not after the first
			// of a burst.
			buttonTimer.Stop();

			await Util.RunUiActionAsync(() =>
			{
				tbxRemoteButton.Text = e.Button.ToString();
			});

			buttonTimer.Start();
		}

		#endregion

		#region Car Brake Methods

		/// <summary>
		/// Enable the car brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnCarEnable_Click(object sender, RoutedEventArgs e)
		{
			await Car.EnableAsync();
		}

		/// <summary>
		/// Disable the car brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnCarDisable_Click(object sender, RoutedEventArgs e)
		{
			await Car.DisableAsync();
		}

		/// <summary>
		/// Start the car brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnCarStart_Click(object sender, RoutedEventArgs e)
		{
			// SelectedValue is unboxed straight to BrakeTesterStartMode, so a combo box with
			// nothing selected throws here.
			await Car.StartAsync((BrakeTesterStartMode)cbxCarStartMode.SelectedValue);
		}

		/// <summary>
		/// Stop the car brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnCarStop_Click(object sender, RoutedEventArgs e)
		{
			await Car.StopAsync();
		}

		/// <summary>
		/// Start the car braking process.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnCarBraking_Click(object sender, RoutedEventArgs e)
		{
			await Car.BrakingAsync();
		}

		/// <summary>
		/// Update the car brake tester status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Car_StatusChanged(object sender, DeviceStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				SetRectangleByDeviceStatus(rctCarStatus, e.Status, e.Information);

				// Reset
				if (e.Status == DeviceStatus.Disabled)
				{
					// Clearing the data box on Disabled keeps the last reading from staying on
					// screen after the tester is switched off.
					tbxCarData.Text = null;
				}
			});
		}

		/// <summary>
		/// Update the car brake tester roller status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Car_RollerStatusChanged(object sender, RotationStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				// Left and Right are checked separately, so a status for any other side changes no
				// rectangle.
				if (e.Side == Side.Left)
				{
					SetRectangleByRotationStatus(rctCarRotationLeft, e.Status);
				}

				if (e.Side == Side.Right)
				{
					SetRectangleByRotationStatus(rctCarRotationRight, e.Status);
				}
			});
		}

		/// <summary>
		/// Update the car brake tester roller sensor status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Car_WheelSensorStatusChanged(object sender, WheelSensorStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				// Any side other than Left updates the right sensor, and any status other than
				// NotTouching shows red.
				if (e.Side == Side.Left)
				{
					rctCarWheelSensorLeft.Fill = (e.Status == WheelSensorStatus.Released ? Brushes.LightGray : Brushes.Red);
				}
				else
				{
					rctCarWheelSensorRight.Fill = (e.Status == WheelSensorStatus.Released ? Brushes.LightGray : Brushes.Red);
				}
			});
		}

		/// <summary>
		/// Update the car brake data.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Car_BrakeDataReceived(object sender, BrakeDataReceivedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				// The left side fills the first three arguments and the right side the next three,
				// in the order the localized format string expects; the dictionary must contain
				// both sides or the indexer throws.
				tbxCarData.Text = Loki.Localize("str:TestPanelBrakeDataBothSides", 
					e.BrakeData[Side.Left].BrakePower, 
					e.BrakeData[Side.Left].BrakePowerAnalog, 
					e.BrakeData[Side.Left].TouchRollerSpeed, 
					e.BrakeData[Side.Right].BrakePower, 
					e.BrakeData[Side.Right].BrakePowerAnalog, 
					e.BrakeData[Side.Right].TouchRollerSpeed);
			});
		}

		#endregion

		#region Truck Brake Methods

		/// <summary>
		/// Enable the truck brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnTruckEnable_Click(object sender, RoutedEventArgs e)
		{
			await Truck.EnableAsync();
		}

		/// <summary>
		/// Disable the truck brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnTruckDisable_Click(object sender, RoutedEventArgs e)
		{
			await Truck.DisableAsync();
		}

		/// <summary>
		/// Start the truck brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnTruckStart_Click(object sender, RoutedEventArgs e)
		{
			// SelectedValue is unboxed straight to BrakeTesterStartMode, so a combo box with
			// nothing selected throws here.
			await Truck.StartAsync((BrakeTesterStartMode)cbxTruckStartMode.SelectedValue);
		}

		/// <summary>
		/// Stop the truck brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnTruckStop_Click(object sender, RoutedEventArgs e)
		{
			await Truck.StopAsync();
		}

		/// <summary>
		/// Start the truck braking process.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnTruckBraking_Click(object sender, RoutedEventArgs e)
		{
			await Truck.BrakingAsync();
		}

		/// <summary>
		/// Update the truck brake tester status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Truck_StatusChanged(object sender, DeviceStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				SetRectangleByDeviceStatus(rctTruckStatus, e.Status, e.Information);

				// Reset
				if (e.Status == DeviceStatus.Disabled)
				{
					tbxTruckData.Text = null;
				}
			});
		}

		/// <summary>
		/// Update the truck brake data.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Truck_BrakeDataReceived(object sender, BrakeDataReceivedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				tbxTruckData.Text = Loki.Localize("str:TestPanelBrakeDataBothSides", 
					e.BrakeData[Side.Left].BrakePower, 
					e.BrakeData[Side.Left].BrakePowerAnalog, 
					e.BrakeData[Side.Left].TouchRollerSpeed, 
					e.BrakeData[Side.Right].BrakePower, 
					e.BrakeData[Side.Right].BrakePowerAnalog, 
					e.BrakeData[Side.Right].TouchRollerSpeed);
			});
		}

		/// <summary>
		/// Update the truck brake tester roller status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Truck_RollerStatusChanged(object sender, RotationStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				// Any side other than Left, Center included, updates the right rectangle.
				if (e.Side == Side.Left)
				{
					SetRectangleByRotationStatus(rctTruckRotationLeft, e.Status);
				}
				else
				{
					SetRectangleByRotationStatus(rctTruckRotationRight, e.Status);
				}
			});
		}

		/// <summary>
		/// Update the truck brake tester roller sensor status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Truck_WheelSensorStatusChanged(object sender, WheelSensorStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				if (e.Side == Side.Left)
				{
					rctTruckWheelSensorLeft.Fill = (e.Status == WheelSensorStatus.Released ? Brushes.LightGray : Brushes.Red);
				}
				else
				{
					rctTruckWheelSensorRight.Fill = (e.Status == WheelSensorStatus.Released ? Brushes.LightGray : Brushes.Red);
				}
			});
		}

		#endregion

		#region Bike Brake Methods

		/// <summary>
		/// Enable the bike brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnBikeEnable_Click(object sender, RoutedEventArgs e)
		{
			await Bike.EnableAsync();
		}

		/// <summary>
		/// Disable the bike brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnBikeDisable_Click(object sender, RoutedEventArgs e)
		{
			await Bike.DisableAsync();
		}

		/// <summary>
		/// Start the bike brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnBikeStart_Click(object sender, RoutedEventArgs e)
		{
			// The bike tester has a single roller, so it always starts in CenterOnly mode and has
			// no mode selector.
			await Bike.StartAsync(BrakeTesterStartMode.Normal);
		}

		/// <summary>
		/// Stop the bike brake tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnBikeStop_Click(object sender, RoutedEventArgs e)
		{
			await Bike.StopAsync();
		}

		/// <summary>
		/// Start the bike braking process.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnBikeBraking_Click(object sender, RoutedEventArgs e)
		{
			await Bike.BrakingAsync();
		}

		/// <summary>
		/// Update the bike brake tester status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Bike_StatusChanged(object sender, DeviceStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				SetRectangleByDeviceStatus(rctBikeStatus, e.Status, e.Information);

				// Reset
				if (e.Status == DeviceStatus.Disabled)
				{
					tbxBikeData.Text = null;
				}
			});
		}

		/// <summary>
		/// Update the bike brake tester roller status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Bike_RollerStatusChanged(object sender, RotationStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				SetRectangleByRotationStatus(rctBikeRotation, e.Status);
			});
		}

		/// <summary>
		/// Update the bike brake tester roller sensor status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Bike_WheelSensorStatusChanged(object sender, WheelSensorStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				// Any status other than NotTouching shows red.
				rctBikeWheelSensor.Fill = (e.Status == WheelSensorStatus.Released ? Brushes.LightGray : Brushes.Red);
			});
		}

		/// <summary>
		/// Update the bike brake data.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Bike_BrakeDataReceived(object sender, BrakeDataReceivedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				// Only the Center entry is read, so the event data must contain it.
				tbxBikeData.Text = Loki.Localize("str:TestPanelBrakeDataCenter",
					e.BrakeData[Side.Center].BrakePower,
					e.BrakeData[Side.Center].BrakePowerAnalog,
					e.BrakeData[Side.Center].TouchRollerSpeed);
			});
		}

		#endregion

		#region Suspension Methods

		/// <summary>
		/// Enable the suspension tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnSuspensionEnable_Click(object sender, RoutedEventArgs e)
		{
			await Suspension.EnableAsync();
		}

		/// <summary>
		/// Disable the suspension tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnSuspensionDisable_Click(object sender, RoutedEventArgs e)
		{
			await Suspension.DisableAsync();
		}

		/// <summary>
		/// Start the suspension tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnSuspensionStart_Click(object sender, RoutedEventArgs e)
		{
			// SelectedValue is unboxed straight to Side, so a combo box with nothing selected
			// throws here.
			await Suspension.StartAsync((Side)cbxSuspensionStartSide.SelectedValue);
		}

		/// <summary>
		/// Stop the suspension tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnSuspensionStop_Click(object sender, RoutedEventArgs e)
		{
			await Suspension.StopAsync();
		}

		/// <summary>
		/// Update the suspension tester status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Suspension_StatusChanged(object sender, DeviceStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				SetRectangleByDeviceStatus(rctSuspensionStatus, e.Status, e.Information);

				// Reset
				if (e.Status == DeviceStatus.Disabled)
				{
					tbxSuspensionData.Text = null;
				}
			});
		}

		/// <summary>
		/// Update the suspension tester motor status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Suspension_MotorStatusChanged(object sender, RotationStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				if (e.Side == Side.Left)
				{
					SetRectangleByRotationStatus(rctSuspensionRotationLeft, e.Status);
				}
				else
				{
					SetRectangleByRotationStatus(rctSuspensionRotationRight, e.Status);
				}
			});
		}

		/// <summary>
		/// Update the suspension data.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Suspension_SuspensionDataReceived(object sender, SuspensionDataReceivedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				// Suspension data uses the weight format string with four arguments: left weight
				// and its analog value, then right weight and its analog value.
				tbxSuspensionData.Text = Loki.Localize("str:TestPanelWeightDataBothSides",
					e.SuspensionData[Side.Left].Weight,
					e.SuspensionData[Side.Left].WeightAnalog,
					e.SuspensionData[Side.Right].Weight,
					e.SuspensionData[Side.Right].WeightAnalog);
			});
		}

		#endregion

		#region Track Methods

		/// <summary>
		/// Enable the track tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnTrackEnable_Click(object sender, RoutedEventArgs e)
		{
			await Track.EnableAsync();
		}

		/// <summary>
		/// Disable the track tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnTrackDisable_Click(object sender, RoutedEventArgs e)
		{
			await Track.DisableAsync();
		}


		/// <summary>
		/// Update the track tester status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Track_StatusChanged(object sender, DeviceStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				SetRectangleByDeviceStatus(rctTrackStatus, e.Status, e.Information);

				// Reset
				if (e.Status == DeviceStatus.Disabled)
				{
					tbxTrackData.Text = null;
				}
			});
		}

		/// <summary>
		/// Update the track tester data.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Track_TrackDataReceived(object sender, TrackDataReceivedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				tbxTrackData.Text = Loki.Localize("str:TestPanelTrackData",
					e.TrackData.Shift,
					e.TrackData.ShiftAnalog);
			});
		}
		#endregion

		#region Weight Methods

		/// <summary>
		/// Enable the weight tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnWeightEnable_Click(object sender, RoutedEventArgs e)
		{
			await Weight.EnableAsync();
		}

		/// <summary>
		/// Disable the weight tester.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnWeightDisable_Click(object sender, RoutedEventArgs e)
		{
			await Weight.DisableAsync();
		}


		/// <summary>
		/// Update the weight tester status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Weight_StatusChanged(object sender, DeviceStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				SetRectangleByDeviceStatus(rctWeightStatus, e.Status, e.Information);

				// Reset
				if (e.Status == DeviceStatus.Disabled)
				{
					tbxWeightData.Text = null;
				}
			});
		}

		/// <summary>
		/// Update the weight tester data.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Weight_SuspensionDataReceived(object sender, SuspensionDataReceivedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				// Weight data arrives as SuspensionDataReceivedEventArgs and shares the suspension
				// display format, left side first and then right.
				tbxWeightData.Text = Loki.Localize("str:TestPanelWeightDataBothSides",
					e.SuspensionData[Side.Left].Weight,
					e.SuspensionData[Side.Left].WeightAnalog,
					e.SuspensionData[Side.Right].Weight,
					e.SuspensionData[Side.Right].WeightAnalog);
			});
		}

		#endregion

		#region Pedal Methods

		/// <summary>
		/// Enable the pedal power meter.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnPedalEnable_Click(object sender, RoutedEventArgs e)
		{
			await Pedal.EnableAsync();
		}

		/// <summary>
		/// Disable the pedal power meter.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnPedalDisable_Click(object sender, RoutedEventArgs e)
		{
			await Pedal.DisableAsync();
		}


		/// <summary>
		/// Update the pedal power meter status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Pedal_StatusChanged(object sender, DeviceStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				SetRectangleByDeviceStatus(rctPedalStatus, e.Status, e.Information);

				// Reset
				if (e.Status == DeviceStatus.Disabled)
				{
					tbxPedalData.Text = null;
				}
			});
		}

		/// <summary>
		/// Update the pedal power meter data.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Pedal_PedalPowerDataReceived(object sender, PedalPowerDataReceivedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				tbxPedalData.Text = Loki.Localize("str:TestPanelPedalData",
					e.PedalPowerData.PedalPower,
					e.PedalPowerData.PedalPowerAnalog);
			});
		}

		#endregion

		#region Pressure Methods

		/// <summary>
		/// Enable the air pressure meter.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnPressureEnable_Click(object sender, RoutedEventArgs e)
		{
			await Pressure.EnableAsync();
		}

		/// <summary>
		/// Disable the air pressure meter.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btnPressureDisable_Click(object sender, RoutedEventArgs e)
		{
			await Pressure.DisableAsync();
		}


		/// <summary>
		/// Update the air pressure meter status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Pressure_StatusChanged(object sender, DeviceStatusChangedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				SetRectangleByDeviceStatus(rctPressureStatus, e.Status, e.Information);

				// Reset
				if (e.Status == DeviceStatus.Disabled)
				{
					tbxPressureData.Text = null;
				}
			});
		}

		/// <summary>
		/// Update the air pressure meter data.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Pressure_AirPressureDataReceived(object sender, AirPressureDataReceivedEventArgs e)
		{
			await Util.RunUiActionAsync(() =>
			{
				tbxPressureData.Text = Loki.Localize("str:TestPanelPressureData",
					e.AirPressureData.AirPressure,
					e.AirPressureData.AirPressureAnalog);
			});
		}

		#endregion
	}
}
