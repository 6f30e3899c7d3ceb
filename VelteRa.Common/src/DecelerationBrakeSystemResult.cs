/*
 * Holds the result of one brake system in a deceleration test: average and maximum deceleration,
 * distance, speed and braking rate as doubles, a ChartResult graph, and an overall Qualification.
 */
using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class DecelerationBrakeSystemResult : DataModel
    {
        private Double _AverageDeceleration;
        private Double _MaximumDeceleration;
        private Double _Distance;
        private Double _Speed;
        private Double _BrakingRate;
        /// <summary>
        /// This is a reference to a separate chart model. It is null until assigned, and its curves
        /// can change without this object's setter running.
        /// </summary>
        private ChartResult _Graph;
        /// <summary>
        /// Stored, not computed: nothing here compares the numeric values with limits, so the
        /// qualification has to be set alongside them.
        /// </summary>
        private Qualification _Qualification;

        public Double AverageDeceleration
        {
            get { return _AverageDeceleration; }
            set { SetAndNotify(ref value, ref _AverageDeceleration, "AverageDeceleration"); }
        }

        public Double MaximumDeceleration
        {
            get { return _MaximumDeceleration; }
            set { SetAndNotify(ref value, ref _MaximumDeceleration, "MaximumDeceleration"); }
        }

        public Double Distance
        {
            get { return _Distance; }
            set { SetAndNotify(ref value, ref _Distance, "Distance"); }
        }

        public Double Speed
        {
            get { return _Speed; }
            set { SetAndNotify(ref value, ref _Speed, "Speed"); }
        }

        public Double BrakingRate
        {
            get { return _BrakingRate; }
            set { SetAndNotify(ref value, ref _BrakingRate, "BrakingRate"); }
        }

        public ChartResult Graph
        {
            get { return _Graph; }
            set { SetAndNotify(ref value, ref _Graph, "Graph"); }
        }

        public Qualification Qualification
        {
            get { return _Qualification; }
            set { SetAndNotify(ref value, ref _Qualification, "Qualification"); }
        }
    }
}
