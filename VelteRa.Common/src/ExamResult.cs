/*
 * Base for the exam results here, carrying the data shared by every exam: a code, sync and report
 * flags, the vehicle, examiner name and code, a comment, a bindable faults list, a qualification
 * and a time. It also holds a 32-bit checksum over the object. The constructor computes that
 * checksum at once, and DecelerationResult, EmissionResult, EmissionObdResult and ObfcmResult
 * inherit both the fields and the checksum step.
 */
using System;
using System.ComponentModel;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class ExamResult : DataModel
    {
        private UInt32 _Checksum;
        private String _Code;
        private Boolean _Synced;
        private Boolean _Reported;
        private Vehicle _Vehicle;
        private String _ExaminerName;
        private String _ExaminerCode;
        private String _Comment;
        private BindingList<FaultResult> _Faults;
        private ListChangedEventHandler FaultsChanged;
        private Qualification _Qualification;
        private DateTime _Time;

        public ExamResult()
        { 
            // Runs before any property is assigned, so this first checksum covers an object with
            // every field at its default.
            UpdateChecksum();
        }

        public UInt32 Checksum
        {
            get { return _Checksum; }
            set { SetAndNotify(ref value, ref _Checksum, "Checksum"); }
        }

        public String Code
        {
            get { return _Code; }
            set { SetAndNotify(ref value, ref _Code, "Code"); }
        }

        public Boolean Synced
        {
            get { return _Synced; }
            set { SetAndNotify(ref value, ref _Synced, "Synced"); }
        }

        public Boolean Reported
        {
            get { return _Reported; }
            set { SetAndNotify(ref value, ref _Reported, "Reported"); }
        }

        public Vehicle Vehicle
        {
            get { return _Vehicle; }
            set { SetAndNotify(ref value, ref _Vehicle, "Vehicle"); }
        }

        public String ExaminerName
        {
            get { return _ExaminerName; }
            set { SetAndNotify(ref value, ref _ExaminerName, "ExaminerName"); }
        }

        public String ExaminerCode
        {
            get { return _ExaminerCode; }
            set { SetAndNotify(ref value, ref _ExaminerCode, "ExaminerCode"); }
        }

        public String Comment
        {
            get { return _Comment; }
            set { SetAndNotify(ref value, ref _Comment, "Comment"); }
        }

        public BindingList<FaultResult> Faults
        {
            get { return _Faults; }
            set { SetAndNotifyList(ref value, ref _Faults, "Faults", ref FaultsChanged); }
        }

        public Qualification Qualification
        {
            get { return _Qualification; }
            set { SetAndNotify(ref value, ref _Qualification, "Qualification"); }
        }

        public DateTime Time
        {
            get { return _Time; }
            set { SetAndNotify(ref value, ref _Time, "Time"); }
        }

        /// <summary>
        /// Recomputes the checksum. Call it again after changing properties whenever the stored
        /// value should match them.
        /// </summary>
        public void UpdateChecksum()
        {
            // Zeroed before the computation, so that if the checksum routine reads this property,
            // an old checksum never feeds into the new one and the same data always yields the
            // same value.
            this.Checksum = 0;
            Saved();
            Checksum = EldaTo.Toolbox.ExtensionMethods.Checksum(this);
        }
    }
}
