/*
 * Models weighing results. WeightAxleResult holds an axle mark, a list of per-side loads keyed by
 * Side and a single StaticLoad value. WeightResult holds the axle list, a total StaticLoad and a
 * measurement type. Both list properties go through SetAndNotifyList with their own handler field,
 * and the rest go through SetAndNotify.
 */
using System.Collections.Generic;
using System.ComponentModel;
using EldaTo.Toolbox;

namespace VelteRa.Common;

#region Eredmény

public class WeightAxleResult : DataModel
{
    #region Nyers Adatok

    private string _Mark;

    /// <summary>
    /// Entries are KeyValuePair values, which are read-only, so changing a side's load means
    /// replacing the list element rather than editing it. Nothing here stops two entries from
    /// having the same Side.
    /// </summary>
    private BindingList<KeyValuePair<Side, int>> _StaticLoads;
    private ListChangedEventHandler StaticLoadsChanged;

    /// <summary>
    /// StaticLoad is stored separately and is not summed from StaticLoads here, so it must be set
    /// whenever the list changes.
    /// </summary>
    private int _StaticLoad;

    #endregion

    #region Konstruktorok

    public WeightAxleResult()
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

    public BindingList<KeyValuePair<Side, int>> StaticLoads
    {
        get
        {
            return _StaticLoads;
        }
        set
        {
            SetAndNotifyList(ref value, ref _StaticLoads, nameof(StaticLoads), ref StaticLoadsChanged);
        }
    }

    //Számított Adatok
    public int StaticLoad
    {
        get
        {
            return _StaticLoad;
        }
        set
        {
            SetAndNotify(ref value, ref _StaticLoad);
        }
    }

    #endregion
}

public class WeightResult : ExamResult
{
    #region Nyers Adatok

    private BindingList<WeightAxleResult> _Axles;
    private ListChangedEventHandler AxlesChanged;

    #endregion

    #region Számított Adatok

    /// <summary>
    /// This total is likewise not summed from Axles in this class, so it has to be set along with
    /// the axle list.
    /// </summary>
    private int _StaticLoad;
    private string _MesurementType;

    #endregion

    #region Konstruktorok

    public WeightResult()
        : base()
    {
    }

    #endregion

    #region Properties (Wrapped Getter and Setter)

    //Nyers Adatok
    public BindingList<WeightAxleResult> Axles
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

    //Számított Adatok
    public int StaticLoad
    {
        get
        {
            return _StaticLoad;
        }
        set
        {
            SetAndNotify(ref value, ref _StaticLoad);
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
