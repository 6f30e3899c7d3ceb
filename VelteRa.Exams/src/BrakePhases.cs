/*
 * Runs the brake-bench phases of a test lane exam as small state machines. Control advances each
 * phase's state and sets Status, Draw copies the latest brake sample onto a panel, and
 * CountdownDone marks the end of a panel countdown so the phase can move on. StartBrakeRollers
 * counts down, picks a roller start mode from the tested sides and brake system, then finishes
 * once the rollers turn. Braking and Friction return a StartBrakeRollers as their PreparatoryPhase
 * when the rollers must be started first. Every phase here aborts through BrakePhase, which stops
 * the rollers before the phase goes idle.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EldaTo.Devices;
using VelteRa.Common;
using EldaTo.Log;
using EldaTo.Toolbox;
using VelteRa.Exams.Visual;

namespace VelteRa.Exams
{
    /// <summary>
    /// Shared base for the brake phases. Sides and Brake are filled only by the StartBrakeRollers
    /// and Friction constructors; Braking leaves both null.
    /// </summary>
    public abstract class BrakePhase : TestLanePhase
    {
        /// <summary>
        /// Wheels under test: Center for a single-track bench, or Left and/or Right.
        /// StartBrakeRollers.CountdownDone chooses the roller start mode from this set.
        /// </summary>
        protected Side[] Sides;
        protected BrakeTemp Brake;

        public override async Task StartAsync() {
            await base.StartAsync();
        }

        /// <summary>
        /// Stops the rollers before the base resets Status to Idle, so a brake phase aborted
        /// mid-run leaves the bench stopped.
        /// </summary>
        public override async Task AbortAsync() {
            await Exam.StopBrakeRollersAsync();
            await base.AbortAsync();
        }
    }

    public class StartBrakeRollers : BrakePhase
    {
        /// <summary>
        /// Startable only while the vehicle is on the bench and the rollers are still; once they
        /// turn, this phase has nothing left to do.
        /// </summary>
        public override bool IsStartable { get {
                return !Exam.IsBrakeTesterRotating(Axle.Temp.BrakeBench) && Exam.IsVehicleInBrakeTester(Axle.Temp.BrakeBench);
            }
        }

        enum State
        {
            None,
            CountingDown,
            Starting,
            Started
        }

        /// <summary>
        /// Stays None until StartAsync sets CountingDown. Control has no case for CountingDown, so
        /// only CountdownDone can move the phase on from there.
        /// </summary>
        State state;
        /// <summary>
        /// Environment.TickCount in milliseconds when rotation was first seen; int.MinValue until
        /// then.
        /// </summary>
        int RollersStartedAt = int.MinValue;

        public StartBrakeRollers(TestLaneExam exam, Axle axle, BrakeTemp brake, Side[] sides) {
            Exam = exam;
            Axle = axle;
            Sides = sides;
            Brake = brake;
            Policy = PhasePolicy.Optional;
            Status = PhaseStatus.Idle;
            Icon = BarButtonIcon.StartPhase;
            Caption = "FÉKPAD INDÍTÁS";
        }

        public override async Task StartAsync() {
            await base.StartAsync();

            state = State.CountingDown;

            // Car and bike benches count down from 3 and truck benches from 5; any other bench
            // value keeps 3 and leaves the warning text unchanged.
            var countdown = 3;

            switch(Axle.Temp.BrakeBench) {
                case BrakeBenchType.Car:
                    Exam.BrakeStartPanel.SetWarningText("SZEMÉLY FÉKPAD\r\nINDÍTÁS");
                    break;
                case BrakeBenchType.Truck:
                    Exam.BrakeStartPanel.SetWarningText("TEHER FÉKPAD\r\nINDÍTÁS");
                    countdown = 5;
                    break;
                case BrakeBenchType.Bike:
                    Exam.BrakeStartPanel.SetWarningText("MOTOR FÉKPAD\r\nINDÍTÁS");
                    break;
            }
            Exam.BrakeStartPanel.SetSides(Axle.Temp.Sides);

            Exam.ShowPanel(Exam.BrakeStartPanel);
            Exam.BrakeStartPanel.StartCountdown(countdown);
        }

        public override async Task AbortAsync() {
            await base.AbortAsync();
            Exam.BrakeStartPanel.AbortCountdown();
        }

        /// <summary>
        /// Starting waits for the bench to report rotation. Started allows a 500 ms settling
        /// period, then ends the phase according to the slowest roller.
        /// </summary>
        public override void Control() {
            switch(state) {
                case State.Starting:
                    if(Exam.IsBrakeTesterRotating(Axle.Temp.BrakeBench)) {
                        RollersStartedAt = Environment.TickCount;
                        state = State.Started;
                    }
                    break;
                case State.Started:
                    // Example: rotation first seen at tick 10000; the speed check runs once
                    // TickCount passes 10500.
                    if(Environment.TickCount > RollersStartedAt + 500) {
                        // If even the slowest roller reads below 1, the phase ends as Aborting
                        // rather than Finishing.
                        if(Exam.GetSlowestRollerSpeed() < 1) {
                            Status = PhaseStatus.Aborting;
                        } else {
                            Status = PhaseStatus.Finishing;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Car and truck benches show left and right touch-roller speeds, and the bike bench shows
        /// the center one. Sides whose entry is null are skipped.
        /// </summary>
        public override void Draw() {
            var sample = Exam.LastBrakeDataSample;
            if(sample is not null) {
                switch(Axle.Temp.BrakeBench) {
                    case BrakeBenchType.Car:
                    case BrakeBenchType.Truck:
                        if(sample[Side.Left] is not null) {
                            Exam.BrakeStartPanel.SetRotationValue(Side.Left, sample[Side.Left].TouchRollerSpeed);
                        }
                        if(sample[Side.Right] is not null) {
                            Exam.BrakeStartPanel.SetRotationValue(Side.Right, sample[Side.Right].TouchRollerSpeed);
                        }
                        break;
                    case BrakeBenchType.Bike:
                        if(sample[Side.Center] is not null) {
                            Exam.BrakeStartPanel.SetRotationValue(Side.Center, sample[Side.Center].TouchRollerSpeed);
                        }
                        break;
                }
            }
        }

        public void CountdownDone() {
            BrakeTesterStartMode mode = BrakeTesterStartMode.None;

            // With a center wheel or both sides tested, the whole axle is driven: Sperr when the
            // drivetrain is marked Torsen, Normal otherwise.
            if(Sides.Contains(Side.Center) ||
                (Sides.Contains(Side.Left) && Sides.Contains(Side.Right))) {
                if(Exam.Vehicle.DriveTrain.Torsen) {
                    mode = BrakeTesterStartMode.Sperr;
                } else {
                    mode = BrakeTesterStartMode.Normal;
                }
            } else if(Sides.Count() == 1) {
                if(Sides[0] == Side.Left) {
                    if(Brake.System == BrakeSystem.Service) {
                        mode = BrakeTesterStartMode.TorqueLeft;
                    }
                    if(Brake.System == BrakeSystem.Parking) {
                        mode = BrakeTesterStartMode.TorqueLeft;
                    }
                }
                if(Sides[0] == Side.Right) {
                    if(Brake.System == BrakeSystem.Service) {
                        mode = BrakeTesterStartMode.TorqueRight;
                    }
                    if(Brake.System == BrakeSystem.Parking) {
                        mode = BrakeTesterStartMode.TorqueRight;
                    }
                }
            }

            // When the mode stays None, no start is requested and state stays CountingDown, so
            // Control never ends the phase by itself.
            if(mode != BrakeTesterStartMode.None) {
                // The start task is not awaited. The state moves to Starting at once, and Control
                // then polls for rotation.
                Exam.StartBrakeRollersAsync(Axle.Temp.BrakeBench, mode);
                state = State.Starting;
            }
        }
    }

    /// <summary>
    /// Brake-application step that ends on a 9-count panel countdown. It uses the bench's own
    /// braking when the bench supports it, and a running roller start otherwise.
    /// </summary>
    public class Braking : BrakePhase
    {
        public override bool IsStartable { 
            get {
                // The inequality makes the phase startable in two cases: braking is supported and
                // the rollers are still, or braking is unsupported and the rollers already turn.
                // In both cases the vehicle must be on the bench.
                return Exam.IsBrakingSupported(Axle.Temp.BrakeBench) != Exam.IsBrakeTesterRotating(Axle.Temp.BrakeBench) && Exam.IsVehicleInBrakeTester(Axle.Temp.BrakeBench);
            }
        }

        /// <summary>
        /// Created only when the bench lacks braking support; null otherwise.
        /// </summary>
        StartBrakeRollers StartPhase;

        enum State
        {
            None,
            Waiting,
            Done
        }

        State state;

        /// <summary>
        /// Returns StartPhase only when the bench cannot brake and its rollers are still, so the
        /// rollers are started before this phase runs.
        /// </summary>
        public override Phase PreparatoryPhase {
            get {
                if(!Exam.IsBrakingSupported(Axle.Temp.BrakeBench)) {
                    if(!Exam.IsBrakeTesterRotating(Axle.Temp.BrakeBench)) {
                        return StartPhase;
                    }
                }

                return null;
            }
        }

        public Braking(TestLaneExam exam, Axle axle) {
            Exam = exam;
            Axle = axle;
            Status = PhaseStatus.Idle;
            Icon = BarButtonIcon.StartPhase;
            if(Exam.IsBrakingSupported(Axle.Temp.BrakeBench)) {
                Caption = "\"" + Axle.Mark + "\" tengely\r\nBEFÉKEZÉS KIÁLLÁSHOZ";
            } else {
                Caption = "\"" + Axle.Mark + "\" tengely\r\nFORGATÁS KIÁLLÁSHOZ";
            }
            StepMode = PhaseStepMode.StepToNext;
            if(!Exam.IsBrakingSupported(Axle.Temp.BrakeBench)) {
                // Uses the service brake and the axle's sides, so a center or two-sided axle
                // starts in Normal or Sperr mode.
                StartPhase = new StartBrakeRollers(Exam, Axle, Axle.Temp.ServiceBrake, Axle.Temp.Sides);
            }
        }

        public override async Task StartAsync() {
            await base.StartAsync();

            state = State.Waiting;

            // When supported, the bench braking start is awaited before the panel is shown.
            // Otherwise the rollers are already turning, as IsStartable requires.
            if(Exam.IsBrakingSupported(Axle.Temp.BrakeBench)) {
                await Exam.StartBrakingAsync(Axle.Temp.BrakeBench);
            }

            Exam.ShowPanel(Exam.BrakeExamPanel);
            Exam.Message("BEFÉKEZÉS FOLYAMATBAN");
            Exam.Message("ÁLLJON KI A FÉKPADBÓL");

            // The countdown is started through Util.RunUiActionAsync and awaited here, unlike the
            // discarded UI calls made from Control.
            await Util.RunUiActionAsync(() => {
                var countdown = 9;

                Exam.BrakeExamPanel.StartCountdown(countdown);
            });
        }

        public override async Task AbortAsync() {
            await base.AbortAsync();
            Exam.BrakeExamPanel.AbortCountdown();
        }

        /// <summary>
        /// Only Done has an effect: the phase stays in Waiting until CountdownDone is called.
        /// </summary>
        public override void Control() {
            switch(state) {
                case State.Done:
                    Status = PhaseStatus.Finishing;
                    break;
            }
        }

        public override void Draw() {
            var sample = Exam.LastBrakeDataSample;
            if(sample is not null) {
                // ContainsKey guards each side, so single-track samples and two-sided samples both
                // draw without missing-key lookups.
                if(sample.ContainsKey(Side.Left)) {
                    Exam.BrakeExamPanel.SetBrakePowerValue(Side.Left, sample[Side.Left].BrakePower);
                }
                if(sample.ContainsKey(Side.Right)) {
                    Exam.BrakeExamPanel.SetBrakePowerValue(Side.Right, sample[Side.Right].BrakePower);
                }
                if(sample.ContainsKey(Side.Center)) {
                    Exam.BrakeExamPanel.SetBrakePowerValue(Side.Center, sample[Side.Center].BrakePower);
                }
            }
        }

        public void CountdownDone() {
            state = State.Done;
        }
    }

    /// <summary>
    /// Measures wheel friction with the rollers turning. It waits for the operating power to fall
    /// below 5, then lets a 3-count countdown finish the phase.
    /// </summary>
    public class Friction : BrakePhase
    {
        /// <summary>
        /// Roller-start phase supplied by the caller and returned as PreparatoryPhase while the
        /// rollers are still.
        /// </summary>
        StartBrakeRollers StartPhase;
        enum State
        {
            None,
            Waiting,
            Sampling,
            Done
        }

        State state;

        /// <summary>
        /// Unlike the other brake phases, this one needs the rollers already turning as well as the
        /// vehicle on the bench.
        /// </summary>
        public override bool IsStartable {
            get {
                return Exam.IsBrakeTesterRotating(Axle.Temp.BrakeBench) && Exam.IsVehicleInBrakeTester(Axle.Temp.BrakeBench);
            }
        }

        public override Phase PreparatoryPhase {
            get {
                if(!Exam.IsBrakeTesterRotating(Axle.Temp.BrakeBench)) {
                    return StartPhase;
                }

                return null;
            }
        }

        public Friction(TestLaneExam exam, Axle axle, BrakeTemp brake, Side[] sides, StartBrakeRollers startPhase) {
            Exam = exam;
            Axle = axle;
            Brake = brake;
            Sides = sides;
            Status = PhaseStatus.Idle;
            Icon = BarButtonIcon.StartPhase;
            Caption = "\"" + Axle.Mark + "\" tengely - üzemi fék\r\nKERÉKSÚRLÓDÁS MÉRÉS";
            StepMode = PhaseStepMode.StartNext;
            StartPhase = startPhase;
        }

        public override async Task StartAsync() {
            await base.StartAsync();

            state = State.Waiting;

            Exam.ShowPanel(Exam.BrakeExamPanel);
            Exam.Message("NE FÉKEZZEN");
        }

        public override async Task AbortAsync() {
            await base.AbortAsync();
            Exam.BrakeExamPanel.AbortCountdown();
        }

        /// <summary>
        /// Waiting starts the countdown once the operating power is below 5. Sampling cancels it
        /// and returns to Waiting if the power climbs back, so the phase completes only after the
        /// power stays below 5 for the whole countdown.
        /// </summary>
        public override void Control() {
            switch(state) {
                case State.Waiting:
                    if(Exam.IsOperatingPowerBelow(5)) {
                        // The UI task is discarded so that Control does not wait on the panel.
                        _ = Util.RunUiActionAsync(() => {
                            Exam.BrakeExamPanel.StartCountdown(3);
                        });
                        state = State.Sampling;
                    }
                    break;
                case State.Sampling:
                    if(!Exam.IsOperatingPowerBelow(5)) {
                        _ = Util.RunUiActionAsync(() => {
                            Exam.BrakeExamPanel.AbortCountdown();
                        });
                        state = State.Waiting;
                    }
                    break;
                case State.Done:
                    Status = PhaseStatus.Finishing;
                    break;
            }
        }

        public override void Draw() {
            var sample = Exam.LastBrakeDataSample;
            if(sample is not null) {
                if(sample.ContainsKey(Side.Left)) {
                    Exam.BrakeExamPanel.SetBrakePowerValue(Side.Left, sample[Side.Left].BrakePower);
                }
                if(sample.ContainsKey(Side.Right)) {
                    Exam.BrakeExamPanel.SetBrakePowerValue(Side.Right, sample[Side.Right].BrakePower);
                }
                if(sample.ContainsKey(Side.Center)) {
                    Exam.BrakeExamPanel.SetBrakePowerValue(Side.Center, sample[Side.Center].BrakePower);
                }
            }
            // Operating power is pushed on every Draw, even when no brake sample is present.
            Exam.BrakeExamPanel.SetOperatingPowerValue(Exam.GetOperatingPower());
        }

        public void CountdownDone() {
            state = State.Done;
        }
    }
}
