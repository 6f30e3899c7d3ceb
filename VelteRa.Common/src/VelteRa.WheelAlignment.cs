/*
 * Models wheel alignment results. WheelAlignmentAxleResult stores an axle mark, the measured value
 * as a double and a qualification, and WheelAlignmentResult stores the axle list and a measurement
 * type string. Scalar values go through SetAndNotify, and the list goes through SetAndNotifyList
 * with the AxlesChanged handler field passed by ref.
 */
using System.ComponentModel;
using EldaTo.Toolbox;

namespace VelteRa.Common;

#region Eredmény

public class WheelAlignmentAxleResult : DataModel
{
    #region Nyers Adatok

    private string _Mark;
    private double _Mesured;

    #endregion

    #region Cache-elt adatok

    /// <summary>
    /// The qualification is stored rather than derived from Mesured here, so setting a new measured
    /// value leaves it unchanged until it is set as well.
    /// </summary>
    private Qualification _Qualification;

    #endregion

    #region Konstruktorok

    public WheelAlignmentAxleResult()
        : base()
    {
    }

    #endregion

    #region Properties (Wrapped Getter and Setter)

    //Nyers Adatok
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

    public double Mesured
    {
        get
        {
            return _Mesured;
        }
        set
        {
            SetAndNotify(ref value, ref _Mesured);
        }
    }

    //Cache-elt adatok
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

    #endregion
}

public class WheelAlignmentResult : ExamResult
{
    #region Nyers Adatok

    private BindingList<WheelAlignmentAxleResult> _Axles;
    private ListChangedEventHandler AxlesChanged;

    private string _MesurementType;

    #endregion

    #region Konstruktorok

    /// <summary>
    /// Axles starts null, so a list must be assigned through the property before axles are added.
    /// </summary>
    public WheelAlignmentResult()
        : base()
    {
    }

    #endregion

    #region Properties (Wrapped Getter and Setter)

    //Nyers Adatok
    public BindingList<WheelAlignmentAxleResult> Axles
    {
        get
        {
            return _Axles;
        }
        set
        {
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
