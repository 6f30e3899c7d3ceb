/*
 * Provides the shared base for test lane exams: it holds the optional lane devices, wires their
 * events in the constructor and unwires them in Dispose. Device events append readings to
 * per-device sample lists, and the Last properties and the Is/Get queries read only the newest
 * entry, so phases decide on the latest reading. Control runs after the base control step. While
 * no phase runs, it stops rollers still turning a second after running ended and enables the
 * testers that the selected or closest controlled phase needs. Panel countdowns go to the active
 * phase according to its type.
 */
using VelteRa.Common;
using VelteRa.Exams.Visual;
using EldaTo.Devices;
using EldaTo.Log;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;
using static EldaTo.Toolbox.ExtensionMethods;
using System.Linq;
using System.Threading.Tasks;

namespace VelteRa.Exams
{
    public abstract class TestLaneExam : ControlledExam
    {
        #region Devices
        
        /// <summary>
        /// Any device may be null, and every subscription and device call below checks for null
        /// first.
        /// </summary>
        public IRemoteController RemoteController;
        public ICarBrakeTester CarBrakeTester;
        public ITruckBrakeTester TruckBrakeTester;
        public IBikeBrakeTester BikeBrakeTester;
        public ISuspensionTester SuspensionTester;
        public IWeightTester WeightTester;
        public IPedalPowerMeter PedalPowerMeter;
        public IAirPressureMeter AirPressureMeter;
        
        #endregion

        #region Panels

        public IBrakeStartPanel BrakeStartPanel { get; internal set; }

        public IBrakeExamPanel BrakeExamPanel { get; internal set; }

        public IBrakeEvaluationPanel BrakeEvaluationPanel { get; internal set; }

        public IWeightExamPanel WeightExamPanel { get; internal set; }

        #endregion

        #region Device data samples

        /// <summary>
        /// Each entry holds one reading per side; readings from the car, truck and bike brake
        /// testers all land in this one list.
        /// </summary>
        protected List<Dictionary<Side, BrakeData>> BrakeDataSamples = new List<Dictionary<Side, BrakeData>>();

        protected List<Dictionary<Side, SuspensionData>> WeightSamples = new List<Dictionary<Side, SuspensionData>>();

        protected List<PedalPowerData> PedalPowerSamples = new List<PedalPowerData>();

        protected List<AirPressureData> AirPressureSamples = new List<AirPressureData>();

        #endregion

        #region Last device data samples

        public Dictionary<Side, BrakeData> LastBrakeDataSample
        {
            get
            {
                try
                {
                    // Last throws on an empty list and the catch turns that into null, so callers
                    // must treat null as no reading yet.
                    return BrakeDataSamples.Last();
                }
                catch
                {
                    return null;
                }
            }
        }

        public Dictionary<Side, SuspensionData> LastWeightSample
        {
            get
            {
                try
                {
                    return WeightSamples.Last();
                }
                catch
                {
                    return null;
                }
            }
        }

        public PedalPowerData LastPedalPowerSample
        {
            get
            {
                try
                {
                    return PedalPowerSamples.Last();
                }
                catch
                {
                    return null;
                }
            }
        }

