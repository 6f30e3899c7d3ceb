/*
 * Implements the suspension, track, weight, pedal power and air pressure roles of the controller
 * panel as explicit interface members, and turns pending enable requests into a measurement
 * configuration. Each enable method acts only when connected, supported and Disabled: it first
 * disables whatever competes with it, then, while holding SetMeasureLock, sets the status to
 * StandBy, raises that role's enable-request flag and restarts the measure-config timer. Disable
 * methods take the same lock, stop measurement through StopMexAsync and set Disabled.
 * PreprocessMeasureBenchEnableRequests rejects more than one bench request, or more than one
 * operating-power request, at a time. ProcessMeasureBenchEnableRequests then copies the requested
 * role's settings into a MeasureConfig and into the shared calibration fields.
 */
using EldaTo.Toolbox;
using System;
using System.Threading.Tasks;

namespace EldaTo.Devices
{
    public partial class EldaToControllerPanel :
        SerialDevice,
        IRemoteController,
        ICarBrakeTester,
        ITruckBrakeTester,
        IBikeBrakeTester,
        ISuspensionTester,
        ITrackTester,
        IWeightTester,
        IPedalPowerMeter,
        IAirPressureMeter
    {
        /// <summary>
        /// StopAsync acts only while the status is still Enabled, so it must run before the status
        /// is set to Disabled. Otherwise the relays would not be told to stop.
        /// </summary>
        async Task ISuspensionTester.DisableAsync()
        {
            // A tester that is already Disabled returns at once, without taking the lock.
            if (SuspensionTesterStatus != DeviceStatus.Disabled)
            {
                await SetMeasureLock.WaitAsync();
                try
                {
                    await StopMexAsync();
                    // The cast is needed to reach the explicitly implemented interface method from
                    // inside the class.
                    await ((ISuspensionTester)this).StopAsync();
                    SetDeviceStatus(ref SuspensionTesterStatus, SuspensionTesterStatusChanged, DeviceStatus.Disabled);
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        /// <summary>
        /// Starts the relay sequence for one side, but only when the tester is Enabled. StandBy and
        /// Disabled are ignored. Any Side value other than Left or Right also does nothing. The
        /// awaited completed task only keeps the method asynchronous, since the real work is handed
        /// to StartSequence without waiting.
        /// </summary>
        async Task ISuspensionTester.StartAsync(Side side)
        {
            await Task.CompletedTask;
            if (SuspensionTesterStatus == DeviceStatus.Enabled)
            {
                switch (side)
                {
                    case Side.Left:
                        StartSequence(SuspensionTesterRelaysStartLeft, Operation.Starting, Side.Left);
                        break;
                    case Side.Right:
                        StartSequence(SuspensionTesterRelaysStartRight, Operation.Starting, Side.Right);
                        break;
                }
            }
        }

        /// <summary>
        /// Clears any queued relay sequence first, so a pending start cannot follow the stop. The
        /// relays are sent "R0" only when at least one side is recorded as Rotating, and both sides
        /// are then marked Stopped, which raises the motor status event for each.
        /// </summary>
        async Task ISuspensionTester.StopAsync()
        {
            if (SuspensionTesterStatus == DeviceStatus.Enabled)
            {
                ClearSequence();
                if (SuspensionTesterMotorStatusLeft == RotationStatus.Rotating ||
                    SuspensionTesterMotorStatusRight == RotationStatus.Rotating)
                {
                    await SendRelaysCommandAsync(NormalizeRelayString("R0"));
                    SetRotationStatus(ref SuspensionTesterMotorStatusLeft, SuspensionTesterMotorStatusChanged, Side.Left, RotationStatus.Stopped);
                    SetRotationStatus(ref SuspensionTesterMotorStatusRight, SuspensionTesterMotorStatusChanged, Side.Right, RotationStatus.Stopped);
                }
            }
        }

        /// <summary>
        /// Private backing events let class code pass the delegate to SetDeviceStatus and
        /// SetRotationStatus, while callers subscribe through the explicit interface accessors that
        /// forward to it.
        /// </summary>
        private event DeviceStatusChangedEventHandler SuspensionTesterStatusChanged;
        event DeviceStatusChangedEventHandler ISuspensionTester.StatusChanged
        {
            add { SuspensionTesterStatusChanged += value; }
            remove { SuspensionTesterStatusChanged -= value; }
        }

        private event RotationStatusChangedEventHandler SuspensionTesterMotorStatusChanged;
        event RotationStatusChangedEventHandler ISuspensionTester.MotorStatusChanged
        {
            add { SuspensionTesterMotorStatusChanged += value; }
            remove { SuspensionTesterMotorStatusChanged -= value; }
        }

        private event SuspensionDataReceivedEventHandler SuspensionDataReceived;
        event SuspensionDataReceivedEventHandler ISuspensionTester.SuspensionDataReceived
        {
            add { SuspensionDataReceived += value; }
            remove { SuspensionDataReceived -= value; }
        }

        // TrackTester ============================================================================
        bool ITrackTester.IsSupported
        {
            get { return TrackTesterSupported; }
        }

        DeviceStatus ITrackTester.Status
        {
            get { return TrackTesterStatus; }
        }

        /// <summary>
        /// Enabling only moves the status to StandBy and sets TrackTesterEnableRequest. The request
        /// flag is what the request-processing methods below read when the configuration is
        /// rebuilt. Other benches and operating-power meters are disabled before the lock is taken,
        /// because each of those disable methods acquires SetMeasureLock itself.
        /// </summary>
        async Task ITrackTester.EnableAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected && TrackTesterStatus == DeviceStatus.Disabled && TrackTesterSupported)
            {
                await DisableEnabledBenches(false);
                await DisableOperatingPowers();
                await SetMeasureLock.WaitAsync();
                try
                {
                    // The status and the request flag are changed together under the lock, so they
                    // are not seen half-updated.
                    SetDeviceStatus(ref TrackTesterStatus, TrackTesterStatusChanged, DeviceStatus.StandBy);
                    TrackTesterEnableRequest = true;
                    RestartMeasureConfigTimer();
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        async Task ITrackTester.DisableAsync()
        {
            // Unlike the suspension tester, the status is set to Disabled before measurement is
            // stopped, and no relay stop is sent.
            if (TrackTesterStatus != DeviceStatus.Disabled)
            {
                await SetMeasureLock.WaitAsync();
                try
                {
                    SetDeviceStatus(ref TrackTesterStatus, TrackTesterStatusChanged, DeviceStatus.Disabled);
                    await StopMexAsync();
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        private event DeviceStatusChangedEventHandler TrackTesterStatusChanged;
        event DeviceStatusChangedEventHandler ITrackTester.StatusChanged
        {
            add { TrackTesterStatusChanged += value; }
            remove { TrackTesterStatusChanged -= value; }
        }

        private event TrackDataReceivedEventHandler TrackDataReceived;
        event TrackDataReceivedEventHandler ITrackTester.TrackDataReceived
        {
            add { TrackDataReceived += value; }
            remove { TrackDataReceived -= value; }
        }

        // WeightTester ===========================================================================
        bool IWeightTester.IsSupported
        {
            get { return WeightTesterSupported; }
        }

        /// <summary>
        /// Reports which brake bench type the weight tester is built into, as stored in
        /// WeightTesterIntegratedInto.
        /// </summary>
        BrakeBenchType IWeightTester.IntegratedInto
        {
            get { return WeightTesterIntegratedInto; }
        }

        DeviceStatus IWeightTester.Status
        {
            get { return WeightTesterStatus; }
        }

        /// <summary>
        /// Follows the same sequence as the track tester: disable competitors outside the lock,
        /// then StandBy, request flag and timer restart inside it.
        /// </summary>
        async Task IWeightTester.EnableAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected && WeightTesterStatus == DeviceStatus.Disabled && WeightTesterSupported)
            {
                await DisableEnabledBenches(false);
                await DisableOperatingPowers();
                await SetMeasureLock.WaitAsync();
                try
                {
                    SetDeviceStatus(ref WeightTesterStatus, WeightTesterStatusChanged, DeviceStatus.StandBy);
                    WeightTesterEnableRequest = true;
                    RestartMeasureConfigTimer();
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        async Task IWeightTester.DisableAsync()
        {
            if (WeightTesterStatus != DeviceStatus.Disabled)
            {
                await SetMeasureLock.WaitAsync();
                try
                {
                    SetDeviceStatus(ref WeightTesterStatus, WeightTesterStatusChanged, DeviceStatus.Disabled);
                    await StopMexAsync();
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        private event DeviceStatusChangedEventHandler WeightTesterStatusChanged;
        event DeviceStatusChangedEventHandler IWeightTester.StatusChanged
        {
            add { WeightTesterStatusChanged += value; }
            remove { WeightTesterStatusChanged -= value; }
        }

        /// <summary>
        /// Weight readings are delivered through the same handler type as suspension data.
        /// </summary>
        private event SuspensionDataReceivedEventHandler WeightDataReceived;
        event SuspensionDataReceivedEventHandler IWeightTester.WeightDataReceived
        {
            add { WeightDataReceived += value; }
            remove { WeightDataReceived -= value; }
        }

        // PedalPowerMeter ========================================================================
        bool IPedalPowerMeter.IsSupported
        {
            get { return PedalPowerMeterSupported; }
        }

        DeviceStatus IPedalPowerMeter.Status
        {
            get { return PedalPowerStatus; }
        }

        /// <summary>
        /// Pedal power and air pressure share the operating-power role, so the air pressure meter
        /// is disabled first. PreprocessMeasureBenchEnableRequests would reject both requests
        /// together. Benches are disabled with true here, unlike the bench testers, which pass
        /// false.
        /// </summary>
        async Task IPedalPowerMeter.EnableAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected && PedalPowerStatus == DeviceStatus.Disabled && PedalPowerMeterSupported)
            {
                await ((IAirPressureMeter)this).DisableAsync();
                await DisableEnabledBenches(true);
                await SetMeasureLock.WaitAsync();
                try
                {
                    SetDeviceStatus(ref PedalPowerStatus, PedalPowerMeterStatusChanged, DeviceStatus.StandBy);
                    PedalPowerMeterEnableRequest = true;
                    RestartMeasureConfigTimer();
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        async Task IPedalPowerMeter.DisableAsync()
        {
            if (PedalPowerStatus != DeviceStatus.Disabled)
            {
                await SetMeasureLock.WaitAsync();
                try
                {
                    // Measurement is stopped only when no brake tester is enabled. An
                    // operating-power reading can run alongside a car, truck or bike brake
                    // measurement, and stopping it would end that measurement too.
                    if (CarBrakeTesterStatus == DeviceStatus.Disabled && TruckBrakeTesterStatus == DeviceStatus.Disabled && BikeBrakeTesterStatus == DeviceStatus.Disabled)
                        await StopMexAsync();
                    SetDeviceStatus(ref PedalPowerStatus, PedalPowerMeterStatusChanged, DeviceStatus.Disabled);
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        /// <summary>
        /// Accepts a number and returns at once without any effect.
        /// </summary>
        async Task IPedalPowerMeter.ActivateAsync(int number)
        {
            await Task.CompletedTask;
            // no support
        }

        async Task IPedalPowerMeter.InactivateAsync(int number)
        {
            await Task.CompletedTask;
            // no support
        }

        /// <summary>
        /// Returns at once without any effect.
        /// </summary>
        async Task IPedalPowerMeter.InactivateAllAsync()
        {
            await Task.CompletedTask;
            // no support
        }

        private event DeviceStatusChangedEventHandler PedalPowerMeterStatusChanged;
        event DeviceStatusChangedEventHandler IPedalPowerMeter.StatusChanged
        {
            add { PedalPowerMeterStatusChanged += value; }
            remove { PedalPowerMeterStatusChanged -= value; }
        }

        /// <summary>
        /// Subscribers to IPedalPowerMeter.PedalPowerDataReceived are stored on this private
        /// PedalDataReceived event.
        /// </summary>
        private event PedalPowerDataReceivedEventHandler PedalDataReceived;
        event PedalPowerDataReceivedEventHandler IPedalPowerMeter.PedalPowerDataReceived
        {
            add { PedalDataReceived += value; }
            remove { PedalDataReceived -= value; }
        }

        // AirPressureMeter =======================================================================
        bool IAirPressureMeter.IsSupported
        {
            get { return AirPressureMeterSupported; }
        }

        DeviceStatus IAirPressureMeter.Status
        {
            get { return AirPressureStatus; }
        }

        /// <summary>
        /// Mirrors the pedal power meter: the pedal power meter is disabled first, so the two
        /// operating-power roles are never requested together.
        /// </summary>
        async Task IAirPressureMeter.EnableAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected && AirPressureStatus == DeviceStatus.Disabled && AirPressureMeterSupported)
            {
                await ((IPedalPowerMeter)this).DisableAsync();
                await DisableEnabledBenches(true);
                await SetMeasureLock.WaitAsync();
                try
                {
                    SetDeviceStatus(ref AirPressureStatus, AirPressureMeterStatusChanged, DeviceStatus.StandBy);
                    AirPressureMeterEnableRequest = true;
                    RestartMeasureConfigTimer();
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        async Task IAirPressureMeter.DisableAsync()
        {
            if (AirPressureStatus != DeviceStatus.Disabled)
            {
                await SetMeasureLock.WaitAsync();
                try
                {
                    // As for the pedal power meter, an active brake tester measurement is left
                    // running.
                    if (CarBrakeTesterStatus == DeviceStatus.Disabled && TruckBrakeTesterStatus == DeviceStatus.Disabled && BikeBrakeTesterStatus == DeviceStatus.Disabled)
                        await StopMexAsync();
                    SetDeviceStatus(ref AirPressureStatus, AirPressureMeterStatusChanged, DeviceStatus.Disabled);
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        /// <summary>
        /// Accepts a number and returns at once without any effect.
        /// </summary>
        async Task IAirPressureMeter.ActivateAsync(int number)
        {
            await Task.CompletedTask;
            // no support
        }

        async Task IAirPressureMeter.InactivateAsync(int number)
        {
            await Task.CompletedTask;
            // no support
        }

        async Task IAirPressureMeter.InactivateAllAsync()
        {
            await Task.CompletedTask;
            // no support
        }

        private event DeviceStatusChangedEventHandler AirPressureMeterStatusChanged;
        event DeviceStatusChangedEventHandler IAirPressureMeter.StatusChanged
        {
            add { AirPressureMeterStatusChanged += value; }
            remove { AirPressureMeterStatusChanged -= value; }
        }

        /// <summary>
        /// Subscribers to IAirPressureMeter.AirPressureDataReceived are stored on this private
        /// PressureDataReceived event.
        /// </summary>
        private event AirPressureDataReceivedEventHandler PressureDataReceived;
        event AirPressureDataReceivedEventHandler IAirPressureMeter.AirPressureDataReceived
        {
            add { PressureDataReceived += value; }
            remove { PressureDataReceived -= value; }
        }

        /// <summary>
        /// Members have no explicit values, so they are numbered from 0 in declaration order.
        /// Inserting or reordering members changes every later value.
        /// </summary>
        private enum InvOp
        {
            RotatingForward,
            RotatingAwdForwardLeft,
            RotatingAwdForwardRight,
            SlowRotatingBackward,
            ControlledStop,
            FreeStop,
            Braking,
            TorqueIncreaseLeft,
            TorqueIncreaseRight,
            TorqueIncreaseBike,
        }

        /// <summary>
        /// Values are bit combinations. Rotating is 1 &lt;&lt; 13 = 8192, SetSpeed is 8192 | 1 =
        /// 8193, SetRotatingTorque is 8192 | 4 = 8196, and SetMode is 8192 | 8 | 1 = 8201.
        /// SetBrakingTorque lacks bit 13: 256 | 8 | 2 | 1 = 267.
        /// </summary>
        private enum ModCmd
        {
            None = 0,
            // Speed control
            Rotating = 1 << 13,
            SetSpeed = (1 << 13) | (1 << 0),
            // Torque contorl
            SetRotatingTorque = (1 << 13) | (1 << 2),
            SetBrakingTorque = (1 << 8) | (1 << 3) | (1 << 1) | (1 << 0),
            SetMode = (1 << 13) | (1 << 3) | (1 << 0),
        }

        /// <summary>
        /// Values are explicit and not sequential. SetModeTorque is 0, which is also the default
        /// value of any uninitialised ModArg.
        /// </summary>
        private enum ModArg
        {
            RotatingForward = 1,
            RotatingBackward = 2,
            RotatingControlledStop = 5,
            RotatingFreeStop = 6,
            SetModeSpeed = 4,
            SetModeTorque = 0,
        }

        /// <summary>
        /// Tags a relay sequence with its purpose. StartAsync passes Starting.
        /// </summary>
        private enum Operation
        {
            None,
            Starting,
            Stopping,
            Braking,
        }

        /// <summary>
        /// Builds a comma-separated list of the requested benches. A comma therefore means at least
        /// two competing requests. For example, Car and Weight give "Car, Weight", which throws,
        /// while Track alone gives "Track" and passes. No requests leave the list null.
        /// </summary>
        private void PreprocessMeasureBenchEnableRequests(ref MeasureConfig b)
        {
            // The list is reset first because b is passed by reference and may hold text from an
            // earlier pass. Appending to null yields just the appended text, which the
            // IsNullOrWhiteSpace test relies on to omit the leading separator.
            b.conflictingBenches = null;
            if (CarBrakeTesterEnableRequest)
                b.conflictingBenches += (string.IsNullOrWhiteSpace(b.conflictingBenches) ? "" : ", ") + "Car";
            if (TruckBrakeTesterEnableRequest)
                b.conflictingBenches += (string.IsNullOrWhiteSpace(b.conflictingBenches) ? "" : ", ") + "Truck";
            if (BikeBrakeTesterEnableRequest)
                b.conflictingBenches += (string.IsNullOrWhiteSpace(b.conflictingBenches) ? "" : ", ") + "Bike";
            if (SuspensionTesterEnableRequest)
                b.conflictingBenches += (string.IsNullOrWhiteSpace(b.conflictingBenches) ? "" : ", ") + "Suspension";
            if (TrackTesterEnableRequest)
                b.conflictingBenches += (string.IsNullOrWhiteSpace(b.conflictingBenches) ? "" : ", ") + "Track";
            if (WeightTesterEnableRequest)
                b.conflictingBenches += (string.IsNullOrWhiteSpace(b.conflictingBenches) ? "" : ", ") + "Weight";
            // The null test guards Contains when no bench is requested.
            if (b.conflictingBenches != null && b.conflictingBenches.Contains(","))
            {
                // All requests are cleared before throwing, so a retry does not meet the same
                // conflict again.
                ResetAllEnableRequests();
                throw new Exception("Competing enable requests are not allowed (" + b.conflictingBenches + ")");
            }
            // Operating powers are checked separately, so one bench together with one of Pedal or
            // AirPressure is allowed, but "Pedal, AirPressure" throws.
            b.conflictingOperatingPowers = null;
            if (PedalPowerMeterEnableRequest)
                b.conflictingOperatingPowers += (string.IsNullOrWhiteSpace(b.conflictingOperatingPowers) ? "" : ", ") + "Pedal";
            if (AirPressureMeterEnableRequest)
                b.conflictingOperatingPowers += (string.IsNullOrWhiteSpace(b.conflictingOperatingPowers) ? "" : ", ") + "AirPressure";
            if (b.conflictingOperatingPowers != null && b.conflictingOperatingPowers.Contains(","))
            {
                ResetAllEnableRequests();
                throw new Exception("Competing enable requests are not allowed (" + b.conflictingOperatingPowers + ")");
            }
        }

        /// <summary>
        /// Each requested role overwrites b.Command, b.X2, b.Channels and the shared
        /// double-underscore calibration fields. PreprocessMeasureBenchEnableRequests allows at
        /// most one bench request, so at most one bench block applies. A bike request with
        /// BikeBrakeTesterUsingCarTester takes the car block and uses the car tester's settings
        /// rather than the bike's.
        /// </summary>
        private void ProcessMeasureBenchEnableRequests(ref MeasureConfig b)
        {
            if (CarBrakeTesterEnableRequest ||
                (BikeBrakeTesterEnableRequest && BikeBrakeTesterUsingCarTester))
            {
                b.Command = "<MEA>";
                b.X2 = CarBrakeTesterX2;
                b.Channels = CarBrakeTesterChannels;
                __SwapBrakePowersOrWeights = CarBrakeTesterSwapBrakePowers;
                __SwapTurnSignals = CarBrakeTesterSwapTurnSignals;
                __SwapWheelSensors = CarBrakeTesterSwapWheelSensors;
                __CircumferenceBetweenSlipSensorHoles = CarBrakeTesterCircumferenceBetweenSlipSensorHoles;
                __WheelSensingMode = CarBrakeTesterWheelSensingMode;
                __BrakePowerOrWeightMultiplierLeft = CarBrakeTesterMultiplierLeft;
                __BrakePowerOrWeightMultiplierRight = CarBrakeTesterMultiplierRight;
                __BrakePowerOrWeightZeroLeft = CarBrakeTesterZeroLeft;
                __BrakePowerOrWeightZeroRight = CarBrakeTesterZeroRight;
            }
            if (TruckBrakeTesterEnableRequest)
            {
                b.Command = "<MEA>";
                b.X2 = TruckBrakeTesterX2;
                b.Channels = TruckBrakeTesterChannels;
                __SwapBrakePowersOrWeights = TruckBrakeTesterSwapBrakePowers;
                __SwapTurnSignals = TruckBrakeTesterSwapTurnSignals;
                __SwapWheelSensors = TruckBrakeTesterSwapWheelSensors;
                __CircumferenceBetweenSlipSensorHoles = TruckBrakeTesterCircumferenceBetweenSlipSensorHoles;
                __WheelSensingMode = TruckBrakeTesterWheelSensingMode;
                __BrakePowerOrWeightMultiplierLeft = TruckBrakeTesterMultiplierLeft;
                __BrakePowerOrWeightMultiplierRight = TruckBrakeTesterMultiplierRight;
                __BrakePowerOrWeightZeroLeft = TruckBrakeTesterZeroLeft;
                __BrakePowerOrWeightZeroRight = TruckBrakeTesterZeroRight;
            }
            // The bike block copies a single multiplier and zero to both sides.
            if (BikeBrakeTesterEnableRequest && !BikeBrakeTesterUsingCarTester)
            {
                b.Command = "<MEA>";
                b.X2 = BikeBrakeTesterX2;
                b.Channels = BikeBrakeTesterChannels;
                __SwapBrakePowersOrWeights = BikeBrakeTesterSwapBrakePowers;
                __SwapTurnSignals = BikeBrakeTesterSwapTurnSignals;
                __SwapWheelSensors = BikeBrakeTesterSwapWheelSensors;
                __CircumferenceBetweenSlipSensorHoles = BikeBrakeTesterCircumferenceBetweenSlipSensorHoles;
                __WheelSensingMode = BikeBrakeTesterWheelSensingMode;
                __BrakePowerOrWeightMultiplierLeft = __BrakePowerOrWeightMultiplierRight = BikeBrakeTesterMultiplier;
                __BrakePowerOrWeightZeroLeft = __BrakePowerOrWeightZeroRight = BikeBrakeTesterZero;
            }
            // The suspension and weight testers both use "<MEB>". They set only the swap,
            // multiplier and zero fields, leaving the turn-signal, wheel-sensor and circumference
            // fields from whichever brake bench last set them.
            if (SuspensionTesterEnableRequest)
            {
                b.Command = "<MEB>";
                b.X2 = SuspensionTesterX2;
                b.Channels = SuspensionTesterChannels;
                __SwapBrakePowersOrWeights = SuspensionTesterSwapWeights;
                __BrakePowerOrWeightMultiplierLeft = SuspensionTesterMultiplierLeft;
                __BrakePowerOrWeightMultiplierRight = SuspensionTesterMultiplierRight;
                __BrakePowerOrWeightZeroLeft = SuspensionTesterZeroLeft;
                __BrakePowerOrWeightZeroRight = SuspensionTesterZeroRight;
            }
            // The track tester sets only the command and one calibration pair for both sides. b.X2
            // and b.Channels keep whatever values b already had.
            if (TrackTesterEnableRequest)
            {
                b.Command = "<MEC>";
                __BrakePowerOrWeightMultiplierLeft = __BrakePowerOrWeightMultiplierRight = TrackTesterMultiplier;
                __BrakePowerOrWeightZeroLeft = __BrakePowerOrWeightZeroRight = TrackTesterZero;
            }
            if (WeightTesterEnableRequest)
            {
                b.Command = "<MEB>";
                b.X2 = WeightTesterX2;
                b.Channels = WeightTesterChannels;
                __SwapBrakePowersOrWeights = WeightTesterSwapWeights;
                __BrakePowerOrWeightMultiplierLeft = WeightTesterMultiplierLeft;
                __BrakePowerOrWeightMultiplierRight = WeightTesterMultiplierRight;
                __BrakePowerOrWeightZeroLeft = WeightTesterZeroLeft;
                __BrakePowerOrWeightZeroRight = WeightTesterZeroRight;
            }
            // Operating-power meters read from fixed channel 8 (pedal) or 9 (air pressure). They
            // set "<MEA>" only if b.Command is still null, so a bench command set earlier is kept
            // and the reading runs alongside it.
            if (PedalPowerMeterEnableRequest)
            {
                b.ChannelOperatingPower = 8;
                __OperatingPowerMultiplier = PedalPowerMeterMultiplier;
                __OperatingPowerZero = PedalPowerMeterZero;
                if (b.Command == null)
                    b.Command = "<MEA>";
            }
            if (AirPressureMeterEnableRequest)
            {
                b.ChannelOperatingPower = 9;
                __OperatingPowerMultiplier = AirPressureMeterMultiplier;
                __OperatingPowerZero = AirPressureMeterZero;
                if (b.Command == null)
                    b.Command = "<MEA>";
            }
            // Maps the channel pair to power and slip channel numbers and wheel-sensor masks. For
            // ChannelPair23 the result is left 3, right 2, slip 1, with masks 8 and 4.
            // ChannelPair45 and ChannelPair67 both use slip 2 and the same masks 2 and 1 as
            // ChannelPair01. Any unlisted value falls into the ChannelPair01 case through default.
            switch (b.Channels)
            {
                case EldaToControllerPanelChannels.ChannelPair01:
                default:
                    b.ChannelLeftPower = 1;
                    b.ChannelRightPower = 0;
                    b.ChannelSlip = 0;
                    __WheelSensorBitMaskLeft = 1 << 1;
                    __WheelSensorBitMaskRight = 1 << 0;
                    break;
                case EldaToControllerPanelChannels.ChannelPair23:
                    b.ChannelLeftPower = 3;
                    b.ChannelRightPower = 2;
                    b.ChannelSlip = 1;
                    __WheelSensorBitMaskLeft = 1 << 3;
                    __WheelSensorBitMaskRight = 1 << 2;
                    break;
                case EldaToControllerPanelChannels.ChannelPair45:
                    b.ChannelLeftPower = 5;
                    b.ChannelRightPower = 4;
                    b.ChannelSlip = 2;
                    __WheelSensorBitMaskLeft = 1 << 1;
                    __WheelSensorBitMaskRight = 1 << 0;
                    break;
                case EldaToControllerPanelChannels.ChannelPair67:
                    b.ChannelLeftPower = 7;
                    b.ChannelRightPower = 6;
                    b.ChannelSlip = 2;
                    __WheelSensorBitMaskLeft = 1 << 1;
                    __WheelSensorBitMaskRight = 1 << 0;
                    break;
            }
        }

        /// <summary>
        /// Holds the measurement configuration built by the two request-processing methods. It is
        /// passed by reference so they fill the caller's copy. LayoutKind.Auto lets the runtime
        /// choose the field order, so the struct must not be relied on for a fixed memory layout.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct MeasureConfig
        {
            public string conflictingBenches;
            public EldaToControllerPanel Owner;
            public string conflictingOperatingPowers;
            public string Command;
            public bool X2;
            public EldaToControllerPanelChannels Channels;
            public int ChannelOperatingPower;
            public int ChannelLeftPower;
            public int ChannelRightPower;
            public int ChannelSlip;
        }
    }
}
