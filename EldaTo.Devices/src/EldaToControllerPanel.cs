/*
 * Holds the configuration values of a serial-attached controller panel, grouped by tester kind:
 * truck brake, bike brake, suspension, track, weight, pedal power meter and air pressure meter.
 * Every property follows one pattern: the getter returns its underscore-prefixed backing field
 * directly, and the setter hands both the incoming value and that field by reference to
 * SetAndNotify. No property here validates, converts or clamps its input, and no setter depends on
 * another having been set first. The backing fields are the only state these members share, and
 * reading a property never touches the serial port.
 */
using System;
using System.IO.Ports;
using EldaTo.Toolbox;
using EldaTo.Log;
using System.Runtime.CompilerServices;

namespace EldaTo.Devices
{
    public partial class EldaToControllerPanel : SerialDevice, IRemoteController, ICarBrakeTester, ITruckBrakeTester, IBikeBrakeTester, ISuspensionTester, ITrackTester, IWeightTester, IPedalPowerMeter, IAirPressureMeter
    {
        /// <summary>
        /// Because the getter reads the field directly while the setter leaves storing to
        /// SetAndNotify, a read right after a write returns whatever that helper left in the field.
        /// </summary>
        public bool TruckBrakeTesterSwapTurnSignals { get { return _TruckBrakeTesterSwapTurnSignals; } set { SetAndNotify(ref value, ref _TruckBrakeTesterSwapTurnSignals); } }
        public bool TruckBrakeTesterSwapWheelSensors { get { return _TruckBrakeTesterSwapWheelSensors; } set { SetAndNotify(ref value, ref _TruckBrakeTesterSwapWheelSensors); } }
        /// <summary>
        /// This float is stored as given; negative, zero or NaN values are not rejected here. The
        /// same holds for every numeric property in this class.
        /// </summary>
        public float TruckBrakeTesterSpeed { get { return _TruckBrakeTesterSpeed; } set { SetAndNotify(ref value, ref _TruckBrakeTesterSpeed); } }
        /// <summary>
        /// The payload limit is an int while the wheel circumference limit below is a float.
        /// Neither is checked against the other or against any range in this class.
        /// </summary>
        public int TruckBrakeTesterMaxPayload { get { return _TruckBrakeTesterMaxPayload; } set { SetAndNotify(ref value, ref _TruckBrakeTesterMaxPayload); } }
        public float TruckBrakeTesterMaxWheelCircumference { get { return _TruckBrakeTesterMaxWheelCircumference; } set { SetAndNotify(ref value, ref _TruckBrakeTesterMaxWheelCircumference); } }
        /// <summary>
        /// The relay properties are plain strings, and their format is not parsed or checked here.
        /// A null or empty value is passed to SetAndNotify like any other.
        /// </summary>
        public string TruckBrakeTesterRelaysStart { get { return _TruckBrakeTesterRelaysStart; } set { SetAndNotify(ref value, ref _TruckBrakeTesterRelaysStart); } }
        /// <summary>
        /// The suffix Sperr is part of the property name as it stands and is kept as written.
        /// </summary>
        public string TruckBrakeTesterRelaysStartSperr { get { return _TruckBrakeTesterRelaysStartSperr; } set { SetAndNotify(ref value, ref _TruckBrakeTesterRelaysStartSperr); } }
        public string TruckBrakeTesterRelaysStartLeftForward { get { return _TruckBrakeTesterRelaysStartLeftForward; } set { SetAndNotify(ref value, ref _TruckBrakeTesterRelaysStartLeftForward); } }
        public string TruckBrakeTesterRelaysStartRightForward { get { return _TruckBrakeTesterRelaysStartRightForward; } set { SetAndNotify(ref value, ref _TruckBrakeTesterRelaysStartRightForward); } }
        public string TruckBrakeTesterRelaysStartTorqueLeft { get { return _TruckBrakeTesterRelaysStartTorqueLeft; } set { SetAndNotify(ref value, ref _TruckBrakeTesterRelaysStartTorqueLeft); } }
        public string TruckBrakeTesterRelaysStartTorqueRight { get { return _TruckBrakeTesterRelaysStartTorqueRight; } set { SetAndNotify(ref value, ref _TruckBrakeTesterRelaysStartTorqueRight); } }
        public string TruckBrakeTesterRelaysBraking { get { return _TruckBrakeTesterRelaysBraking; } set { SetAndNotify(ref value, ref _TruckBrakeTesterRelaysBraking); } }
        /// <summary>
        /// The calibration date is only stored. Nothing in this class compares it with the current
        /// time, so an expired date has no effect at this level.
        /// </summary>
        public DateTime TruckBrakeTesterCalibrationValidUntil { get { return _TruckBrakeTesterCalibrationValidUntil; } set { SetAndNotify(ref value, ref _TruckBrakeTesterCalibrationValidUntil); } }

