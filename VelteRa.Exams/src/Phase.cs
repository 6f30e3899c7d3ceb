/*
 * Defines the shared contract for exam phases: the enums for policy, status and stepping, and the
 * abstract Phase. Phase's StartAsync moves Status to Running, while FinishAsync and AbortAsync
 * return it to Idle; each phase supplies its own Control and Draw. Status is stored as an int and
 * read and written through Interlocked, so readers on any thread see whole values. Abort and
 * Finish are do-nothing phases carrying only an icon and caption, and Finish is startable only
 * once its exam holds a result.
 */
using System;
using System.Threading.Tasks;
using VelteRa;
using VelteRa.Exams.Visual;

namespace VelteRa.Exams
{
    public enum PhasePolicy
    {
        None,
        Never,
        Always,
        Optional
    }

    public enum PhaseStatus
    {
        None,
        Idle,
        Running,
        Finishing,
        Aborting,
    }

    public enum PhaseStepMode
    {
        None,
        Restart,
        StartNext,
        StepToNext
    }

    public enum PhaseStepStatus
    {
        None,
        SteppingToNext,
        StartingNext,
    }

    public abstract class Phase
    {
        /// <summary>
        /// Set only by the Finish constructor here.
        /// </summary>
        protected Exam bi;

        public string Caption { get; protected set; }
        public PhaseStepMode StepMode { get; protected set; }
        public PhasePolicy Policy { get; protected set; }
        public BarButtonIcon Icon { get; protected set; }
        int _status;
        public virtual PhaseStatus Status
        {
            get {
                // CompareExchange with 0 and 0 is an atomic read: it writes 0 only when the value
                // is already 0, and it returns the current value either way.
                return (PhaseStatus) System.Threading.Interlocked.CompareExchange(ref(_status), (int)0, (int)0);
            }

            protected set {
                System.Threading.Interlocked.Exchange(ref _status, (int)value);
            }
        }

        public virtual Phase PreparatoryPhase {
            get {
                return null;
            }
        }

        public virtual Phase FinalizingPhase {
            get {
                return null;
            }
        }

        public virtual bool IsStartable {
            get {
                return true;
            }
        }

        protected virtual void Evaluate() {
        }

        public virtual void ResetPanel() {
        }

        public virtual async Task StartAsync() {
            Status = PhaseStatus.Running;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Status returns to Idle before Evaluate runs. WeightPhase overrides Evaluate to record
        /// its axle result at this point.
        /// </summary>
        public virtual async Task FinishAsync() {
            Status = PhaseStatus.Idle;
            Evaluate();
            await Task.CompletedTask;
        }

        public virtual async Task AbortAsync() {
            Status = PhaseStatus.Idle;
            await Task.CompletedTask;
        }

        public abstract void Control();
        public abstract void Draw();
    }

    public class Abort : Phase
    {
        public Abort() {
            Icon = BarButtonIcon.Abort;
            Caption = "MEGSZAKÍTÁS";
        }

        public override void Control() {
        }

        public override void Draw() {
        }
    }

    public class Finish : Phase
    {
        public Finish(Exam exam) {
            bi = exam;
            Icon = BarButtonIcon.Finish;
            Caption = "BEFEJEZÉS-MENTÉS";
        }

        public override bool IsStartable {
            get {
                // Casting to object makes the null test a reference comparison, bypassing any ==
                // overload on the result type.
                return bi != null && ((object)bi.Result != null);
            }
        }

        public override void Control() {
        }

        public override void Draw() {
        }
    }
}
