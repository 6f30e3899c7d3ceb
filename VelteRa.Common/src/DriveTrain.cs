/*
 * Holds a vehicle's brake and drive data in two bindable models. Each Axle records one axle's
 * brake, steering, drive and group settings. DriveTrain holds the vehicle-wide brake codes, the
 * minimum braking rates and decelerations, and an ordered BindingList of Axle objects. Both derive
 * from DataModel, and every property setter passes the new value and its backing field by
 * reference to a base-class helper instead of assigning the field itself. Only the axle list uses
 * a list-aware helper, which also receives the property name and an event-handler field.
 */
using EldaTo.Toolbox;
using System.ComponentModel;

namespace VelteRa.Common
{
    /// <summary>
    /// One axle of the drive train; instances are kept in DriveTrain.Axles. Apart from
    /// ServiceBrake, every member starts at its CLR default: false for the flags, 0 or 0.0 for the
    /// numbers and null for Mark.
    /// </summary>
    public class Axle : DataModel
    {
        #region FIELDS
        /// <summary>
        /// These fields are written only through their property setters. Writing one directly would
        /// skip the SetAndNotify call that every setter makes.
        /// </summary>
        private bool _ServiceBrake;
        private bool _ParkingBrake;
        private string _Mark;
        private bool _Steered;
        private bool _Driven;
        private bool _DrumBrake;
        private int _AxleGroup;
        private double _Ffa;
        /// <summary>
        /// P1/F1, P2/F2 and P3/F3 form three pairs, each a double plus an int. Every member is
        /// stored on its own, and none is validated or derived from another here.
        /// </summary>
        private double _P1;
        private int _F1;
        private double _P2;
        private int _F2;
        private double _P3;
        private int _F3;
        private AxleTemp _Temp;
        #endregion

        #region PROPERTIES
        public bool ServiceBrake
        {
            get { return _ServiceBrake; }
            set { SetAndNotify(ref value, ref _ServiceBrake); }
        }

        public bool ParkingBrake
        {
            get { return _ParkingBrake; }
            set { SetAndNotify(ref value, ref _ParkingBrake); }
        }

        public string Mark
        {
            get { return _Mark; }
            set { SetAndNotify(ref value, ref _Mark); }
        }

        public bool Steered
        {
            get { return _Steered; }
            set { SetAndNotify(ref value, ref _Steered); }
        }

        public bool Driven
        {
            get { return _Driven; }
            set { SetAndNotify(ref value, ref _Driven); }
        }

        public bool DrumBrake
        {
            get { return _DrumBrake; }
            set { SetAndNotify(ref value, ref _DrumBrake); }
        }

        public int AxleGroup
        {
            get { return _AxleGroup; }
            set { SetAndNotify(ref value, ref _AxleGroup); }
        }

        public double Ffa
        {
            get { return _Ffa; }
            set { SetAndNotify(ref value, ref _Ffa); }
        }

        public double P1
        {
            get { return _P1; }
            set { SetAndNotify(ref value, ref _P1); }
        }

        public int F1
        {
            get { return _F1; }
            set { SetAndNotify(ref value, ref _F1); }
        }

        public double P2
        {
            get { return _P2; }
            set { SetAndNotify(ref value, ref _P2); }
        }

        public int F2
        {
            get { return _F2; }
            set { SetAndNotify(ref value, ref _F2); }
        }

        public double P3
        {
            get { return _P3; }
            set { SetAndNotify(ref value, ref _P3); }
        }

        public int F3
        {
            get { return _F3; }
            set { SetAndNotify(ref value, ref _F3); }
        }

        public AxleTemp Temp
        {
            get { return _Temp; }
            set { SetAndNotify(ref value, ref _Temp); }
        }

        #endregion

