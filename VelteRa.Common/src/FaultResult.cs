/*
 * Holds one fault entry as a code, a text and a Qualification; ExamResult.Faults and
 * EmissionObdResult.ObdFaults keep lists of these.
 */
using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class FaultResult : DataModel
    {
        private String _Code;
        private String _Text;
        /// <summary>
        /// Each fault carries its own mark, separate from the Qualification of the exam that lists
        /// it.
        /// </summary>
        private Qualification _Qualification;

        public String Code
        {
            get { return _Code; }
            set { SetAndNotify(ref value, ref _Code, "Code"); }
        }

        public String Text
        {
            get { return _Text; }
            set { SetAndNotify(ref value, ref _Text, "Text"); }
        }

        public Qualification Qualification
        {
            get { return _Qualification; }
            set { SetAndNotify(ref value, ref _Qualification, "Qualification"); }
        }
    }
}
