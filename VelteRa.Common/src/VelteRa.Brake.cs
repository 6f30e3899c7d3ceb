/*
 * Defines brake test result models. BrakeAxleResult holds one axle's service and parking brake
 * results, its cached pressure values, an E result and a chart. BrakeResult collects the axles
 * together with the brake program, the two brake qualifications and a photo. Each property keeps
 * its value in a private field and writes it through SetAndNotify, except the axle list, which
 * goes through SetAndNotifyList. No value is computed in these classes, so whoever fills them must
 * also set the cached and qualification fields.
 */
using System.ComponentModel;
using EldaTo.Toolbox;

namespace VelteRa.Common;

#region Eredmény

public class BrakeAxleResult : DataModel
{
    #region Nyers Adatok

    private BrakeSystemResult _ServiceBrake;

    private BrakeSystemResult _ParkingBrake;

    #endregion

    #region Cache-elt adatok

    /// <summary>
    /// These cached values are plain stored numbers: nothing here derives them from ServiceBrake or
    /// ParkingBrake. Changing a nested result leaves them as they were until they are set again.
    /// </summary>
    private string _Mark;
    private double _Pmax;
    private double _PmaxSupply;
    private double _PN;
    private double _P0;
    private double _P100;
    private double _PC;

    private QualifiedIntegerResult _E;

    #endregion

    #region Számított Adatok

    private ChartResult _Chart;

    #endregion

    #region Konstruktorok

    /// <summary>
    /// The constructor assigns no field, so references such as ServiceBrake and Chart start null
    /// and the doubles start at 0.
    /// </summary>
    public BrakeAxleResult()
        : base()
    {
    }

    #endregion

    #region Properties (Wrapped Getter and Setter)

    //Nyers Adatok
    public BrakeSystemResult ServiceBrake
    {
        get
        {
            return _ServiceBrake;
        }
        set
        {
            SetAndNotify(ref value, ref _ServiceBrake);
        }
    }

    public BrakeSystemResult ParkingBrake
    {
        get
        {
            return _ParkingBrake;
        }
        set
        {
            SetAndNotify(ref value, ref _ParkingBrake);
        }
    }

    //Cache-elt adatok
    public string Mark
    {
        get
        {
            return _Mark;
        }
        set
        {
            SetAndNotify(ref value, ref _Mark);
        }
    }

    public double Pmax
    {
        get
        {
            return _Pmax;
        }
        set
        {
            SetAndNotify(ref value, ref _Pmax);
        }
    }

    public double PmaxSupply
    {
        get
        {
            return _PmaxSupply;
        }
        set
        {
            SetAndNotify(ref value, ref _PmaxSupply);
        }
    }

    public double PN
    {
        get
        {
            return _PN;
        }
        set
        {
            SetAndNotify(ref value, ref _PN);
        }
    }

    public double P0
    {
        get
        {
            return _P0;
        }
        set
        {
            SetAndNotify(ref value, ref _P0);
        }
    }

    public double P100
    {
        get
        {
            return _P100;
        }
        set
        {
            SetAndNotify(ref value, ref _P100);
        }
    }

    public double PC
    {
        get
        {
            return _PC;
        }
        set
        {
            SetAndNotify(ref value, ref _PC);
        }
    }

    //Számított Adatok
    public QualifiedIntegerResult E
    {
        get
        {
            return _E;
        }
        set
        {
            SetAndNotify(ref value, ref _E);
        }
    }

    //Grafikon Adatok
    public ChartResult Chart
    {
        get
        {
            return _Chart;
        }
        set
        {
            SetAndNotify(ref value, ref _Chart);
        }
    }

    #endregion
}

public class BrakeResult : ExamResult
{
    #region Nyers Adatok

    private BrakeProgram _Program;

    private BindingList<BrakeAxleResult> _Axles;
    /// <summary>
    /// Holds the handler for the current Axles list. It is passed by ref to SetAndNotifyList with
    /// the list field and the property name, so that helper can read and replace it when a new list
    /// is assigned.
    /// </summary>
    private ListChangedEventHandler AxlesChanged;

    #endregion

    #region Számított Adatok

    /// <summary>
    /// Both qualifications are stored, not computed from Axles, so they must be updated whenever
    /// the axle results change.
    /// </summary>
    private Qualification _ServiceBrakeQualification;

    private Qualification _ParkingBrakeQualification;

    #endregion

    #region Képek

    private PhotoResult _Photo;

    #endregion

    #region Konstruktorok

    /// <summary>
    /// Axles starts null here, so code that enumerates it or adds to it must first assign a list
    /// through the property.
    /// </summary>
    public BrakeResult()
        : base()
    {
    }

    #endregion

    #region Properties (Wrapped Getter and Setter)

    //Nyers Adatok
    public BrakeProgram Program
    {
        get
        {
            return _Program;
        }
        set
        {
            SetAndNotify(ref value, ref _Program);
        }
    }

    public BindingList<BrakeAxleResult> Axles
    {
        get
        {
            return _Axles;
        }
        set
        {
            // A new list goes through SetAndNotifyList rather than SetAndNotify, together with
            // nameof(Axles) and the handler field.
            SetAndNotifyList(ref value, ref _Axles, nameof(Axles), ref AxlesChanged);
        }
    }

    //Számított Adatok
    public Qualification ServiceBrakeQualification
    {
        get
        {
            return _ServiceBrakeQualification;
        }
        set
        {
            SetAndNotify(ref value, ref _ServiceBrakeQualification);
        }
    }

    public Qualification ParkingBrakeQualification
    {
        get
        {
            return _ParkingBrakeQualification;
        }
        set
        {
            SetAndNotify(ref value, ref _ParkingBrakeQualification);
        }
    }

    //Képek
    public PhotoResult Photo
    {
        get
        {
            return _Photo;
        }
        set
        {
            SetAndNotify(ref value, ref _Photo);
        }
    }

    #endregion
}

#endregion
