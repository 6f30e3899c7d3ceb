/*
 * Runs an exam whose phases are started, stopped and stepped from a button bar while two
 * self-rescheduling timers drive the active phase. The control timer calls Control, which runs the
 * phase's Control only while IsRunning, and issues a simulated Start press when the phase reports
 * Finishing or Aborting or an autostart is pending. The draw timer calls Draw wrapped in
 * Util.RunUiActionAsync. Button presses other than Abort and Finish go through StartStop, which
 * stops or starts the active phase, may swap in a preparatory phase while parking the main one in
 * WaitingPhase, and picks the next step from the phase's StepMode. ActivePhase, WaitingPhase,
 * AutoStartPhase and IsRunning are shared between the timer handlers and the button handlers.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Timers;
using EldaTo;
using EldaTo.Devices;
using EldaTo.Log;
using EldaTo.Toolbox;
using VelteRa.Common;
using VelteRa.Exams.Visual;

namespace VelteRa.Exams
{
    public abstract class ControlledExam : Exam
    {
        /// <summary>
        /// Rates in Hz, turned into timer periods by FrequencyToInterval, e.g. 20 Hz gives 50 ms.
        /// The constructor sets the first periods from these values, so a later change takes effect
        /// from the next reschedule of each timer.
        /// </summary>
        public double ControlFrequency { get; set; } = 20;
        public double DrawFrequency { get; set; } = 20;
        private bool _IsRunning;
        public bool IsRunning
        {
            get
            {
                return _IsRunning;
            }
            set
            {
                if (_IsRunning != value) _IsRunning = value;
                // Called on every assignment, even when the value is unchanged, so the bar's lock
                // is resynced to the running state each time.
                SetButtonLock();
            }
        }
        /// <summary>
        /// The phase the timers drive and StartStop acts on; set from the selected button on
        /// scroll, or swapped by StartStop.
        /// </summary>
        protected Phase ActivePhase;
        /// <summary>
        /// The main phase parked while its preparatory phase runs; it becomes ActivePhase again
        /// when that preparatory phase stops.
        /// </summary>
        protected Phase WaitingPhase;
        /// <summary>
        /// When set, the next control tick issues a Start press even though the phase is not
        /// finishing or aborting; Control clears it before doing so.
        /// </summary>
        bool AutoStartPhase = false;
        /// <summary>
        /// Panel that was visible when a preparatory phase took over; StartStop shows it again when
        /// that phase stops.
        /// </summary>
        UserControl WaitingPanel;
        public UserControl ActivePanel
        {
            get
            {
                foreach (UserControl pan in this.panels.Children)
                {
                    if (pan.Visibility == Visibility.Visible) return pan;
                }
                return null;
            }
        }
        bool IsFirst
        {
            get
            {
                // IndexOf gives -1 when ActivePhase is null or not in the list, so IsFirst is
                // false then.
                if (phases.IndexOf(ActivePhase) == 0)
                {
                    return true;
                }
                return false;
            }
        }
        bool IsLast
        {
            get
            {
                // After Start the last entry is Finish, so this holds when Finish is the active
                // phase.
                if (phases.IndexOf(ActivePhase) == phases.Count - 1)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Both timers use AutoReset false and are restarted at the end of their own handlers, so a
        /// tick never overlaps the previous tick of the same timer.
        /// </summary>
        Timer drawTimer = new Timer();
        bool drawTimerStopFlag;
        Timer controlTimer = new Timer();
        bool controlTimerStopFlag;
        public ControlledExam(Vehicle vehicle) : base(vehicle)
        {
            // Events
            buttons.Scrolled += Buttons_Scrolled;
            buttons.ButtonPressed += Buttons_ButtonPress;
            // Control and draw
            controlTimer.Elapsed += ControlTimer_Elapsed;
            controlTimer.AutoReset = false;
            controlTimer.Interval = FrequencyToInterval(ControlFrequency);
            drawTimer.Elapsed += DrawTimer_Elapsed;
            drawTimer.AutoReset = false;
            drawTimer.Interval = FrequencyToInterval(DrawFrequency);
            (window as Window).Loaded += (s, e) =>
            {
                // Index 1 is the first phase added by the derived exam, because Start inserts
                // Abort at index 0 before the window is shown; with no phases added it is Finish.
                ActivePhase = phases[1];
                controlTimer.Start();
                drawTimer.Start();
            };
        }
        public override void Dispose()
        {
            // Each flag is set before its Stop call, so a handler that is still finishing its work
            // sees it and does not call Start again.
            drawTimerStopFlag = true;
            drawTimer.Stop();
            controlTimerStopFlag = true;
            controlTimer.Stop();
            base.Dispose();
        }
        public void ShowPanel(object panel)
        {
            if (panel != null && panel is UserControl && panel != ActivePanel)
            {
                // Only panels added through AddPanel can be shown; every other panel is then
                // hidden, so just the requested one stays visible.
                if (!panels.Children.Contains(panel as UserControl)) throw new Exception("Cannot switch to a panel which is NOT in the collection.");
                foreach (UserControl pan in this.panels.Children)
                {
                    if (pan != panel)
                    {
                        pan.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        pan.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        private static double FrequencyToInterval(double frequencyHz)
        {
            // Zero or negative rates fall back to 1 Hz, i.e. 1000 ms, instead of dividing by zero
            // or giving a negative period.
            return 1000d / (frequencyHz > 0 ? frequencyHz : 1d);
        }
        protected void AddPhase(Phase phase)
        {
            // Null phases are skipped. Phases added after Start get no button, since Start builds
            // the bar from the list once.
            if (phase == null) return;
            phases.Add(phase);
        }
        protected void SetButtonLock()
        {
            Util.RunUiAction(() =>
            {
                // Mirrors IsRunning into the bar's IsLocked, writing only when they differ.
                if (buttons.IsLocked != IsRunning)
                {
                    buttons.IsLocked = IsRunning;
                }
            });
        }
        protected override void SetButtonStates()
        {
            foreach (BarButton button in buttons.Buttons)
            {
                if (IsRunning) // Phase runs ...
                {
                    // While running, only the buttons of the running phase and of the main phase
                    // waiting behind it stay active; every other button is inactive.
                    button.IsActive = (ActivePhase == button.Tag) || (WaitingPhase == button.Tag);
                }
                else // Phase does NOT run
                {
                    if (button.Tag is Phase phase)
                    {
                        if (phase.PreparatoryPhase == null)
                        {
                            button.IsActive = phase.IsStartable;
                            continue;
                        }
                        // Example: with Optional, a phase that cannot start yet is still active if
                        // its preparatory phase can start, since StartStop will then run the
                        // preparatory phase first; with Always, only the preparatory phase's
                        // readiness counts.
                        switch (phase.PreparatoryPhase.Policy)
                        {
                            case PhasePolicy.None:
                            case PhasePolicy.Never:
                                button.IsActive = phase.IsStartable;
                                break;
                            case PhasePolicy.Always:
                                button.IsActive = phase.PreparatoryPhase.IsStartable;
                                break;
                            case PhasePolicy.Optional:
                                button.IsActive = phase.IsStartable || phase.PreparatoryPhase.IsStartable;
                                break;
                        }
                    }
                    else
                    {
                        // Buttons without a Phase tag are never active.
                        button.IsActive = false;
                    }
                }
            }
        }
        protected virtual async Task Control()
        {
            
            // ActivePhase is read once so the checks below use one instance even if StartStop or a
            // scroll reassigns it during this tick.
            Phase phase = ActivePhase;
            if (phase == null) return;
            if (IsRunning) phase.Control();
            // Finishing or Aborting means the phase wants to stop; this is handled as a Start
            // press on the bar. AutoStartPhase reuses the same press to start a phase that
            // StartStop left pending.
            if (phase.Status == PhaseStatus.Finishing || phase.Status == PhaseStatus.Aborting || AutoStartPhase)
            {
                AutoStartPhase = false;
                await Util.RunUiActionAsync(() => 
                {
                    buttons.RemoteButtonPress(RemoteControllerButton.Start, true);
                });
            }
        }
        protected virtual void Draw()
        {
            Phase phase = ActivePhase;
            if (IsRunning) phase.Draw();
        }
        protected virtual async Task StartStop()
        {
            if (IsRunning) // Phase has just been running ...
            {
                // IsRunning is cleared first, which unlocks the bar through SetButtonLock before
                // the phase's async stop runs.
                IsRunning = false;
                bool finished = false;
                switch (ActivePhase.Status)
                {
                    case PhaseStatus.None:
                    case PhaseStatus.Idle:
                        // A running phase reporting None or Idle is treated as an error; IsRunning
                        // has already been set to false.
                        throw new Exception("Invalid value of ActivePhase.Status: " + ActivePhase.Status);
                    case PhaseStatus.Running: // ... but user wants to abort it.
                        await ActivePhase.AbortAsync();
                        break;
                    case PhaseStatus.Finishing: // ... and user wants to finish it.
                        // Only this path counts as finished and may lead to autostart or stepping
                        // below; an aborted run stays on its phase.
                        await ActivePhase.FinishAsync();
                        finished = true;
                        break;
                    case PhaseStatus.Aborting: // ... and something/someone wants to abort it.
                        await ActivePhase.AbortAsync();
                        break;
                }
                // Jump to previous panel
                if (WaitingPanel != null)
                {
                    // Restores the panel saved when a preparatory phase took over.
                    ShowPanel(WaitingPanel);
                    WaitingPanel = null;
                }
                // If there is a waiting/spare phase ...
                if (WaitingPhase != null)
                {
                    // The preparatory phase has stopped, so the main phase it was parked for
                    // becomes active again; after a finish it gets a Start press on the next
                    // control tick, after an abort it just waits.
                    ActivePhase = WaitingPhase;
                    WaitingPhase = null;
                    if (finished) AutoStartPhase = true; // Activating a spare phase after a finished one means autostart this phase.
                }
                else // If there is no spare phase, for the phases which have been finished ...
                {
                    if (finished) //... on their own ...
                    {
                        // Example: StepToNext moves the selection without starting; StartNext
                        // moves it and sets AutoStartPhase so the next control tick presses Start;
                        // Restart presses Start on the same phase. GoToNextPhase works here
                        // because IsRunning is already false.
                        switch (ActivePhase.StepMode)
                        {
                            case PhaseStepMode.None:
                                break;
                            case PhaseStepMode.Restart:
                                AutoStartPhase = true;
                                break;
                            case PhaseStepMode.StartNext:
                                GoToNextPhase();
                                AutoStartPhase = true;
                                break;
                            case PhaseStepMode.StepToNext:
                                GoToNextPhase();
                                break;
                        }
                    }
                }
            }
            else // Phase has just been NOT running ...
            {
                Phase prepPhase = ActivePhase.PreparatoryPhase;
                // Example: Policy Optional, ActivePhase not startable, preparatory phase
                // startable: the preparatory phase becomes active while the main phase and visible
                // panel are parked until it stops. With Always it runs first whenever it is
                // startable.
                if (prepPhase != null && prepPhase.IsStartable && (prepPhase.Policy == PhasePolicy.Always || (prepPhase.Policy == PhasePolicy.Optional && !ActivePhase.IsStartable))) // If there is a preparatory phase ...
                {
                    WaitingPanel = ActivePanel;
                    WaitingPhase = ActivePhase;
                    ActivePhase = prepPhase;
                }
                // If the chosen phase cannot start, nothing runs and only the button states are
                // refreshed below.
                if (ActivePhase.IsStartable)
                {
                    await ActivePhase.StartAsync(); // ... but user wants to start it.
                    IsRunning = true;
                }
            }
            SetButtonStates();
        }
        protected void GoToNextPhase()
        {
            // No step while a phase runs or when Finish is active. The move is a simulated Right
            // press; Buttons_Scrolled sets ActivePhase from the selection when the bar reports a
            // scroll.
            if (IsRunning || IsLast) return;
            buttons.RemoteButtonPress(RemoteControllerButton.Right, true);
        }
        protected Phase GetClosestControlledPhase()
        {
            if (buttons.SelectedButton == null) return null;
            if (buttons.SelectedButton.Tag is ControlledPhase) return buttons.SelectedButton.Tag as Phase;
            // Searches outward from the selected button, one step left then one step right per
            // round, so at equal distance the left neighbour wins; e.g. from index 3 it checks 2,
            // 4, 1, 5 and so on. Returns null when no button holds a ControlledPhase.
            int iLeft = Array.IndexOf(buttons.Buttons, buttons.SelectedButton);
            int iRight = iLeft;
            do
            {
                if (iLeft > 0 && buttons.Buttons[--iLeft].Tag is ControlledPhase) return buttons.Buttons[iLeft].Tag as Phase;
                if (iRight < buttons.Buttons.Length - 1 && buttons.Buttons[++iRight].Tag is ControlledPhase) return buttons.Buttons[iRight].Tag as Phase;
            } while (iLeft > 0 || iRight < buttons.Buttons.Length - 1);
            return null;
        }
        private void Buttons_Scrolled(object sender, EventArgs e)
        {
            // GetPhaseByButton yields null for a null selection or a non-Phase tag, leaving
            // ActivePhase null until another scroll.
            ActivePhase = GetPhaseByButton(buttons.SelectedButton);
        }
        private async void DrawTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int startTick = Environment.TickCount;

            // Draw's exceptions are logged instead of escaping, so a failing draw does not end the
            // rescheduling below.
            await Util.RunUiActionAsync(() =>
            {
                try
                {
                    // Draw draws the active phase; Control below likewise controls it.
                    Draw();
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                }
            });
            
            if (!drawTimerStopFlag)
            {
                // Rescheduling subtracts the time spent so the rate holds: at 20 Hz (50 ms), a 30
                // ms tick waits 20 ms; a 70 ms tick gets the 1 ms floor.
                double elapsed = Environment.TickCount - startTick;
                drawTimer.Interval = Math.Max(1, FrequencyToInterval(DrawFrequency) - elapsed);
                drawTimer.Start();
            }
        }
        private async void ControlTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int startTick = Environment.TickCount;

            try
            {
                // Control is awaited directly on the timer's callback; only its Start press is
                // wrapped in Util.RunUiActionAsync. Its exceptions are logged so the loop keeps
                // going.
                await Control();
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }
            
            if (!controlTimerStopFlag)
            {
                double elapsed = Environment.TickCount - startTick;
                // Same compensation as the draw timer, based on ControlFrequency.
                controlTimer.Interval = Math.Max(1, FrequencyToInterval(ControlFrequency) - elapsed);
                controlTimer.Start();
            }
        }
        private async void Buttons_ButtonPress(object sender, EventArgs e)
        {
            var button = sender as BarButton;
            // Abort and Finish are left to Exam's own handler, which is also subscribed to
            // ButtonPressed; every other press, including one whose button carries no Phase,
            // toggles through StartStop.
            switch (GetPhaseByButton(button))
            {
                case Abort _:
                case Finish _:
                    break;
                default:
                    await StartStop();
                    break;
            }
        }
    }
}
