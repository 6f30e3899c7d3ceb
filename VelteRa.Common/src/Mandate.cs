/*
 * Holds a record of a code, two further text values, an invoice number and Created and Expired
 * timestamps, each set through SetAndNotify. It does not derive from ExamResult, so it has no
 * checksum of its own.
 */
using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class Mandate : DataModel
    {
        private String _Code;
        private String _FingerPrint;
        private String _DnaSequence;
        private DateTime _Created;
        /// <summary>
        /// Stored as given: nothing here checks that it falls after Created or compares either time
        /// with the current clock.
        /// </summary>
        private DateTime _Expired;
        private String _InvoiceNo;

        public String Code
        {
            get { return _Code; }
            set { SetAndNotify(ref value, ref _Code, "Code"); }
        }

        public String FingerPrint
        {
            get { return _FingerPrint; }
            set { SetAndNotify(ref value, ref _FingerPrint, "FingerPrint"); }
        }

        public String DnaSequence
        {
            get { return _DnaSequence; }
            set { SetAndNotify(ref value, ref _DnaSequence, "DnaSequence"); }
        }

        public DateTime Created
        {
            get { return _Created; }
            set { SetAndNotify(ref value, ref _Created, "Created"); }
        }

        public DateTime Expired
        {
            get { return _Expired; }
            set { SetAndNotify(ref value, ref _Expired, "Expired"); }
        }

        public String InvoiceNo
        {
            get { return _InvoiceNo; }
            set { SetAndNotify(ref value, ref _InvoiceNo, "InvoiceNo"); }
        }
    }
}
