/*
 * Base for brake-measurement phases. It holds the tester and RF drivers, the brake and its axle,
 * and stores each BrakeData sample with its time rebased to the phase start. Vezerles receives
 * each sample, clamps negative forces and stores it. Unless the phase is exactly FekpadInditas or
 * a tacho test, it then tracks wheel slip, reports progress through Csuszas, and stops or ends the
 * run once slip lasts past the axle's limit. Inditas resets the list and the start tick before
 * samples arrive.
 */
using EldaTo.Hardware.Drivers;
using EldaTo.Xml;
using System;
using System.Collections.Generic;
using EldaTo.Toolbox;
using EldaTo.Visual;
using System.Windows;

namespace VelteRa3.Exams
{
    public abstract class FekMeresiFazis : MeresiFazis
    {
        protected IBrakeTesterDriver drv;
        protected RFDriver rfDrv;
        protected char tengelyJelzes = 'X';
        protected BrakeData data;
        protected Tengely tengely;
        protected Fek fek;
        /// <summary>
        /// None means both sides are measured. Any other value narrows mertOldal to that one side.
        /// </summary>
        protected Side osszkerekOldal = Side.None;
        protected List<BrakeData> dataList = new List<BrakeData>();
        protected bool tachoTeszt = false;
        int dataStartTick;
        /// <summary>
        /// Zero means no slip timer is armed. Otherwise it holds the tick at which continuous slip
        /// stops the run.
        /// </summary>
        protected int csuszasMiattLeallitasTick = 0;
        /// <summary>
        /// True only for the sample on which a slip episode ended or forced a stop, because every
        /// slip check first resets it.
        /// </summary>
        protected bool csuszasVege = false;

        protected FekMeresiFazis() { }

        public FekMeresiFazis(IBrakeTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Fek fek)
        {
            this.drv = drv;
            this.rfDrv = rfDrv;
            this.jarmu = jarmu;
            this.fek = fek;
            tengelyJelzes = fek.owner.jelzes;
            if (jarmu.tengelyek.ContainsKey(tengelyJelzes))
                tengely = jarmu.tengelyek[tengelyJelzes];
        }

        protected void addDataToList(BrakeData data)
        {
            // This changes the sample itself: one stamped 10500 with a start tick of 10000 is
            // stored with time 500.
            data.time -= dataStartTick;
            dataList.Add(data);
        }

        protected  void clearDataList()
        {
            dataList.Clear();
            dataStartTick = App.TickCount;
        }

        protected  int getDataTime() => App.TickCount - dataStartTick;

        public Action<double> Csuszas;

        public override void Inditas()
        {
            base.Inditas();
            clearDataList();
            csuszasMiattLeallitasTick = 0;
        }

        public override void Megszakitas()
        {
            base.Megszakitas();
            drv.Stop();
            rfDrv.DisablePedalPower();
            rfDrv.DisableAirPressure();

            if (Csuszas != null) Csuszas(-1);
        }
        protected override void Befejezes()
        {
            // Unlike Megszakitas, this does not stop the tester driver. It switches off pedal
            // power and air pressure before the base marks the phase done, evaluates it and calls
            // Vege.
            rfDrv.DisablePedalPower();
            rfDrv.DisableAirPressure();
            base.Befejezes();
            Csuszas(-1);
        }

        public override void Vezerles(object data)
        {
            if (data is BrakeData) this.data = (BrakeData)data;
            if (this.data.OperatingPower < 0) this.data.OperatingPower = 0;
            foreach (BrakeDataSide s in this.data.Side.Values)
                if (s.BrakePower < 0) s.BrakePower = 0;
            addDataToList(data as BrakeData);

            // Exact type comparison, so subclasses of FekpadInditas still get slip tracking.
            if (GetType() != typeof(FekpadInditas))
            {
                if (!tachoTeszt)
                {
                    BrakeData d = (BrakeData)data;
                    csuszasVege = false;
                    bool csuszas = false;
                    foreach (FekOldal oldal in fek.oldalak.Values)
                        if (d.Side[oldal.oldal].TurnSignal > oldal.C80) csuszas = true;

                    if (csuszas)
                    {
                        int t = App.TickCount;
                        // The first slipping sample arms a deadline maxCsuszasiIdo*1000 ticks
                        // ahead.
                        if (csuszasMiattLeallitasTick == 0)
                            csuszasMiattLeallitasTick = t + (int)(tengely.maxCsuszasiIdo * 1000);
                        else
                        {
                            // Past the deadline the run is stopped. Before it, Csuszas gets the
                            // elapsed fraction: a limit of 2 gives a 2000-tick window, and 500
                            // ticks in reports 1 - 1500/2000 = 0.25.
                            if (t >= csuszasMiattLeallitasTick)
                            {
                                Csuszas(-1);
                                
                                // Only for exactly Kifekezes on a durvaPad axle: the driver stops
                                // but the phase keeps running, and a new slip can arm a fresh
                                // timer.
                                if (GetType() == typeof(Kifekezes) && tengely.durvaPad)
                                {
                                    drv.Stop();
                                    csuszasVege = true;
                                    csuszasMiattLeallitasTick = 0;
                                }
                                else
                                {
                                    // Ends via Vege directly, so Befejezes and Kiertekeles are
                                    // skipped.
                                    Leptetes = LeptetesiMod.Semmi;
                                    Vege();
                                }
                            }
                            else
                                Csuszas((double)(1 - (csuszasMiattLeallitasTick - t) / (tengely.maxCsuszasiIdo * 1000)));
                        }
                    }
                    else
                        if (csuszasMiattLeallitasTick != 0)
                    {
                        // Slip stopped before the deadline, so the timer is disarmed and the next
                        // slip gets a full window.
                        csuszasVege = true;
                        csuszasMiattLeallitasTick = 0;
                        Csuszas(-1);
                    }
                }
            }
        }

        /// <summary>
        /// A single-side brake is read under Side.Bike, and osszkerekOldal selects one side.
        /// Otherwise the list holds Left, then Right.
        /// </summary>
        protected List<FekOldal> mertOldal
        {
            get
            {
                if (fek.oldalak.Count == 1) return new List<FekOldal>() { fek.oldalak[Side.Bike] };
                if (osszkerekOldal != Side.None) return new List<FekOldal>() { fek.oldalak[osszkerekOldal] };
                return new List<FekOldal>() { fek.oldalak[Side.Left], fek.oldalak[Side.Right] };
            }
        }
    }
}
