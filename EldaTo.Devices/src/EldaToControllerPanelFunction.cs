/*
 * Holds the configuration and live state of a serial controller panel that serves as remote
 * controller, car, truck and bike brake tester, suspension, track and weight tester, pedal power
 * meter and air pressure meter. Per-device settings live in private backing fields, and public
 * properties expose them. Each property reads its field directly and writes through SetAndNotify,
 * passing the incoming value, the field by reference and its own name as a string. The fields from
 * the thread references down carry runtime state (enable requests, filters, swap flags, zero
 * offsets, statuses) and have no accessors here.
 */
using System;

using System.Threading;

using EldaTo.Toolbox;

namespace EldaTo.Devices
{
	public partial class EldaToControllerPanel : SerialDevice, 
		IRemoteController, ICarBrakeTester, ITruckBrakeTester, IBikeBrakeTester, ISuspensionTester, ITrackTester,
		IWeightTester, IPedalPowerMeter, IAirPressureMeter
	{
		/// <summary>
		/// Backing field for FirmwareVersion; Version is a reference type, so this is null until a
		/// value is assigned.
		/// </summary>
		private Version _FirmwareVersion;
		/// <summary>
		/// Each per-device Supported flag is a Boolean with no initializer, so a new panel reports
		/// every capability as unsupported until a value is written.
		/// </summary>
		private Boolean _RemoteControllerSupported;
		private Boolean _CarBrakeTesterSupported;

		/// <summary>
		/// The car brake tester settings from here to the calibration date form a block, and the
		/// truck block below repeats them field for field; a setting added to one usually needs its
		/// twin in the other.
		/// </summary>
		private EldaToControllerPanelDriveMode _CarBrakeTesterDriveMode;
		/// <summary>
		/// Separate inverter ids for the left and right sides; as uninitialized Int32 fields they
		/// both start at 0.
		/// </summary>
		private Int32 _CarBrakeTesterInverterIdLeft;
		private Int32 _CarBrakeTesterInverterIdRight;
		/// <summary>
		/// Relay settings are held as strings; a String field without an initializer starts null,
		/// not empty.
		/// </summary>
		private String _CarBrakeTesterInverterSafetyRelays;
		private Int32 _CarBrakeTesterInverterFrequency;
		private Int32 _CarBrakeTesterInverterRotatingTorque;
		private Int32 _CarBrakeTesterInverterBrakingTorque;
		/// <summary>
		/// The only inverter timing value held as Single; the frequency and torque values next to
		/// it are whole Int32 numbers.
		/// </summary>
		private Single _CarBrakeTesterInverterTorqueIncreasingTime;
		private Boolean _CarBrakeTesterInverterFreeStop;
		private Boolean _CarBrakeTesterReverseStartSupported;
		private Boolean _CarBrakeTesterTorqueModeSupported;

		/// <summary>
		/// Channel selection for the car tester, typed by the panel's own channel enum, not by the
		/// raw channel byte constants further down.
		/// </summary>
		private EldaToControllerPanelChannels _CarBrakeTesterChannels;
		/// <summary>
		/// Per-side multiplier (Single) and zero (Int32) come in matched left/right pairs; both
		/// default to 0 until configured.
		/// </summary>
		private Single _CarBrakeTesterMultiplierLeft;
		private Single _CarBrakeTesterMultiplierRight;
		private Int32 _CarBrakeTesterZeroLeft;
		private Int32 _CarBrakeTesterZeroRight;
		/// <summary>
		/// Boolean option kept alongside the calibration values; the truck, bike, suspension and
		/// weight blocks each carry their own X2 flag.
		/// </summary>
		private Boolean _CarBrakeTesterX2;
		private Boolean _CarBrakeTesterWheelSensorsEnabled;
		private BrakeTesterWheelSensingMode _CarBrakeTesterWheelSensingMode;
		private BrakeTesterBrakingMode _CarBrakeTesterBrakingMode;
		/// <summary>
		/// Held as Int32, while the maximum wheel circumference below is Single, so the two values
		/// are stored with different precision.
		/// </summary>
		private Int32 _CarBrakeTesterCircumferenceBetweenSlipSensorHoles;
		private Single _CarBrakeTesterMaxSlipTime;
		/// <summary>
		/// Configured swap options for the car tester; they are separate from the double-underscore
		/// swap fields in the runtime section.
		/// </summary>
		private Boolean _CarBrakeTesterSwapBrakePowers;
		private Boolean _CarBrakeTesterSwapTurnSignals;
		private Boolean _CarBrakeTesterSwapWheelSensors;
		private Single _CarBrakeTesterSpeed;
		private Int32 _CarBrakeTesterMaxPayload;
		private Single _CarBrakeTesterMaxWheelCircumference;
		/// <summary>
		/// Seven relay strings cover the car tester's start variants and braking; the truck block
		/// mirrors all seven, while the bike block keeps three.
		/// </summary>
		private String _CarBrakeTesterRelaysStart;
		private String _CarBrakeTesterRelaysStartSperr;
		private String _CarBrakeTesterRelaysStartLeftForward;
		private String _CarBrakeTesterRelaysStartRightForward;
		private String _CarBrakeTesterRelaysStartTorqueLeft;
		private String _CarBrakeTesterRelaysStartTorqueRight;
		private String _CarBrakeTesterRelaysBraking;
		/// <summary>
		/// A DateTime with no initializer starts at DateTime.MinValue, so an unset calibration date
		/// is the earliest possible value.
		/// </summary>
		private DateTime _CarBrakeTesterCalibrationValidUntil;

		/// <summary>
		/// Truck brake tester block; its fields match the car block above one to one, including the
		/// seven relay strings.
		/// </summary>
		private Boolean _TruckBrakeTesterSupported;

		private EldaToControllerPanelDriveMode _TruckBrakeTesterDriveMode;
		/// <summary>
		/// Left and right inverter ids for the truck, independent of the car's ids.
		/// </summary>
		private Int32 _TruckBrakeTesterInverterIdLeft;
		private Int32 _TruckBrakeTesterInverterIdRight;
		private String _TruckBrakeTesterInverterSafetyRelays;
		private Int32 _TruckBrakeTesterInverterFrequency;
		private Int32 _TruckBrakeTesterInverterRotatingTorque;
		private Int32 _TruckBrakeTesterInverterBrakingTorque;
		private Single _TruckBrakeTesterInverterTorqueIncreasingTime;
		private Boolean _TruckBrakeTesterInverterFreeStop;
		private Boolean _TruckBrakeTesterReverseStartSupported;
		private Boolean _TruckBrakeTesterTorqueModeSupported;

		/// <summary>
		/// Truck channel selection plus per-side multipliers and zeros, held apart from the car
		/// calibration.
		/// </summary>
		private EldaToControllerPanelChannels _TruckBrakeTesterChannels;
		private Single _TruckBrakeTesterMultiplierLeft;
		private Single _TruckBrakeTesterMultiplierRight;
		private Int32 _TruckBrakeTesterZeroLeft;
		private Int32 _TruckBrakeTesterZeroRight;
		private Boolean _TruckBrakeTesterX2;
		private Boolean _TruckBrakeTesterWheelSensorsEnabled;
		private BrakeTesterWheelSensingMode _TruckBrakeTesterWheelSensingMode;
		private BrakeTesterBrakingMode _TruckBrakeTesterBrakingMode;
		private Int32 _TruckBrakeTesterCircumferenceBetweenSlipSensorHoles;
		private Single _TruckBrakeTesterMaxSlipTime;
		private Boolean _TruckBrakeTesterSwapBrakePowers;
		private Boolean _TruckBrakeTesterSwapTurnSignals;
		private Boolean _TruckBrakeTesterSwapWheelSensors;
		private Single _TruckBrakeTesterSpeed;
		private Int32 _TruckBrakeTesterMaxPayload;
		private Single _TruckBrakeTesterMaxWheelCircumference;
		/// <summary>
		/// Truck relay strings, null until assigned, just like the car ones.
		/// </summary>
		private String _TruckBrakeTesterRelaysStart;
		private String _TruckBrakeTesterRelaysStartSperr;
		private String _TruckBrakeTesterRelaysStartLeftForward;
		private String _TruckBrakeTesterRelaysStartRightForward;
		private String _TruckBrakeTesterRelaysStartTorqueLeft;
		private String _TruckBrakeTesterRelaysStartTorqueRight;
		private String _TruckBrakeTesterRelaysBraking;
		/// <summary>
		/// Truck calibration date, starting at DateTime.MinValue like every other uninitialized
		/// calibration date here.
		/// </summary>
		private DateTime _TruckBrakeTesterCalibrationValidUntil;

		/// <summary>
		/// Bike brake tester block: one inverter id, one multiplier and one zero instead of
		/// left/right pairs, and no reverse start flag.
		/// </summary>
		private Boolean _BikeBrakeTesterSupported;
		private EldaToControllerPanelDriveMode _BikeBrakeTesterDriveMode;
		private Int32 _BikeBrakeTesterInverterId;
		private String _BikeBrakeTesterInverterSafetyRelays;
		private Int32 _BikeBrakeTesterInverterFrequency;
		private Int32 _BikeBrakeTesterInverterRotatingTorque;
		private Int32 _BikeBrakeTesterInverterBrakingTorque;
		private Single _BikeBrakeTesterInverterTorqueIncreasingTime;
		private Boolean _BikeBrakeTesterInverterFreeStop;
		private Boolean _BikeBrakeTesterTorqueModeSupported;

		/// <summary>
		/// Bike options that name a car-tester usage and a Side; they sit with the single-sided
		/// calibration values.
		/// </summary>
		private Boolean _BikeBrakeTesterUsingCarTester;
		private Side _BikeBrakeTesterSide;
		private EldaToControllerPanelChannels _BikeBrakeTesterChannels;
		private Single _BikeBrakeTesterMultiplier;
		private Int32 _BikeBrakeTesterZero;
		private Boolean _BikeBrakeTesterX2;
		private Boolean _BikeBrakeTesterWheelSensorsEnabled;
		private BrakeTesterWheelSensingMode _BikeBrakeTesterWheelSensingMode;
		private BrakeTesterBrakingMode _BikeBrakeTesterBrakingMode;
		private Int32 _BikeBrakeTesterCircumferenceBetweenSlipSensorHoles;
		private Single _BikeBrakeTesterMaxSlipTime;
		private Boolean _BikeBrakeTesterSwapBrakePowers;
		private Boolean _BikeBrakeTesterSwapTurnSignals;
		private Boolean _BikeBrakeTesterSwapWheelSensors;
		private Single _BikeBrakeTesterSpeed;
		private Int32 _BikeBrakeTesterMaxPayload;
		private Single _BikeBrakeTesterMaxWheelCircumference;
		/// <summary>
		/// Three relay strings for the bike (start, torque start, braking) against seven for car
		/// and truck.
		/// </summary>
		private String _BikeBrakeTesterRelaysStart;
		private String _BikeBrakeTesterRelaysStartTorque;
		private String _BikeBrakeTesterRelaysBraking;
		private DateTime _BikeBrakeTesterCalibrationValidUntil;

		/// <summary>
		/// Suspension tester block: left/right multipliers and zeros, a weight swap flag, a minimum
		/// payload and two start relay strings, one for each side.
		/// </summary>
		private Boolean _SuspensionTesterSupported;
		private EldaToControllerPanelChannels _SuspensionTesterChannels;
		private Single _SuspensionTesterMultiplierLeft;
		private Single _SuspensionTesterMultiplierRight;
		private Int32 _SuspensionTesterZeroLeft;
		private Int32 _SuspensionTesterZeroRight;
		private Boolean _SuspensionTesterX2;
		private Boolean _SuspensionTesterSwapWeights;
		private Int32 _SuspensionTesterMinimumPayload;
		private Boolean _SuspensionTesterAutomaticStepping;
		private Boolean _SuspensionTesterFastFurier;
		/// <summary>
		/// Single-precision correction value, held apart from the multipliers; the weight tester
		/// carries its own.
		/// </summary>
		private Single _SuspensionTesterWeightCorrection;
		private String _SuspensionTesterRelaysStartLeft;
		private String _SuspensionTesterRelaysStartRight;
		private DateTime _SuspensionTesterCalibrationValidUntil;

		/// <summary>
		/// Track tester block: a single multiplier and zero plus a plate length, with no left/right
		/// split.
		/// </summary>
		private Boolean _TrackTesterSupported;
		private Single _TrackTesterMultiplier;
		private Int32 _TrackTesterZero;
		private Int32 _TrackTesterPlateLength;
		private DateTime _TrackTesterCalibrationValidUntil;

		/// <summary>
		/// Weight tester block; besides its own channels and calibration it records a
		/// BrakeBenchType to say which bench it is integrated into.
		/// </summary>
		private Boolean _WeightTesterSupported;
		private BrakeBenchType _WeightTesterIntegratedInto;
		private EldaToControllerPanelChannels _WeightTesterChannels;
		private Single _WeightTesterMultiplierLeft;
		private Single _WeightTesterMultiplierRight;
		private Int32 _WeightTesterZeroLeft;
		private Int32 _WeightTesterZeroRight;
		private Boolean _WeightTesterX2;
		private Boolean _WeightTesterSwapWeights;
		private Int32 _WeightTesterMinimumPayload;
		private Boolean _WeightTesterAutomaticStepping;
		private Single _WeightTesterWeightCorrection;
		private DateTime _WeightTesterCalibrationValidUntil;

		/// <summary>
		/// Pedal power meter and air pressure meter each keep just one multiplier, one zero and a
		/// calibration date.
		/// </summary>
		private Boolean _PedalPowerMeterSupported;
		private Single _PedalPowerMeterMultiplier;
		private Int32 _PedalPowerMeterZero;
		private DateTime _PedalPowerMeterCalibrationValidUntil;

		private Boolean _AirPressureMeterSupported;
		private Single _AirPressureMeterMultiplier;
		private Int32 _AirPressureMeterZero;
		private DateTime _AirPressureMeterCalibrationValidUntil;

		/// <summary>
		/// Receive and transmit threads are held separately; both are null until assigned.
		/// </summary>
		private Thread ReceiveThread;
		private Thread TransmitThread;

		/// <summary>
		/// Public event typed with TextEventHandler; it is declared here and never raised in this
		/// code.
		/// </summary>
		public event TextEventHandler RelaysChanged;

		/// <summary>
		/// One enable-request flag per tester type, eight in all, each starting false.
		/// </summary>
		private Boolean CarBrakeTesterEnableRequest;
		private Boolean TruckBrakeTesterEnableRequest;
		private Boolean BikeBrakeTesterEnableRequest;
		private Boolean SuspensionTesterEnableRequest;
		private Boolean TrackTesterEnableRequest;
		private Boolean WeightTesterEnableRequest;
		private Boolean PedalPowerMeterEnableRequest;
		private Boolean AirPressureMeterEnableRequest;
		// Common
		private const Byte channelPedalPower = 8;
		/// <summary>
		/// Channel numbers as raw bytes: the three slip channels take 0 to 2, pedal power 8 and air
		/// pressure 9, so no two of them collide.
		/// </summary>
		private const Byte channelAirPressure = 9;
		private const Byte channelSlip01 = 0;
		private const Byte channelSlip23 = 1;
		private const Byte channelSlip45 = 2;
		/// <summary>
		/// Button masks fill the high nibble, one bit per button: a byte of 0x50 has Next (0x10)
		/// and Start (0x40) set, and 0x50 &amp; 0x80 is 0, so Slip is clear.
		/// </summary>
		private const Byte bitMaskButtonNext = 0x10;
		private const Byte bitMaskButtonBack = 0x20;
		private const Byte bitMaskButtonStart = 0x40;
		private const Byte bitMaskButtonSlip = 0x80;
		/// <summary>
		/// Wheel sensor masks fill the low nibble, so no bit is shared with the buttons; within
		/// each sensor pair the left bit sits one place above the right, so 0x0A means 01Left
		/// (0x02) and 23Left (0x08) are set.
		/// </summary>
		private const Byte bitMaskWheelSensor01Left = 0x02;
		private const Byte bitMaskWheelSensor01Right = 0x01;
		private const Byte bitMaskWheelSensor23Left = 0x08;
		private const Byte bitMaskWheelSensor23Right = 0x04;

		/// <summary>
		/// Two tick counters, both starting at 0.
		/// </summary>
		private Int32 LastOeTick;
		private Int32 LastDinTick;
		/// <summary>
		/// Starts false, so the filter stage counts as inactive until it is set.
		/// </summary>
		private Boolean FiltersAreActive;

		// swap mechanics
		private Boolean __SwapBrakePowersOrWeights;
		/// <summary>
		/// Runtime swap state; unlike the per-device configuration swap flags there is one set of
		/// these, and one flag covers both brake powers and weights.
		/// </summary>
		private Boolean __SwapTurnSignals;
		private Boolean __SwapWheelSensors;

		// values
		private Int32 __OperatingPowerZero;
		/// <summary>
		/// Runtime zero offsets: one for operating power and a left/right pair shared by brake
		/// power and weight, apart from the configured per-device zeros.
		/// </summary>
		private Int32 __BrakePowerOrWeightZeroLeft;
		private Int32 __BrakePowerOrWeightZeroRight;

		// filters
		private IButterworthFilter ButterworthFilterOperatingPowerAnalog;
		/// <summary>
		/// Brake power and operating power each get a Butterworth filter and a median filter; the
		/// Butterworth ones are held through the IButterworthFilter interface, the median ones as
		/// the concrete MedianFilter type.
		/// </summary>
		private IButterworthFilter ButterworthFilterBrakePowerLeftAnalog;
		private IButterworthFilter ButterworthFilterBrakePowerRightAnalog;
		private MedianFilter MedianFilterOperatingPowerAnalog;
		private MedianFilter MedianFilterBrakePowerLeftAnalog;
		private MedianFilter MedianFilterBrakePowerRightAnalog;
		/// <summary>
		/// Turn signals are held by median filters only, with no Butterworth stage.
		/// </summary>
		private MedianFilter MedianFilterTurnSignalLeft;
		private MedianFilter MedianFilterTurnSignalRight;

		/// <summary>
		/// Weights get Butterworth filters only, with no median stage.
		/// </summary>
		private IButterworthFilter ButterworthFilterWeightLeftAnalog;
		private IButterworthFilter ButterworthFilterWeightRightAnalog;

		/// <summary>
		/// Boolean marker that starts false.
		/// </summary>
		private Boolean RotatingEventSent;

		/// <summary>
		/// Starts at Operation.None, so no sequence is running on a new panel.
		/// </summary>
		private Operation SequenceOperation = Operation.None;
		/// <summary>
		/// Previous wheel sensor readings for each side, starting false, in line with the sensor
		/// statuses below starting Released.
		/// </summary>
		private Boolean LastWheelSensorActiveRight = false;
		private Boolean LastWheelSensorActiveLeft = false;

		/// <summary>
		/// All device statuses start as Disabled, roller and motor states start as Stopped, and
		/// wheel sensors start as Released. A freshly created panel therefore reports nothing running and
		/// no sensor fault before the first data arrives.
		/// </summary>
		private DeviceStatus StatusRemote = DeviceStatus.Disabled;

		/// <summary>
		/// Car tester state: device status and one roller state and one wheel sensor state per
		/// side.
		/// </summary>
		private DeviceStatus CarBrakeTesterStatus = DeviceStatus.Disabled;
		private RotationStatus CarBrakeTesterRollerStatusLeft = RotationStatus.Stopped;
		private RotationStatus CarBrakeTesterRollerStatusRight = RotationStatus.Stopped;
		private WheelSensorStatus CarBrakeTesterWheelSensorStatusLeft = WheelSensorStatus.Released;
		private WheelSensorStatus CarBrakeTesterWheelSensorStatusRight = WheelSensorStatus.Released;

		/// <summary>
		/// Truck tester state, with the same shape as the car state.
		/// </summary>
		private DeviceStatus TruckBrakeTesterStatus = DeviceStatus.Disabled;
		private RotationStatus TruckBrakeTesterRollerStatusLeft = RotationStatus.Stopped;
		private RotationStatus TruckBrakeTesterRollerStatusRight = RotationStatus.Stopped;
		private WheelSensorStatus TruckBrakeTesterWheelSensorStatusLeft = WheelSensorStatus.Released;
		private WheelSensorStatus TruckBrakeTesterWheelSensorStatusRight = WheelSensorStatus.Released;

		/// <summary>
		/// Bike tester state keeps a single roller and a single wheel sensor status.
		/// </summary>
		private DeviceStatus BikeBrakeTesterStatus = DeviceStatus.Disabled;
		private RotationStatus BikeBrakeTesterRollerStatus = RotationStatus.Stopped;
		private WheelSensorStatus BikeBrakeTesterWheelSensorStatus = WheelSensorStatus.Released;

		/// <summary>
		/// Suspension state tracks a motor status for each side instead of rollers.
		/// </summary>
		private DeviceStatus SuspensionTesterStatus = DeviceStatus.Disabled;
		private RotationStatus SuspensionTesterMotorStatusLeft = RotationStatus.Stopped;
		private RotationStatus SuspensionTesterMotorStatusRight = RotationStatus.Stopped;

		/// <summary>
		/// Track, weight, pedal power and air pressure keep only a device status, with no roller or
		/// sensor state.
		/// </summary>
		private DeviceStatus TrackTesterStatus = DeviceStatus.Disabled;

		private DeviceStatus WeightTesterStatus = DeviceStatus.Disabled;

		private DeviceStatus PedalPowerStatus = DeviceStatus.Disabled;

		private DeviceStatus AirPressureStatus = DeviceStatus.Disabled;

		/// <summary>
		/// Returns the raw field, which may be null; setting it goes through the same SetAndNotify
		/// path as every other property.
		/// </summary>
		public Version FirmwareVersion
		{
			get { return _FirmwareVersion; }
			set { SetAndNotify<Version>(ref value, ref _FirmwareVersion, "FirmwareVersion"); }
		}

		/// <summary>
		/// The type argument and the name string given to SetAndNotify match each property's own
		/// field and name; the name is a literal, so renaming a property doesn't update it.
		/// </summary>
		public Boolean RemoteControllerSupported
		{
			get { return _RemoteControllerSupported; }
			set { SetAndNotify<Boolean>(ref value, ref _RemoteControllerSupported, "RemoteControllerSupported"); }
		}

		/// <summary>
		/// Writing false here changes only the stored flag; none of the other car tester settings
		/// are cleared by it.
		/// </summary>
		public Boolean CarBrakeTesterSupported
		{
			get { return _CarBrakeTesterSupported; }
			set { SetAndNotify<Boolean>(ref value, ref _CarBrakeTesterSupported, "CarBrakeTesterSupported"); }
		}

		/// <summary>
		/// Typed with the panel's own drive mode enum, shared by the car, truck and bike blocks.
		/// </summary>
		public EldaToControllerPanelDriveMode CarBrakeTesterDriveMode
		{
			get { return _CarBrakeTesterDriveMode; }
			set { SetAndNotify<EldaToControllerPanelDriveMode>(ref value, ref _CarBrakeTesterDriveMode, "CarBrakeTesterDriveMode"); }
		}

		/// <summary>
		/// Left and right inverter ids are set independently, and nothing here keeps them distinct.
		/// </summary>
		public Int32 CarBrakeTesterInverterIdLeft
		{
			get { return _CarBrakeTesterInverterIdLeft; }
			set { SetAndNotify<Int32>(ref value, ref _CarBrakeTesterInverterIdLeft, "CarBrakeTesterInverterIdLeft"); }
		}

		public Int32 CarBrakeTesterInverterIdRight
		{
			get { return _CarBrakeTesterInverterIdRight; }
			set { SetAndNotify<Int32>(ref value, ref _CarBrakeTesterInverterIdRight, "CarBrakeTesterInverterIdRight"); }
		}

		/// <summary>
		/// Accepts any string, null included, and stores it as given.
		/// </summary>
		public String CarBrakeTesterInverterSafetyRelays
		{
			get { return _CarBrakeTesterInverterSafetyRelays; }
			set { SetAndNotify<String>(ref value, ref _CarBrakeTesterInverterSafetyRelays, "CarBrakeTesterInverterSafetyRelays"); }
		}

		public Int32 CarBrakeTesterInverterFrequency
		{
			get { return _CarBrakeTesterInverterFrequency; }
			set { SetAndNotify<Int32>(ref value, ref _CarBrakeTesterInverterFrequency, "CarBrakeTesterInverterFrequency"); }
		}

		public Int32 CarBrakeTesterInverterRotatingTorque
		{
			get { return _CarBrakeTesterInverterRotatingTorque; }
			set { SetAndNotify<Int32>(ref value, ref _CarBrakeTesterInverterRotatingTorque, "CarBrakeTesterInverterRotatingTorque"); }
		}

		public Int32 CarBrakeTesterInverterBrakingTorque
		{
			get { return _CarBrakeTesterInverterBrakingTorque; }
			set { SetAndNotify<Int32>(ref value, ref _CarBrakeTesterInverterBrakingTorque, "CarBrakeTesterInverterBrakingTorque"); }
		}

		public Single CarBrakeTesterInverterTorqueIncreasingTime
		{
			get { return _CarBrakeTesterInverterTorqueIncreasingTime; }
			set { SetAndNotify<Single>(ref value, ref _CarBrakeTesterInverterTorqueIncreasingTime, "CarBrakeTesterInverterTorqueIncreasingTime"); }
		}

		public Boolean CarBrakeTesterInverterFreeStop
		{
			get { return _CarBrakeTesterInverterFreeStop; }
			set { SetAndNotify<Boolean>(ref value, ref _CarBrakeTesterInverterFreeStop, "CarBrakeTesterInverterFreeStop"); }
		}

		public Boolean CarBrakeTesterReverseStartSupported
		{
			get { return _CarBrakeTesterReverseStartSupported; }
			set { SetAndNotify<Boolean>(ref value, ref _CarBrakeTesterReverseStartSupported, "CarBrakeTesterReverseStartSupported"); }
		}

		public Boolean CarBrakeTesterTorqueModeSupported
		{
			get { return _CarBrakeTesterTorqueModeSupported; }
			set { SetAndNotify<Boolean>(ref value, ref _CarBrakeTesterTorqueModeSupported, "CarBrakeTesterTorqueModeSupported"); }
		}

		/// <summary>
		/// Stores the channel enum value only; choosing channels does not change the multipliers or
		/// zeros.
		/// </summary>
		public EldaToControllerPanelChannels CarBrakeTesterChannels
		{
			get { return _CarBrakeTesterChannels; }
			set { SetAndNotify<EldaToControllerPanelChannels>(ref value, ref _CarBrakeTesterChannels, "CarBrakeTesterChannels"); }
		}

		/// <summary>
		/// Calibration multipliers are plain Single values with no range check before they are
		/// stored.
		/// </summary>
		public Single CarBrakeTesterMultiplierLeft
		{
			get { return _CarBrakeTesterMultiplierLeft; }
			set { SetAndNotify<Single>(ref value, ref _CarBrakeTesterMultiplierLeft, "CarBrakeTesterMultiplierLeft"); }
		}

		public Single CarBrakeTesterMultiplierRight
		{
			get { return _CarBrakeTesterMultiplierRight; }
			set { SetAndNotify<Single>(ref value, ref _CarBrakeTesterMultiplierRight, "CarBrakeTesterMultiplierRight"); }
		}

		/// <summary>
		/// Zero offsets are whole Int32 values, and any value, negative ones included, is stored.
		/// </summary>
		public Int32 CarBrakeTesterZeroLeft
		{
			get { return _CarBrakeTesterZeroLeft; }
			set { SetAndNotify<Int32>(ref value, ref _CarBrakeTesterZeroLeft, "CarBrakeTesterZeroLeft"); }
		}

		public Int32 CarBrakeTesterZeroRight
		{
			get { return _CarBrakeTesterZeroRight; }
			set { SetAndNotify<Int32>(ref value, ref _CarBrakeTesterZeroRight, "CarBrakeTesterZeroRight"); }
		}

		public Boolean CarBrakeTesterX2
		{
			get { return _CarBrakeTesterX2; }
			set { SetAndNotify<Boolean>(ref value, ref _CarBrakeTesterX2, "CarBrakeTesterX2"); }
		}

		public Boolean CarBrakeTesterWheelSensorsEnabled
		{
			get { return _CarBrakeTesterWheelSensorsEnabled; }
			set { SetAndNotify<Boolean>(ref value, ref _CarBrakeTesterWheelSensorsEnabled, "CarBrakeTesterWheelSensorsEnabled"); }
		}

		public BrakeTesterWheelSensingMode CarBrakeTesterWheelSensingMode
		{
			get { return _CarBrakeTesterWheelSensingMode; }
			set { SetAndNotify<BrakeTesterWheelSensingMode>(ref value, ref _CarBrakeTesterWheelSensingMode, "CarBrakeTesterWheelSensingMode"); }
		}

		public BrakeTesterBrakingMode CarBrakeTesterBrakingMode
		{
			get { return _CarBrakeTesterBrakingMode; }
			set { SetAndNotify<BrakeTesterBrakingMode>(ref value, ref _CarBrakeTesterBrakingMode, "CarBrakeTesterBrakingMode"); }
		}

		public Int32 CarBrakeTesterCircumferenceBetweenSlipSensorHoles
		{
			get { return _CarBrakeTesterCircumferenceBetweenSlipSensorHoles; }
			set { SetAndNotify<Int32>(ref value, ref _CarBrakeTesterCircumferenceBetweenSlipSensorHoles, "CarBrakeTesterCircumferenceBetweenSlipSensorHoles"); }
		}

		public Single CarBrakeTesterMaxSlipTime
		{
			get { return _CarBrakeTesterMaxSlipTime; }
			set { SetAndNotify<Single>(ref value, ref _CarBrakeTesterMaxSlipTime, "CarBrakeTesterMaxSlipTime"); }
		}

		/// <summary>
		/// Configured swap setting for the car tester only; the truck and bike blocks keep their
		/// own.
		/// </summary>
		public Boolean CarBrakeTesterSwapBrakePowers
		{
			get { return _CarBrakeTesterSwapBrakePowers; }
			set { SetAndNotify<Boolean>(ref value, ref _CarBrakeTesterSwapBrakePowers, "CarBrakeTesterSwapBrakePowers"); }
		}

		public Boolean CarBrakeTesterSwapTurnSignals
		{
			get { return _CarBrakeTesterSwapTurnSignals; }
			set { SetAndNotify<Boolean>(ref value, ref _CarBrakeTesterSwapTurnSignals, "CarBrakeTesterSwapTurnSignals"); }
		}

		public Boolean CarBrakeTesterSwapWheelSensors
		{
			get { return _CarBrakeTesterSwapWheelSensors; }
			set { SetAndNotify<Boolean>(ref value, ref _CarBrakeTesterSwapWheelSensors, "CarBrakeTesterSwapWheelSensors"); }
		}

		public Single CarBrakeTesterSpeed
		{
			get { return _CarBrakeTesterSpeed; }
			set { SetAndNotify<Single>(ref value, ref _CarBrakeTesterSpeed, "CarBrakeTesterSpeed"); }
		}

		public Int32 CarBrakeTesterMaxPayload
		{
			get { return _CarBrakeTesterMaxPayload; }
			set { SetAndNotify<Int32>(ref value, ref _CarBrakeTesterMaxPayload, "CarBrakeTesterMaxPayload"); }
		}

		public Single CarBrakeTesterMaxWheelCircumference
		{
			get { return _CarBrakeTesterMaxWheelCircumference; }
			set { SetAndNotify<Single>(ref value, ref _CarBrakeTesterMaxWheelCircumference, "CarBrakeTesterMaxWheelCircumference"); }
		}

		/// <summary>
		/// Start relay string for the car tester; like the other relay properties it has no format
		/// check.
		/// </summary>
		public String CarBrakeTesterRelaysStart
		{
			get { return _CarBrakeTesterRelaysStart; }
			set { SetAndNotify<String>(ref value, ref _CarBrakeTesterRelaysStart, "CarBrakeTesterRelaysStart"); }
		}

		public String CarBrakeTesterRelaysStartSperr
		{
			get { return _CarBrakeTesterRelaysStartSperr; }
			set { SetAndNotify<String>(ref value, ref _CarBrakeTesterRelaysStartSperr, "CarBrakeTesterRelaysStartSperr"); }
		}

		public String CarBrakeTesterRelaysStartLeftForward
		{
			get { return _CarBrakeTesterRelaysStartLeftForward; }
			set { SetAndNotify<String>(ref value, ref _CarBrakeTesterRelaysStartLeftForward, "CarBrakeTesterRelaysStartLeftForward"); }
		}

		public String CarBrakeTesterRelaysStartRightForward
		{
			get { return _CarBrakeTesterRelaysStartRightForward; }
			set { SetAndNotify<String>(ref value, ref _CarBrakeTesterRelaysStartRightForward, "CarBrakeTesterRelaysStartRightForward"); }
		}

		public String CarBrakeTesterRelaysStartTorqueLeft
		{
			get { return _CarBrakeTesterRelaysStartTorqueLeft; }
			set { SetAndNotify<String>(ref value, ref _CarBrakeTesterRelaysStartTorqueLeft, "CarBrakeTesterRelaysStartTorqueLeft"); }
		}

		public String CarBrakeTesterRelaysStartTorqueRight
		{
			get { return _CarBrakeTesterRelaysStartTorqueRight; }
			set { SetAndNotify<String>(ref value, ref _CarBrakeTesterRelaysStartTorqueRight, "CarBrakeTesterRelaysStartTorqueRight"); }
		}

		public String CarBrakeTesterRelaysBraking
		{
			get { return _CarBrakeTesterRelaysBraking; }
			set { SetAndNotify<String>(ref value, ref _CarBrakeTesterRelaysBraking, "CarBrakeTesterRelaysBraking"); }
		}

		/// <summary>
		/// Stores the date as given; nothing here compares it with the current time.
		/// </summary>
		public DateTime CarBrakeTesterCalibrationValidUntil
		{
			get { return _CarBrakeTesterCalibrationValidUntil; }
			set { SetAndNotify<DateTime>(ref value, ref _CarBrakeTesterCalibrationValidUntil, "CarBrakeTesterCalibrationValidUntil"); }
		}

		/// <summary>
		/// Truck properties from here follow the car properties one for one, each with its own
		/// backing field and name string.
		/// </summary>
		public Boolean TruckBrakeTesterSupported
		{
			get { return _TruckBrakeTesterSupported; }
			set { SetAndNotify<Boolean>(ref value, ref _TruckBrakeTesterSupported, "TruckBrakeTesterSupported"); }
		}

		public EldaToControllerPanelDriveMode TruckBrakeTesterDriveMode
		{
			get { return _TruckBrakeTesterDriveMode; }
			set { SetAndNotify<EldaToControllerPanelDriveMode>(ref value, ref _TruckBrakeTesterDriveMode, "TruckBrakeTesterDriveMode"); }
		}

		public Int32 TruckBrakeTesterInverterIdLeft
		{
			get { return _TruckBrakeTesterInverterIdLeft; }
			set { SetAndNotify<Int32>(ref value, ref _TruckBrakeTesterInverterIdLeft, "TruckBrakeTesterInverterIdLeft"); }
		}

		public Int32 TruckBrakeTesterInverterIdRight
		{
			get { return _TruckBrakeTesterInverterIdRight; }
			set { SetAndNotify<Int32>(ref value, ref _TruckBrakeTesterInverterIdRight, "TruckBrakeTesterInverterIdRight"); }
		}

		public String TruckBrakeTesterInverterSafetyRelays
		{
			get { return _TruckBrakeTesterInverterSafetyRelays; }
			set { SetAndNotify<String>(ref value, ref _TruckBrakeTesterInverterSafetyRelays, "TruckBrakeTesterInverterSafetyRelays"); }
		}

		/// <summary>
		/// Frequency and torques for the truck are whole numbers, like the car's.
		/// </summary>
		public Int32 TruckBrakeTesterInverterFrequency
		{
			get { return _TruckBrakeTesterInverterFrequency; }
			set { SetAndNotify<Int32>(ref value, ref _TruckBrakeTesterInverterFrequency, "TruckBrakeTesterInverterFrequency"); }
		}

		public Int32 TruckBrakeTesterInverterRotatingTorque
		{
			get { return _TruckBrakeTesterInverterRotatingTorque; }
			set { SetAndNotify<Int32>(ref value, ref _TruckBrakeTesterInverterRotatingTorque, "TruckBrakeTesterInverterRotatingTorque"); }
		}

		public Int32 TruckBrakeTesterInverterBrakingTorque
		{
			get { return _TruckBrakeTesterInverterBrakingTorque; }
			set { SetAndNotify<Int32>(ref value, ref _TruckBrakeTesterInverterBrakingTorque, "TruckBrakeTesterInverterBrakingTorque"); }
		}

		public Single TruckBrakeTesterInverterTorqueIncreasingTime
		{
			get { return _TruckBrakeTesterInverterTorqueIncreasingTime; }
			set { SetAndNotify<Single>(ref value, ref _TruckBrakeTesterInverterTorqueIncreasingTime, "TruckBrakeTesterInverterTorqueIncreasingTime"); }
		}

		public Boolean TruckBrakeTesterInverterFreeStop
		{
			get { return _TruckBrakeTesterInverterFreeStop; }
			set { SetAndNotify<Boolean>(ref value, ref _TruckBrakeTesterInverterFreeStop, "TruckBrakeTesterInverterFreeStop"); }
		}

		public Boolean TruckBrakeTesterReverseStartSupported
		{
			get { return _TruckBrakeTesterReverseStartSupported; }
			set { SetAndNotify<Boolean>(ref value, ref _TruckBrakeTesterReverseStartSupported, "TruckBrakeTesterReverseStartSupported"); }
		}

		public Boolean TruckBrakeTesterTorqueModeSupported
		{
			get { return _TruckBrakeTesterTorqueModeSupported; }
			set { SetAndNotify<Boolean>(ref value, ref _TruckBrakeTesterTorqueModeSupported, "TruckBrakeTesterTorqueModeSupported"); }
		}

		public EldaToControllerPanelChannels TruckBrakeTesterChannels
		{
			get { return _TruckBrakeTesterChannels; }
			set { SetAndNotify<EldaToControllerPanelChannels>(ref value, ref _TruckBrakeTesterChannels, "TruckBrakeTesterChannels"); }
		}

		/// <summary>
		/// Truck calibration multipliers, set apart from the car's.
		/// </summary>
		public Single TruckBrakeTesterMultiplierLeft
		{
			get { return _TruckBrakeTesterMultiplierLeft; }
			set { SetAndNotify<Single>(ref value, ref _TruckBrakeTesterMultiplierLeft, "TruckBrakeTesterMultiplierLeft"); }
		}

		public Single TruckBrakeTesterMultiplierRight
		{
			get { return _TruckBrakeTesterMultiplierRight; }
			set { SetAndNotify<Single>(ref value, ref _TruckBrakeTesterMultiplierRight, "TruckBrakeTesterMultiplierRight"); }
		}

		public Int32 TruckBrakeTesterZeroLeft
		{
			get { return _TruckBrakeTesterZeroLeft; }
			set { SetAndNotify<Int32>(ref value, ref _TruckBrakeTesterZeroLeft, "TruckBrakeTesterZeroLeft"); }
		}

		public Int32 TruckBrakeTesterZeroRight
		{
			get { return _TruckBrakeTesterZeroRight; }
			set { SetAndNotify<Int32>(ref value, ref _TruckBrakeTesterZeroRight, "TruckBrakeTesterZeroRight"); }
		}

		public Boolean TruckBrakeTesterX2
		{
			get { return _TruckBrakeTesterX2; }
			set { SetAndNotify<Boolean>(ref value, ref _TruckBrakeTesterX2, "TruckBrakeTesterX2"); }
		}

		public Boolean TruckBrakeTesterWheelSensorsEnabled
		{
			get { return _TruckBrakeTesterWheelSensorsEnabled; }
			set { SetAndNotify<Boolean>(ref value, ref _TruckBrakeTesterWheelSensorsEnabled, "TruckBrakeTesterWheelSensorsEnabled"); }
		}

		public BrakeTesterWheelSensingMode TruckBrakeTesterWheelSensingMode
		{
			get { return _TruckBrakeTesterWheelSensingMode; }
			set { SetAndNotify<BrakeTesterWheelSensingMode>(ref value, ref _TruckBrakeTesterWheelSensingMode, "TruckBrakeTesterWheelSensingMode"); }
		}

		public BrakeTesterBrakingMode TruckBrakeTesterBrakingMode
		{
			get { return _TruckBrakeTesterBrakingMode; }
			set { SetAndNotify<BrakeTesterBrakingMode>(ref value, ref _TruckBrakeTesterBrakingMode, "TruckBrakeTesterBrakingMode"); }
		}

		public Int32 TruckBrakeTesterCircumferenceBetweenSlipSensorHoles
		{
			get { return _TruckBrakeTesterCircumferenceBetweenSlipSensorHoles; }
			set { SetAndNotify<Int32>(ref value, ref _TruckBrakeTesterCircumferenceBetweenSlipSensorHoles, "TruckBrakeTesterCircumferenceBetweenSlipSensorHoles"); }
		}

		public Single TruckBrakeTesterMaxSlipTime
		{
			get { return _TruckBrakeTesterMaxSlipTime; }
			set { SetAndNotify<Single>(ref value, ref _TruckBrakeTesterMaxSlipTime, "TruckBrakeTesterMaxSlipTime"); }
		}

		/// <summary>
		/// Configured truck swap flag, independent of the car's and of the runtime swap fields.
		/// </summary>
		public Boolean TruckBrakeTesterSwapBrakePowers
		{
			get { return _TruckBrakeTesterSwapBrakePowers; }
			set { SetAndNotify<Boolean>(ref value, ref _TruckBrakeTesterSwapBrakePowers, "TruckBrakeTesterSwapBrakePowers"); }
		}
	}
}
