/*
 * Pairs a double Value with a Qualification so that a reading and its mark travel together.
 * EmissionRevolutionResult reads the mark when it derives its own, and SkippableDoubleResult
 * extends this class.
 */
using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class QualifiedDoubleResult : DataModel
    {
        private Double _Value;
        private Qualification _Qualification;

        public Double Value
        {
            get { return _Value; }
            set { SetAndNotify(ref value, ref _Value, "Value"); }
        }

        public Qualification Qualification
        {
            get { return _Qualification; }
            set { SetAndNotify(ref value, ref _Qualification, "Qualification"); }
        }
    }
}