        /// <summary>
        /// Clearing a Supported flag does not reset or hide the other properties of its group. They
        /// keep their last values and stay readable and writable.
        /// </summary>
        public bool BikeBrakeTesterSupported { get { return _BikeBrakeTesterSupported; } set { SetAndNotify(ref value, ref _BikeBrakeTesterSupported); } }
        /// <summary>
        /// An enum property can hold any value of its underlying integer type, including ones with
        /// no named member. These setters pass such values on without a range check, as do the
        /// other enum properties below.
        /// </summary>
        public EldaToControllerPanelDriveMode BikeBrakeTesterDriveMode { get { return _BikeBrakeTesterDriveMode; } set { SetAndNotify(ref value, ref _BikeBrakeTesterDriveMode); } }
        public int BikeBrakeTesterInverterId { get { return _BikeBrakeTesterInverterId; } set { SetAndNotify(ref value, ref _BikeBrakeTesterInverterId); } }
        /// <summary>
        /// Unlike the truck group, the bike group has inverter settings: an id, safety relays,
        /// frequency, rotating and braking torque, torque increase time and a free-stop flag.
        /// </summary>
        public string BikeBrakeTesterInverterSafetyRelays { get { return _BikeBrakeTesterInverterSafetyRelays; } set { SetAndNotify(ref value, ref _BikeBrakeTesterInverterSafetyRelays); } }
        public int BikeBrakeTesterInverterFrequency { get { return _BikeBrakeTesterInverterFrequency; } set { SetAndNotify(ref value, ref _BikeBrakeTesterInverterFrequency); } }
        public int BikeBrakeTesterInverterRotatingTorque { get { return _BikeBrakeTesterInverterRotatingTorque; } set { SetAndNotify(ref value, ref _BikeBrakeTesterInverterRotatingTorque); } }
        public int BikeBrakeTesterInverterBrakingTorque { get { return _BikeBrakeTesterInverterBrakingTorque; } set { SetAndNotify(ref value, ref _BikeBrakeTesterInverterBrakingTorque); } }
        public float BikeBrakeTesterInverterTorqueIncreasingTime { get { return _BikeBrakeTesterInverterTorqueIncreasingTime; } set { SetAndNotify(ref value, ref _BikeBrakeTesterInverterTorqueIncreasingTime); } }
        public bool BikeBrakeTesterInverterFreeStop { get { return _BikeBrakeTesterInverterFreeStop; } set { SetAndNotify(ref value, ref _BikeBrakeTesterInverterFreeStop); } }
        public bool BikeBrakeTesterTorqueModeSupported { get { return _BikeBrakeTesterTorqueModeSupported; } set { SetAndNotify(ref value, ref _BikeBrakeTesterTorqueModeSupported); } }
        /// <summary>
        /// This flag sits next to BikeBrakeTesterSide, but the two are stored independently.
        /// Setting one does not change the other.
        /// </summary>
        public bool BikeBrakeTesterUsingCarTester { get { return _BikeBrakeTesterUsingCarTester; } set { SetAndNotify(ref value, ref _BikeBrakeTesterUsingCarTester); } }
        public Side BikeBrakeTesterSide { get { return _BikeBrakeTesterSide; } set { SetAndNotify(ref value, ref _BikeBrakeTesterSide); } }
        public EldaToControllerPanelChannels BikeBrakeTesterChannels { get { return _BikeBrakeTesterChannels; } set { SetAndNotify(ref value, ref _BikeBrakeTesterChannels); } }
        /// <summary>
        /// The Multiplier is a float and the Zero is an int. This class stores the pair but does
        /// not combine them, so any scaling of raw readings happens elsewhere.
        /// </summary>
        public float BikeBrakeTesterMultiplier { get { return _BikeBrakeTesterMultiplier; } set { SetAndNotify(ref value, ref _BikeBrakeTesterMultiplier); } }
        public int BikeBrakeTesterZero { get { return _BikeBrakeTesterZero; } set { SetAndNotify(ref value, ref _BikeBrakeTesterZero); } }
        /// <summary>
        /// X2 is kept under its name as it stands. Like the other flags in this class it is a plain
        /// bool with no side effect in its accessors.
        /// </summary>
        public bool BikeBrakeTesterX2 { get { return _BikeBrakeTesterX2; } set { SetAndNotify(ref value, ref _BikeBrakeTesterX2); } }
        public bool BikeBrakeTesterWheelSensorsEnabled { get { return _BikeBrakeTesterWheelSensorsEnabled; } set { SetAndNotify(ref value, ref _BikeBrakeTesterWheelSensorsEnabled); } }
        public BrakeTesterWheelSensingMode BikeBrakeTesterWheelSensingMode { get { return _BikeBrakeTesterWheelSensingMode; } set { SetAndNotify(ref value, ref _BikeBrakeTesterWheelSensingMode); } }
        public BrakeTesterBrakingMode BikeBrakeTesterBrakingMode { get { return _BikeBrakeTesterBrakingMode; } set { SetAndNotify(ref value, ref _BikeBrakeTesterBrakingMode); } }
        /// <summary>
        /// The hole spacing is an int and the maximum slip time is a float. Both are stored as
        /// given, with no check that the spacing is positive.
        /// </summary>
        public int BikeBrakeTesterCircumferenceBetweenSlipSensorHoles { get { return _BikeBrakeTesterCircumferenceBetweenSlipSensorHoles; } set { SetAndNotify(ref value, ref _BikeBrakeTesterCircumferenceBetweenSlipSensorHoles); } }
        public float BikeBrakeTesterMaxSlipTime { get { return _BikeBrakeTesterMaxSlipTime; } set { SetAndNotify(ref value, ref _BikeBrakeTesterMaxSlipTime); } }
        /// <summary>
        /// Each swap flag is a separate bool. Setting one swap does not affect the others, and this
        /// class never reorders any data itself.
        /// </summary>
        public bool BikeBrakeTesterSwapBrakePowers { get { return _BikeBrakeTesterSwapBrakePowers; } set { SetAndNotify(ref value, ref _BikeBrakeTesterSwapBrakePowers); } }
        public bool BikeBrakeTesterSwapTurnSignals { get { return _BikeBrakeTesterSwapTurnSignals; } set { SetAndNotify(ref value, ref _BikeBrakeTesterSwapTurnSignals); } }
        public bool BikeBrakeTesterSwapWheelSensors { get { return _BikeBrakeTesterSwapWheelSensors; } set { SetAndNotify(ref value, ref _BikeBrakeTesterSwapWheelSensors); } }
        public float BikeBrakeTesterSpeed { get { return _BikeBrakeTesterSpeed; } set { SetAndNotify(ref value, ref _BikeBrakeTesterSpeed); } }
        public int BikeBrakeTesterMaxPayload { get { return _BikeBrakeTesterMaxPayload; } set { SetAndNotify(ref value, ref _BikeBrakeTesterMaxPayload); } }
        public float BikeBrakeTesterMaxWheelCircumference { get { return _BikeBrakeTesterMaxWheelCircumference; } set { SetAndNotify(ref value, ref _BikeBrakeTesterMaxWheelCircumference); } }
        /// <summary>
        /// The bike group has one torque-start relay string. The truck group splits it into left
        /// and right, and adds forward-start strings for each side.
        /// </summary>
        public string BikeBrakeTesterRelaysStart { get { return _BikeBrakeTesterRelaysStart; } set { SetAndNotify(ref value, ref _BikeBrakeTesterRelaysStart); } }
        public string BikeBrakeTesterRelaysStartTorque { get { return _BikeBrakeTesterRelaysStartTorque; } set { SetAndNotify(ref value, ref _BikeBrakeTesterRelaysStartTorque); } }
        public string BikeBrakeTesterRelaysBraking { get { return _BikeBrakeTesterRelaysBraking; } set { SetAndNotify(ref value, ref _BikeBrakeTesterRelaysBraking); } }
        public DateTime BikeBrakeTesterCalibrationValidUntil { get { return _BikeBrakeTesterCalibrationValidUntil; } set { SetAndNotify(ref value, ref _BikeBrakeTesterCalibrationValidUntil); } }

