/*
 * Runs the working-point stage of a brake test: for each measured side it walks through the
 * brake's configured working points one after another, and holds each one on a gauge timer.
 * ResetPanel sets the gauge and the target range for the current point, which is indexed by
 * mertMunkapont. Vezerles is then fed one sample at a time and records the start index and time
 * (mk/mkT) and the end index and time (mv/mvT) of each hold, advancing the index until the last
 * point calls Befejezes. Kiertekeles then turns the recorded sample span of each point into min,
 * max, average and percentage figures, and showResults builds the result controls and the
 * force-time chart. Rajzolas only redraws the live gauge, while Indithato and Inditas gate and
 * prepare the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteRa.Common;
using EldaTo.Hardware.Drivers;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using EldaTo.Toolbox;
using Point = System.Windows.Point;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.Windows;

namespace VelteRa3.Exams
{
    /// <summary>
    /// A munkapont mérése, ciklikusan ismételve a mk és mv pontokat
    /// </summary>
    public class Munkapont : FekMeresiFazis
    {
        /// <summary>
        /// Stays null until Indithato first finds the driver stopped; after that the same
        /// intermediate phase is handed back on every later call instead of being rebuilt.
        /// </summary>
        private FekpadInditas fekpadInditas; //lehet null is!
        /// <summary>
        /// Reset to false in Inditas; in force-only mode Vezerles discards every sample until this
        /// flag turns true.
        /// </summary>
        private bool oldva; //a berántás (mérő erővégén tapadás miatti túllendülés) átlengetésének jelzése

        /// <summary>
        /// Zero-based index into each side's munkapontok; the measurement finishes once it equals
        /// munkapontokSzama - 1 and that point's hold has ended.
        /// </summary>
        private int mertMunkapont = 0; //az éppen mért munkapont sorszáma
        /// <summary>
        /// True once the current point's target has been reached and its mk/mkT are stored; an end
        /// index (mv) is written only while this is true.
        /// </summary>
        private bool munkapontMegkezdve;
        /// <summary>
        /// Written by ResetPanel for the current working point and read by Vezerles on every
        /// sample; rangeMin and rangeMax are only set in operating-power mode.
        /// </summary>
        double rangeMin;
        double rangeMiddle;
        double rangeMax;

        /// <summary>
        /// Creates the gauge panel and routes its save-and-quit button to Save, so the panel exists
        /// before any other method casts it to UcBrakeMeasure.
        /// </summary>
        public Munkapont(
            IBrakeTesterDriver drv,
            RFDriver rfDrv,
            Jarmu jarmu,
            Fek fek
            )
            : base(drv, rfDrv, jarmu, fek)
        {
            panel = new UcBrakeMeasure();
            ((UcBrakeMeasure)panel).SaveAndQuitButtonPressed += new EventHandler(Munkapont_SaveAndQuitButtonPressed);
        }

        /// <summary>
        /// Chains to the basic constructor, then records which single side of the axle is measured;
        /// ResetPanel uses this to pick which gauge pin stays visible.
        /// </summary>
        public Munkapont(
            IBrakeTesterDriver drv,
            RFDriver rfDrv,
            Jarmu jarmu,
            Fek fek,
            Side osszkerekOldal
            )
            : this(drv, rfDrv, jarmu, fek)
        {
            this.osszkerekOldal = osszkerekOldal;
        }

        /// <summary>
        /// Resets the gauge for the working point being measured: it picks the scales and captions,
        /// zeroes the pins and readouts, and derives the target range that Vezerles compares
        /// samples against.
        /// </summary>
        public override void ResetPanel()
        {
            // ResetPanel is called again from Vezerles after each finished point while the phase
            // runs; any other time it falls back to the first working point.
            int selectedMunkapontIdx = mertMunkapont;
            if (Statusz != MeresiFazisStatusz.Fut) //akkor nem kinéztelés, azaz idő van, munkapont van, tovább lépünk, de mivel szkop, statusz szerint nem a sajátunk fut, de továbblépünk a másikhoz, és ott ugye még nincs meg a tengelyben elmentve a mertMunkapont érték!
                selectedMunkapontIdx = 0;

            UcBrakeMeasure upanel = (UcBrakeMeasure)panel;

            ((UcBrakeMeasure)panel).tdAxle.Value = tengely.jelzes.ToString() + "   " + fek.fekrendszer.ToString()[0];
            ((UcBrakeMeasure)panel).tdPhase.Value = "MUN";

            // Default outer force scale depends on the tester type; it may be doubled further
            // down, or later in Rajzolas on overload.
            if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                upanel.rgGauge.SetOuterScale(15000);
            else
                upanel.rgGauge.SetOuterScale(2500);
            upanel.rgGauge.SetInnerPinValue(0);
            upanel.rgGauge.SetOuterPin1Value(0);
            upanel.rgGauge.SetOuterPin2Value(0);
            upanel.tdBrakeLeft.Value = "0";
            upanel.tdBrakeRight.Value = "0";
            // With one measured side only one outer pin and one readout are meaningful, and no
            // left/right imbalance can be shown, so the lower display is turned off.
            if (mertOldal.Count == 1)
            {
                upanel.rgGauge.SetScaleCaptionOuter("Fékerő [N]");
                upanel.rgGauge.LowerDisplayVisible = false;
                // A bike tester or a left-side measurement keeps pin 1 and the left readout; every
                // other single-side case keeps pin 2 and the right readout.
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.BikeBrakeTester | osszkerekOldal == Side.Left)
                {
                    upanel.rgGauge.OuterPin2Visible = false;
                    upanel.tdBrakeRight.Visibility = Visibility.Hidden;
                }
                else
                {
                    upanel.rgGauge.OuterPin1Visible = false;
                    upanel.tdBrakeLeft.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                upanel.rgGauge.SetScaleCaptionOuter("Fékerők [N]");
                upanel.rgGauge.SetLowerDisplayCaption("Fékerő eltérés [%]");
                upanel.rgGauge.SetLowerDisplayText("0");
            }
            upanel.rgGauge.SetUpperDisplayText("0");

            upanel.rgGauge.MiddlePinVisible = true;
            
            // Force-only mode: the target is a brake-force value, so the inner scale shows average
            // force and no tolerance band is drawn.
            if (fek.fekMeresMukodtetoEroNelkul)
            {
                upanel.rgGauge.RangeVisible = false;
                upanel.rgGauge.SetScaleCaptionInner("Fékerő átlag [N]");
                upanel.rgGauge.SetUpperDisplayCaption("Fékerő átlag [N]");
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                    upanel.rgGauge.SetInnerScale(15000);
                else
                    upanel.rgGauge.SetInnerScale(2500);
                // In this mode the target brake force FN of the working point is used as the
                // threshold that Vezerles waits for.
                rangeMiddle = mertOldal[0].munkapontok[selectedMunkapontIdx].FN;
                int rangeMinimum = 2500;
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                    rangeMinimum = 15000;
                // When the target exceeds the default scale, both scales are doubled, e.g. FN 3000
                // on a non-truck tester moves from 2500 to 5000.
                if (rangeMiddle > rangeMinimum)
                {
                    if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                    {
                        upanel.rgGauge.SetInnerScale(30000);
                        upanel.rgGauge.SetOuterScale(30000);
                    }
                    else
                    {
                        upanel.rgGauge.SetInnerScale(5000);
                        upanel.rgGauge.SetOuterScale(5000);
                    }
                }
                upanel.rgGauge.SetRange(rangeMiddle);
                upanel.rgGauge.MiddlePinExtensionVisible = true;
            }
            else
            {
                if (fek.mukodteroEro == OperatingPower.PedalPower)
                {
                    upanel.rgGauge.SetInnerScale(250);
                    upanel.rgGauge.SetScaleCaptionInner("Pedálerő [N]");
                    upanel.rgGauge.SetUpperDisplayCaption("Pedálerő [N]");
                }
                else	//OperatingPower.AirPressure
                {
                    upanel.rgGauge.SetInnerScale(10);
                    upanel.rgGauge.SetScaleCaptionInner("Levegőnyomás [bar]");
                    upanel.rgGauge.SetUpperDisplayCaption("Levegőnyomás [bar]");
                }

                // Operating-power mode: the target is the point's PN (pedal force or air
                // pressure), and the scale doubles from 250 to 500 or from 10 to 20 when PN
                // exceeds the default.
                rangeMiddle = mertOldal[0].munkapontok[selectedMunkapontIdx].PN;
                int rangeMinimum = 250;
                if(fek.mukodteroEro == OperatingPower.AirPressure)
                    rangeMinimum = 10;
                if (rangeMiddle > rangeMinimum)
                {
                    if(fek.mukodteroEro == OperatingPower.AirPressure)
                        upanel.rgGauge.SetInnerScale(20);
                    else
                        upanel.rgGauge.SetInnerScale(500);
                }

                // pt is the tolerance half-width returned by MeresUtil.SzamitPT; e.g. PN 6 with pt
                // 0.5 gives a band drawn 1.0 wide, and Vezerles accepts samples from 5.5 to 6.5.
                double pt = MeresUtil.SzamitPT(jarmu, fek, rangeMiddle, true);
                upanel.rgGauge.SetRange(rangeMiddle, pt * 2);
                rangeMin = rangeMiddle - pt;
                rangeMax = rangeMiddle + pt;
                upanel.rgGauge.RangeVisible = true;
                upanel.rgGauge.MiddlePinExtensionVisible = false;
            }
        }

        /// <summary>
        /// Decides whether the phase may start. A false result with a non-null koztesFazis asks the
        /// caller to run that phase first.
        /// </summary>
        public override bool Indithato(out MeresiFazis koztesFazis)
        {
            koztesFazis = null;
            // With two measured sides both the Left and the Right entries of fek.oldalak must have
            // valtozoMegmerve set; with one side only that side is checked; otherwise the message
            // is shown and nothing starts.
            if (
                (mertOldal.Count == 2 && (!fek.oldalak[Side.Left].valtozoMegmerve || !fek.oldalak[Side.Right].valtozoMegmerve))
                || (mertOldal.Count == 1 && !mertOldal[0].valtozoMegmerve)
                )
            {
                Uzenet.Invoke("KIFÉKEZÉS SZÜKSÉGES");
                return false;
            }

            // A running tester allows an immediate start; otherwise the cached FekpadInditas is
            // returned as the phase to run first.
            if (drv.IsStarted)
                return true;
            if (fekpadInditas == null)
                fekpadInditas = new FekpadInditas(drv, rfDrv, jarmu, fek, osszkerekOldal);
            koztesFazis = fekpadInditas;
            return false;
        }

        /// <summary>
        /// The base start runs first, then the per-measurement state is cleared so that a restarted
        /// measurement begins again at working point 0 with no hold in progress.
        /// </summary>
        public override void Inditas()
        {
            base.Inditas();
            
            oldva = false;
            mertMunkapont = 0;
            munkapontMegkezdve = false;

            // Clearing allandoMegmerve here means Kiertekeles computes left/right deviation only
            // after both sides have been evaluated again.
            foreach (FekOldal fekOldal in mertOldal)
                fekOldal.allandoMegmerve = false;

            // The operating-power sensor is enabled only when the targets are pedal force or air
            // pressure; force-only mode reads brake force alone.
            if (!fek.fekMeresMukodtetoEroNelkul) {
                if (fek.mukodteroEro == OperatingPower.AirPressure)
                    rfDrv.EnableAirPressure();
                else
                    rfDrv.EnablePedalPower();
            }
        }

        /// <summary>
        /// Stops the gauge timer as well, so that WatchStopped does not later report an expiry for
        /// an aborted hold.
        /// </summary>
        public override void Megszakitas()
        {
            base.Megszakitas();

            ((UcBrakeMeasure)panel).rgGauge.StopWatch();
        }

        /// <summary>
        /// Munkapont eredmények kiértékelése
        /// </summary>
        protected override void Kiertekeles()
        {
            // Evaluates the collected samples. For every side and working point it averages brake
            // force over the sample span from the point's mkTvalos time up to its mv index, then
            // derives ovality and the left/right deviation, marks the sides as measured, and shows
            // the results.
            drv.Stop();

            // Fewer than 10 samples aborts with "KEVÉS ADAT" and Leptetes set to Semmi, so no
            // sides are marked measured.
            if (dataList.Count < 10)
            {
                drv.Stop();
                Uzenet.Invoke("KEVÉS ADAT");
                Leptetes = LeptetesiMod.Semmi;
                return;
            }

            foreach (FekOldal fekOldal in mertOldal)
            {
                foreach (FekMunkapont munkapont in fekOldal.munkapontok)
                {
                    // The starting values guarantee that the first sample replaces both Fmin and
                    // Fmax.
                    munkapont.Fmin = 99999;
                    munkapont.Fmax = 0;
                    munkapont.Fatl = 0;

                    int n_atlagolt_pont = 0;
                    int mertek_tol;
                    //az időben legközelebb eső mkT idejétől kezdve vonatkoztatva keressük meg a dataList-ből a legközelebb eső indexet
                    mertek_tol = munkapont.mkTvalos;

                    // Scans backwards for the first sample at or after mkTvalos. With times
                    // 0,100,200,300 and mkTvalos 150 it stops at i = 2 (time 200). If no earlier
                    // sample is below mkTvalos, i ends at 1.
                    int i = dataList.Count;
                    while (i > 1)
                    {
                        --i;
                        if (dataList[i - 1].time < mertek_tol)
                            break;
                    }

                    // The span runs up to mv inclusive. If the scan start lies after mv, no
                    // samples are averaged and the empty-span branch below aborts.
                    for (int j = i; j <= munkapont.mv; j++)
                    {
                        if (dataList[j].Side[fekOldal.oldal].BrakePower < munkapont.Fmin)
                            munkapont.Fmin = dataList[j].Side[fekOldal.oldal].BrakePower;
                        if (dataList[j].Side[fekOldal.oldal].BrakePower > munkapont.Fmax)
                            munkapont.Fmax = dataList[j].Side[fekOldal.oldal].BrakePower;
                        munkapont.Fatl += dataList[j].Side[fekOldal.oldal].BrakePower;
                        ++n_atlagolt_pont;
                    }
                    // An empty span aborts the whole evaluation, leaving points that were already
                    // processed updated but no side marked as measured.
                    if (n_atlagolt_pont == 0)
                    {
                        Uzenet.Invoke("KEVÉS ADAT");
                        Leptetes = LeptetesiMod.Semmi;
                        return;
                    }

                    // Example: Fmin 900, Fmax 1100, average 1000 gives O = round(200 / 1000 * 100)
                    // = 20; O uses the unrounded average, and only afterwards are Fatl and F
                    // rounded.
                    munkapont.Fatl = munkapont.Fatl / n_atlagolt_pont;
                    munkapont.O = Math.Round((munkapont.Fmax - munkapont.Fmin) / munkapont.Fatl * 100.0);
                    munkapont.Fatl = Math.Round(munkapont.Fatl);
                    munkapont.F = munkapont.Fatl;
                }
                // The side keeps the whole sample list as its brakeDataAllando, and is flagged so
                // that the two-side deviation and fek.megmerve can be computed.
                fekOldal.allandoMegmerve = true;
                fekOldal.brakeDataAllando = dataList;
            }

            // The deviation is computed only when both sides of a two-sided brake are evaluated,
            // since the sides may be measured in separate runs.
            if (fek.oldalak.Count == 2)
            {
                bool allandoMegmerve = true;

                foreach (FekOldal fekOldal in fek.oldalak.Values) {
                    if (!fekOldal.allandoMegmerve) {
                        allandoMegmerve = false;
                    }
                }

                if (allandoMegmerve)
                {
                    FekOldal bal = fek.oldalak.Values.ElementAt(0);
                    FekOldal jobb = fek.oldalak.Values.ElementAt(1);
                    // E is the difference relative to the larger average: left 1000 and right 800
                    // give (200 / 1000) * 100 = 20; both sides then store the same value.
                    for (int i = 0; i < fek.munkapontokSzama; i++)
                    {
                        if (bal.munkapontok[i].Fatl > jobb.munkapontok[i].Fatl)
                            bal.munkapontok[i].E = Convert.ToInt32((bal.munkapontok[i].Fatl - jobb.munkapontok[i].Fatl) / bal.munkapontok[i].Fatl * 100.0);
                        else
                            bal.munkapontok[i].E = Convert.ToInt32((jobb.munkapontok[i].Fatl - bal.munkapontok[i].Fatl) / jobb.munkapontok[i].Fatl * 100.0);

                        jobb.munkapontok[i].E = bal.munkapontok[i].E;
                    }
                }
            }

            // fek.megmerve is only set to true here, never cleared, and only once every side of
            // the brake is flagged.
            bool megmerve = true;
            foreach (FekOldal fekOldal in fek.oldalak.Values)
            {
                if (!fekOldal.allandoMegmerve)
                {
                    megmerve = false;
                }
            }
            if (megmerve)
                fek.megmerve = megmerve;
            // Success always advances to the next phase before the results window is built.
            Leptetes = LeptetesiMod.KovetkezoreLepes;

            showResults();
        }

        /// <summary>
        /// Handles one incoming sample after the base class has taken it. It detects when the
        /// current working point's target is reached, times the hold with the gauge watch, and
        /// stores the start and end sample indices and times on every measured side.
        /// </summary>
        public override void Vezerles(object brakeData)
        {
            base.Vezerles(brakeData);
            UcBrakeMeasure upanel = (UcBrakeMeasure)panel;
            // Force-only mode: a point starts when any measured side reaches rangeMiddle (FN);
            // while the watch runs, nothing can cancel the hold.
            if (fek.fekMeresMukodtetoEroNelkul)
            {
                // Samples are ignored until any measured side's force drops below 1.5 × FSmax
                // (e.g. FSmax 2000 gives 3000); the sample that trips the flag is ignored as well.
                if (!oldva)
                {
                    bool mp_er = false;
                    foreach (FekOldal fekOldal in mertOldal)
                    {
                        if (data.Side[fekOldal.oldal].BrakePower < fekOldal.FSmax * 1.5)
                        {
                            mp_er = true;
                        }
                    }
                    if (mp_er)
                    {
                        oldva = true;
                    }
                    return;
                }

                // An expired watch either closes the point being held or, if none is held, waits
                // for the force to reach the target.
                if (upanel.rgGauge.WatchStopped)
                {
                    // The end index is the last sample received, so Kiertekeles averages up to and
                    // including it.
                    if (munkapontMegkezdve)
                    {
                        foreach (FekOldal fekOldal in mertOldal)
                        {
                            fekOldal.munkapontok[mertMunkapont].mv = dataList.Count - 1;
                            fekOldal.munkapontok[mertMunkapont].mvT = dataList[dataList.Count - 1].time;
                        }
                        
                        // After the last point Befejezes ends the phase; otherwise the index
                        // advances and ResetPanel loads the next target before the started flag is
                        // cleared.
                        if (mertMunkapont == (fek.munkapontokSzama - 1))
                        {
                            Befejezes();
                        }
                        else
                        {
                            mertMunkapont++;
                            ResetPanel();
                            munkapontMegkezdve = false;
                        }
                    }
                    else
                    {
                        // Any one measured side reaching the target is enough to start the point
                        // for all measured sides.
                        foreach (FekOldal fekOldal in mertOldal)
                        {
                            if (data.Side[fekOldal.oldal].BrakePower >= rangeMiddle)
                                munkapontMegkezdve = true;
                        }
                        if (munkapontMegkezdve)
                        {
                            // The hold lasts T0 scaled by (1 + kivarasMunkaponton); e.g. T0 2 with
                            // 0.5 gives 3 in the watch's units.
                            upanel.rgGauge.StartWatch(tengely.T0 + tengely.T0 * jarmu.kivarasMunkaponton);//mv
                            foreach (FekOldal fekOldal in mertOldal)
                            {
                                fekOldal.munkapontok[mertMunkapont].mk = dataList.Count - 1;
                                fekOldal.munkapontok[mertMunkapont].mkT = dataList[dataList.Count - 1].time;
                            }
                        }
                    }
                }
            }
            else
            {
                // Operating-power mode: the point starts when OperatingPower enters [rangeMin,
                // rangeMax], and its end is only recorded after the watch expires.
                if (upanel.rgGauge.WatchStopped)
                {
                    if (munkapontMegkezdve)
                    {
                        foreach (FekOldal fekOldal in mertOldal)
                        {
                            fekOldal.munkapontok[mertMunkapont].mv = dataList.Count - 1;
                            fekOldal.munkapontok[mertMunkapont].mvT = dataList[dataList.Count - 1].time;
                        }
                        if (mertMunkapont == (fek.munkapontokSzama - 1)) //ami jelenleg az utolsó volt
                        {
                            Befejezes();
                        }
                        else
                        {
                            mertMunkapont++;
                            ResetPanel();
                            munkapontMegkezdve = false;
                        }
                    }
                    else
                        if (data.OperatingPower >= rangeMin && data.OperatingPower <= rangeMax)
                        {
                            munkapontMegkezdve = true;
                            upanel.rgGauge.StartWatch(tengely.T0 + tengely.T0 * jarmu.kivarasMunkaponton);//mv
                            foreach (FekOldal fekOldal in mertOldal)
                            {
                                fekOldal.munkapontok[mertMunkapont].mk = dataList.Count - 1;
                                fekOldal.munkapontok[mertMunkapont].mkT = dataList[dataList.Count - 1].time;
                            }
                        }
                }
                else
                {
                    // Leaving the band while the watch runs restarts the full hold time and drops
                    // the start, so the hold must be continuous within the band.
                    if (data.OperatingPower < rangeMin || data.OperatingPower > rangeMax)
                    {
                        upanel.rgGauge.StartWatch(tengely.T0 + tengely.T0 * jarmu.kivarasMunkaponton);
                        munkapontMegkezdve = false;
                        return;
                    }
                    // On re-entering the band after such a restart, mk/mkT move to the current
                    // sample, so the recorded span only covers the final uninterrupted hold.
                    if (!munkapontMegkezdve)
                    {
                        foreach (FekOldal fekOldal in mertOldal)
                        {
                            fekOldal.munkapontok[mertMunkapont].mk = dataList.Count - 1;
                            fekOldal.munkapontok[mertMunkapont].mkT = dataList[dataList.Count - 1].time;
                        }
                        munkapontMegkezdve = true;
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the live gauge from the latest sample: the inner pin and upper display, the
        /// outer force pins and readouts, the imbalance display with its warning, and scale growth
        /// on overload.
        /// </summary>
        public override void Rajzolas()
        {
            if (data == null)
                return;

            UcBrakeMeasure upanel = (UcBrakeMeasure)panel;

            if (fek.fekMeresMukodtetoEroNelkul)
            {
                // With two sides the inner pin shows their integer mean, e.g. 1001 and 1000 give
                // 1000.
                int fekero = 0;
                if (mertOldal.Count == 1)
                    fekero=data.Side[mertOldal[0].oldal].BrakePower;
                else 
                    fekero = (data.Side[Side.Left].BrakePower + data.Side[Side.Right].BrakePower) / 2;
                upanel.rgGauge.SetInnerPinValue(fekero);
                upanel.rgGauge.SetUpperDisplayText(fekero.ToString());
                // Overload only enlarges the scales (to 30000 or 5000); nothing here shrinks them
                // again, only ResetPanel does.
                if (upanel.rgGauge.InnerPinOverload)
                {
                    if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                    {
                        upanel.rgGauge.SetInnerScale(30000);
                        upanel.rgGauge.SetOuterScale(30000);
                    }
                    else
                    {
                        upanel.rgGauge.SetInnerScale(5000);
                        upanel.rgGauge.SetOuterScale(5000);
                    }
                }
            }
            else
            {
                // Air pressure is shown with two decimals, pedal force in default formatting.
                upanel.rgGauge.SetInnerPinValue(data.OperatingPower);
                double opVal = data.OperatingPower;
                if(fek.mukodteroEro==OperatingPower.AirPressure)
                    upanel.rgGauge.SetUpperDisplayText(opVal.ToString("F02"));
                else
                    upanel.rgGauge.SetUpperDisplayText(opVal.ToString());
                if (upanel.rgGauge.InnerPinOverload)
                {
                    if (fek.mukodteroEro==OperatingPower.AirPressure)
                        upanel.rgGauge.SetInnerScale(20);
                    else
                        upanel.rgGauge.SetInnerScale(500);
                }
            }
            // In single-side mode the pin follows the measured side's own value: pin 2 and the
            // right readout for Right, pin 1 and the left readout for every other side.
            if (mertOldal.Count == 1)
            {
                if (mertOldal[0].oldal == Side.Right)
                {
                    upanel.rgGauge.SetOuterPin2Value(data.Side[mertOldal[0].oldal].BrakePower);
                    upanel.tdBrakeRight.Value = data.Side[mertOldal[0].oldal].BrakePower.ToString();
                }
                else
                {
                    upanel.rgGauge.SetOuterPin1Value(data.Side[mertOldal[0].oldal].BrakePower);
                    upanel.tdBrakeLeft.Value = data.Side[mertOldal[0].oldal].BrakePower.ToString();
                }
            }
            else
            {
                upanel.rgGauge.SetOuterPin1Value(data.Side[Side.Left].BrakePower);
                upanel.rgGauge.SetOuterPin2Value(data.Side[Side.Right].BrakePower);
                upanel.tdBrakeLeft.Value = data.Side[Side.Left].BrakePower.ToString();
                upanel.tdBrakeRight.Value = data.Side[Side.Right].BrakePower.ToString();
                // Imbalance is relative to the larger force: left 1000 and right 750 give (250 /
                // 1000) * 100 = 25; when the larger side is 0, the result is 0 if both are 0 and
                // 100 otherwise.
                int eltavolitasOsszAranya;
                if (data.Side[Side.Left].BrakePower > data.Side[Side.Right].BrakePower)
                    if (data.Side[Side.Left].BrakePower == 0)
                        if (data.Side[Side.Right].BrakePower == 0)
                            eltavolitasOsszAranya = 0;
                        else
                            eltavolitasOsszAranya = 100;
                    else
                        eltavolitasOsszAranya = Convert.ToInt32(
                                            (double)(data.Side[Side.Left].BrakePower - data.Side[Side.Right].BrakePower) / (double)(data.Side[Side.Left].BrakePower) * 100);
                else
                    if (data.Side[Side.Right].BrakePower == 0)
                        if (data.Side[Side.Left].BrakePower == 0)
                            eltavolitasOsszAranya = 0;
                        else
                            eltavolitasOsszAranya = 100;
                    else
                        eltavolitasOsszAranya = Convert.ToInt32(
                                                    (double)(data.Side[Side.Right].BrakePower - data.Side[Side.Left].BrakePower) / (double)(data.Side[Side.Right].BrakePower) * 100);

                upanel.rgGauge.SetLowerDisplayText(eltavolitasOsszAranya.ToString());
                // Warning limit: 30 for a brake system other than service; for service, 30 on axle
                // 'B' of M1/N1 vehicles and 20 on every other axle and category.
                int selectedLimit = 0;
                if (fek.fekrendszer != BrakeSystem.Service)
                    selectedLimit = 30;
                else
                    if (jarmu.foKategoria == "M1" || jarmu.foKategoria == "N1")
                    if (tengely.jelzes == 'B')
                        selectedLimit = 30;
                    else
                        selectedLimit = 20;
                else
                    selectedLimit = 20;

                if (eltavolitasOsszAranya > selectedLimit)
                    upanel.rgGauge.LowerDisplayWarning = true;
                else
                    upanel.rgGauge.LowerDisplayWarning = false;
            }

            // If a visible outer pin overflows, the outer scale grows; in force-only mode the
            // inner scale grows too, because it shows force as well.
            if ((upanel.rgGauge.OuterPin1Visible && upanel.rgGauge.OuterPin1Overload) | ((upanel.rgGauge.OuterPin2Visible && upanel.rgGauge.OuterPin2Overload)))
            {
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                {
                    upanel.rgGauge.SetOuterScale(30000);
                    if (fek.fekMeresMukodtetoEroNelkul)
                        upanel.rgGauge.SetInnerScale(30000);
                }
                else
                {
                    upanel.rgGauge.SetOuterScale(5000);
                    if (fek.fekMeresMukodtetoEroNelkul)
                        upanel.rgGauge.SetInnerScale(5000);
                }
            }
        }

        /// <summary>
        /// Builds the result view. For every side it fills labels and colours with red any working
        /// point whose ovality or deviation check fails, plots each side's force against time, and
        /// draws a horizontal line over each point's evaluated span before handing the view to
        /// Result.
        /// </summary>
        private void showResults()
        {
            UcBrakeMeasureResults ucResults = new UcBrakeMeasureResults();

            bool valamiErvenytelen = false;
            // The axle heading is rewritten on each pass with the same text, and a side block is
            // added to the view for every side of the brake, not only the measured ones.
            foreach (FekOldal fekOldal in fek.oldalak.Values)
            {
                UcBrakeResultSide ucResultSide = new UcBrakeResultSide();
                bool valamiNemJoOldalon = false;
                string fekRendszerMit = "üzemi fék";
                if (fek.fekrendszer == BrakeSystem.Parking)
                    fekRendszerMit = "rögzítőfék";
                ucResults.tbTengely.Text = $"\"{fek.owner.jelzes}\" tengely {fekRendszerMit}";
                ucResults.spOldalak.Children.Add(ucResultSide);

                String oldalMicsoda = "";
                switch (fekOldal.oldal)
                {
                    case Side.Left:
                        oldalMicsoda = "Bal";
                        break;
                    case Side.Bike:
                        oldalMicsoda = "Közép";
                        break;
                    case Side.Right:
                        oldalMicsoda = "Jobb";
                        break;
                }
                ucResultSide.lOldal.Content = oldalMicsoda;
                // In force-only mode the max slot shows Famax; otherwise it shows P100 with bar or
                // N, depending on the operating power.
                ucResultSide.lFS.Content = fekOldal.FS.ToString() + " N";
                ucResultSide.lFSmax.Content = fekOldal.FSmax.ToString() + " N";
                if (fek.fekMeresMukodtetoEroNelkul)
                {
                    ucResultSide.lPmaxCaption.Content = "Famax:";
                    ucResultSide.lPmax.Content = fekOldal.Famax.ToString() + " N";
                }
                else
                    if(fek.mukodteroEro==OperatingPower.AirPressure)
                        ucResultSide.lPmax.Content = fekOldal.P100.ToString() + " bar";
                    else
                        ucResultSide.lPmax.Content = fekOldal.P100.ToString() + " N";
                // Each point that fails a check turns its own label red, and also its side label
                // and the axle heading.
                foreach (FekMunkapont munkapont in fekOldal.munkapontok)
                {
                    ucBrakeResultPoint ucPoint = new ucBrakeResultPoint();
                    ucResultSide.spMunkapontok.Children.Add(ucPoint);

                    ucPoint.lM.Content = "M\r\n" + munkapont.sorszam.ToString();
                    if (fek.fekMeresMukodtetoEroNelkul)
                    {
                        ucPoint.lPNCaption.Content = "FN:";
                        ucPoint.lPN.Content = munkapont.FN.ToString() + " N";
                    }
                    else
                        if(fek.mukodteroEro==OperatingPower.AirPressure)
                            ucPoint.lPN.Content = munkapont.PN.ToString() + " bar";
                        else
                            ucPoint.lPN.Content = munkapont.PN.ToString() + " N";
                    ucPoint.lFmin.Content = munkapont.Fmin.ToString() + " N";
                    ucPoint.lF.Content = munkapont.Fatl.ToString() + " N";
                    ucPoint.lFmax.Content = munkapont.Fmax.ToString() + " N";
                    ucPoint.lOvalitas.Content = munkapont.O.ToString() + " %";
                    if (!ovalitasOK(munkapont))
                    {
                        ucPoint.lOvalitas.Background = new SolidColorBrush(Colors.Red);
                        ucPoint.lM.Background = new SolidColorBrush(Colors.Red);
                        valamiErvenytelen = true;
                        valamiNemJoOldalon = true;
                    }
                    ucPoint.lElteres.Content = munkapont.E.ToString() + " %";
                    if (!elteresOK(munkapont))
                    {
                        ucPoint.lElteres.Background = new SolidColorBrush(Colors.Red);
                        ucPoint.lM.Background = new SolidColorBrush(Colors.Red);
                        valamiErvenytelen = true;
                        valamiNemJoOldalon = true;
                    }
                }
                if (valamiNemJoOldalon)
                {
                    ucResultSide.lOldal.Background = new SolidColorBrush(Colors.Red);
                }
            }
            if (valamiErvenytelen)
            {
                ucResults.tbTengely.Background = new SolidColorBrush(Colors.Red);
            }

            // The plural suffix is dropped when the brake has only one side.
            string valamik = "k";
            if (fek.oldalak.Count == 1)
                valamik = "";
            ucResults.header.Content = "Fékerő" + valamik + " az idő függvényében";
            ucResults.verticalAxisTitle.Content = "Fékerő" + valamik + " [N]";

            // Each side's force curve uses time / 1000.0 on the X axis; the right side is green,
            // all others blue.
            foreach (FekOldal fekOldal in fek.oldalak.Values)
            {
                List<Coordinate> points = new List<Coordinate>();

                foreach (BrakeData bd in dataList)
                {
                    points.Add(new Coordinate(bd.time / 1000.0, bd.Side[fekOldal.oldal].BrakePower));
                }

                Brush lineColor = Brushes.Blue;
                if (fekOldal.oldal == Side.Right)
                    lineColor = Brushes.Green;
                string taksikTagok = "";
                switch (fekOldal.oldal)
                {
                    case Side.Left:
                        taksikTagok = "Bal";
                        break;
                    case Side.Bike:
                        taksikTagok = "Közép";
                        break;
                    case Side.Right:
                        taksikTagok = "Jobb";
                        break;
                }
                addChart(ucResults.plotter, points, lineColor, taksikTagok);
            }

            // With no single side set, one line is drawn per working point of the first measured
            // side, at FN in force-only mode or at the mean Fatl of the measured sides;
            // munkapontok are indexed by sorszam - 1, so sorszam must be 1-based and match the
            // list order.
            if (osszkerekOldal == Side.None)
            {
                foreach (FekMunkapont munkapont in mertOldal[0].munkapontok)
                {
                    double fatlAtlag = 0;
                    foreach (FekOldal fekOldal in mertOldal)
                        fatlAtlag += fekOldal.munkapontok[munkapont.sorszam - 1].Fatl;
                    fatlAtlag /= mertOldal.Count;

                    if (fek.fekMeresMukodtetoEroNelkul)
                        addRangeLine(ucResults.plotter, munkapont.mkTvalos / 1000.0, munkapont.mvT / 1000.0, munkapont.FN, new SolidColorBrush(Colors.Red));
                    else
                        addRangeLine(ucResults.plotter, munkapont.mkTvalos / 1000.0, munkapont.mvT / 1000.0, fatlAtlag, new SolidColorBrush(Colors.Red));
                }
            }
            else
            {
                // With a single side set, every side of the brake draws its own lines, at FN or at
                // that side's own Fatl.
                foreach (FekOldal fekoldal in fek.oldalak.Values)
                {
                    foreach (FekMunkapont munkapont in fekoldal.munkapontok)
                    {
                        if (fek.fekMeresMukodtetoEroNelkul)
                            addRangeLine(ucResults.plotter, munkapont.mkTvalos / 1000.0, munkapont.mvT / 1000.0, munkapont.FN, new SolidColorBrush(Colors.Red));
                        else
                            addRangeLine(ucResults.plotter, munkapont.mkTvalos / 1000.0, munkapont.mvT / 1000.0, munkapont.Fatl, new SolidColorBrush(Colors.Red));
                    }
                }
            }
            ((FrameworkElement)ucResults.plotter.Legend).Margin = new Thickness(0, 270, 0, 0);

            // Hands the finished view to the base class, which is expected to display it.
            Result(ucResults);
        }

        /// <summary>
        /// Ovality passes at 30 % or less for the service brake; for other brake systems the limit
        /// of 999999 lets practically any value pass.
        /// </summary>
        private bool ovalitasOK(FekMunkapont mkp)
        {
            int limit = 999999;
            if (fek.fekrendszer == BrakeSystem.Service)
                limit = 30;
            if (mkp.O > limit)
                return false;
            return true;
        }

        /// <summary>
        /// Deviation passes automatically on a one-sided brake; otherwise the rounded F values of
        /// the same working point on both sides are compared.
        /// </summary>
        private bool elteresOK(FekMunkapont mkp)
        {
#pragma warning disable CS0219 // A(z) 'm' változó értéke soha nem lesz használatban
            BrakeData m = new BrakeData(new DinData());
#pragma warning restore CS0219 // A(z) 'm' változó értéke soha nem lesz használatban

            if (mkp.owner.owner.oldalak.Count < 2)
                return true;
            // The point's owner's owner is the brake, so both sides' points with the same sorszam
            // are looked up through it.
            return elteresOKbyVal(elteres(Convert.ToInt32(mkp.owner.owner.oldalak.Values.ElementAt(0).munkapontok[mkp.sorszam - 1].F), Convert.ToInt32(mkp.owner.owner.oldalak.Values.ElementAt(1).munkapontok[mkp.sorszam - 1].F)));
        }

        /// <summary>
        /// Percentage difference relative to the larger value, e.g. 1000 and 800 give 20.
        /// </summary>
        private int elteres(int egyikFekero, int masikFekero)
        {
            int valasz=0;
            if (egyikFekero > masikFekero)
                valasz = Convert.ToInt32((double)(egyikFekero - masikFekero) / (double)egyikFekero * 100);
            else
                valasz = Convert.ToInt32((double)(masikFekero - egyikFekero) / (double)masikFekero * 100);
            return valasz;
        }

        /// <summary>
        /// Limit: 30 for a brake system other than service; for service, 20 on axle 'A' of M1/N1
        /// vehicles, 30 on their other axles, and 20 for all other categories.
        /// </summary>
        private bool elteresOKbyVal(int elteres)
        {
            int limit=0;
            if (fek.fekrendszer != BrakeSystem.Service)
                limit = 30;
            else
                if (jarmu.foKategoria == "M1" || jarmu.foKategoria == "N1")
                    if (tengely.jelzes == 'A')
                        limit = 20;
                    else
                        limit = 30;
                else
                    limit = 20;
            if (elteres > limit)
                return false;
            return true;
        }

        /// <summary>
        /// Plain X/Y pair used to collect chart points before they are split into separate arrays.
        /// </summary>
        class Coordinate
        {
            public double X;
            public double Y;
            public Coordinate(double X, double Y)
            {
                this.X = X;
                this.Y = Y;
            }
        }

        /// <summary>
        /// Splits the points into parallel X and Y arrays, joins them through a CompositeDataSource
        /// with identity mappings, and adds a 1-pixel line graph; FitToView runs after every added
        /// curve so the view covers all curves.
        /// </summary>
        private void addChart(
            ChartPlotter chartPlotter,
            List<Coordinate> points,
            Brush lineBrush,
            string titleInLegend
            )
        {
            double[] X = new double[points.Count];
            double[] Y = new double[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                X[i] = points[i].X;
                Y[i] = points[i].Y;
            }

            // The identity mappings tell the plotter to read X coordinates from the first source
            // and Y coordinates from the second.
            EnumerableDataSource<double> xData = new EnumerableDataSource<double>(X);
            xData.SetXMapping(xx => xx);
            EnumerableDataSource<double> yData = new EnumerableDataSource<double>(Y);
            yData.SetYMapping(yy => yy);

            CompositeDataSource cds = new CompositeDataSource(xData, yData);

            LineGraph lineGraph = new LineGraph(cds);
            lineGraph.LinePen = new System.Windows.Media.Pen(lineBrush, 1);

            chartPlotter.Children.Add(lineGraph);
            chartPlotter.FitToView();
        }


        /// <summary>
        /// Adds a filled vertical band between two X values on the plot.
        /// </summary>
        private void addRangeBar(ChartPlotter chartPlotter, double from, double to, Brush fillBrush)
        {
            VerticalRange vertRange = new VerticalRange();
            vertRange.Value1 = from;
            vertRange.Value2 = to;
            vertRange.Fill =fillBrush;
            chartPlotter.Children.Add(vertRange);
        }

        /// <summary>
        /// Draws a horizontal segment at height y from X value from to X value to; showResults uses
        /// it to mark each working point's span in seconds.
        /// </summary>
        private void addRangeLine(ChartPlotter chartPlotter, double from, double to, double y, Brush strokeBrush) {
#pragma warning disable CS0219 // A(z) 'A' változó értéke soha nem lesz használatban
            Point A = new Point(from, y);
#pragma warning restore CS0219 // A(z) 'A' változó értéke soha nem lesz használatban
#pragma warning disable CS0219 // A(z) 'B' változó értéke soha nem lesz használatban
            Point B = new Point(to, y);
#pragma warning restore CS0219 // A(z) 'B' változó értéke soha nem lesz használatban
            Segment segment = new Segment();
            segment.StartPoint = new Point(from, y);
            segment.EndPoint = new Point(to, y);
            segment.Stroke = strokeBrush;
            chartPlotter.Children.Add(segment);
        }

        /// <summary>
        /// Saves directly whenever the panel's save-and-quit button is pressed.
        /// </summary>
        void Munkapont_SaveAndQuitButtonPressed(object sender, EventArgs e)
        {
            Save();
        }
    }
}