        /// <summary>
        /// ServiceBrake is set through its property rather than the field, so even this initial
        /// true passes through SetAndNotify. Every other member keeps its default, for example
        /// ParkingBrake false and F1 0.
        /// </summary>
        public Axle()
        {
            ServiceBrake = true;
        }

    }
    /// <summary>
    /// Vehicle-level brake and drive data plus its axles. The class sets no limit on the axle
    /// count, so an empty Axles list is a valid state right after construction.
    /// </summary>
    public class DriveTrain : DataModel
    {
        #region FIELDS
        private string _ServiceBrakeCode;
        private string _ParkingBrakeCode;
        private string _BrakeBoosterCode;
        private bool _EmergencyBrake;
        private bool _Abs;
        private bool _Awd;
        private bool _Torsen;
        private double _DesignPressure;
        private string _CurveNumber;
        private bool _NoParkingNipple;
        /// <summary>
        /// Minimum braking rates and decelerations are stored separately for service and parking
        /// braking. All four start at 0.0 and are not checked against each other or against the
        /// axle list.
        /// </summary>
        private double _BrakingRateMinService;
        private double _BrakingRateMinParking;
        private double _DecelerationMinService;
        private double _DecelerationMinParking;
        private double _KtDrum;
        private double _KtDisc;
        /// <summary>
        /// BindingList raises ListChanged when items are added, removed or replaced, so edits
        /// inside the list can be observed without going through the Axles setter.
        /// </summary>
        private BindingList<Axle> _Axles;

        #endregion

        #region EVENTS

        /// <summary>
        /// This private handler field is passed by reference to SetAndNotifyList together with the
        /// name "Axles". No other code in this class assigns it.
        /// </summary>
        private ListChangedEventHandler AxlesChanged;

        #endregion

        #region PROPERTIES

        public string ServiceBrakeCode
        {
            get { return _ServiceBrakeCode; }
            set { SetAndNotify(ref value, ref _ServiceBrakeCode); }
        }

        public string ParkingBrakeCode
        {
            get { return _ParkingBrakeCode; }
            set { SetAndNotify(ref value, ref _ParkingBrakeCode); }
        }

        public string BrakeBoosterCode
        {
            get { return _BrakeBoosterCode; }
            set { SetAndNotify(ref value, ref _BrakeBoosterCode); }
        }

        public bool EmergencyBrake
        {
            get { return _EmergencyBrake; }
            set { SetAndNotify(ref value, ref _EmergencyBrake); }
        }

        public bool Abs
        {
            get { return _Abs; }
            set { SetAndNotify(ref value, ref _Abs); }
        }

        public bool Awd
        {
            get { return _Awd; }
            set { SetAndNotify(ref value, ref _Awd); }
        }

        public bool Torsen
        {
            get { return _Torsen; }
            set { SetAndNotify(ref value, ref _Torsen); }
        }

        public double DesignPressure
        {
            get { return _DesignPressure; }
            set { SetAndNotify(ref value, ref _DesignPressure); }
        }

        public string CurveNumber
        {
            get { return _CurveNumber; }
            set { SetAndNotify(ref value, ref _CurveNumber); }
        }

        public bool NoParkingNipple
        {
            get { return _NoParkingNipple; }
            set { SetAndNotify(ref value, ref _NoParkingNipple); }
        }

        public double BrakingRateMinService
        {
            get { return _BrakingRateMinService; }
            set { SetAndNotify(ref value, ref _BrakingRateMinService); }
        }

        public double BrakingRateMinParking
        {
            get { return _BrakingRateMinParking; }
            set { SetAndNotify(ref value, ref _BrakingRateMinParking); }
        }

        public double DecelerationMinService
        {
            get { return _DecelerationMinService; }
            set { SetAndNotify(ref value, ref _DecelerationMinService); }
        }

        public double DecelerationMinParking
        {
            get { return _DecelerationMinParking; }
            set { SetAndNotify(ref value, ref _DecelerationMinParking); }
        }

        public double KtDrum
        {
            get { return _KtDrum; }
            set { SetAndNotify(ref value, ref _KtDrum); }
        }

        public double KtDisc
        {
            get { return _KtDisc; }
            set { SetAndNotify(ref value, ref _KtDisc); }
        }

        public BindingList<Axle> Axles
        {
            get { return _Axles; }
            // Replacing the whole list goes through SetAndNotifyList, not SetAndNotify, and also
            // passes the property name and the handler field. Adding or removing axles inside the
            // list does not run this setter; those changes surface only through the BindingList's
            // ListChanged event.
            set { SetAndNotifyList(ref value, ref _Axles, "Axles", ref AxlesChanged); }
        }

        #endregion

        /// <summary>
        /// An empty list is assigned through the Axles setter, so the list-aware helper handles the
        /// first list too and Axles is non-null after construction. Code can call Axles.Add without
        /// a null check unless a caller later sets Axles to null.
        /// </summary>
        public DriveTrain() : base()
        {
            Axles = new();
        }


    }
}
