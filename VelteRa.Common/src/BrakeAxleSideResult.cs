/*
 * Holds one axle side's brake measurement: a bindable list of per-step results and five integer
 * readings. Each property is stored through the DataModel setters under its own name.
 */
using System.ComponentModel;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class BrakeAxleSideResult : DataModel
    {
        private BindingList<BrakeStepResult> _Steps;
        /// <summary>
        /// Passed by reference to SetAndNotifyList together with the Steps field, which gives the
        /// helper a slot of its own for this list's list-changed handler that it can read and
        /// replace.
        /// </summary>
        private ListChangedEventHandler StepsChanged;
        private int _RollingResistance;
        private int _FS;
        private int _FSmax;
        private int _FAmax;
        private int _CN;

        public BindingList<BrakeStepResult> Steps
        {
            get { return _Steps; }
            set { SetAndNotifyList(ref value, ref _Steps, "Steps", ref StepsChanged); }
        }

        public int RollingResistance
        {
            get { return _RollingResistance; }
            set { SetAndNotify(ref value, ref _RollingResistance, "RollingResistance"); }
        }

        public int FS
        {
            get { return _FS; }
            set { SetAndNotify(ref value, ref _FS, "FS"); }
        }

        public int FSmax
        {
            get { return _FSmax; }
            set { SetAndNotify(ref value, ref _FSmax, "FSmax"); }
        }

        public int FAmax
        {
            get { return _FAmax; }
            set { SetAndNotify(ref value, ref _FAmax, "FAmax"); }
        }

        public int CN
        {
            get { return _CN; }
            set { SetAndNotify(ref value, ref _CN, "CN"); }
        }
    }
}
