/*
 * Pairs an integer Value with its Qualification. It backs BrakeStepResult.O, BrakeSystemResult.Fsz
 * and EmissionRevolutionResult.CH, and the mark of CH counts toward that class's derived
 * Qualification.
 */
using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class QualifiedIntegerResult : DataModel
    {
        private Int32 _Value;
        private Qualification _Qualification;

        public Int32 Value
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
