/*
 * Runs the car, truck and bike brake benches and enables the suspension bench on the controller
 * panel, each through explicit interface members backed by its own status fields and private
 * events. Each brake bench drives its rollers either with relay command strings or with Modbus
 * commands to inverters, chosen by its DriveMode. Start and braking requests are handed to
 * StartSequence, while StopAsync clears the current sequence and sends stop commands directly.
 * Enabling and disabling are serialized on SetMeasureLock, and enabling only moves a bench to
 * StandBy and raises an enable request for the measure config timer.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using EldaTo.Log;
using EldaTo.Toolbox;

/// <summary>
/// EldaToTest eszközök névterülete.
/// </summary>
namespace EldaTo.Devices
{
    /// <summary>
    /// EldaTo vezérlőpaneles eszköz osztálya.
    /// </summary>
    public partial class EldaToControllerPanel : SerialDevice, IRemoteController, ICarBrakeTester, ITruckBrakeTester, IBikeBrakeTester, ISuspensionTester, ITrackTester, IWeightTester, IPedalPowerMeter, IAirPressureMeter
    {
        #region ICarBrakeTester

        /// <summary>
        /// Chooses the command sequence for the car bench from its drive mode and the requested
        /// start mode, then passes it to StartSequence with the Starting operation and the sides it
        /// affects. A start mode that has no case for the current drive mode does nothing and
        /// raises no error. For example, TorqueLeft in Relay mode matches nothing and returns at
        /// once.
        /// </summary>
        async Task ICarBrakeTester.StartAsync(BrakeTesterStartMode startMode)
        {
            // The method has no other await, so it runs synchronously to the end and its result is
            // an already completed Task.
            await Task.CompletedTask;

            // Requests are ignored unless the bench is fully Enabled, so a bench still in StandBy
            // after EnableAsync accepts no start.
            if (CarBrakeTesterStatus == DeviceStatus.Enabled)
            {
                switch (CarBrakeTesterDriveMode)
                {
                    case EldaToControllerPanelDriveMode.Relay:
                        // Relay mode handles only the four rotating start modes, and each uses its
                        // own preset relay string. The torque start modes are handled only in
                        // Inverter mode.
                        switch (startMode)
                        {
                            case BrakeTesterStartMode.Normal:
                                StartSequence(CarBrakeTesterRelaysStart, Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.Sperr:
                                StartSequence(CarBrakeTesterRelaysStartSperr, Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.AwdLeftForward:
                                // Without reverse start support, an AWD start request in relay
                                // mode does nothing and raises no error.
                                if (CarBrakeTesterReverseStartSupported)
                                    StartSequence(CarBrakeTesterRelaysStartLeftForward, Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.AwdRightForward:
                                if (CarBrakeTesterReverseStartSupported)
                                    StartSequence(CarBrakeTesterRelaysStartRightForward, Operation.Starting, Side.Left, Side.Right);
                                break;
                        }
                        break;

                    case EldaToControllerPanelDriveMode.Inverter:
                        // In Inverter mode the sequence is built by MakeModbusSequence from an
                        // inverter operation and the bench type, so the car and truck benches
                        // share the same operations and differ only in BrakeBenchType.
                        switch (startMode)
                        {
                            case BrakeTesterStartMode.Normal:
                            // Sperr has no separate inverter operation and starts exactly like
                            // Normal, with both rollers rotating forward.
                            case BrakeTesterStartMode.Sperr:
                                StartSequence(MakeModbusSequence(InvOp.RotatingForward, BrakeBenchType.Car), Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.AwdLeftForward:
                                StartSequence(MakeModbusSequence(InvOp.RotatingAwdForwardLeft, BrakeBenchType.Car), Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.AwdRightForward:
                                StartSequence(MakeModbusSequence(InvOp.RotatingAwdForwardRight, BrakeBenchType.Car), Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.TorqueLeft:
                                // A torque start names only the side being tested, unlike the
                                // rotating modes, which always pass both Left and Right.
                                StartSequence(MakeModbusSequence(InvOp.TorqueIncreaseLeft, BrakeBenchType.Car), Operation.Starting, Side.Left);
                                break;

                            case BrakeTesterStartMode.TorqueRight:
                                StartSequence(MakeModbusSequence(InvOp.TorqueIncreaseRight, BrakeBenchType.Car), Operation.Starting, Side.Right);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Stops the car rollers if the bench is Enabled. It clears any pending sequence, and only
        /// if at least one roller is reported Rotating does it send stop commands and mark both
        /// sides Stopped.
        /// </summary>
        async Task ICarBrakeTester.StopAsync()
        {
            if (CarBrakeTesterStatus == DeviceStatus.Enabled)
            {
                // The sequence is cleared before the rotation check, so a queued start or braking
                // sequence is dropped even when neither roller is turning yet.
                ClearSequence();

                // If both rollers already report Stopped, no stop command is sent, so a repeated
                // StopAsync causes no extra serial traffic.
                if (CarBrakeTesterRollerStatusLeft == RotationStatus.Rotating || CarBrakeTesterRollerStatusRight == RotationStatus.Rotating)
                {
                    if (CarBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                    {
                        // Each inverter gets its own controlled-stop command, addressed by the
                        // left and right inverter IDs, left first.
                        await SendModbusCommandAsync(MakeModbusCommand(CarBrakeTesterInverterIdLeft, ModCmd.Rotating, ModArg.RotatingControlledStop));
                        // Blocks the calling thread for 9 ms after each Modbus command, so
                        // consecutive commands on the line are spaced apart.
                        Thread.Sleep(9);

                        await SendModbusCommandAsync(MakeModbusCommand(CarBrakeTesterInverterIdRight, ModCmd.Rotating, ModArg.RotatingControlledStop));
                        Thread.Sleep(9);
                    }
                    else
                    {
                        // In relay mode one relay command covers both sides.
                        await SendRelaysCommandAsync(NormalizeRelayString("R0"));
                    }

                    // The status is set to Stopped only after the stop commands have been sent. If
                    // a send throws, the status keeps its old value and no change event is raised.
                    SetRotationStatus(ref CarBrakeTesterRollerStatusLeft, CarBrakeTesterRollerStatusChanged, Side.Left, RotationStatus.Stopped);
                    SetRotationStatus(ref CarBrakeTesterRollerStatusRight, CarBrakeTesterRollerStatusChanged, Side.Right, RotationStatus.Stopped);
                }
            }
        }

        /// <summary>
        /// Starts the braking sequence for the car bench when it is Enabled. The two dynamic
        /// braking modes are rejected, because dynamic braking has to come from a start.
        /// </summary>
        async Task ICarBrakeTester.BrakingAsync()
        {
            await Task.CompletedTask;

            if (CarBrakeTesterStatus == DeviceStatus.Enabled)
            {
                // The two dynamic modes are checked here. Any other braking mode, static or not,
                // goes on to the drive-mode switch.
                if (new[] { BrakeTesterBrakingMode.DynamicOnDrivenAxles, BrakeTesterBrakingMode.DynamicOnAllAxles }.Contains(CarBrakeTesterBrakingMode))
                {
                    // Because the method is async, this exception is stored in the returned Task
                    // and shows up when the caller awaits it, not at the call itself.
                    throw new Exception("Dynamic braking must handled by starting the bench.");
                }

                // The Braking operation uses the same two paths as starting: a preset relay string
                // in Relay mode, or the Braking inverter operation in Inverter mode, always for
                // both sides.
                switch (CarBrakeTesterDriveMode)
                {
                    case EldaToControllerPanelDriveMode.Relay:
                        StartSequence(CarBrakeTesterRelaysBraking, Operation.Braking, Side.Left, Side.Right);
                        break;

                    case EldaToControllerPanelDriveMode.Inverter:
                        StartSequence(MakeModbusSequence(InvOp.Braking, BrakeBenchType.Car), Operation.Braking, Side.Left, Side.Right);
                        break;
                }
            }
        }

        // ** ICarBrakeTester ** --------------------------------------------------------------------------------------------------

        private event DeviceStatusChangedEventHandler CarBrakeTesterStatusChanged;
        /// <summary>
        /// Explicit add and remove accessors route subscriptions to a private event for each bench.
        /// The interfaces share member names such as StatusChanged, and this keeps car, truck and
        /// bike subscribers in separate invocation lists.
        /// </summary>
        event DeviceStatusChangedEventHandler ICarBrakeTester.StatusChanged
        {
            add { CarBrakeTesterStatusChanged += value; }
            remove { CarBrakeTesterStatusChanged -= value; }
        }

        private event RotationStatusChangedEventHandler CarBrakeTesterRollerStatusChanged;
        event RotationStatusChangedEventHandler ICarBrakeTester.RollerStatusChanged
        {
            add { CarBrakeTesterRollerStatusChanged += value; }
            remove { CarBrakeTesterRollerStatusChanged -= value; }
        }

        private event WheelSensorStatusChangedEventHandler CarBrakeTesterWheelSensorStatusChanged;
        event WheelSensorStatusChangedEventHandler ICarBrakeTester.WheelSensorStatusChanged
        {
            add { CarBrakeTesterWheelSensorStatusChanged += value; }
            remove { CarBrakeTesterWheelSensorStatusChanged -= value; }
        }

        /// <summary>
        /// The backing event for car brake data is named BrakeDataReceivedCar, so code raising it
        /// has to use this name and not the StatusChanged naming pattern.
        /// </summary>
        private event BrakeDataReceivedEventHandler BrakeDataReceivedCar;
        event BrakeDataReceivedEventHandler ICarBrakeTester.BrakeDataReceived
        {
            add { BrakeDataReceivedCar += value; }
            remove { BrakeDataReceivedCar -= value; }
        }

        #endregion ICarBrakeTester

        #region ITruckBrakeTester

        /// <summary>
        /// Reports the configured support flag directly. EnableAsync reads the same flag and does
        /// nothing when it is false.
        /// </summary>
        bool ITruckBrakeTester.IsSupported => TruckBrakeTesterSupported;

        bool ITruckBrakeTester.IsReverseSupported => TruckBrakeTesterReverseStartSupported;

        /// <summary>
        /// True only for the four static braking modes. This matches BrakingAsync, which rejects
        /// the two dynamic modes.
        /// </summary>
        bool ITruckBrakeTester.IsBrakingSupported => new[] { BrakeTesterBrakingMode.StaticOnDrivenAxles, BrakeTesterBrakingMode.StaticOnDrivenAxlesOnAwdAlso, BrakeTesterBrakingMode.StaticOnAllAxles, BrakeTesterBrakingMode.StaticOnAllAxlesOnAwdAlso }.Contains(TruckBrakeTesterBrakingMode);

        DeviceStatus ITruckBrakeTester.Status => TruckBrakeTesterStatus;

        RotationStatus ITruckBrakeTester.RollerStatusLeft => TruckBrakeTesterRollerStatusLeft;

        RotationStatus ITruckBrakeTester.RollerStatusRight => TruckBrakeTesterRollerStatusRight;

        WheelSensorStatus ITruckBrakeTester.WheelSensorStatusLeft => TruckBrakeTesterWheelSensorStatusLeft;

        WheelSensorStatus ITruckBrakeTester.WheelSensorStatusRight => TruckBrakeTesterWheelSensorStatusRight;

        /// <summary>
        /// Enables the truck bench only when the device is connected, the bench is Disabled and
        /// truck testing is supported. Otherwise it returns without doing anything. A successful
        /// call leaves the status at StandBy and sets TruckBrakeTesterEnableRequest.
        /// </summary>
        async Task ITruckBrakeTester.EnableAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected && TruckBrakeTesterStatus == DeviceStatus.Disabled && TruckBrakeTesterSupported)
            {
                // Other enabled benches are disabled before SetMeasureLock is taken, so that call
                // runs outside the lock held by the rest of this method.
                await DisableEnabledBenches(false);

                // The lock is released in the finally block, so an exception from the inverter
                // checks or the relay command does not leave it held.
                await SetMeasureLock.WaitAsync();

                try
                {
                    // StandBy is set and announced first, so subscribers see the bench as in
                    // progress while the inverter checks and the relay command run.
                    SetDeviceStatus(ref TruckBrakeTesterStatus, TruckBrakeTesterStatusChanged, DeviceStatus.StandBy);

                    if (TruckBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                    {
                        // Both inverters must have the same speed-up and slow-down times, because
                        // a single shared value is stored for the pair. If they differ, the method
                        // throws, the status goes back to Disabled, and the finally block still
                        // releases the lock.
                        InverterMotorSpeedUpTime = GetSpeedUpTime(TruckBrakeTesterInverterIdLeft);
                        // Example: if the left inverter reports 5 and the right one reports 6,
                        // InverterMotorSpeedUpTime is left at 5 and the method throws before any
                        // relay command is sent.
                        if (GetSpeedUpTime(TruckBrakeTesterInverterIdRight) != InverterMotorSpeedUpTime)
                        {
                            throw new Exception("A két inverteren azonosnak kell lennie a motor felpörgési időnek.");
                        }

                        InverterMotorSlowDownTime = GetSlowDownTime(TruckBrakeTesterInverterIdLeft);
                        if (GetSlowDownTime(TruckBrakeTesterInverterIdRight) != InverterMotorSlowDownTime)
                        {
                            throw new Exception("A két inverteren azonosnak kell lennie a motor leállítási időnek.");
                        }

                        // The safety relay string is sent only after both timing checks pass, so
                        // mismatched inverters never get it.
                        await SendRelaysCommandAsync(NormalizeRelayString(TruckBrakeTesterInverterSafetyRelays));
                    }

                    // This method never sets Enabled itself. It only raises the enable request and
                    // restarts the measure config timer.
                    TruckBrakeTesterEnableRequest = true;
                    RestartMeasureConfigTimer();
                }
                catch
                {
                    // On any failure the status goes back to Disabled and a change event is
                    // raised, so a later EnableAsync call passes the Disabled check again. The
                    // original exception is then rethrown.
                    SetDeviceStatus(ref TruckBrakeTesterStatus, TruckBrakeTesterStatusChanged, DeviceStatus.Disabled);
                    throw;
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        /// <summary>
        /// Disables the truck bench from any status other than Disabled, including StandBy, while
        /// holding SetMeasureLock.
        /// </summary>
        async Task ITruckBrakeTester.DisableAsync()
        {
            if (TruckBrakeTesterStatus != DeviceStatus.Disabled)
            {
                await SetMeasureLock.WaitAsync();

                try
                {
                    // StopMexAsync runs only when both the pedal power and the air pressure
                    // measurements are also Disabled, so it is not stopped while either of them is
                    // still active.
                    if (PedalPowerStatus == DeviceStatus.Disabled && AirPressureStatus == DeviceStatus.Disabled)
                    {
                        await StopMexAsync();
                    }

                    // The cast is needed to call the explicit interface member. StopAsync runs
                    // before the status becomes Disabled because it acts only while the status is
                    // Enabled.
                    await ((ITruckBrakeTester)this).StopAsync();

                    // Both wheel sensors are reset to Released before the Disabled status is
                    // announced, so subscribers get the sensor events first.
                    SetWheelSensorStatus(ref TruckBrakeTesterWheelSensorStatusLeft, TruckBrakeTesterWheelSensorStatusChanged, Side.Left, WheelSensorStatus.Released);
                    SetWheelSensorStatus(ref TruckBrakeTesterWheelSensorStatusRight, TruckBrakeTesterWheelSensorStatusChanged, Side.Right, WheelSensorStatus.Released);
                    SetDeviceStatus(ref TruckBrakeTesterStatus, TruckBrakeTesterStatusChanged, DeviceStatus.Disabled);

                    // In Inverter mode the "R0" relay command is sent last, after the status is
                    // already Disabled. EnableAsync sends the safety relays only in this mode.
                    if (TruckBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                    {
                        await SendRelaysCommandAsync(NormalizeRelayString("R0"));
                    }
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        /// <summary>
        /// Works like the car bench StartAsync, with the truck relay strings, the truck reverse
        /// support flag and BrakeBenchType.Truck.
        /// </summary>
        async Task ITruckBrakeTester.StartAsync(BrakeTesterStartMode startMode)
        {
            await Task.CompletedTask;

            if (TruckBrakeTesterStatus == DeviceStatus.Enabled)
            {
                switch (TruckBrakeTesterDriveMode)
                {
                    case EldaToControllerPanelDriveMode.Relay:
                        switch (startMode)
                        {
                            case BrakeTesterStartMode.Normal:
                                StartSequence(TruckBrakeTesterRelaysStart, Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.Sperr:
                                StartSequence(TruckBrakeTesterRelaysStartSperr, Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.AwdLeftForward:
                                if (TruckBrakeTesterReverseStartSupported)
                                    StartSequence(TruckBrakeTesterRelaysStartLeftForward, Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.AwdRightForward:
                                if (TruckBrakeTesterReverseStartSupported)
                                    StartSequence(TruckBrakeTesterRelaysStartRightForward, Operation.Starting, Side.Left, Side.Right);
                                break;
                        }
                        break;

                    case EldaToControllerPanelDriveMode.Inverter:
                        switch (startMode)
                        {
                            case BrakeTesterStartMode.Normal:
                            case BrakeTesterStartMode.Sperr:
                                StartSequence(MakeModbusSequence(InvOp.RotatingForward, BrakeBenchType.Truck), Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.AwdLeftForward:
                                StartSequence(MakeModbusSequence(InvOp.RotatingAwdForwardLeft, BrakeBenchType.Truck), Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.AwdRightForward:
                                StartSequence(MakeModbusSequence(InvOp.RotatingAwdForwardRight, BrakeBenchType.Truck), Operation.Starting, Side.Left, Side.Right);
                                break;

                            case BrakeTesterStartMode.TorqueLeft:
                                StartSequence(MakeModbusSequence(InvOp.TorqueIncreaseLeft, BrakeBenchType.Truck), Operation.Starting, Side.Left);
                                break;

                            case BrakeTesterStartMode.TorqueRight:
                                StartSequence(MakeModbusSequence(InvOp.TorqueIncreaseRight, BrakeBenchType.Truck), Operation.Starting, Side.Right);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same stop logic as the car bench: clear the sequence, and only if a roller is Rotating,
        /// stop both inverters or send the relay stop, then mark both sides Stopped.
        /// </summary>
        async Task ITruckBrakeTester.StopAsync()
        {
            if (TruckBrakeTesterStatus == DeviceStatus.Enabled)
            {
                ClearSequence();

                // A bench in StandBy never reaches this check, because the Enabled test above
                // skips the whole body.
                if (TruckBrakeTesterRollerStatusLeft == RotationStatus.Rotating || TruckBrakeTesterRollerStatusRight == RotationStatus.Rotating)
                {
                    if (TruckBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                    {
                        await SendModbusCommandAsync(MakeModbusCommand(TruckBrakeTesterInverterIdLeft, ModCmd.Rotating, ModArg.RotatingControlledStop));
                        Thread.Sleep(9);

                        await SendModbusCommandAsync(MakeModbusCommand(TruckBrakeTesterInverterIdRight, ModCmd.Rotating, ModArg.RotatingControlledStop));
                        Thread.Sleep(9);
                    }
                    else
                    {
                        await SendRelaysCommandAsync(NormalizeRelayString("R0"));
                    }

                    SetRotationStatus(ref TruckBrakeTesterRollerStatusLeft, TruckBrakeTesterRollerStatusChanged, Side.Left, RotationStatus.Stopped);
                    SetRotationStatus(ref TruckBrakeTesterRollerStatusRight, TruckBrakeTesterRollerStatusChanged, Side.Right, RotationStatus.Stopped);
                }
            }
        }

        /// <summary>
        /// Rejects dynamic braking modes the same way as the car bench, then starts the truck
        /// braking sequence for both sides.
        /// </summary>
        async Task ITruckBrakeTester.BrakingAsync()
        {
            await Task.CompletedTask;

            if (TruckBrakeTesterStatus == DeviceStatus.Enabled)
            {
                if (new[] { BrakeTesterBrakingMode.DynamicOnDrivenAxles, BrakeTesterBrakingMode.DynamicOnAllAxles }.Contains(TruckBrakeTesterBrakingMode))
                {
                    throw new Exception("Dynamic braking must handled by starting the bench.");
                }

                switch (TruckBrakeTesterDriveMode)
                {
                    case EldaToControllerPanelDriveMode.Relay:
                        StartSequence(TruckBrakeTesterRelaysBraking, Operation.Braking, Side.Left, Side.Right);
                        break;

                    case EldaToControllerPanelDriveMode.Inverter:
                        StartSequence(MakeModbusSequence(InvOp.Braking, BrakeBenchType.Truck), Operation.Braking, Side.Left, Side.Right);
                        break;
                }
            }
        }

        // ** ITruckBrakeTester ** -------------------------------------------------------------------------------------------------

        private event DeviceStatusChangedEventHandler TruckBrakeTesterStatusChanged;
        event DeviceStatusChangedEventHandler ITruckBrakeTester.StatusChanged
        {
            add { TruckBrakeTesterStatusChanged += value; }
            remove { TruckBrakeTesterStatusChanged -= value; }
        }

        private event RotationStatusChangedEventHandler TruckBrakeTesterRollerStatusChanged;
        event RotationStatusChangedEventHandler ITruckBrakeTester.RollerStatusChanged
        {
            add { TruckBrakeTesterRollerStatusChanged += value; }
            remove { TruckBrakeTesterRollerStatusChanged -= value; }
        }

        private event WheelSensorStatusChangedEventHandler TruckBrakeTesterWheelSensorStatusChanged;
        event WheelSensorStatusChangedEventHandler ITruckBrakeTester.WheelSensorStatusChanged
        {
            add { TruckBrakeTesterWheelSensorStatusChanged += value; }
            remove { TruckBrakeTesterWheelSensorStatusChanged -= value; }
        }

        /// <summary>
        /// The truck brake data event uses the name TruckBrakeDataReceived, which differs from the
        /// car and bike backing events.
        /// </summary>
        private event BrakeDataReceivedEventHandler TruckBrakeDataReceived;
        event BrakeDataReceivedEventHandler ITruckBrakeTester.BrakeDataReceived
        {
            add { TruckBrakeDataReceived += value; }
            remove { TruckBrakeDataReceived -= value; }
        }

        #endregion ITruckBrakeTester

        #region IBikeBrakeTester

        bool IBikeBrakeTester.IsSupported => BikeBrakeTesterSupported;

        /// <summary>
        /// True only for the same four static braking modes as the truck bench, checked against the
        /// bike's own braking mode.
        /// </summary>
        bool IBikeBrakeTester.IsBrakingSupported => new[] { BrakeTesterBrakingMode.StaticOnDrivenAxles, BrakeTesterBrakingMode.StaticOnDrivenAxlesOnAwdAlso, BrakeTesterBrakingMode.StaticOnAllAxles, BrakeTesterBrakingMode.StaticOnAllAxlesOnAwdAlso }.Contains(BikeBrakeTesterBrakingMode);

        DeviceStatus IBikeBrakeTester.Status => BikeBrakeTesterStatus;

        RotationStatus IBikeBrakeTester.RollerStatus => BikeBrakeTesterRollerStatus;

        WheelSensorStatus IBikeBrakeTester.WheelSensorStatus => BikeBrakeTesterWheelSensorStatus;

        /// <summary>
        /// The bike bench has a single inverter, so its times are read without any left and right
        /// comparison. There is no catch block, so a failure is passed to the caller after the lock
        /// is released.
        /// </summary>
        async Task IBikeBrakeTester.EnableAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected && BikeBrakeTesterStatus == DeviceStatus.Disabled && BikeBrakeTesterSupported)
            {
                await DisableEnabledBenches(false);

                await SetMeasureLock.WaitAsync();

                try
                {
                    SetDeviceStatus(ref BikeBrakeTesterStatus, BikeBrakeTesterStatusChanged, DeviceStatus.StandBy);

                    if (BikeBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                    {
                        // The bike times are written to the same shared InverterMotorSpeedUpTime
                        // and InverterMotorSlowDownTime fields that the truck bench uses, so the
                        // last bench enabled sets the values.
                        InverterMotorSpeedUpTime = GetSpeedUpTime(BikeBrakeTesterInverterId);
                        InverterMotorSlowDownTime = GetSlowDownTime(BikeBrakeTesterInverterId);

                        await SendRelaysCommandAsync(NormalizeRelayString(BikeBrakeTesterInverterSafetyRelays));
                    }

                    BikeBrakeTesterEnableRequest = true;
                    RestartMeasureConfigTimer();
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        async Task IBikeBrakeTester.DisableAsync()
        {
            if (BikeBrakeTesterStatus != DeviceStatus.Disabled)
            {
                await SetMeasureLock.WaitAsync();

                try
                {
                    if (PedalPowerStatus == DeviceStatus.Disabled && AirPressureStatus == DeviceStatus.Disabled)
                    {
                        await StopMexAsync();
                    }

                    await ((IBikeBrakeTester)this).StopAsync();

                    // The bike has one roller and one wheel sensor, so every status update for it
                    // uses Side.Center.
                    SetWheelSensorStatus(ref BikeBrakeTesterWheelSensorStatus, BikeBrakeTesterWheelSensorStatusChanged, Side.Center, WheelSensorStatus.Released);
                    SetDeviceStatus(ref BikeBrakeTesterStatus, BikeBrakeTesterStatusChanged, DeviceStatus.Disabled);

                    if (BikeBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                    {
                        await SendRelaysCommandAsync(NormalizeRelayString("R0"));
                    }
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        /// <summary>
        /// Starts the single bike roller when the bench is Enabled. The modes it handles differ
        /// from the car and truck benches.
        /// </summary>
        async Task IBikeBrakeTester.StartAsync(BrakeTesterStartMode startMode)
        {
            await Task.CompletedTask;

            if (BikeBrakeTesterStatus == DeviceStatus.Enabled)
            {
                switch (BikeBrakeTesterDriveMode)
                {
                    case EldaToControllerPanelDriveMode.Relay:
                        // Relay mode ignores startMode and always sends the bike start relay
                        // string. For example, a SlowBackward request in relay mode still starts
                        // with BikeBrakeTesterRelaysStart.
                        StartSequence(BikeBrakeTesterRelaysStart, Operation.Starting, Side.Center);
                        break;

                    case EldaToControllerPanelDriveMode.Inverter:
                        // In Inverter mode only Normal and SlowBackward are handled. AWD, Sperr
                        // and torque requests do nothing.
                        switch (startMode)
                        {
                            case BrakeTesterStartMode.Normal:
                                StartSequence(MakeModbusSequence(InvOp.RotatingForward, BrakeBenchType.Bike), Operation.Starting, Side.Center); // RotatingForward is used for bike also
                                break;

                            case BrakeTesterStartMode.SlowBackward:
                                StartSequence(MakeModbusSequence(InvOp.SlowRotatingBackward, BrakeBenchType.Bike), Operation.Starting, Side.Center);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Stops the bike roller if the bench is Enabled and its roller reports Rotating. It sends
        /// one command to the single inverter, or the relay stop, and then marks the roller
        /// Stopped.
        /// </summary>
        async Task IBikeBrakeTester.StopAsync()
        {
            if (BikeBrakeTesterStatus == DeviceStatus.Enabled)
            {
                ClearSequence();

                if (BikeBrakeTesterRollerStatus == RotationStatus.Rotating)
                {
                    if (BikeBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                    {
                        await SendModbusCommandAsync(MakeModbusCommand(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingControlledStop));
                        // With one inverter, only one 9 ms pause follows the stop command.
                        Thread.Sleep(9);
                    }
                    else
                    {
                        await SendRelaysCommandAsync(NormalizeRelayString("R0"));
                    }

                    SetRotationStatus(ref BikeBrakeTesterRollerStatus, BikeBrakeTesterRollerStatusChanged, Side.Center, RotationStatus.Stopped);
                }
            }
        }

        /// <summary>
        /// Rejects the two dynamic modes, then starts the bike braking sequence on Side.Center in
        /// either drive mode.
        /// </summary>
        async Task IBikeBrakeTester.BrakingAsync()
        {
            await Task.CompletedTask;

            if (BikeBrakeTesterStatus == DeviceStatus.Enabled)
            {
                if (new[] { BrakeTesterBrakingMode.DynamicOnDrivenAxles, BrakeTesterBrakingMode.DynamicOnAllAxles }.Contains(BikeBrakeTesterBrakingMode))
                {
                    throw new Exception("Dynamic braking must handled by starting the bench.");
                }

                switch (BikeBrakeTesterDriveMode)
                {
                    case EldaToControllerPanelDriveMode.Relay:
                        StartSequence(BikeBrakeTesterRelaysBraking, Operation.Braking, Side.Center);
                        break;

                    case EldaToControllerPanelDriveMode.Inverter:
                        StartSequence(MakeModbusSequence(InvOp.Braking, BrakeBenchType.Bike), Operation.Braking, Side.Center);
                        break;
                }
            }
        }

        // ** IBikeBrakeTester ** -------------------------------------------------------------------------------------------------

        private event DeviceStatusChangedEventHandler BikeBrakeTesterStatusChanged;
        event DeviceStatusChangedEventHandler IBikeBrakeTester.StatusChanged
        {
            add { BikeBrakeTesterStatusChanged += value; }
            remove { BikeBrakeTesterStatusChanged -= value; }
        }

        private event RotationStatusChangedEventHandler BikeBrakeTesterRollerStatusChanged;
        event RotationStatusChangedEventHandler IBikeBrakeTester.RollerStatusChanged
        {
            add { BikeBrakeTesterRollerStatusChanged += value; }
            remove { BikeBrakeTesterRollerStatusChanged -= value; }
        }

        private event WheelSensorStatusChangedEventHandler BikeBrakeTesterWheelSensorStatusChanged;
        event WheelSensorStatusChangedEventHandler IBikeBrakeTester.WheelSensorStatusChanged
        {
            add { BikeBrakeTesterWheelSensorStatusChanged += value; }
            remove { BikeBrakeTesterWheelSensorStatusChanged -= value; }
        }

        private event BrakeDataReceivedEventHandler BrakeDataReceivedBike;
        event BrakeDataReceivedEventHandler IBikeBrakeTester.BrakeDataReceived
        {
            add { BrakeDataReceivedBike += value; }
            remove { BrakeDataReceivedBike -= value; }
        }

        #endregion IBikeBrakeTester

        #region ISuspensionTester

        /// <summary>
        /// Reports the configured support flag directly, and EnableAsync checks it before enabling.
        /// </summary>
        bool ISuspensionTester.IsSupported => SuspensionTesterSupported;

        DeviceStatus ISuspensionTester.Status => SuspensionTesterStatus;

        RotationStatus ISuspensionTester.MotorStatusLeft => SuspensionTesterMotorStatusLeft;

        RotationStatus ISuspensionTester.MotorStatusRight => SuspensionTesterMotorStatusRight;

        /// <summary>
        /// Enables the suspension bench under the same connection, status and support conditions as
        /// the brake benches. It has no drive-mode branch, inverter check or relay command, and
        /// leaves the bench at StandBy with an enable request set.
        /// </summary>
        async Task ISuspensionTester.EnableAsync()
        {
            if (ConnectionStatus == ConnectionStatus.Connected && SuspensionTesterStatus == DeviceStatus.Disabled && SuspensionTesterSupported)
            {
                await DisableEnabledBenches(false);
                // Unlike the brake benches, it also calls DisableOperatingPowers before taking
                // SetMeasureLock, after the other benches have been disabled.
                await DisableOperatingPowers();

                await SetMeasureLock.WaitAsync();
                try
                {
                    // No catch follows, but the only steps inside the lock are the status change,
                    // the request flag and the timer restart, and the finally block releases the
                    // lock.
                    SetDeviceStatus(ref SuspensionTesterStatus, SuspensionTesterStatusChanged, DeviceStatus.StandBy);
                    SuspensionTesterEnableRequest = true;
                    RestartMeasureConfigTimer();
                }
                finally
                {
                    SetMeasureLock.Release();
                }
            }
        }

        #endregion ISuspensionTester
    }
}
