/*
 * Records a visual inspection as fifteen separate VisualResult marks, one per checked item, plus
 * an overall Qualification. It also offers a helper that turns a single mark into a display label.
 * The overall Qualification is a stored value, not derived from the fifteen marks, so whatever
 * fills the marks must set it as well. Each item goes through SetAndNotify under its own property
 * name.
 */
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class EmissionVisualResult : DataModel
    {
        /// <summary>
        /// Each item holds a VisualResult enum value, not a reference, so an item that was never
        /// set holds the enum's default value rather than null. Reading an unset item therefore
        /// returns that default, and parseVisualResult maps it like any other value.
        /// </summary>
        private VisualResult _Exhaust;
        private VisualResult _Catalyst;
        private VisualResult _Egr;
        private VisualResult _AirFilter;
        private VisualResult _SecondaryAir;
        private VisualResult _OtherSensors;
        private VisualResult _Oil;
        private VisualResult _Coolant;
        private VisualResult _AirConditioner;
        private VisualResult _TankReducer;
        private VisualResult _BlowByGas;
        private VisualResult _LambdaSensors;
        private VisualResult _MilStatus;
        private VisualResult _ControlBox;
        private VisualResult _Other;
        /// <summary>
        /// Kept apart from the fifteen items: changing an item leaves this value as it was.
        /// </summary>
        private Qualification _Qualification;

        public VisualResult Exhaust
        {
            get { return _Exhaust; }
            set { SetAndNotify(ref value, ref _Exhaust, "Exhaust"); }
        }

        public VisualResult Catalyst
        {
            get { return _Catalyst; }
            set { SetAndNotify(ref value, ref _Catalyst, "Catalyst"); }
        }

        public VisualResult Egr
        {
            get { return _Egr; }
            set { SetAndNotify(ref value, ref _Egr, "Egr"); }
        }

        public VisualResult AirFilter
        {
            get { return _AirFilter; }
            set { SetAndNotify(ref value, ref _AirFilter, "AirFilter"); }
        }

        public VisualResult SecondaryAir
        {
            get { return _SecondaryAir; }
            set { SetAndNotify(ref value, ref _SecondaryAir, "SecondaryAir"); }
        }

        public VisualResult OtherSensors
        {
            get { return _OtherSensors; }
            set { SetAndNotify(ref value, ref _OtherSensors, "OtherSensors"); }
        }

        public VisualResult Oil
        {
            get { return _Oil; }
            set { SetAndNotify(ref value, ref _Oil, "Oil"); }
        }

        public VisualResult Coolant
        {
            get { return _Coolant; }
            set { SetAndNotify(ref value, ref _Coolant, "Coolant"); }
        }

        public VisualResult AirConditioner
        {
            get { return _AirConditioner; }
            set { SetAndNotify(ref value, ref _AirConditioner, "AirConditioner"); }
        }

        public VisualResult TankReducer
        {
            get { return _TankReducer; }
            set { SetAndNotify(ref value, ref _TankReducer, "TankReducer"); }
        }

        public VisualResult BlowByGas
        {
            get { return _BlowByGas; }
            set { SetAndNotify(ref value, ref _BlowByGas, "BlowByGas"); }
        }

        public VisualResult LambdaSensors
        {
            get { return _LambdaSensors; }
            set { SetAndNotify(ref value, ref _LambdaSensors, "LambdaSensors"); }
        }

        public VisualResult MilStatus
        {
            get { return _MilStatus; }
            set { SetAndNotify(ref value, ref _MilStatus, "MilStatus"); }
        }

        public VisualResult ControlBox
        {
            get { return _ControlBox; }
            set { SetAndNotify(ref value, ref _ControlBox, "ControlBox"); }
        }

        public VisualResult Other
        {
            get { return _Other; }
            set { SetAndNotify(ref value, ref _Other, "Other"); }
        }

        public Qualification Qualification
        {
            get { return _Qualification; }
            set { SetAndNotify(ref value, ref _Qualification, "Qualification"); }
        }

        /// <summary>
        /// Maps one mark to a fixed text label without reading any state of this object, so it
        /// works for any VisualResult passed in, including values not stored here.
        /// </summary>
        public string parseVisualResult(VisualResult result)
        {
            switch (result)
            {
                case VisualResult.Passed:
                    return "Alkalmas";
                case VisualResult.Failed:
                    return "Alkalmatlan";
                // Passed and Failed each get their own label. Any other member and any undefined
                // numeric value cast to VisualResult fall through to this default label.
                default:
                    return "Nem vizsgálh.";
            }
        }
    }
}
