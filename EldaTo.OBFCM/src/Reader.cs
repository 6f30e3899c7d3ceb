using System;
using EldaTo.Devices;
using EldaTo.Toolbox;
using VelteRa.Common;
using VelteRa.Exams;

namespace EldaTo.OBFCM
{
    /// <summary>
    /// The OBD reader of MeasureWindow: VelteRa.Exams.ObfcmExam.Reader under this library's own
    /// types (ObdType, Status, ObfcmData).
    /// </summary>
    public class Reader : IDisposable
    {
        private readonly ObfcmExam.Reader reader = new ObfcmExam.Reader();

        /// <summary>
        /// MeasureWindow accepts only a reader with EldaTo access.
        /// </summary>
        public AccessBy Access { get; set; }

        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<ResultEventArgs> MeasureEnded;
        public event EventHandler<TextEventArgs> Message;

        public Reader()
        {
            reader.StatusChanged += (s, e) => StatusChanged?.Invoke(this, new StatusChangedEventArgs((Status)e.Status, (Status)e.OldStatus));
            reader.MeasureEnded += (s, e) => MeasureEnded?.Invoke(this, new ResultEventArgs(ToData(e.Result)));
            reader.Message += (s, e) => Message?.Invoke(this, e);
        }

        /// <summary>
        /// plugin is not needed: the reader asks every OBFCM frame (09 17, 1A, 1B, 1C) anyway.
        /// </summary>
        public void Start(bool plugin, ObdType obdType, string portName, int baudRate, bool dtcDataNeeded = false)
        {
            reader.Start(ToObfcmType(obdType), portName, baudRate, dtcDataNeeded);
        }

        public void Dispose()
        {
            reader.Dispose();
        }

        private static ObfcmType ToObfcmType(ObdType obdType)
        {
            switch (obdType)
            {
                case ObdType.Cap4220: return ObfcmType.CapelecCAP4220orOlder;
                case ObdType.Cap4250: return ObfcmType.CapelecCAP4250orNewer;
                case ObdType.EldaTo: return ObfcmType.EldaToOBD;
                case ObdType.TexaRC3: return ObfcmType.TexaRc3;
                case ObdType.IxdalinESA: return ObfcmType.IxdalinEsiTronic;
                default: return ObfcmType.None;
            }
        }

        /// <summary>
        /// Null (no device contact) stays null; an empty result means no protocol was found.
        /// </summary>
        private ObfcmData ToData(ObfcmResult result)
        {
            if (result == null) return null;
            return new ObfcmData
            {
                ProtocolFound = reader.Protocol != null,
                VIN = result.VIN,
                KmSum = result.KmSum,
                LiterSum = result.LiterSum,
                KmDischargeEngineOff = result.KmDischargeEngineOff,
                KmDischargeEngineOn = result.KmDischargeEngineOn,
                LiterDischarge = result.LiterDischarge,
                KmCharge = result.KmCharge,
                LiterCharge = result.LiterCharge,
                KWhSum = result.KWhSum
            };
        }
    }
}
