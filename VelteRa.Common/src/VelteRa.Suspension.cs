/*
 * Models suspension test results on three levels. SuspensionSideResult covers one wheel side,
 * SuspensionAxleResult pairs a Left and Right side with a mark, a cached difference and
 * qualifications, and SuspensionResult holds the axle list and a measurement type string. Each
 * property stores into its private field through SetAndNotify, and the axle list through
 * SetAndNotifyList with a handler field kept beside it. The classes compute nothing themselves.
 */
using System.ComponentModel;
using EldaTo.Toolbox;

namespace VelteRa.Common;

#region Eredmény

public class SuspensionSideResult : DataModel
{
    #region Nyers Adatok

    /// <summary>
    /// SataticLoad and Damping are whole numbers, so any fractional measurement has to be rounded
    /// before it is stored here.
    /// </summary>
    private int _SataticLoad;
    private int _Damping;

    #endregion

    #region Számított Adatok

    /// <summary>
    /// DampingQualification and State are stored results, not derived from Damping in this class,
    /// so updating Damping alone leaves them unchanged.
    /// </summary>
    private Qualification _DampingQualification;
    private string _State;

    #endregion

    #region Konstruktorok

    public SuspensionSideResult()
        : base()
    {
    }

    #endregion

    #region Properties (Wrapped Getter and Setter)

    //Nyers Adatok
    public int SataticLoad
    {
        get
        {
            return _SataticLoad;
        }
        set
        {
            SetAndNotify(ref value, ref _SataticLoad);
        }
    }

    public int Damping
    {
        get
        {
            return _Damping;
        }
        set
        {
            SetAndNotify(ref value, ref _Damping);
        }
    }

    //Számított Adatok
    public Qualification DampingQualification
    {
        get
        {
            return _DampingQualification;
        }
        set
        {
            SetAndNotify(ref value, ref _DampingQualification);
        }
    }

    public string State
    {
        get
        {
            return _State;
        }
        set
        {
            SetAndNotify(ref value, ref _State);
        }
    }

    #endregion
}

public class SuspensionAxleResult : DataModel
{
    #region Nyers Adatok

    private SuspensionSideResult _Left;
    private SuspensionSideResult _Right;

    private string _Mark;

    #endregion

    #region Cache-elt adatok

    /// <summary>
    /// Difference and the two qualifications are not recalculated from Left and Right here. After a
    /// side is replaced or edited, the code that set them has to set them again.
    /// </summary>
    private int _Difference;
    private Qualification _DifferenceQualification;
    private Qualification _Qualification;

    #endregion

    #region Számított Adatok

    private ChartResult _Chart;

    #endregion

    #region Konstruktorok

    /// <summary>
    /// No field is assigned, so Left and Right start null and Difference starts at 0.
    /// </summary>
    public SuspensionAxleResult()
        : base()
    {
    }

    #endregion

    #region Properties (Wrapped Getter and Setter)

    //Nyers Adatok
    public SuspensionSideResult Left
    {
        get
        {
            return _Left;
        }
        set
        {
            SetAndNotify(ref value, ref _Left);
        }
    }

    public SuspensionSideResult Right
    {
        get
        {
            return _Right;
        }
        set
        {
            SetAndNotify(ref value, ref _Right);
        }
    }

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

    //Cache-elt adatok
    public int Difference
    {
        get
        {
            return _Difference;
        }
        set
        {
            SetAndNotify(ref value, ref _Difference);
        }
    }

    public Qualification DifferenceQualification
    {
        get
        {
            return _DifferenceQualification;
        }
        set
        {
            SetAndNotify(ref value, ref _DifferenceQualification);
        }
    }

    public Qualification Qualification
    {
        get
        {
            return _Qualification;
        }
        set
        {
            SetAndNotify(ref value, ref _Qualification);
        }
    }

    //Számított Adatok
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

public class SuspensionResult : ExamResult
{
    #region Nyers Adatok

    private BindingList<SuspensionAxleResult> _Axles;
    /// <summary>
    /// Kept next to _Axles and passed by ref to SetAndNotifyList, which lets that helper read and
    /// replace the handler for whichever list is current.
    /// </summary>
    private ListChangedEventHandler AxlesChanged;

    private string _MesurementType;

    #endregion

    #region Konstruktorok

    public SuspensionResult()
        : base()
    {
    }

    #endregion

    #region Properties (Wrapped Getter and Setter)

    //Nyers Adatok
    public BindingList<SuspensionAxleResult> Axles
    {
        get
        {
            return _Axles;
        }
        set
        {
            // The property name is given with nameof(Axles), so renaming the property keeps the
            // name passed to the helper in step.
            SetAndNotifyList(ref value, ref _Axles, nameof(Axles), ref AxlesChanged);
        }
    }

    public string MesurementType
    {
        get
        {
            return _MesurementType;
        }
        set
        {
            SetAndNotify(ref value, ref _MesurementType);
        }
    }

    #endregion
}

#endregion