        /// <summary>
        /// Unlike the single-value bike and track groups, the suspension group keeps a separate
        /// multiplier and zero for the left and right sides. Each side is set on its own.
        /// </summary>
        public bool SuspensionTesterSupported { get { return _SuspensionTesterSupported; } set { SetAndNotify(ref value, ref _SuspensionTesterSupported); } }
        public EldaToControllerPanelChannels SuspensionTesterChannels { get { return _SuspensionTesterChannels; } set { SetAndNotify(ref value, ref _SuspensionTesterChannels); } }
        public float SuspensionTesterMultiplierLeft { get { return _SuspensionTesterMultiplierLeft; } set { SetAndNotify(ref value, ref _SuspensionTesterMultiplierLeft); } }
        public float SuspensionTesterMultiplierRight { get { return _SuspensionTesterMultiplierRight; } set { SetAndNotify(ref value, ref _SuspensionTesterMultiplierRight); } }
        public int SuspensionTesterZeroLeft { get { return _SuspensionTesterZeroLeft; } set { SetAndNotify(ref value, ref _SuspensionTesterZeroLeft); } }
        public int SuspensionTesterZeroRight { get { return _SuspensionTesterZeroRight; } set { SetAndNotify(ref value, ref _SuspensionTesterZeroRight); } }
        public bool SuspensionTesterX2 { get { return _SuspensionTesterX2; } set { SetAndNotify(ref value, ref _SuspensionTesterX2); } }
        /// <summary>
        /// The swap flag, minimum payload, stepping flag and weight correction repeat in the weight
        /// tester group under the same suffixes. The two groups use separate backing fields, so
        /// changing one group leaves the other unchanged.
        /// </summary>
        public bool SuspensionTesterSwapWeights { get { return _SuspensionTesterSwapWeights; } set { SetAndNotify(ref value, ref _SuspensionTesterSwapWeights); } }
        public int SuspensionTesterMinimumPayload { get { return _SuspensionTesterMinimumPayload; } set { SetAndNotify(ref value, ref _SuspensionTesterMinimumPayload); } }
        public bool SuspensionTesterAutomaticStepping { get { return _SuspensionTesterAutomaticStepping; } set { SetAndNotify(ref value, ref _SuspensionTesterAutomaticStepping); } }
        /// <summary>
        /// FastFurier is the name as it stands. It is a plain bool with no side effect in this
        /// class.
        /// </summary>
        public bool SuspensionTesterFastFurier { get { return _SuspensionTesterFastFurier; } set { SetAndNotify(ref value, ref _SuspensionTesterFastFurier); } }
        public float SuspensionTesterWeightCorrection { get { return _SuspensionTesterWeightCorrection; } set { SetAndNotify(ref value, ref _SuspensionTesterWeightCorrection); } }
        /// <summary>
        /// The suspension group has one start relay string per side and no braking relay string.
        /// </summary>
        public string SuspensionTesterRelaysStartLeft { get { return _SuspensionTesterRelaysStartLeft; } set { SetAndNotify(ref value, ref _SuspensionTesterRelaysStartLeft); } }
        public string SuspensionTesterRelaysStartRight { get { return _SuspensionTesterRelaysStartRight; } set { SetAndNotify(ref value, ref _SuspensionTesterRelaysStartRight); } }
        public DateTime SuspensionTesterCalibrationValidUntil { get { return _SuspensionTesterCalibrationValidUntil; } set { SetAndNotify(ref value, ref _SuspensionTesterCalibrationValidUntil); } }

