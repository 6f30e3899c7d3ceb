/*
 * Drives one axle's damping test on the suspension tester. Vezerles gets each sample, averages the
 * static loads, then runs the left side and then the right side through OldalInditas. It stores
 * the loads, motor-stop times and damping in lengescsillapito. The driver's Stopped event marks
 * when the motor stopped, and Rajzolas flushes the buffered chart points and shows the stored
 * results.
 */
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using Point = System.Windows.Point;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Shock absorber test of one axle: the static wheel loads are averaged over the second
    /// second after start, then the left and then the right plate is shaken. Each side runs for
    /// the 10 s of the chart; its lowest wheel load after the motor stopped, as a percentage of
    /// the static load, is the damping (csillapítás).
    /// </summary>
    public class Lenges : LengMeresiFazis
    {
        /// <summary>
        /// Milliseconds: the static window runs from 1000 to 2000 ms after start, and each side is
        /// measured for 10000 ms from its own start.
        /// </summary>
        private const int statikusKezdet = 1000, statikusVeg = 2000, oldalIdo = 10000;

        /// <summary>
        /// Side.None means the static part is running, or the test has ended or been aborted.
        /// </summary>
        private Side oldal;
        /// <summary>
        /// motorStop is the time in milliseconds from the side's start to the motor stopping, and
        /// it is -1 until the Stopped event comes.
        /// </summary>
        private int inditasTick, oldalKezdet, motorStop;
        private List<Point> ujPontok = new List<Point>();

        public Lenges(ISuspensionTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Lengescsillapito lengescsillapito)
            : base(drv, rfDrv, jarmu, lengescsillapito)
        {
            panel = new UcSuspensionMeasure();
            drv.Stopped += drv_Stopped;
        }

        private void drv_Stopped(object sender, EventArgs e)
        {
            // Only the first stop within a running side counts; e.g. a side that started at sample
            // time 50000 and stopped at 57200 stores 7200.
            if (Statusz == MeresiFazisStatusz.Fut && oldal != Side.None && motorStop < 0 && data != null)
                motorStop = data.time - oldalKezdet;
        }

        public override void ResetPanel()
        {
            var p = (UcSuspensionMeasure)panel;
            p.tblAxleLetter.Text = Axle.ToString();
            p.ResetChart(Side.Left);
            p.ResetChart(Side.Right);
            p.tblFFTresultLeft.Text = "";
            p.tblFFTresultRight.Text = "";
            p.rctProgress.Width = 0;
            foreach (var td in new[] { p.tdWeightLeft, p.tdWeightMinLeft, p.tdAbsorbtionLeft, p.tdDifference, p.tdAbsorbtionRight, p.tdWeightMinRight, p.tdWeightRight })
                td.Value = "0";
        }

        public override bool Indithato(out MeresiFazis koztesFazis)
        {
            koztesFazis = null;
            return true;
        }

        public override void Inditas()
        {
            base.Inditas();
            ResetPanel();
            dataList.Clear();
            // With no side set, Vezerles first collects the static samples; clearing the flags
            // keeps Rajzolas from showing the previous axle's results.
            oldal = Side.None;
            inditasTick = App.TickCount;
            lengescsillapito.balMegmerve = lengescsillapito.jobbMegmerve = lengescsillapito.osszsulyMegmerve = false;
            Uzenet("STATIKUS TERHELÉS");
        }

        public override void Megszakitas()
        {
            base.Megszakitas();
            drv.Stop();
            oldal = Side.None;
            Uzenet("MEGSZAKÍTVA");
        }

        public override void Vezerles(object suspensionData)
        {
            base.Vezerles(suspensionData);
            if (Statusz != MeresiFazisStatusz.Fut || data == null) return;

            if (oldal == Side.None)
            {
                // Waits for the first sample at least 2000 ms after start; the filter below has
                // only a lower bound, so the average takes every kept sample from 1000 ms up to
                // this point.
                if (data.time - inditasTick < statikusVeg) return;
                // Static loads [N]: mean of the samples between 1 s and 2 s after start.
                var statikus = dataList.Where(d => d.time - inditasTick >= statikusKezdet).ToList();
                // The averages are truncated to whole newtons, and the charts are set up in
                // kilograms by dividing by g.
                lengescsillapito.FT0bal = (int)statikus.Average(d => d.Side[Side.Left].Weight);
                lengescsillapito.FT0jobb = (int)statikus.Average(d => d.Side[Side.Right].Weight);
                lengescsillapito.osszsulyMegmerve = true;
                ((UcSuspensionMeasure)panel).SetupChart(Side.Left, lengescsillapito.FT0bal / g);
                ((UcSuspensionMeasure)panel).SetupChart(Side.Right, lengescsillapito.FT0jobb / g);
                OldalInditas(Side.Left);
                return;
            }

            // x is in seconds since the side started and y is in kilograms; e.g. 2500 ms and 4903
            // N give (2.5, about 500).
            ujPontok.Add(new Point((data.time - oldalKezdet) / 1000.0, data.Side[oldal].Weight / g));
            if (data.time - oldalKezdet < oldalIdo) return;

            // Side finished: lowest load after the motor stopped (the resonance), highest over
            // the whole run.
            var utana = dataList.Where(d => d.time - oldalKezdet >= Math.Max(motorStop, 0)).ToList();
            // Without a stop event motorStop is -1, so the whole run counts; with motorStop 7200
            // only samples from 7.2 s on count, while FTmax covers the whole run.
            int FTmin = utana.Min(d => d.Side[oldal].Weight);
            int FTmax = dataList.Max(d => d.Side[oldal].Weight);
            if (oldal == Side.Left)
            {
                lengescsillapito.FTminBal = FTmin;
                lengescsillapito.FTmaxBal = FTmax;
                lengescsillapito.motorStopBal = motorStop;
                lengescsillapito.csillapitasBal = Csillapitas(FTmin, lengescsillapito.FT0bal);
                lengescsillapito.balMegmerve = true;
                // The right side starts from the current sample, which clears the left side's
                // samples and points.
                OldalInditas(Side.Right);
            }
            else
            {
                lengescsillapito.FTminJobb = FTmin;
                lengescsillapito.FTmaxJobb = FTmax;
                lengescsillapito.motorStopJobb = motorStop;
                lengescsillapito.csillapitasJobb = Csillapitas(FTmin, lengescsillapito.FT0jobb);
                lengescsillapito.jobbMegmerve = true;
                // Difference of the two damping values in percentage points, e.g. 62 and 55 give
                // 7.
                lengescsillapito.elteres = Math.Abs(lengescsillapito.csillapitasBal - lengescsillapito.csillapitasJobb);
                lengescsillapito.megmerve = true;
                oldal = Side.None;
                // Semmi keeps the controller on this phase after Befejezes instead of stepping on.
                Leptetes = LeptetesiMod.Semmi;
                Befejezes();
            }
        }

        /// <summary>
        /// Lowest load as a percentage of the static load, e.g. 1500 N of 3000 N gives 50.
        /// </summary>
        private static int Csillapitas(int FTmin, int FT0) => FT0 <= 0 ? 0 : Math.Max(0, (int)Math.Round(FTmin * 100.0 / FT0));

        private void OldalInditas(Side oldal)
        {
            this.oldal = oldal;
            // The side's clock starts at the latest sample time before the motor is started, so
            // motorStop and the 10 s limit count from here.
            oldalKezdet = data.time;
            motorStop = -1;
            dataList.Clear();
            ujPontok.Clear();
            Uzenet(oldal == Side.Left ? "BAL OLDAL" : "JOBB OLDAL");
            drv.Start(oldal);
        }

        public override void Rajzolas()
        {
            if (data == null) return;
            var p = (UcSuspensionMeasure)panel;
            if (ujPontok.Count > 0 && oldal != Side.None)
            {
                // A copy is passed so the buffer can be cleared right after.
                p.AddChartPoints(oldal, ujPontok.ToList());
                ujPontok.Clear();
            }
            p.tdWeightLeft.Value = (data.Side[Side.Left].Weight / g).ToString("F0");
            p.tdWeightRight.Value = (data.Side[Side.Right].Weight / g).ToString("F0");
            if (oldal != Side.None)
                p.rctProgress.Width = Math.Min(1.0, (data.time - oldalKezdet) / (double)oldalIdo) * Math.Max(0, p.gMain.ActualWidth - 10);
            // A side's results appear once they are stored and stay until Inditas clears the
            // flags.
            if (lengescsillapito.balMegmerve)
            {
                p.tdWeightMinLeft.Value = (lengescsillapito.FTminBal / g).ToString("F0");
                p.tdAbsorbtionLeft.Value = lengescsillapito.csillapitasBal.ToString();
                p.tblFFTresultLeft.Text = lengescsillapito.csillapitasBal + " %";
            }
            if (lengescsillapito.jobbMegmerve)
            {
                p.tdWeightMinRight.Value = (lengescsillapito.FTminJobb / g).ToString("F0");
                p.tdAbsorbtionRight.Value = lengescsillapito.csillapitasJobb.ToString();
                p.tblFFTresultRight.Text = lengescsillapito.csillapitasJobb + " %";
                p.tdDifference.Value = lengescsillapito.elteres.ToString();
            }
        }
    }
}
