/*
 * Holds one photo entry as a Picture string, a Text and a Time; EmissionResult keeps one in its
 * Photo property, which is null until assigned.
 */
using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class PhotoResult : DataModel
    {
        private String _Picture;
        private String _Text;
        private DateTime _Time;

        public String Picture
        {
            get { return _Picture; }
            set { SetAndNotify(ref value, ref _Picture, "Picture"); }
        }

        public String Text
        {
            get { return _Text; }
            set { SetAndNotify(ref value, ref _Text, "Text"); }
        }

        public DateTime Time
        {
            get { return _Time; }
            set { SetAndNotify(ref value, ref _Time, "Time"); }
        }
    }
}
