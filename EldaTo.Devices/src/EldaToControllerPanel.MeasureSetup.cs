/*
 * Builds and sends the commands with which the controller panel drives its bench inverters and
 * chooses what it measures. MakeModbusSequence turns one inverter operation into a single
 * comma-separated text of Modbus commands and waits. That text targets either the left and right
 * inverters of the car or truck bench or the single bike inverter. SetMeasureAsync settles which
 * benches and operating-power meters may stay enabled together and sends the resulting measure
 * command; it runs from a restartable timer under SetMeasureLock, and it clears every enable
 * request when it ends. During a connection check, inverter ramp times are read by Modbus
 * parameter reads into per-id dictionaries, and a device with firmware major 3 or newer found
 * below 57600 baud is told to switch to that rate.
 */
using EldaTo.Log;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace EldaTo.Devices
{
    public partial class EldaToControllerPanel : SerialDevice, IRemoteController, ICarBrakeTester, ITruckBrakeTester, IBikeBrakeTester, ISuspensionTester, ITrackTester, IWeightTester, IPedalPowerMeter, IAirPressureMeter
    {
        /// <summary>
        /// Returns null when the bench is neither car, truck nor bike, because then nothing is
        /// appended. Otherwise the result is tokens joined by commas: "M" plus the text from
        /// MakeModbusCommand, "W" plus a wait in milliseconds, and for torque ramps a bare "S-L",
        /// "S-R" or "S-" marker. A start, for instance, reads
        /// "M&lt;cmd&gt;,W25,M&lt;cmd&gt;,...,W3000". An operation the chosen bench type has no
        /// sequence for throws NotImplementedException.
        /// </summary>
        private string MakeModbusSequence(InvOp operation, BrakeBenchType bench)
        {
            // Shared by all local helpers below, which append to it in call order; it stays null
            // until the first token is added.
            string message = null;

            // The first token turns null into "" and gets no leading comma; every later token is
            // preceded by one. addWait(25) as the first call yields "W25", as the second yields
            // ",W25".
            void addWait(int ms)
            {
                if (message == null)
                    message = "";
                else if (!string.IsNullOrWhiteSpace(message))
                    message += ",";
                message += "W" + ms.ToString();
            }

            void addWaitForStart()
            {
                // Seconds to milliseconds with the fraction dropped by the cast: a speed-up time
                // of 3.0 gives "W3000".
                addWait((int)(InverterMotorSpeedUpTime * 1000.0f));
            }

            // Same conversion, using the slow-down time, for the wait after a controlled stop.
            void addWaitForStop()
            {
                addWait((int)(InverterMotorSlowDownTime * 1000.0f));
            }

            // Same separator rule as addWait.
            void addModCmdWithInt(int id, ModCmd cmd, int value)
            {
                if (message == null)
                    message = "";
                else if (!string.IsNullOrWhiteSpace(message))
                    message += ",";
                message += "M" + MakeModbusCommand(id, cmd, value);
            }

            // The ModArg value is sent as its underlying integer.
            void addModCmdWithArg(int id, ModCmd cmd, ModArg arg)
            {
                addModCmdWithInt(id, cmd, (int)arg);
            }

            // Covers the benches with one inverter per roller, left and right. Commands alternate
            // between the two sides with 25 ms waits between them.
            void verticalLoadSupportedBrakeTesterSequence(BrakeBenchType benchType)
            {
                // These starting values are all replaced, since the switch below sets each one for
                // Car and Truck, the only two values this helper is called with.
                string benchName = null;
                int inverterIdLeft = int.MinValue;
                int inverterIdRight = int.MinValue;
                int inverterFrequency = 50;
                int inverterRotatingTorque = 100;
                int inverterBrakingTorque = 100;
                float inverterTorqueIncreasingTime = 5.0f;

                switch (benchType)
                {
                    case BrakeBenchType.Car:
                        benchName = "car";
                        inverterIdLeft = CarBrakeTesterInverterIdLeft;
                        inverterIdRight = CarBrakeTesterInverterIdRight;
                        inverterFrequency = CarBrakeTesterInverterFrequency;
                        inverterRotatingTorque = CarBrakeTesterInverterRotatingTorque;
                        inverterBrakingTorque = CarBrakeTesterInverterBrakingTorque;
                        inverterTorqueIncreasingTime = CarBrakeTesterInverterTorqueIncreasingTime;
                        break;

                    case BrakeBenchType.Truck:
                        benchName = "truck";
                        inverterIdLeft = TruckBrakeTesterInverterIdLeft;
                        inverterIdRight = TruckBrakeTesterInverterIdRight;
                        inverterFrequency = TruckBrakeTesterInverterFrequency;
                        inverterRotatingTorque = TruckBrakeTesterInverterRotatingTorque;
                        inverterBrakingTorque = TruckBrakeTesterInverterBrakingTorque;
                        inverterTorqueIncreasingTime = TruckBrakeTesterInverterTorqueIncreasingTime;
                        break;
                }

                // Scaling used throughout: a frequency of 50 is sent as 5000 (times 100) and a
                // torque of 100 as 1000 (times 10).
                switch (operation)
                {
                    // Speed, torque and mode are set on both inverters before either gets the run
                    // command, and the closing wait is the speed-up time.
                    case InvOp.RotatingForward:
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingForward);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingForward);
                        addWaitForStart();
                        break;

                    // Like RotatingForward, but the right inverter turns backward, so the two
                    // rollers run in opposite directions; RotatingAwdForwardRight below mirrors
                    // this with the left one backward.
                    case InvOp.RotatingAwdForwardLeft:
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingForward);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingBackward);
                        addWaitForStart();
                        break;

                    case InvOp.RotatingAwdForwardRight:
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingBackward);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingForward);
                        addWaitForStart();
                        break;

                    // Speed is frequency times 10, a tenth of the normal setpoint (50 gives 500).
                    // After turning backward for 10 s both inverters get a controlled stop, each
                    // twice.
                    case InvOp.SlowRotatingBackward:
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetSpeed, inverterFrequency * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetSpeed, inverterFrequency * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingBackward);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingBackward);
                        addWait(10 * 1000);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        break;

                    // Each inverter receives the stop twice, interleaved left, right, left, right,
                    // and then the sequence waits the slow-down time.
                    case InvOp.ControlledStop:
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWaitForStop();
                        break;

                    // Same doubled, interleaved pattern as ControlledStop, but with no trailing
                    // wait.
                    case InvOp.FreeStop:
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingFreeStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingFreeStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingFreeStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingFreeStop);
                        break;

                    // Also loads the braking torque, runs forward for only 200 ms, stops both
                    // inverters and ends with a 10 s wait.
                    case InvOp.Braking:
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetBrakingTorque, inverterBrakingTorque * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetBrakingTorque, inverterBrakingTorque * 10);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingForward);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingForward);
                        addWait(200);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(10 * 1000);
                        break;

                    // The right inverter is first run for 200 ms in speed mode and stopped twice.
                    // Then the left one is switched to torque mode at zero torque and started
                    // forward, and the "S-L" marker is placed right before its torque ramp.
                    case InvOp.TorqueIncreaseLeft:
                        addModCmdWithInt(inverterIdRight, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetBrakingTorque, inverterBrakingTorque * 10);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingForward);
                        addWait(200);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.SetMode, ModArg.SetModeTorque);
                        addWait(25);
                        // Starting at zero makes the ramp's first step, 50, the first non-zero
                        // torque on this side.
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetRotatingTorque, 0);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingForward);
                        addWait(25);
                        // Appended directly with a comma, which relies on message already holding
                        // the tokens added above.
                        message += ",S-L";
                        // Twenty steps of 50 take the torque from 50 up to 1000. Each step waits a
                        // twentieth of the ramp time: 5.0 s gives 250 ms per step, 5 s in all, and
                        // 4.0 s gives 200 ms per step.
                        for (int i = 1; i <= 20; ++i)
                        {
                            addModCmdWithInt(inverterIdLeft, ModCmd.SetRotatingTorque, i * 50);
                            addWait((int)((1000.0f * inverterTorqueIncreasingTime) / 20.0f));
                        }
                        break;

                    // Mirror of TorqueIncreaseLeft with the sides swapped: the left inverter is
                    // run and stopped, the right one ramps, and the marker is "S-R".
                    case InvOp.TorqueIncreaseRight:
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetRotatingTorque, inverterRotatingTorque * 10);
                        addWait(25);
                        addModCmdWithInt(inverterIdLeft, ModCmd.SetBrakingTorque, inverterBrakingTorque * 10);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingForward);
                        addWait(200);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithArg(inverterIdLeft, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetSpeed, inverterFrequency * 100);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.SetMode, ModArg.SetModeTorque);
                        addWait(25);
                        addModCmdWithInt(inverterIdRight, ModCmd.SetRotatingTorque, 0);
                        addWait(25);
                        addModCmdWithArg(inverterIdRight, ModCmd.Rotating, ModArg.RotatingForward);
                        addWait(25);
                        message += ",S-R";
                        for (int i = 1; i <= 20; ++i)
                        {
                            addModCmdWithInt(inverterIdRight, ModCmd.SetRotatingTorque, i * 50);
                            addWait((int)((1000.0f * inverterTorqueIncreasingTime) / 20.0f));
                        }
                        break;

                    // Reached by operations this helper has no case for, such as
                    // TorqueIncreaseBike; benchName is "car" or "truck" here.
                    default:
                        throw new NotImplementedException($"{nameof(InvOp)}.{operation.ToString()} not handled on {benchName} brake tester.");
                }
            }

            // Drives the bike bench's single inverter, with 10 ms waits instead of the 25 ms used
            // for the paired benches and the same times-100 and times-10 scaling.
            void verticalLoadNotSupportedTesterSequence()
            {
                switch (operation)
                {
                    case InvOp.RotatingForward:
                        addModCmdWithInt(BikeBrakeTesterInverterId, ModCmd.SetSpeed, BikeBrakeTesterInverterFrequency * 100);
                        addWait(10);
                        addModCmdWithInt(BikeBrakeTesterInverterId, ModCmd.SetRotatingTorque, BikeBrakeTesterInverterRotatingTorque * 10);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingForward);
                        addWaitForStart();
                        break;

                    // Unlike the car and truck version, only 10 ms pass between the backward run
                    // command and the first stop.
                    case InvOp.SlowRotatingBackward:
                        addModCmdWithInt(BikeBrakeTesterInverterId, ModCmd.SetSpeed, BikeBrakeTesterInverterFrequency * 10);
                        addWait(10);
                        addModCmdWithInt(BikeBrakeTesterInverterId, ModCmd.SetRotatingTorque, BikeBrakeTesterInverterRotatingTorque * 10);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingBackward);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        break;

                    case InvOp.ControlledStop:
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWaitForStop();
                        break;

                    case InvOp.FreeStop:
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingFreeStop);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingFreeStop);
                        break;

                    case InvOp.Braking:
                        addModCmdWithInt(BikeBrakeTesterInverterId, ModCmd.SetSpeed, BikeBrakeTesterInverterFrequency * 100);
                        addWait(10);
                        addModCmdWithInt(BikeBrakeTesterInverterId, ModCmd.SetRotatingTorque, BikeBrakeTesterInverterRotatingTorque * 10);
                        addWait(10);
                        addModCmdWithInt(BikeBrakeTesterInverterId, ModCmd.SetBrakingTorque, BikeBrakeTesterInverterBrakingTorque * 10);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.SetMode, ModArg.SetModeSpeed);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingForward);
                        addWait(200);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingControlledStop);
                        addWait(10 * 1000);
                        break;

                    // Ramp as in the car and truck cases, but with no run of a second inverter
                    // before it; the marker is "S-" without a side letter.
                    case InvOp.TorqueIncreaseBike:
                        addModCmdWithInt(BikeBrakeTesterInverterId, ModCmd.SetSpeed, BikeBrakeTesterInverterFrequency * 100);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.SetMode, ModArg.SetModeTorque);
                        addWait(10);
                        addModCmdWithInt(BikeBrakeTesterInverterId, ModCmd.SetRotatingTorque, 0);
                        addWait(10);
                        addModCmdWithArg(BikeBrakeTesterInverterId, ModCmd.Rotating, ModArg.RotatingForward);
                        addWait(10);
                        message += ",S-";
                        for (int i = 1; i <= 20; ++i)
                        {
                            addModCmdWithInt(BikeBrakeTesterInverterId, ModCmd.SetRotatingTorque, i * 50);
                            addWait((int)((1000.0f * BikeBrakeTesterInverterTorqueIncreasingTime) / 20.0f));
                        }
                        break;

                    // Any paired-bench operation, such as RotatingAwdForwardLeft or
                    // TorqueIncreaseLeft, ends here.
                    default:
                        throw new NotImplementedException($"{nameof(InvOp)}.{operation.ToString()} not handled on bike brake tester.");
                }
            }

            // Any other bench value falls to default and leaves message null, which is then
            // returned.
            switch (bench)
            {
                case BrakeBenchType.Car:
                    verticalLoadSupportedBrakeTesterSequence(BrakeBenchType.Car);
                    break;

                case BrakeBenchType.Truck:
                    verticalLoadSupportedBrakeTesterSequence(BrakeBenchType.Truck);
                    break;

                case BrakeBenchType.Bike:
                    verticalLoadNotSupportedTesterSequence();
                    break;

                default:
                    break;
            }

            return message;
        }

        /// <summary>
        /// The answer must contain "&lt;STO&gt;" within 200 ms; the result of the talk is not used.
        /// </summary>
        private async Task StopMexAsync()
        {
            await TalkStringAsync(
                new TalkParams
                {
                    timeout = 200,
                    messageString = "<STO>",
                    answerPatternString = "<STO>",
                    patternCheck = PatternCheck.Contains,
                    dropNotMatching = true,
                });
        }

        /// <summary>
        /// Turns the relative timeout into an Environment.TickCount deadline (timeout 500 at tick
        /// 10000 gives 10500) and polls about every millisecond until SequenceLines is empty.
        /// Completion and timeout both just return, with nothing telling the caller which happened.
        /// </summary>
        private async Task WaitForSequenceFinish(int timeout)
        {
            timeout += Environment.TickCount;

            while (Environment.TickCount < timeout)
            {
                if (SequenceLines.Count <= 0)
                    break;

                await Task.Delay(1);
            }
        }

        /// <summary>
        /// Clears the eight enable-request flags, one for each bench and meter interface on the
        /// class besides IRemoteController.
        /// </summary>
        private void ResetAllEnableRequests()
        {
            CarBrakeTesterEnableRequest = false;
            TruckBrakeTesterEnableRequest = false;
            BikeBrakeTesterEnableRequest = false;
            SuspensionTesterEnableRequest = false;
            TrackTesterEnableRequest = false;
            WeightTesterEnableRequest = false;
            PedalPowerMeterEnableRequest = false;
            AirPressureMeterEnableRequest = false;
        }

        /// <summary>
        /// Works from the enable requests already set on the instance. Unless connected it only
        /// clears them. Otherwise a first pass reports conflicts, further requests may be added,
        /// and a second pass yields the command and channel layout that are sent.
        /// </summary>
        private async Task SetMeasureAsync()
        {
            string command = null;
            bool X2 = false;
            int ChannelLeftPower = 0;
            int ChannelRightPower = 1;
            int ChannelSlip = 0;
            int ChannelOperatingPower = 8;
            EldaToControllerPanelChannels Channels = EldaToControllerPanelChannels.ChannelPair01;
            string conflictingOperatingPowers;
            string conflictingBenches;
            // Default layout given to the config: channel pair 01, left power on channel 0, right
            // on 1, slip on 0, operating power on 8, X2 off.
            MeasureConfig b = new MeasureConfig { Owner = this, X2 = X2, Channels = Channels, ChannelOperatingPower = ChannelOperatingPower, ChannelLeftPower = ChannelLeftPower, ChannelRightPower = ChannelRightPower, ChannelSlip = ChannelSlip };

            // Both steps work on the one MeasureConfig; the second copies the chosen command and
            // channel layout back into the locals used below.
            void detectConflictingCases(out string operatingPowers, out string benches)
            {
                // The checks below treat a null string as no conflict of that kind.
                PreprocessMeasureBenchEnableRequests(ref b);
                operatingPowers = b.conflictingOperatingPowers;
                benches = b.conflictingBenches;
            }

            void setEnablesByConflictingCases(string operatingPowers, string benches)
            {
                ProcessMeasureBenchEnableRequests(ref b);
                command = b.Command;
                X2 = b.X2;
                Channels = b.Channels;
                ChannelOperatingPower = b.ChannelOperatingPower;
                ChannelLeftPower = b.ChannelLeftPower;
                ChannelRightPower = b.ChannelRightPower;
                ChannelSlip = b.ChannelSlip;
            }

            if (ConnectionStatus == ConnectionStatus.Connected)
            {
                detectConflictingCases(out conflictingOperatingPowers, out conflictingBenches);

                // Only operating powers conflict, so every bench that is currently enabled is
                // requested again and counts as requested in the second pass.
                if ((conflictingBenches == null) && (conflictingOperatingPowers != null))
                {
                    if (CarBrakeTesterStatus == DeviceStatus.Enabled)
                        CarBrakeTesterEnableRequest = true;

                    if (TruckBrakeTesterStatus == DeviceStatus.Enabled)
                        TruckBrakeTesterEnableRequest = true;

                    if (BikeBrakeTesterStatus == DeviceStatus.Enabled)
                        BikeBrakeTesterEnableRequest = true;

                    if (SuspensionTesterStatus == DeviceStatus.Enabled)
                        SuspensionTesterEnableRequest = true;

                    if (TrackTesterStatus == DeviceStatus.Enabled)
                        TrackTesterEnableRequest = true;

                    if (WeightTesterStatus == DeviceStatus.Enabled)
                        WeightTesterEnableRequest = true;
                }

                // The reverse case: only benches conflict, so any enabled pedal power or air
                // pressure meter is requested again. When both kinds conflict, or neither, no
                // request is added.
                if ((conflictingOperatingPowers == null) && (conflictingBenches != null))
                {
                    if (PedalPowerStatus == DeviceStatus.Enabled)
                        PedalPowerMeterEnableRequest = true;

                    if (AirPressureStatus == DeviceStatus.Enabled)
                        AirPressureMeterEnableRequest = true;
                }

                // Must follow the requests added above, so the second detection and the processing
                // see them.
                detectConflictingCases(out conflictingOperatingPowers, out conflictingBenches);
                setEnablesByConflictingCases(conflictingOperatingPowers, conflictingBenches);

                // A null command means nothing is sent.
                if (command != null)
                {
                    string X2str = X2 ? IntToHexStr(1, 1) : IntToHexStr(0, 1);
                    string ChLeftStr = IntToHexStr(ChannelLeftPower, 1);
                    string ChRightStr = IntToHexStr(ChannelRightPower, 1);
                    string ChOpPowStr = IntToHexStr(ChannelOperatingPower, 1);
                    string ChSlipStr = IntToHexStr(ChannelSlip, 1);

                    await TalkAsync(command);

                    // "<MEC>" is sent alone; any other command is followed by
                    // "<MES(x2,left,right,operating power,slip)>" with the five formatted values
                    // in that order.
                    if (command != "<MEC>")
                        await TalkAsync(string.Format("<MES({0},{1},{2},{3},{4})>", X2str, ChLeftStr, ChRightStr, ChOpPowStr, ChSlipStr));
                }
            }

            // Runs whether or not the device was connected, so requests never carry over into the
            // next call.
            ResetAllEnableRequests();
        }

        /// <summary>
        /// Stop then Start restarts the interval of this System.Timers.Timer, so repeated calls
        /// within one interval push the single SetMeasureAsync run back until the calls stop.
        /// </summary>
        private void RestartMeasureConfigTimer()
        {
            SetMeasureTimer.Stop();
            SetMeasureTimer.Start();
        }

        /// <summary>
        /// Stopping first keeps the timer from firing again during the update if it auto-resets;
        /// the lock keeps two updates from overlapping, and the finally releases it even when
        /// SetMeasureAsync throws.
        /// </summary>
        private async void SetMeasureTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SetMeasureTimer.Stop();

            await SetMeasureLock.WaitAsync();

            try
            {
                await SetMeasureAsync();
            }
            finally
            {
                SetMeasureLock.Release();
            }
        }

        /// <summary>
        /// The casts select each interface's DisableAsync. Brake benches are disabled first unless
        /// excluded; suspension, track and weight testers always are, each awaited in turn.
        /// </summary>
        private async Task DisableEnabledBenches(bool excludeBrakeBenches = false)
        {
            if (!excludeBrakeBenches)
            {
                await ((ICarBrakeTester)this).DisableAsync();
                await ((ITruckBrakeTester)this).DisableAsync();
                await ((IBikeBrakeTester)this).DisableAsync();
            }
            
            await ((ISuspensionTester)this).DisableAsync();
            await ((ITrackTester)this).DisableAsync();
            await ((IWeightTester)this).DisableAsync();
        }

        /// <summary>
        /// Same pattern for the two operating-power meters, pedal power first, then air pressure.
        /// </summary>
        private async Task DisableOperatingPowers()
        {
            await ((IPedalPowerMeter)this).DisableAsync();
            await ((IAirPressureMeter)this).DisableAsync();
        }

        /// <summary>
        /// Sends a Modbus read of one register (function 03, count 0001) whose address is the group
        /// byte followed by the param byte. For id 1, group 0, param 11 the command is
        /// "&lt;MOD(01,03,000B0001)&gt;" and the expected answer starts with "&lt;MOD010302", where
        /// 02 is the byte count.
        /// </summary>
        private async Task<int> ReadParamAsync(int id, int group, int param, int fallback = int.MinValue)
        {
            try
            {
                string command = "<MOD(" + id.ToString("X2") + ",03," + group.ToString("X2") + param.ToString("X2") + "0001)>";

                TalkParams talkParams = new TalkParams
                {
                    timeout = 100,
                    messageString = command,
                    answerPatternString = "<MOD" + id.ToString("X2") + "0302",
                    labels = new[] { "LogLabel.ModBus" }
                };

                // Set for the length of the talk and reset to int.MinValue in the finally, also
                // when the talk or the parsing throws.
                PauseReceiverUntil = Environment.TickCount + talkParams.timeout;

                string answer = await TalkStringAsync(talkParams);

                if (!string.IsNullOrWhiteSpace(answer))
                {
                    // The data word sits at characters 10 to 13, right after "<MOD", the two-digit
                    // id, "03" and "02"; a length above 14 means at least one character follows
                    // it. Data "001E" yields 30.
                    if (answer.Length > 14)
                    {
                        // Non-hex text here makes Convert.ToInt32 throw, and the exception leaves
                        // the method instead of fallback being returned.
                        int value = Convert.ToInt32(answer.Substring(10, 4), 16);

                        Log.Log.Add("Param (id: {0}, group: {1}, param: {2}) readed: {3}", id, group, param, value, LogLabel.ModBus);

                        return value;
                    }
                }

                // Empty, whitespace-only and too-short answers all end here and return fallback,
                // int.MinValue unless the caller passes another value.
                Log.Log.Add("Param (id: {0}, group: {1}, param: {2}) reading failed.", id, group, param, LogLabel.ModBus, LogLabel.Error);
                return fallback;
            }
            finally
            {
                PauseReceiverUntil = int.MinValue;
            }
        }

        /// <summary>
        /// Clearing first forces fresh reads; only benches that are supported and inverter-driven
        /// are queried, car, then truck, then bike.
        /// </summary>
        private async Task ReadInvertersAsync()
        {
            InverterSpeedUpTimeById.Clear();
            InverterSlowDownTimeById.Clear();

            if (CarBrakeTesterSupported)
            {
                if (CarBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                {
                    await ReadInverterAsync(CarBrakeTesterInverterIdLeft);
                    await ReadInverterAsync(CarBrakeTesterInverterIdRight);
                }
            }

            if (TruckBrakeTesterSupported)
            {
                if (TruckBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                {
                    await ReadInverterAsync(TruckBrakeTesterInverterIdLeft);
                    await ReadInverterAsync(TruckBrakeTesterInverterIdRight);
                }
            }

            if (BikeBrakeTesterSupported)
            {
                if (BikeBrakeTesterDriveMode == EldaToControllerPanelDriveMode.Inverter)
                {
                    await ReadInverterAsync(BikeBrakeTesterInverterId);
                }
            }
        }

        /// <summary>
        /// An id already in a dictionary is skipped, so an inverter id shared by two benches is
        /// read once per ReadInvertersAsync. Raw values are divided by 10: parameter 0/11 gives the
        /// speed-up time, 0/12 the slow-down time, and raw 30 becomes 3.0. A failed read stores its
        /// fallback, 30 or 5, giving 3.0 or 0.5.
        /// </summary>
        private async Task ReadInverterAsync(int inverterId)
        {
            if (!InverterSpeedUpTimeById.ContainsKey(inverterId))
                InverterSpeedUpTimeById[inverterId] = (await ReadParamAsync(inverterId, 0, 11, 30)) / 10.0f;

            if (!InverterSlowDownTimeById.ContainsKey(inverterId))
                InverterSlowDownTimeById[inverterId] = (await ReadParamAsync(inverterId, 0, 12, 5)) / 10.0f;
        }

        /// <summary>
        /// Returns the stored value, or fallback (3.0 by default, the same as a failed read) if the
        /// id has not been read since the last clear.
        /// </summary>
        private float GetSpeedUpTime(int inverterId, float fallback = 3.0f)
        {
            if (!InverterSpeedUpTimeById.TryGetValue(inverterId, out float speedUpTime))
                return fallback;

            return speedUpTime;
        }

        /// <summary>
        /// Same lookup for the slow-down time, with 0.5 as default fallback.
        /// </summary>
        private float GetSlowDownTime(int inverterId, float fallback = 0.5f)
        {
            if (!InverterSlowDownTimeById.TryGetValue(inverterId, out float slowDownTime))
                return fallback;

            return slowDownTime;
        }

        /// <summary>
        /// At 57600 baud a version reply is required; then the inverter ramp times are read and the
        /// check succeeds. At any other rate, firmware below major 3 is accepted as it is, while
        /// newer firmware is told to switch to 57600 and the check returns false. The check also
        /// returns false whenever talking or the version query fails.
        /// </summary>
        protected override async Task<bool> CheckConnectionAsync()
        {
            if (await CanWeTalkAsync())
            {
                if (Port.BaudRate == 57600)
                {
                    if (!await GetVersionAsync())
                        return false;

                    await ReadInvertersAsync();
                    return true;
                }

                if (!await GetVersionAsync())
                    return false;

                if (FirmwareVersion.Major < 3)
                    return true;

                Log.Log.Add("High baud capable device detected on low baud.");
                Log.Log.Add("Switching to high baud rate...");

                await TalkAsync("<BAU(57600)>");
            }

            return false;
        }
    }
}