        /// <summary>
        /// The track tester has a single multiplier and zero, not a left/right pair, plus a plate
        /// length stored as an int.
        /// </summary>
        public bool TrackTesterSupported { get { return _TrackTesterSupported; } set { SetAndNotify(ref value, ref _TrackTesterSupported); } }
        public float TrackTesterMultiplier { get { return _TrackTesterMultiplier; } set { SetAndNotify(ref value, ref _TrackTesterMultiplier); } }
        public int TrackTesterZero { get { return _TrackTesterZero; } set { SetAndNotify(ref value, ref _TrackTesterZero); } }
        public int TrackTesterPlateLength { get { return _TrackTesterPlateLength; } set { SetAndNotify(ref value, ref _TrackTesterPlateLength); } }
        public DateTime TrackTesterCalibrationValidUntil { get { return _TrackTesterCalibrationValidUntil; } set { SetAndNotify(ref value, ref _TrackTesterCalibrationValidUntil); } }
        
        /// <summary>
        /// The weight group mirrors the suspension group's calibration pairs. It drops FastFurier
        /// and the relay strings, and adds WeightTesterIntegratedInto, which holds a BrakeBenchType
        /// value.
        /// </summary>
        public bool WeightTesterSupported { get { return _WeightTesterSupported; } set { SetAndNotify(ref value, ref _WeightTesterSupported); } }
        /// <summary>
        /// This value is stored without any cross-check against BikeBrakeTesterUsingCarTester or
        /// the Supported flags.
        /// </summary>
        public BrakeBenchType WeightTesterIntegratedInto { get { return _WeightTesterIntegratedInto; } set { SetAndNotify(ref value, ref _WeightTesterIntegratedInto); } }
        public EldaToControllerPanelChannels WeightTesterChannels { get { return _WeightTesterChannels; } set { SetAndNotify(ref value, ref _WeightTesterChannels); } }
        public float WeightTesterMultiplierLeft { get { return _WeightTesterMultiplierLeft; } set { SetAndNotify(ref value, ref _WeightTesterMultiplierLeft); } }
        public float WeightTesterMultiplierRight { get { return _WeightTesterMultiplierRight; } set { SetAndNotify(ref value, ref _WeightTesterMultiplierRight); } }
        public int WeightTesterZeroLeft { get { return _WeightTesterZeroLeft; } set { SetAndNotify(ref value, ref _WeightTesterZeroLeft); } }
        public int WeightTesterZeroRight { get { return _WeightTesterZeroRight; } set { SetAndNotify(ref value, ref _WeightTesterZeroRight); } }
        public bool WeightTesterX2 { get { return _WeightTesterX2; } set { SetAndNotify(ref value, ref _WeightTesterX2); } }
        public bool WeightTesterSwapWeights { get { return _WeightTesterSwapWeights; } set { SetAndNotify(ref value, ref _WeightTesterSwapWeights); } }
        public int WeightTesterMinimumPayload { get { return _WeightTesterMinimumPayload; } set { SetAndNotify(ref value, ref _WeightTesterMinimumPayload); } }
        public bool WeightTesterAutomaticStepping { get { return _WeightTesterAutomaticStepping; } set { SetAndNotify(ref value, ref _WeightTesterAutomaticStepping); } }
        /// <summary>
        /// The weight correction is a float stored unchanged. It is not applied to any reading in
        /// this class.
        /// </summary>
        public float WeightTesterWeightCorrection { get { return _WeightTesterWeightCorrection; } set { SetAndNotify(ref value, ref _WeightTesterWeightCorrection); } }
        public DateTime WeightTesterCalibrationValidUntil { get { return _WeightTesterCalibrationValidUntil; } set { SetAndNotify(ref value, ref _WeightTesterCalibrationValidUntil); } }

