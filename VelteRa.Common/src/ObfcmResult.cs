/*
 * Exam result built on ExamResult that holds a success flag, a dataset value, a VIN and eight
 * double totals. It also has a check that tells whether any of those values has real content.
 */
using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class ObfcmResult : ExamResult
    {
        private Boolean _Successful;
        private ObfcmDataset _Dataset;
        private Boolean _PlugInHybrid;
        private String _VIN;
        private Double _KmSum;
        private Double _LiterSum;
        private Double _KmDischargeEngineOn;
        private Double _KmDischargeEngineOff;
        private Double _LiterDischarge;
        private Double _KmCharge;
        private Double _LiterCharge;
        private Double _KWhSum;

        public Boolean Successful
        {
            get { return _Successful; }
            set { SetAndNotify(ref value, ref _Successful, "Successful"); }
        }

        public ObfcmDataset Dataset
        {
            get { return _Dataset; }
            set { SetAndNotify(ref value, ref _Dataset, "Dataset"); }
        }

        /// <summary>
        /// Marked Obsolete, so code that reads or writes it gets a compiler warning. The value is
        /// still stored and notified like the others.
        /// </summary>
        [Obsolete]
        public Boolean PlugInHybrid
        {
            get { return _PlugInHybrid; }
            set { SetAndNotify(ref value, ref _PlugInHybrid, "PlugInHybrid"); }
        }

        public String VIN
        {
            get { return _VIN; }
            set { SetAndNotify(ref value, ref _VIN, "VIN"); }
        }

        public Double KmSum
        {
            get { return _KmSum; }
            set { SetAndNotify(ref value, ref _KmSum, "KmSum"); }
        }

        public Double LiterSum
        {
            get { return _LiterSum; }
            set { SetAndNotify(ref value, ref _LiterSum, "LiterSum"); }
        }

        public Double KmDischargeEngineOn
        {
            get { return _KmDischargeEngineOn; }
            set { SetAndNotify(ref value, ref _KmDischargeEngineOn, "KmDischargeEngineOn"); }
        }

        public Double KmDischargeEngineOff
        {
            get { return _KmDischargeEngineOff; }
            set { SetAndNotify(ref value, ref _KmDischargeEngineOff, "KmDischargeEngineOff"); }
        }

        public Double LiterDischarge
        {
            get { return _LiterDischarge; }
            set { SetAndNotify(ref value, ref _LiterDischarge, "LiterDischarge"); }
        }

        public Double KmCharge
        {
            get { return _KmCharge; }
            set { SetAndNotify(ref value, ref _KmCharge, "KmCharge"); }
        }

        public Double LiterCharge
        {
            get { return _LiterCharge; }
            set { SetAndNotify(ref value, ref _LiterCharge, "LiterCharge"); }
        }

        public Double KWhSum
        {
            get { return _KWhSum; }
            set { SetAndNotify(ref value, ref _KWhSum, "KWhSum"); }
        }

        /// <summary>
        /// Returns true when VIN has any non-whitespace character or any of the eight totals is
        /// strictly above zero. Zero, negative values and NaN all count as empty, and Successful,
        /// Dataset and PlugInHybrid are never consulted. Example: a VIN of only spaces with every
        /// total at 0 gives false, and the same object with KmCharge at 0.5 gives true.
        /// </summary>
        public Boolean IsThereAnyValuableData()
        {
            // The || chain stops at the first true term, so a non-blank VIN returns true without
            // any of the totals being read.
            return !String.IsNullOrWhiteSpace(VIN) ||
                KmSum > 0 ||
                LiterSum > 0 ||
                KmDischargeEngineOn > 0 ||
                KmDischargeEngineOff > 0 ||
                LiterDischarge > 0 ||
                KmCharge > 0 ||
                LiterCharge > 0 ||
                KWhSum > 0;
        }
    }
}
