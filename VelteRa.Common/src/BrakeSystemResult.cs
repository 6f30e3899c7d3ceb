/*
 * Groups three BrakeAxleSideResult slots, Left, Center and Right, with a qualified integer Fsz, a
 * double Lsz and an overall Qualification.
 */
using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class BrakeSystemResult : DataModel
    {
        /// <summary>
        /// The three side slots are independent references that start out null, and the class
        /// assigns none of them itself.
        /// </summary>
        private BrakeAxleSideResult _Left;
        private BrakeAxleSideResult _Center;
        private BrakeAxleSideResult _Right;
        private QualifiedIntegerResult _Fsz;
        private Double _Lsz;
        /// <summary>
        /// Stored as set: nothing in this class derives it from the sides or from Fsz, so whatever
        /// fills the result must assign it to match them.
        /// </summary>
        private Qualification _Qualification;

        public BrakeAxleSideResult Left
        {
            get { return _Left; }
            set { SetAndNotify(ref value, ref _Left, "Left"); }
        }

        public BrakeAxleSideResult Center
        {
            get { return _Center; }
            set { SetAndNotify(ref value, ref _Center, "Center"); }
        }

        public BrakeAxleSideResult Right
        {
            get { return _Right; }
            set { SetAndNotify(ref value, ref _Right, "Right"); }
        }

        public QualifiedIntegerResult Fsz
        {
            get { return _Fsz; }
            set { SetAndNotify(ref value, ref _Fsz, "Fsz"); }
        }

        public Double Lsz
        {
            get { return _Lsz; }
            set { SetAndNotify(ref value, ref _Lsz, "Lsz"); }
        }

        public Qualification Qualification
        {
            get { return _Qualification; }
            set { SetAndNotify(ref value, ref _Qualification, "Qualification"); }
        }
    }
}
