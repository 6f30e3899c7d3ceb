/*
 * Holds one reading result and the event argument types that carry it. A new ObfcmData has
 * ProtocolFound false and every measured field null, so null marks a value that was never filled
 * rather than a zero reading. StatusChangedEventArgs pairs the new Status with the one it
 * replaced, and ResultEventArgs wraps an ObfcmData instance.
 */
using System;

namespace EldaTo.OBFCM
{
    public class ObfcmData
    {
        public DateTime Time { get; set; }
        public bool ProtocolFound { get; set; }
        public string VIN { get; set; }

        public double? KmSum { get; set; }
        public double? LiterSum { get; set; }
        public double? KmDischargeEngineOff { get; set; }
        public double? KmDischargeEngineOn { get; set; }
        public double? LiterDischarge { get; set; }
        public double? KmCharge { get; set; }
        public double? LiterCharge { get; set; }
        public double? KWhSum { get; set; }
        public bool? MilEnabled { get; set; }
        public int? EmissionDtcCount { get; set; }
        public string[] DtcList { get; set; }
        public bool[] TestAvailable { get; set; }
        public bool[] TestComplete { get; set; }

        public ObfcmData()
        {
            // Local time, not UTC, taken at construction; the public setter can overwrite it
            // later.
            Time = DateTime.Now;
            ProtocolFound = false;
            VIN = null;
            KmSum = null;
            LiterSum = null;
            KmDischargeEngineOff = null;
            KmDischargeEngineOn = null;
            LiterDischarge = null;
            KmCharge = null;
            LiterCharge = null;
            KWhSum = null;
            MilEnabled = null;
            EmissionDtcCount = null;
            DtcList = null;
            TestAvailable = null;
            TestComplete = null;
        }
    }

    public class StatusChangedEventArgs : EventArgs
    {
        public Status Status { get; set; }
        public Status OldStatus { get; set; }

        /// <summary>
        /// The new status comes first and the previous one second, so swapping the arguments
        /// reverses the reported transition.
        /// </summary>
        public StatusChangedEventArgs(Status status, Status oldStatus)
        {
            Status = status;
            OldStatus = oldStatus;
        }
    }

    public class ResultEventArgs : EventArgs
    {
        public ObfcmData Result { get; set; }

        public ResultEventArgs(ObfcmData result)
        {
            // Keeps a reference to the caller's object rather than a copy, so later changes to
            // that object show through these args.
            Result = result;
        }
    }
}