        public AirPressureData LastAirPressureSample
        {
            get
            {
                try
                {
                    return AirPressureSamples.Last();
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion

        public TestLaneExam(Vehicle vehicle,
            IRemoteController remoteController,
            ICarBrakeTester carBrakeTester,
            ITruckBrakeTester truckBrakeTester,
            IBikeBrakeTester bikeBrakeTester,
            ISuspensionTester suspensionTester,
            IWeightTester weightTester,
            IPedalPowerMeter pedalPowerMeter,
            IAirPressureMeter airPressureMeter)
            : base(vehicle)
        {
            // Each assignment both stores the device in its field and yields it as an array
            // element, so the list receives the same references, nulls included.
            FillDeviceList(new object[]
            {
                RemoteController = remoteController,
                CarBrakeTester = carBrakeTester,
                TruckBrakeTester = truckBrakeTester,
                BikeBrakeTester = bikeBrakeTester,
                SuspensionTester = suspensionTester,
                WeightTester = weightTester,
                PedalPowerMeter = pedalPowerMeter,
                AirPressureMeter = airPressureMeter,
            });

            // The panels are created here unconditionally, which is why Dispose can unsubscribe
            // from them without null checks.
            AddPanel(BrakeExamPanel = new ClassicBrakeExamPanel());

            AddPanel(BrakeStartPanel = new ClassicBrakeStartPanel());

            AddPanel(WeightExamPanel = new ClassicAxleLoadExamPanel());

            WeightExamPanel.Vehicle = vehicle;

            BrakeExamPanel.CountdownDone += BrakeExamPanel_CountdownDone;
            BrakeStartPanel.CountdownDone += BrakeStartPanel_CountdownDone;
            WeightExamPanel.CountdownDone += WeightExamPanel_CountdownDone;

            if (RemoteController != null)
            {
                RemoteController.ButtonPressed += RemoteController_ButtonPressed;
            }

            if (CarBrakeTester != null)
            {
                // The three brake testers share the same handlers, so data and status changes from
                // any bench feed the same list and the same button refresh.
                CarBrakeTester.BrakeDataReceived += BrakeTester_BrakeDataReceived;
                CarBrakeTester.RollerStatusChanged += BrakeTester_RollerStatusChanged;
                CarBrakeTester.WheelSensorStatusChanged += BrakeTester_WheelSensorStatusChanged;
            }

            if (TruckBrakeTester != null)
            {
                TruckBrakeTester.BrakeDataReceived += BrakeTester_BrakeDataReceived;
                TruckBrakeTester.RollerStatusChanged += BrakeTester_RollerStatusChanged;
                TruckBrakeTester.WheelSensorStatusChanged += BrakeTester_WheelSensorStatusChanged;
            }

            if(BikeBrakeTester != null)
            {
                BikeBrakeTester.BrakeDataReceived += BrakeTester_BrakeDataReceived;
                BikeBrakeTester.RollerStatusChanged += BrakeTester_RollerStatusChanged;
                BikeBrakeTester.WheelSensorStatusChanged += BrakeTester_WheelSensorStatusChanged;
            }

            if (WeightTester != null)
            {
                WeightTester.WeightDataReceived += WeightTester_WeightDataReceived;
            }

            if (PedalPowerMeter != null)
            {
                PedalPowerMeter.PedalPowerDataReceived += PedalPowerMeter_PedalPowerDataReceived;
            }

            if (AirPressureMeter != null)
            {
                AirPressureMeter.AirPressureDataReceived += AirPressureMeter_AirPressureDataReceived;
            }
        }

        #region Events

        /// <summary>
        /// Basic re-send of the button press events.
        /// </summary>
        private void RemoteController_ButtonPressed(object sender, RemoteControllerButtonPressedEventArgs e)
        {
            buttons.RemoteButtonPress(e.Button, false);
        } 

        #endregion

        #region Device Methods

        /// <summary>
        /// Lists the brake tester interfaces needed by the axles that pass the filter, in order of
        /// first use and each type once. A null vehicle, drive train or axle list yields an empty
        /// list, and a null filter accepts every axle. Axles whose bench is not car, truck or bike
        /// are skipped. Example: axles on car, car and truck benches give ICarBrakeTester, then
        /// ITruckBrakeTester.
        /// </summary>
        protected static List<Type> GetRequiredBrakeTesters(Vehicle vehicle, Func<Axle, bool> axleFilter)
        {
            List<Type> required = new List<Type>();

            if (vehicle == null || vehicle.DriveTrain == null || vehicle.DriveTrain.Axles == null)
            {
                return required;
            }

            foreach (var axle in vehicle.DriveTrain.Axles)
            {
                if (axleFilter == null || axleFilter(axle))
                {
                    Type exam;

                    switch (vehicle.GetBrakeBenchType(axle))
                    {
                        case BrakeBenchType.Car:
                            exam = typeof(ICarBrakeTester);
                            break;
                        case BrakeBenchType.Truck:
                            exam = typeof(ITruckBrakeTester);
                            break;
                        case BrakeBenchType.Bike:
                            exam = typeof(IBikeBrakeTester);
                            break;
                        default:
                            // Inside the foreach, continue moves on to the next axle, so an
                            // unmatched bench adds no type.
                            continue;
                    }

                    if (!required.Contains(exam))
                    {
                        required.Add(exam);
                    }
                }
            }

            return required;
        }

        /// <summary>
        /// Unhooks every handler the constructor attached, in reverse order, before the base
        /// disposes, so device and panel events raised later no longer reach this exam.
        /// </summary>
        public override void Dispose()
        {
            #region Unsubscribe

            if (AirPressureMeter != null)
            {
                AirPressureMeter.AirPressureDataReceived -= AirPressureMeter_AirPressureDataReceived;
            }

            if (PedalPowerMeter != null)
            {
                PedalPowerMeter.PedalPowerDataReceived -= PedalPowerMeter_PedalPowerDataReceived;
            }

            if (WeightTester != null)
            {
                WeightTester.WeightDataReceived -= WeightTester_WeightDataReceived;
            }

            if (BikeBrakeTester != null)
            {
                BikeBrakeTester.WheelSensorStatusChanged -= BrakeTester_WheelSensorStatusChanged;
                BikeBrakeTester.RollerStatusChanged -= BrakeTester_RollerStatusChanged;
                BikeBrakeTester.BrakeDataReceived -= BrakeTester_BrakeDataReceived;
            }

            if (TruckBrakeTester != null)
            {
                TruckBrakeTester.WheelSensorStatusChanged -= BrakeTester_WheelSensorStatusChanged;
                TruckBrakeTester.RollerStatusChanged -= BrakeTester_RollerStatusChanged;
                TruckBrakeTester.BrakeDataReceived -= BrakeTester_BrakeDataReceived;
            }

            if (CarBrakeTester != null)
            {
                CarBrakeTester.WheelSensorStatusChanged -= BrakeTester_WheelSensorStatusChanged;
                CarBrakeTester.RollerStatusChanged -= BrakeTester_RollerStatusChanged;
                CarBrakeTester.BrakeDataReceived -= BrakeTester_BrakeDataReceived;
            }

            if (RemoteController != null)
            {
                RemoteController.ButtonPressed -= RemoteController_ButtonPressed;
            }

            WeightExamPanel.CountdownDone -= WeightExamPanel_CountdownDone;
            BrakeStartPanel.CountdownDone -= BrakeStartPanel_CountdownDone;
            BrakeExamPanel.CountdownDone -= BrakeExamPanel_CountdownDone;

            #endregion

            base.Dispose();
        }

        #region Control
        /// <summary>
        /// Tick of the last Control pass that found a phase running; starting at int.MinValue lets
        /// the first idle pass stop rollers at once.
        /// </summary>
        private int lastTickInRunning = int.MinValue;

        protected override async Task Control()
        {
            await base.Control();

            if (!IsRunning)
            {
                // Stop if the rollers are still rotating
                if (lastTickInRunning < Environment.TickCount - 999)
                {
                    if (IsBrakeTesterRotating(BrakeBenchType.None))
                    {
                        await StopBrakeRollersAsync();
                    }
                }

                // When the button yields no controlled phase, the closest controlled phase is
                // prepared instead. If that is null or neither a brake nor a weight phase, no
                // device is enabled.
                Phase phase = GetPhaseByButton(buttons.SelectedButton);

                if (!(phase is ControlledPhase))
                {
                    phase = GetClosestControlledPhase();
                }

                if (phase is BrakePhase)
                {
                    await EnableBrakeTesterAsync(phase as BrakePhase);
                }

                if (phase is WeightPhase)
                {
                    await EnableWeightTesterAsync();
                }
            }
            else
            {
                // Recorded on every running pass, so the idle stop waits a second after running
                // ends.
                lastTickInRunning = Environment.TickCount;
            }
        }

        #endregion

        #region Enable

        /// <summary>
        /// Enables only testers in StandBy whose bench matches the bench of this phase's axle, plus
        /// the meter for the brake under test. The axle's ParkingBrake flag selects the parking
        /// brake, otherwise the service brake, and that brake's air setting picks the air pressure
        /// meter or the pedal meter. Example: a parking brake axle on a vehicle with an air parking
        /// brake enables the air pressure meter and not the pedal meter. The phase and its Axle are
        /// read whenever a device is in StandBy.
        /// </summary>
        public async Task EnableBrakeTesterAsync(BrakePhase phase)
        {
            if (CarBrakeTester != null && CarBrakeTester.Status == DeviceStatus.StandBy && phase.Axle.Temp.BrakeBench == BrakeBenchType.Car)
            {
                await CarBrakeTester.EnableAsync();
            }

            if (TruckBrakeTester != null && TruckBrakeTester.Status == DeviceStatus.StandBy && phase.Axle.Temp.BrakeBench == BrakeBenchType.Truck)
            {
                await TruckBrakeTester.EnableAsync();
            }

            if (BikeBrakeTester != null && BikeBrakeTester.Status == DeviceStatus.StandBy && phase.Axle.Temp.BrakeBench == BrakeBenchType.Bike)
            {
                await BikeBrakeTester.EnableAsync();
            }

            if (PedalPowerMeter != null && PedalPowerMeter.Status == DeviceStatus.StandBy)
            {
                if ((!phase.Axle.ParkingBrake && !Vehicle.IsAirServiceBrake) || (phase.Axle.ParkingBrake && !Vehicle.IsAirParkingBrake))
                {
                    await PedalPowerMeter.EnableAsync();
                }
            }

            if (AirPressureMeter != null && AirPressureMeter.Status == DeviceStatus.StandBy)
            {
                if ((!phase.Axle.ParkingBrake && Vehicle.IsAirServiceBrake) || (phase.Axle.ParkingBrake && Vehicle.IsAirParkingBrake))
                {
                    await AirPressureMeter.EnableAsync();
                }
            }
        }

        /// <summary>
        /// Enables the weight tester only if it is present and in StandBy, so a repeated call while
        /// it is already enabled does nothing.
        /// </summary>
        public async Task EnableWeightTesterAsync()
        {
            if (WeightTester != null && WeightTester.Status == DeviceStatus.StandBy)
            {
                await WeightTester.EnableAsync();
            }
        }

        #endregion

        #region Start methods

        /// <summary>
        /// Starts the tester for the given bench only, and any other bench value starts nothing.
        /// The bike tester always starts in Normal mode, whatever StartMode is passed.
        /// </summary>
        public async Task StartBrakeRollersAsync(BrakeBenchType bench, BrakeTesterStartMode StartMode)
        {
            if (bench == BrakeBenchType.Car && CarBrakeTester != null)
            {
                await CarBrakeTester.StartAsync(StartMode);
            }

            if (bench == BrakeBenchType.Truck && TruckBrakeTester != null)
            {
                await TruckBrakeTester.StartAsync(StartMode);
            }

            if (bench == BrakeBenchType.Bike && BikeBrakeTester != null)
            {
                await BikeBrakeTester.StartAsync(BrakeTesterStartMode.Normal);
            }
        }

        /// <summary>
        /// A bench whose tester lacks braking support is skipped without any report, so callers
        /// that need to know should check IsBrakingSupported first.
        /// </summary>
        public async Task StartBrakingAsync(BrakeBenchType bench)
        {
            if (bench == BrakeBenchType.Car && CarBrakeTester != null && CarBrakeTester.IsBrakingSupported)
            {
                await CarBrakeTester.BrakingAsync();
            }

            if (bench == BrakeBenchType.Truck && TruckBrakeTester != null && TruckBrakeTester.IsBrakingSupported)
            {
                await TruckBrakeTester.BrakingAsync();
            }

            if (bench == BrakeBenchType.Bike && BikeBrakeTester != null && BikeBrakeTester.IsBrakingSupported)
            {
                await BikeBrakeTester.BrakingAsync();
            }
        }

        #endregion

        #region Stop

        /// <summary>
        /// Stops every tester that is Enabled, whatever bench the current phase uses; testers in
        /// other states are left alone.
        /// </summary>
        public async Task StopBrakeRollersAsync()
        {
            if (CarBrakeTester != null && CarBrakeTester.Status == DeviceStatus.Enabled)
            {
                await CarBrakeTester.StopAsync();
            }

            if (TruckBrakeTester != null && TruckBrakeTester.Status == DeviceStatus.Enabled)
            {
                await TruckBrakeTester.StopAsync();
            }

            if(BikeBrakeTester != null && BikeBrakeTester.Status == DeviceStatus.Enabled)
            {
                await BikeBrakeTester.StopAsync();
            }
        }

        #endregion

        #region Info

        /// <summary>
        /// BrakeBenchType.None or any other value reports no support.
        /// </summary>
        public bool IsBrakingSupported(BrakeBenchType bench)
        {
            switch (bench)
            {
                case BrakeBenchType.Car:
                    return CarBrakeTester != null && CarBrakeTester.IsBrakingSupported;
                case BrakeBenchType.Truck:
                    return TruckBrakeTester != null && TruckBrakeTester.IsBrakingSupported;
                case BrakeBenchType.Bike:
                    return BikeBrakeTester != null && BikeBrakeTester.IsBrakingSupported;
                default:
                    return false;
            }
        }

        /// <summary>
        /// For a named bench, car and truck need both rollers turning. None instead returns true if
        /// any single roller on any enabled tester turns. Example: car left roller rotating and
        /// right stopped gives false for Car and true for None. A tester that is not Enabled never
        /// counts.
        /// </summary>
        public bool IsBrakeTesterRotating(BrakeBenchType bench)
        {
            switch (bench)
            {
                case BrakeBenchType.Car:
                    if (CarBrakeTester != null && CarBrakeTester.Status == DeviceStatus.Enabled && CarBrakeTester.RollerStatusLeft == RotationStatus.Rotating && CarBrakeTester.RollerStatusRight == RotationStatus.Rotating)
                    {
                        return true;
                    }
                    break;
                case BrakeBenchType.Truck:
                    if (TruckBrakeTester != null && TruckBrakeTester.Status == DeviceStatus.Enabled && TruckBrakeTester.RollerStatusLeft == RotationStatus.Rotating && TruckBrakeTester.RollerStatusRight == RotationStatus.Rotating)
                    {
                        return true;
                    }
                    break;
                case BrakeBenchType.Bike:
                    if (BikeBrakeTester != null && BikeBrakeTester.Status == DeviceStatus.Enabled && BikeBrakeTester.RollerStatus == RotationStatus.Rotating)
                    {
                        return true;
                    }
                    break;
                case BrakeBenchType.None:
                    if ((CarBrakeTester != null && CarBrakeTester.Status == DeviceStatus.Enabled && (CarBrakeTester.RollerStatusLeft == RotationStatus.Rotating || CarBrakeTester.RollerStatusRight == RotationStatus.Rotating)) ||
                        (TruckBrakeTester != null && TruckBrakeTester.Status == DeviceStatus.Enabled && (TruckBrakeTester.RollerStatusLeft == RotationStatus.Rotating || TruckBrakeTester.RollerStatusRight == RotationStatus.Rotating)) ||
                        (BikeBrakeTester != null && BikeBrakeTester.Status == DeviceStatus.Enabled && BikeBrakeTester.RollerStatus == RotationStatus.Rotating))
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Car and truck need both wheel sensors pressed, the bike its single sensor. The tester
        /// must be Enabled, and None or any other value gives false.
        /// </summary>
        public bool IsVehicleInBrakeTester(BrakeBenchType bench)
        {
            switch (bench)
            {
                case BrakeBenchType.Car:
                    if(CarBrakeTester != null && CarBrakeTester.Status == DeviceStatus.Enabled && CarBrakeTester.WheelSensorStatusLeft == WheelSensorStatus.Pressed && CarBrakeTester.WheelSensorStatusRight == WheelSensorStatus.Pressed)
                    {
                        return true;
                    }
                    break;
                case BrakeBenchType.Truck:
                    if (TruckBrakeTester != null && TruckBrakeTester.Status == DeviceStatus.Enabled && TruckBrakeTester.WheelSensorStatusLeft == WheelSensorStatus.Pressed && TruckBrakeTester.WheelSensorStatusRight == WheelSensorStatus.Pressed)
                    {
                        return true;
                    }
                    break;
                case BrakeBenchType.Bike:
                    if (BikeBrakeTester != null && BikeBrakeTester.Status == DeviceStatus.Enabled && BikeBrakeTester.WheelSensorStatus == WheelSensorStatus.Pressed)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Each side's Weight is divided by standard gravity 9.80665 to get kilograms and rounded
        /// before summing, and a total equal to the threshold counts. Example: two sides of
        /// 4903.325 give 500 each, 1000 in total, so a threshold of 1000 returns true. No sample
        /// yet gives false.
        /// </summary>
        public bool IsWeightAbove(int threshold)
        {
            if (LastWeightSample == null)
            { 
                return false;
            }
            int summaryKg = 0;
            foreach(var targetAxle in LastWeightSample)
            {
                summaryKg += (targetAxle.Value.Weight / 9.80665).Round();
            }

            return threshold <= summaryKg;
        }

        public bool IsOperatingPowerBelow(double max)
        {
            // double.MinValue is the most negative double, so in effect only the upper bound
            // applies, and a power equal to max still counts.
            return IsOperatingPowerBetween(double.MinValue, max);
        }

        public bool IsOperatingPowerBetween(double min, double max)
        {
            // Reversed bounds are swapped, so (200, 100) checks 100 to 200; both ends are
            // inclusive.
            if (min > max)
            {
                var tmp = max;
                max = min;
                min = tmp;
            }

            // With no sample from the relevant meter, GetOperatingPower returns 0, so a range
            // containing 0 passes before any reading arrives.
            double powerSum = GetOperatingPower();

            if (powerSum < min || powerSum > max)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every side of the newest brake sample must lie within the inclusive range, with the
        /// bounds swapped if reversed. Example with 50 to 300: sides at 120 and 310 fail on the
        /// second side. No sample gives false, while a sample with no sides passes.
        /// </summary>
        public bool AreBrakePowersInRange(int min, int max)
        {
            if (min > max)
            {
                var tmp = max;
                max = min;
                min = tmp;
            }

            var lastSample = LastBrakeDataSample;
            if (lastSample == null)
            {
                return false;
            }

            foreach (var targetSide in lastSample)
            {
                if (targetSide.Value.BrakePower < min || targetSide.Value.BrakePower > max)
                {
                    return false;
                }
            }

            return true;
        }

        public double GetSlowestRollerSpeed()
        {
            var lastSample = LastBrakeDataSample;
            if (lastSample != null)
            {
                // Min over an empty per-side dictionary would throw, so a sample must hold at
                // least one side; NaN signals that no sample has arrived.
                return lastSample.Min(side => side.Value.TouchRollerSpeed);
            }
            return double.NaN;
        }

        public double GetOperatingPower()
        {
            // Air service brakes read the air pressure meter, others the pedal meter; 0 until the
            // matching sample arrives.
            return Vehicle.IsAirServiceBrake ? (LastAirPressureSample?.AirPressure ?? 0) : (LastPedalPowerSample?.PedalPower ?? 0);
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Brake exam countdown, sends a countdown done to the phases. Depending on which phase is active.
        /// </summary>
        private void BrakeExamPanel_CountdownDone(object sender, EventArgs e)
        {
            // Both type checks run independently, so the countdown reaches whichever of Braking or
            // Friction is active; other phases ignore it.
            if (ActivePhase is Braking)
            {
                (ActivePhase as Braking).CountdownDone();
            }

            if (ActivePhase is Friction)
            {
                (ActivePhase as Friction).CountdownDone();
            }
        }

        /// <summary>
        /// Only an active StartBrakeRollers phase receives this countdown; any other phase ignores
        /// it.
        /// </summary>
        private void BrakeStartPanel_CountdownDone(object sender, EventArgs e)
        {
            if (ActivePhase is StartBrakeRollers)
            {
                (ActivePhase as StartBrakeRollers).CountdownDone();
            }
        }

        /// <summary>
        /// Only an active WeightPhase receives this countdown.
        /// </summary>
        private void WeightExamPanel_CountdownDone(object sender, EventArgs e)
        {
            if (ActivePhase is WeightPhase)
            {
                (ActivePhase as WeightPhase).CountdownDone();
            }
        }

        /// <summary>
        /// BrakeSample to data transfer.
        /// </summary>
        private void BrakeTester_BrakeDataReceived(object sender, BrakeDataReceivedEventArgs e)
        {
            // Every reading is kept, and LastBrakeDataSample reads only the newest one.
            BrakeDataSamples.Add(e.BrakeData);
        }

        /// <summary>
        /// Sets button states on roller press.
        /// </summary>
        private void BrakeTester_RollerStatusChanged(object sender, RotationStatusChangedEventArgs e)
        {
            // Button states are recomputed on every roller status change of any tester, without
            // checking which tester sent it.
            SetButtonStates();
        }

        /// <summary>
        /// WeightSample to data transfer.
        /// </summary>
        private void WeightTester_WeightDataReceived(object sender, SuspensionDataReceivedEventArgs e)
        {
            WeightSamples.Add(e.SuspensionData);
        }

        /// <summary>
        /// Sets button states on wheel sensor.
        /// </summary>
        private void BrakeTester_WheelSensorStatusChanged(object sender, WheelSensorStatusChangedEventArgs e)
        {
            SetButtonStates();
        }

        /// <summary>
        /// PedalPowerSample to data transfer.
        /// </summary>
        private void PedalPowerMeter_PedalPowerDataReceived(object sender, PedalPowerDataReceivedEventArgs e)
        {
            PedalPowerSamples.Add(e.PedalPowerData);
        }

        /// <summary>
        /// Appends each air pressure reading; GetOperatingPower uses the newest one for vehicles
        /// with an air service brake.
        /// </summary>
        private void AirPressureMeter_AirPressureDataReceived(object sender, AirPressureDataReceivedEventArgs e)
        {
            AirPressureSamples.Add(e.AirPressureData);
        }

        #endregion
    }
}
