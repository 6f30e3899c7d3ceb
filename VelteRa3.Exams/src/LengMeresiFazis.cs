using EldaTo.Hardware.Drivers;
using System;
using System.Collections.Generic;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Suspension phase base: one axle's shock absorbers on the suspension tester; keeps the
    /// latest sample and the samples since the phase started.
    /// </summary>
    public abstract class LengMeresiFazis : MeresiFazis
    {
        protected ISuspensionTesterDriver drv;
        protected RFDriver rfDrv;
        protected Lengescsillapito lengescsillapito;
        protected SuspensionData data;
        protected List<SuspensionData> dataList = new List<SuspensionData>();

        public LengMeresiFazis(ISuspensionTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Lengescsillapito lengescsillapito)
        {
            this.drv = drv;
            this.rfDrv = rfDrv;
            this.jarmu = jarmu;
            this.lengescsillapito = lengescsillapito;
        }

        /// <summary>
        /// Mark of the axle under test ('A', 'B', ...).
        /// </summary>
        public char Axle => lengescsillapito.owner.jelzes;

        public override void Vezerles(Object data)
        {
            if (data is SuspensionData)
            {
                this.data = (SuspensionData)data;
                dataList.Add(this.data);
            }
        }
    }
}
