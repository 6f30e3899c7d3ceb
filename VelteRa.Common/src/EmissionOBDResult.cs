/*
 * OBD part of an emission exam. It is itself an ExamResult, so it carries its own checksum, code
 * and Faults list next to its OBD-specific fault list, a pair of boolean arrays, two
 * qualifications and a VIN.
 */
using System;
using System.ComponentModel;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class EmissionObdResult : ExamResult
    {
        private BindingList<FaultResult> _ObdFaults;
        /// <summary>
        /// Handler slot for ObdFaults, kept apart from the inherited Faults handler so that each
        /// list has its own slot in SetAndNotifyList.
        /// </summary>
        private ListChangedEventHandler ObdFaultsChanged;
        private Qualification _ObdFaultsQualification;
        /// <summary>
        /// Both arrays are returned by reference, so changing an element in place bypasses the
        /// setter. Assigning a new array is the way to go through SetAndNotify.
        /// </summary>
        private bool[] _AvailableTests;
        private bool[] _CompletedTests;
        private Qualification _ReadinessQualification;
        private String _VIN;

        public BindingList<FaultResult> ObdFaults
        {
            get { return _ObdFaults; }
            set { SetAndNotifyList(ref value, ref _ObdFaults, "ObdFaults", ref ObdFaultsChanged); }
        }

        public Qualification ObdFaultsQualification
        {
            get { return _ObdFaultsQualification; }
            set { SetAndNotify(ref value, ref _ObdFaultsQualification, "ObdFaultsQualification"); }
        }

        public bool[] AvailableTests
        {
            get { return _AvailableTests; }
            set { SetAndNotify(ref value, ref _AvailableTests, "AvailableTests"); }
        }

        public bool[] CompletedTests
        {
            get { return _CompletedTests; }
            set { SetAndNotify(ref value, ref _CompletedTests, "CompletedTests"); }
        }

        public Qualification ReadinessQualification
        {
            get { return _ReadinessQualification; }
            set { SetAndNotify(ref value, ref _ReadinessQualification, "ReadinessQualification"); }
        }

        public String VIN
        {
            get { return _VIN; }
            set { SetAndNotify(ref value, ref _VIN, "VIN"); }
        }
    }
}
