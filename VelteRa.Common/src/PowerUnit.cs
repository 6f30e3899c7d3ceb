/*
 * Stores one vehicle's engine data as a bindable model. It covers identification strings, size and
 * output integers, emission and measuring codes, OBD flags, two Revolution objects, and
 * temperature and dwell-angle limits. Like the drive-train models it derives from DataModel, and
 * each setter passes the value and its backing field by reference to SetAndNotify. The constructor
 * sets the few members that start at something other than the CLR default.
 */
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    /// <summary>
    /// Members the constructor does not set keep their defaults. A new instance has, for example,
    /// Displacement 0, Turbo false, DwellAngleMin 0.0 and EngineCode null until a caller fills
    /// them.
    /// </summary>
    public class PowerUnit : DataModel
    {
        #region FIELDS

        private string _EngineCode;
        private string _EngineNo;
        private int _Displacement;
        private int _Strokes;
        private int _Performance;
        private string _FuelCode;
        private string _EngineTypeCode;
        private string _IgnitionTypeCode;
        private string _EmissionClassCode;
        private string _MeasureProgramCode;
        private bool _Turbo;
        /// <summary>
        /// ObdConnector is an int and NoObdComm a separate flag. The class does not keep the two
        /// consistent, so a connector number can sit alongside NoObdComm set to true.
        /// </summary>
        private int _ObdConnector;
        private bool _NoObdComm;
        private bool _ObfcmAllowed;
        private string _Modus;
        private int _Probe;
        /// <summary>
        /// HighRev and LowRev are two separate Revolution members, both created in the constructor.
        /// Nothing here enforces any ordering between their contents.
        /// </summary>
        private Revolution _HighRev;
        private Revolution _LowRev;
        private int _TmpMin;
        /// <summary>
        /// DwellAngleMin and DwellAngleMax are set independently, and no check keeps Min at or
        /// below Max. Both start at 0.0.
        /// </summary>
        private double _DwellAngleMin;
        private double _DwellAngleMax;
        #endregion

        #region PROPERTIES
        public string EngineCode
        {
            get { return _EngineCode; }
            set { SetAndNotify(ref value, ref _EngineCode); }
        }

        public string EngineNo
        {
            get { return _EngineNo; }
            set { SetAndNotify(ref value, ref _EngineNo); }
        }

        public int Displacement
        {
            get { return _Displacement; }
            set { SetAndNotify(ref value, ref _Displacement); }
        }

        public int Strokes
        {
            get { return _Strokes; }
            set { SetAndNotify(ref value, ref _Strokes); }
        }

        public int Performance
        {
            get { return _Performance; }
            set { SetAndNotify(ref value, ref _Performance); }
        }

        public string FuelCode
        {
            get { return _FuelCode; }
            set { SetAndNotify(ref value, ref _FuelCode); }
        }

        public string EngineTypeCode
        {
            get { return _EngineTypeCode; }
            set { SetAndNotify(ref value, ref _EngineTypeCode); }
        }

        public string IgnitionTypeCode
        {
            get { return _IgnitionTypeCode; }
            set { SetAndNotify(ref value, ref _IgnitionTypeCode); }
        }

        public string EmissionClassCode
        {
            get { return _EmissionClassCode; }
            set { SetAndNotify(ref value, ref _EmissionClassCode); }
        }

        public string MeasureProgramCode
        {
            get { return _MeasureProgramCode; }
            set { SetAndNotify(ref value, ref _MeasureProgramCode); }
        }

        public bool Turbo
        {
            get { return _Turbo; }
            set { SetAndNotify(ref value, ref _Turbo); }
        }

        public int ObdConnector
        {
            get { return _ObdConnector; }
            set { SetAndNotify(ref value, ref _ObdConnector); }
        }

        public bool NoObdComm
        {
            get { return _NoObdComm; }
            set { SetAndNotify(ref value, ref _NoObdComm); }
        }

        public bool ObfcmAllowed
        {
            get { return _ObfcmAllowed; }
            set { SetAndNotify(ref value, ref _ObfcmAllowed); }
        }

        public string Modus
        {
            get { return _Modus; }
            set { SetAndNotify(ref value, ref _Modus); }
        }

        public int Probe
        {
            get { return _Probe; }
            set { SetAndNotify(ref value, ref _Probe); }
        }

        public Revolution HighRev
        {
            get { return _HighRev; }
            set { SetAndNotify(ref value, ref _HighRev); }
        }

        public Revolution LowRev
        {
            get { return _LowRev; }
            set { SetAndNotify(ref value, ref _LowRev); }
        }

        public int TmpMin
        {
            get { return _TmpMin; }
            set { SetAndNotify(ref value, ref _TmpMin); }
        }

        public double DwellAngleMin
        {
            get { return _DwellAngleMin; }
            set { SetAndNotify(ref value, ref _DwellAngleMin); }
        }

        public double DwellAngleMax
        {
            get { return _DwellAngleMax; }
            set { SetAndNotify(ref value, ref _DwellAngleMax); }
        }

        #endregion

        /// <summary>
        /// Creates both Revolution objects and sets Modus to "B", Probe to 1 and ObfcmAllowed to
        /// true. All of these go through the property setters, so they pass through SetAndNotify
        /// like any later edit. HighRev and LowRev each get their own new instance, so changing one
        /// does not alter the other.
        /// </summary>
        public PowerUnit() : base()
        {
            HighRev = new();
            LowRev = new();
            Modus = "B";
            Probe = 1;
            ObfcmAllowed = true;
        }

    }
}
