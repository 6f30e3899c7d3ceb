/*
 * Emission exam result built on ExamResult that gathers the parts of the test into separate
 * models. These are a visual inspection, engine temperature and dwell angle readings that can be
 * marked skipped, a low and a high revolution measurement, the OBD result, a fuel code, the
 * emission program and a photo. Each part is a reference stored through SetAndNotify that stays
 * null until assigned.
 */
using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class EmissionResult : ExamResult
    {
        private EmissionVisualResult _VisualInspection;
        private SkippableDoubleResult _EngineTemp;
        private SkippableDoubleResult _DwellAngle;
        private EmissionRevolutionResult _LowRev;
        private EmissionRevolutionResult _HighRev;
        /// <summary>
        /// EmissionObdResult derives from ExamResult, so this nested object computes its own
        /// checksum in its constructor and holds its own exam fields, separate from the ones on
        /// this outer result.
        /// </summary>
        private EmissionObdResult _OBD;
        private String _FuelCode;
        private EmissionProgram _Program;
        private PhotoResult _Photo;

        public EmissionVisualResult VisualInspection
        {
            get { return _VisualInspection; }
            set { SetAndNotify(ref value, ref _VisualInspection, "VisualInspection"); }
        }

        public SkippableDoubleResult EngineTemp
        {
            get { return _EngineTemp; }
            set { SetAndNotify(ref value, ref _EngineTemp, "EngineTemp"); }
        }

        public SkippableDoubleResult DwellAngle
        {
            get { return _DwellAngle; }
            set { SetAndNotify(ref value, ref _DwellAngle, "DwellAngle"); }
        }

        public EmissionRevolutionResult LowRev
        {
            get { return _LowRev; }
            set { SetAndNotify(ref value, ref _LowRev, "LowRev"); }
        }

        public EmissionRevolutionResult HighRev
        {
            get { return _HighRev; }
            set { SetAndNotify(ref value, ref _HighRev, "HighRev"); }
        }

        public EmissionObdResult OBD
        {
            get { return _OBD; }
            set { SetAndNotify(ref value, ref _OBD, "OBD"); }
        }

        public String FuelCode
        {
            get { return _FuelCode; }
            set { SetAndNotify(ref value, ref _FuelCode, "FuelCode"); }
        }

        public EmissionProgram Program
        {
            get { return _Program; }
            set { SetAndNotify(ref value, ref _Program, "Program"); }
        }

        public PhotoResult Photo
        {
            get { return _Photo; }
            set { SetAndNotify(ref value, ref _Photo, "Photo"); }
        }
    }
}
