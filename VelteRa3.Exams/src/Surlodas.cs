/*
 * Measures the brake force on each measured side of one brake over a timed window run by the
 * gauge's watch. While the rollers are stopped, Indithato hands control to a cached FekpadInditas.
 * Inditas starts the watch and enables the operating-force sensor. Vezerles restarts the window
 * whenever the operating force rises above PT, and ends the phase once the watch has stopped with
 * the force at or below PT. Kiertekeles stores each side's average and maximum force. ResetPanel
 * must run before Vezerles because ResetPanel computes PT.
 */
using VelteRa.Common;
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using System;
using System.Timers;
using System.Windows;

namespace VelteRa3.Exams
{
    public class Surlodas : FekMeresiFazis
    {
        /// <summary>
        /// Created on the first Indithato call that finds the driver stopped, then reused with the
        /// same all-wheel side.
        /// </summary>
        FekpadInditas fekpadInditas;
        /// <summary>
        /// Operating-force threshold. ResetPanel sets it only when the brake is measured with
        /// operating force, which is the only case in which Vezerles and the gauge range use it.
        /// </summary>
        double PT;

        /// <summary>
        /// The panel's save-and-quit button saves through Save.
        /// </summary>
        private void Surlodas_SaveAndQuitButtonPressed(object sender, EventArgs e)
        {
            Save();
        }

        public Surlodas(IBrakeTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Fek fek)
            : base(drv, rfDrv, jarmu, fek)
        {
            panel = new UcBrakeMeasure();
            ((UcBrakeMeasure)panel).SaveAndQuitButtonPressed += Surlodas_SaveAndQuitButtonPressed;
        }
        public Surlodas(IBrakeTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Fek fek, Side osszkerekOldal)
            : this(drv, rfDrv, jarmu, fek)
        {
            this.osszkerekOldal = osszkerekOldal;
        }
        /// <summary>
        /// Hides the base Panel with a version typed to the measure panel.
        /// </summary>
        public new UcBrakeMeasure Panel() => (UcBrakeMeasure)panel;