        /// <summary>
        /// The pedal power meter and air pressure meter groups each have the same four members:
        /// Supported, Multiplier, Zero and CalibrationValidUntil.
        /// </summary>
        public bool PedalPowerMeterSupported { get { return _PedalPowerMeterSupported; } set { SetAndNotify(ref value, ref _PedalPowerMeterSupported); } }
        public float PedalPowerMeterMultiplier { get { return _PedalPowerMeterMultiplier; } set { SetAndNotify(ref value, ref _PedalPowerMeterMultiplier); } }
        public int PedalPowerMeterZero { get { return _PedalPowerMeterZero; } set { SetAndNotify(ref value, ref _PedalPowerMeterZero); } }
        public DateTime PedalPowerMeterCalibrationValidUntil { get { return _PedalPowerMeterCalibrationValidUntil; } set { SetAndNotify(ref value, ref _PedalPowerMeterCalibrationValidUntil); } }

        /// <summary>
        /// As with the other groups, AirPressureMeterSupported is independent of the multiplier,
        /// zero and calibration date that follow.
        /// </summary>
        public bool AirPressureMeterSupported { get { return _AirPressureMeterSupported; } set { SetAndNotify(ref value, ref _AirPressureMeterSupported); } }
        public float AirPressureMeterMultiplier { get { return _AirPressureMeterMultiplier; } set { SetAndNotify(ref value, ref _AirPressureMeterMultiplier); } }
        public int AirPressureMeterZero { get { return _AirPressureMeterZero; } set { SetAndNotify(ref value, ref _AirPressureMeterZero); } }
        /// <summary>
        /// The last calibration date follows the same rule as the others: it is stored as given and
        /// is never compared with the clock here.
        /// </summary>
        public DateTime AirPressureMeterCalibrationValidUntil { get { return _AirPressureMeterCalibrationValidUntil; } set { SetAndNotify(ref value, ref _AirPressureMeterCalibrationValidUntil); } }
    }
}
