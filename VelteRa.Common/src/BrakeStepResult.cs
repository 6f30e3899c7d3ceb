/*
 * Holds one numbered step of a brake measurement: an index, a qualified integer reading O that
 * carries its own pass or fail mark, five integer values and one double, each set through
 * DataModel.SetAndNotify.
 */
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class BrakeStepResult : DataModel
    {
        private int _No;
        /// <summary>
        /// Unlike the plain integers here, O is a reference to a separate QualifiedIntegerResult.
        /// It is null until assigned, and its Qualification can change without this object's setter
        /// running.
        /// </summary>
        private QualifiedIntegerResult _O;
        private int _Fmin;
        private int _Fmax;
        private int _FN;
        private int _F;
        private double _PN;
        private int _E;

        public int No
        {
            get { return _No; }
            set { SetAndNotify(ref value, ref _No, "No"); }
        }

        public QualifiedIntegerResult O
        {
            get { return _O; }
            set { SetAndNotify(ref value, ref _O, "O"); }
        }

        public int Fmin
        {
            get { return _Fmin; }
            set { SetAndNotify(ref value, ref _Fmin, "Fmin"); }
        }

        public int Fmax
        {
            get { return _Fmax; }
            set { SetAndNotify(ref value, ref _Fmax, "Fmax"); }
        }

        public int FN
        {
            get { return _FN; }
            set { SetAndNotify(ref value, ref _FN, "FN"); }
        }

        public int F
        {
            get { return _F; }
            set { SetAndNotify(ref value, ref _F, "F"); }
        }

        public double PN
        {
            get { return _PN; }
            set { SetAndNotify(ref value, ref _PN, "PN"); }
        }

        public int E
        {
            get { return _E; }
            set { SetAndNotify(ref value, ref _E, "E"); }
        }

    }
}