        /// <summary>
        /// The axle readout is the axle mark followed by the first character of the brake system's
        /// name. The outer scale is 15000 on the truck tester and 2500 otherwise.
        /// </summary>
        public override void ResetPanel()
        {
            UcBrakeMeasure thisPanel = (UcBrakeMeasure)panel;

            thisPanel.tdAxle.Value = tengely.jelzes + "   " + fek.fekrendszer.ToString()[0];
            thisPanel.tdPhase.Value = "SUR";

            if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
            {
                thisPanel.rgGauge.SetOuterScale(15000);
            }
            else
            {
                thisPanel.rgGauge.SetOuterScale(2500);
            }
            thisPanel.rgGauge.SetOuterPin1Value(0);
            thisPanel.rgGauge.SetOuterPin2Value(0);

            thisPanel.tdBrakeLeft.Value = "0";
            thisPanel.tdBrakeRight.Value = "0";

            // With one measured side, only one pin and readout stay visible: the left ones for the
            // bike tester or a left all-wheel run, the right ones otherwise. Two sides also get
            // the difference display.
            if (mertOldal.Count == 1)
            {
                thisPanel.rgGauge.SetScaleCaptionOuter("Fékerő [N]");
                thisPanel.rgGauge.LowerDisplayVisible = false;
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.BikeBrakeTester || osszkerekOldal == Side.Left)
                {
                    thisPanel.rgGauge.OuterPin2Visible = false;
                    thisPanel.tdBrakeRight.Visibility = Visibility.Hidden;
                }
                else
                {
                    thisPanel.rgGauge.OuterPin1Visible = false;
                    thisPanel.tdBrakeLeft.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                thisPanel.rgGauge.SetScaleCaptionOuter("Fékerők [N]");
                thisPanel.rgGauge.SetLowerDisplayCaption("Fékerő eltérés [%]");
                thisPanel.rgGauge.SetLowerDisplayText("0");
            }

            thisPanel.rgGauge.MiddlePinExtensionVisible = false;
            thisPanel.rgGauge.SetUpperDisplayText("0");

            // Without operating force, the inner scale shows the average brake force on the same
            // range as the outer scale. Otherwise it shows pedal force up to 250 or air pressure
            // up to 10, and marks the band from PT/2 to PT.
            if (fek.fekMeresMukodtetoEroNelkul)
            {
                thisPanel.rgGauge.RangeVisible = false;

                thisPanel.rgGauge.SetScaleCaptionInner("Fékerő átlag [N]");
                thisPanel.rgGauge.SetUpperDisplayCaption("Fékerő átlag [N]");

                thisPanel.rgGauge.MiddlePinVisible = false;
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                {
                    thisPanel.rgGauge.SetInnerScale(15000);
                }
                else
                {
                    thisPanel.rgGauge.SetInnerScale(2500);
                }
            }
            else
            {
                PT = MeresUtil.SzamitPT(jarmu, fek, 0, true);
                thisPanel.rgGauge.SetRange(PT / 2, PT);
                thisPanel.rgGauge.RangeVisible = true;

                thisPanel.rgGauge.MiddlePinVisible = true;
                if (fek.mukodteroEro == OperatingPower.PedalPower)
                {
                    thisPanel.rgGauge.SetInnerScale(250);
                    thisPanel.rgGauge.SetScaleCaptionInner("Pedálerő [N]");
                    thisPanel.rgGauge.SetUpperDisplayCaption("Pedálerő [N]");
                }
                else
                {
                    thisPanel.rgGauge.SetInnerScale(10);
                    thisPanel.rgGauge.SetScaleCaptionInner("Levegőnyomás [bar]");
                    thisPanel.rgGauge.SetUpperDisplayCaption("Levegőnyomás [bar]");
                }
            }
        }
        /// <summary>
        /// Ready only once the driver has started. Until then it returns false with the roller
        /// start phase to run first, whose own Indithato accepts only a stopped driver.
        /// </summary>
        public override bool Indithato(out MeresiFazis koztesFazis)
        {
            if (drv.IsStarted)
            {
                koztesFazis = null;
                return true;
            }
            else
            {
                if (fekpadInditas == null)
                {
                    fekpadInditas = new FekpadInditas(drv, rfDrv, jarmu, fek, osszkerekOldal);
                }
                koztesFazis = fekpadInditas;
                return false;
            }
        }
        /// <summary>
        /// Starts the watch with the owner's T0 and clears every measured side's done flag, so a
        /// side counts as measured only after this run's Kiertekeles. The matching sensor on rfDrv
        /// is enabled only when operating force is measured.
        /// </summary>
        public override void Inditas()
        {
            base.Inditas();
            ((UcBrakeMeasure)panel).rgGauge.StartWatch(fek.owner.T0);
            foreach (var o in mertOldal)
            {
                o.surlodasMegmerve = false;
            }
            if (!fek.fekMeresMukodtetoEroNelkul)
            {
                if (fek.mukodteroEro == OperatingPower.AirPressure)
                {
                    rfDrv.EnableAirPressure();
                }
                else
                {
                    rfDrv.EnablePedalPower();
                }
            }
        }
        /// <summary>
        /// Stops the watch so a later Inditas starts it again from the beginning.
        /// </summary>
        public override void Megszakitas()
        {
            base.Megszakitas();
            ((UcBrakeMeasure)panel).rgGauge.StopWatch();
        }
        /// <summary>
        /// Fewer than 50 samples stops the driver and ends the phase with a message.
        /// </summary>
        protected override void Kiertekeles()
        {
            if (dataList.Count < 50)
            {
                drv.Stop();
                Uzenet("KEVÉS ADAT");
                Leptetes = LeptetesiMod.Semmi;
            }
            else
            {
                // FS is the sum divided by the sample count, which is at least 50 here, rounded by
                // Math.Round's default to-even rule, so an average of 120.5 gives 120. FSmax is
                // the largest sample and is never below 0, since it starts there.
                foreach (var o in mertOldal)
                {
                    o.FS = 0;
                    o.FSmax = 0;
                    int i = 0;
                    foreach (var data in dataList)
                    {
                        o.FS = o.FS + data.Side[o.oldal].BrakePower;
                        if (data.Side[o.oldal].BrakePower > o.FSmax)
                        {
                            o.FSmax = data.Side[o.oldal].BrakePower;
                        }
                        i++;
                    }
                    o.FS = Math.Round(o.FS / i);
                    o.surlodasMegmerve = true;
                }
                Leptetes = LeptetesiMod.KovetkezoInditas;
            }
        }
        /// <summary>
        /// Without operating force, the phase ends as soon as the watch stops.
        /// </summary>
        public override void Vezerles(object brakeData)
        {
            base.Vezerles(brakeData);
            var thisPanel = (UcBrakeMeasure)panel;
            if (fek.fekMeresMukodtetoEroNelkul)
            {
                if (thisPanel.rgGauge.WatchStopped)
                {
                    if (tengely.jelzes == 'A' && fek.fekrendszer == BrakeSystem.Service)
                    {
                        Exponalas();
                    }
                    Befejezes();
                }
            }
            else
            {
                // A force above PT while the watch runs restarts the watch with the axle's T0 and
                // empties the samples, so the samples kept are those since the force last rose
                // above PT. If the watch has stopped but the force is still above PT, the phase
                // does not end; the check repeats on the next sample.
                if (thisPanel.rgGauge.WatchStopped)
                {
                    if (data.OperatingPower <= PT)
                    {
                        // Only axle 'A' with the service brake runs Exponalas before Befejezes.
                        if (tengely.jelzes == 'A' && fek.fekrendszer == BrakeSystem.Service)
                        {
                            Exponalas();
                        }
                        Befejezes();
                    }
                }
                else
                {
                    if (data.OperatingPower > PT)
                    {
                        thisPanel.rgGauge.StartWatch(tengely.T0);
                        clearDataList();
                    }
                }
            }
        }
        public override void Rajzolas()
        {
            if (data == null) return;
            var thisPanel = (UcBrakeMeasure)panel;
            // The inner pin shows brake force when no operating force is measured: the single
            // measured side, or the average of both sides with integer division, so 301 and 300
            // give 300.
            if (fek.fekMeresMukodtetoEroNelkul)
            {
                int act = 0;
                if (mertOldal.Count == 1)
                {
                    act = data.Side[mertOldal[0].oldal].BrakePower;
                }
                else
                {
                    act = (data.Side[Side.Left].BrakePower +
                        data.Side[Side.Right].BrakePower) / 2;
                }
                thisPanel.rgGauge.SetInnerPinValue(act);
                thisPanel.rgGauge.SetUpperDisplayText(act.ToString());
            }
            else
            {
                // Otherwise it shows the operating force, with two decimals when that force is air
                // pressure.
                thisPanel.rgGauge.SetInnerPinValue(data.OperatingPower);
                double act = data.OperatingPower;
                if (fek.mukodteroEro != OperatingPower.AirPressure)
                {
                    thisPanel.rgGauge.SetUpperDisplayText(act.ToString());
                }
                else
                {
                    thisPanel.rgGauge.SetUpperDisplayText(act.ToString("F02"));
                }
            }

            if (mertOldal.Count == 1)
            {
                // With one side measured, the value goes to the pin and the readout that ResetPanel
                // keeps visible.
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.BikeBrakeTester || osszkerekOldal == Side.Left)
                {
                    thisPanel.rgGauge.SetOuterPin1Value(data.Side[mertOldal[0].oldal].BrakePower);
                    thisPanel.tdBrakeLeft.Value = data.Side[mertOldal[0].oldal].BrakePower.ToString();
                }
                else
                {
                    thisPanel.rgGauge.SetOuterPin2Value(data.Side[mertOldal[0].oldal].BrakePower);
                    thisPanel.tdBrakeRight.Value = data.Side[mertOldal[0].oldal].BrakePower.ToString();
                }
            }
            else
            {
                thisPanel.rgGauge.SetOuterPin1Value(data.Side[Side.Left].BrakePower);
                thisPanel.rgGauge.SetOuterPin2Value(data.Side[Side.Right].BrakePower);
                thisPanel.tdBrakeLeft.Value = data.Side[Side.Left].BrakePower.ToString();
                thisPanel.tdBrakeRight.Value = data.Side[Side.Right].BrakePower.ToString();

                // The lower display shows the difference as a percentage of the larger side,
                // rounded by Convert.ToInt32: left 400 and right 300 give 100 / 400 * 100 = 25.
                // Both sides at 0 show 0, and a larger side of 0 against a nonzero other side
                // shows 100.
                if (data.Side[Side.Left].BrakePower > data.Side[Side.Right].BrakePower)
                {
                    if (data.Side[Side.Left].BrakePower == 0)
                    {
                        if (data.Side[Side.Right].BrakePower == 0)
                        {
                            thisPanel.rgGauge.SetLowerDisplayText("0");
                        }
                        else
                        {
                            thisPanel.rgGauge.SetLowerDisplayText("100");
                        }
                    }
                    else
                    {
                        thisPanel.rgGauge.SetLowerDisplayText(Convert.ToInt32((double)(data.Side[Side.Left].BrakePower - data.Side[Side.Right].BrakePower) / data.Side[Side.Left].BrakePower * 100).ToString());
                    }
                }
                else
                {
                    if (data.Side[Side.Right].BrakePower == 0)
                    {
                        if (data.Side[Side.Left].BrakePower == 0)
                        {
                            thisPanel.rgGauge.SetLowerDisplayText("0");
                        }
                        else
                        {
                            thisPanel.rgGauge.SetLowerDisplayText("100");
                        }
                    }
                    else
                    {
                        thisPanel.rgGauge.SetLowerDisplayText(Convert.ToInt32((double)(data.Side[Side.Right].BrakePower - data.Side[Side.Left].BrakePower) / data.Side[Side.Right].BrakePower * 100).ToString());
                    }
                }
            }
        }
    }
}
