/*
 * Adds a Skipped flag to the inherited Value and Qualification; EmissionResult uses it for
 * EngineTemp and DwellAngle.
 */
using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class SkippableDoubleResult : QualifiedDoubleResult
    { 
        private Boolean _Skipped;

        public Boolean Skipped
        {
            get { return _Skipped; }
            set { SetAndNotify(ref value, ref _Skipped, "Skipped"); }
        }
    }
}
