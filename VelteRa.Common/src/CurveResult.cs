/*
 * Describes one chart series: a name, its points as WPF System.Windows.Point values with double X
 * and Y, and drawing settings for discrete, dashed and line weight.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class CurveResult : DataModel
    {    
        private String _Name;
        private List<System.Windows.Point> _Points;
        private Boolean _IsDiscrete;
        private Boolean _IsDashed;
        private Int32 _Weight;

        public String Name
        {
            get { return _Name; }
            set { SetAndNotify(ref value, ref _Name, "Name"); }
        }

        /// <summary>
        /// This is a plain List rather than a BindingList, so adding or removing points in place
        /// raises no list change. Only assigning a new list goes through SetAndNotify.
        /// </summary>
        public List<System.Windows.Point> Points
        {
            get { return _Points; }
            set { SetAndNotify(ref value, ref _Points, "Points"); }
        }
        public Boolean IsDiscrete
        {
            get { return _IsDiscrete; }
            set { SetAndNotify(ref value, ref _IsDiscrete, "IsDiscrete"); }
        }

        public Boolean IsDashed
        {
            get { return _IsDashed; }
            set { SetAndNotify(ref value, ref _IsDashed, "IsDashed"); }
        }

        public Int32 Weight
        {
            get { return _Weight; }
            set { SetAndNotify(ref value, ref _Weight, "Weight"); }
        }
    }
}
