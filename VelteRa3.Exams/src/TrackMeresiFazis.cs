/*
 * Base of the side-slip measuring phases: Vezerles keeps each TrackData sample as the latest one
 * and adds it to a list that Inditas empties at each start.
 */
using EldaTo.Hardware.Drivers;
using System;
using System.Collections.Generic;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Side-slip phase base: keeps the latest sample and every sample since the phase started.
    /// </summary>
    public abstract class TrackMeresiFazis : MeresiFazis
    {
        protected ITrackTesterDriver drv;
        protected RFDriver rfDrv;
        protected Tengely tengely;
        protected TrackData data;
        protected List<TrackData> dataList = new List<TrackData>();

        public TrackMeresiFazis(ITrackTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Tengely tengely)
        {
            this.drv = drv;
            this.rfDrv = rfDrv;
            this.jarmu = jarmu;
            this.tengely = tengely;
        }

        public override void Inditas()
        {
            // The list is cleared before base.Inditas, so it holds only this run's samples.
            dataList.Clear();
            base.Inditas();
        }

        public override void Vezerles(Object data)
        {
            // Objects of any other type are ignored and leave the latest sample unchanged.
            if (data is TrackData)
            {
                this.data = (TrackData)data;
                dataList.Add(this.data);
            }
        }
    }
}
