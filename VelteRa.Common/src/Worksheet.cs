/*
 * A worksheet data model with a code, an external id and a bindable list of exam results, plus the
 * mapping from a Qualification to the rating text printed for it.
 */
using System;
using System.ComponentModel;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    /// <summary>
    /// A worksheet with the results of its exams.
    /// </summary>
    public class Worksheet : DataModel
    {
        private String _Code;
        private String _ExternalId;
        private BindingList<ExamResult> _ExamResults;
        private ListChangedEventHandler ExamResultsChanged;

        public String Code
        {
            get { return _Code; }
            set { SetAndNotify(ref value, ref _Code, "Code"); }
        }

        public String ExternalId
        {
            get { return _ExternalId; }
            set { SetAndNotify(ref value, ref _ExternalId, "ExternalId"); }
        }

        public BindingList<ExamResult> ExamResults
        {
            get { return _ExamResults; }
            // The list setter also hands SetAndNotifyList the ExamResultsChanged handler field by
            // reference. The constructor assigns an empty list through this setter, so a new
            // worksheet never starts with a null ExamResults.
            set { SetAndNotifyList(ref value, ref _ExamResults, "ExamResults", ref ExamResultsChanged); }
        }

        public Worksheet()
        {
            ExamResults = new BindingList<ExamResult>();
        }

        /// <summary>
        /// The Hungarian rating text printed on the certificate.
        /// </summary>
        public static string ParseQualificationToString(Qualification qualification)
        {
            switch (qualification)
            {
                case Qualification.Passed:
                    return "Alkalmas";
                case Qualification.Failed:
                    return "Alkalmatlan";
                case Qualification.Temporary:
                    return "Ideiglenesen alkalmas";
                // Any Qualification value not listed above, including one added to the enum later,
                // gets this default text rather than an exception.
                default:
                    return "Nem vizsgálh.";
            }
        }
    }
}
