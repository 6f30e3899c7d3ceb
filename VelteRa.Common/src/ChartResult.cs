/*
 * Describes one chart for display: a title, two axis labels, a decreasing flag and a bindable list
 * of CurveResult series.
 */
using System;
using System.ComponentModel;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class ChartResult : DataModel
    {
        private BindingList<CurveResult> _Curves;
        /// <summary>
        /// Handler slot passed by reference with the Curves field to SetAndNotifyList, so the
        /// helper keeps a list-changed handler for this list.
        /// </summary>
        private ListChangedEventHandler CurvesChanged;
        private String _Title;
        private String _AxisX;
        private String _AxisY;
        /// <summary>
        /// A plain flag stored as set; this class does not reorder or check any curve points
        /// against it.
        /// </summary>
        private Boolean _IsDecreasing;

        public BindingList<CurveResult> Curves
        {
            get { return _Curves; }
            set { SetAndNotifyList(ref value, ref _Curves, "Curves", ref CurvesChanged); }
        }

        public String Title
        {
            get { return _Title; }
            set { SetAndNotify(ref value, ref _Title, "Title"); }
        }

        public String AxisX
        {
            get { return _AxisX; }
            set { SetAndNotify(ref value, ref _AxisX, "AxisX"); }
        }

        public String AxisY
        {
            get { return _AxisY; }
            set { SetAndNotify(ref value, ref _AxisY, "AxisY"); }
        }

        public Boolean IsDecreasing
        {
            get { return _IsDecreasing; }
            set { SetAndNotify(ref value, ref _IsDecreasing, "IsDecreasing"); }
        }
    }
}
