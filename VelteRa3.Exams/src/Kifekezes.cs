/*
 * Runs one brake-test phase that records how brake force rises as the operating force (pedal force
 * or air pressure) is raised, or brake force alone when the brake has no measured operating force.
 * Indithato lets the phase start only once friction has been measured on every measured side and
 * the tester is running, and otherwise hands back a cached tester-start phase. Inditas clears the
 * per-run state (megtaposta, PC, valtozoMegmerve) and enables the operating-force input. Vezerles
 * decides from each sample when to finish, Rajzolas shows the sample on the gauge, and Kiertekeles
 * turns the collected samples into peak force, operating-force points and work points.
 */
using VelteRa.Common;
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Maximális fékerőmérési fázis
    /// </summary>
    public class Kifekezes : FekMeresiFazis
    {                
        /// <summary>
        /// Created on the first Indithato call that finds the tester stopped, then reused on every
        /// later call.
        /// </summary>
        FekpadInditas fekpadInditas;
        /// <summary>
        /// Set by Vezerles once any measured side exceeds twice its FSmax plus 5; it stays set
        /// until Inditas clears it. Until then the stopping logic in Vezerles does nothing.
        /// </summary>
        private bool megtaposta;

        /// <summary>
        /// Handles the panel's save-and-quit button, wired up in the constructor.
        /// </summary>
        private void Kifekezes_SaveAndQuitButtonPressed(object sender, System.EventArgs e)
        {
            this.Save();
        }

        /// <summary>
        /// Maximális fékerőmérő fázis konstruktora
        /// </summary>
        /// <param name="drv">Fékpadvezérlőpanel meghajtó</param>
        /// <param name="rfDrv">Gombik meghajtó</param>
        /// <param name="jarmu">A mérés alatt álló jármű</param>
        /// <param name="fek">Az alkalmazandó fékrendszer</param>
        public Kifekezes(IBrakeTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Fek fek)
            : base(drv, rfDrv, jarmu, fek)
        {
            // The panel must be a UcBrakeMeasure, because ResetPanel, Vezerles and Rajzolas all
            // cast it to that type.
            panel = new UcBrakeMeasure();
            ((UcBrakeMeasure)panel).SaveAndQuitButtonPressed += Kifekezes_SaveAndQuitButtonPressed;
        }

        /// <summary>
        /// Chains to the main constructor, so the panel is built first, and then stores the side
        /// used to choose the gauge pin for a single measured side.
        /// </summary>
        public Kifekezes(IBrakeTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Fek fek, Side osszkerekOldal)
            : this(drv, rfDrv, jarmu, fek)
        {
            this.osszkerekOldal = osszkerekOldal;
        }

        #region MeresiFazis tagjai
        /// <summary>
        /// Panel alaphelyzetbe állítása
        /// </summary>
        public override void ResetPanel()
        {
            // Restores every gauge scale, pin, caption and label that Rajzolas may have enlarged
            // or filled during the previous run.
            UcBrakeMeasure u = (UcBrakeMeasure)panel;

            // Fejlécek
            u.tdAxle.Value = tengely.jelzes + "   " + fek.fekrendszer.ToString()[0];
            // The text next to the axle mark is the first character of the brake system's enum
            // name.
            u.tdPhase.Value = "KIF";

            // Mutatók
            if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
            {
                // Truck testers start at 15000 N full scale and the others at 2500 N; Rajzolas
                // doubles these when a pin overloads.
                u.rgGauge.SetOuterScale(15000);
            }
            else
            {
                u.rgGauge.SetOuterScale(2500);
            }
            // All pins and labels are set back to zero so nothing from the previous run stays on
            // screen.
            u.rgGauge.SetInnerPinValue(0);
            u.rgGauge.SetOuterPin1Value(0);
            u.rgGauge.SetOuterPin2Value(0);
            u.tdBrakeLeft.Value = "0";
            u.tdBrakeRight.Value = "0";
            // With one measured side there is no left/right difference to show, so the lower
            // display is hidden.
            if (mertOldal.Count == 1)
            {
                u.rgGauge.SetScaleCaptionOuter("Fékerő [N]");
                u.rgGauge.LowerDisplayVisible = false;
                // On a single side, caliper testers and the left side use pin 1 and the left
                // label. Otherwise pin 1 and the left label are hidden.
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.BikeBrakeTester || osszkerekOldal == Side.Left)
                {
                    // The label hidden here must match the branch Rajzolas uses, because Rajzolas
                    // writes only to the pin and label that stay visible.
                    u.rgGauge.OuterPin2Visible = false;
                    u.tdBrakeRight.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    u.rgGauge.OuterPin1Visible = false;
                    u.tdBrakeLeft.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                // With two sides, the lower display shows the left/right difference that Rajzolas
                // computes.
                u.rgGauge.SetScaleCaptionOuter("Fékerők [N]");
                
                u.rgGauge.SetLowerDisplayCaption("Fékerő eltérés [%]");
                u.rgGauge.SetLowerDisplayText("0");
            }
            // The middle pin and range are hidden in every mode; the inner pin carries either
            // average brake force or operating force.
            u.rgGauge.MiddlePinExtensionVisible = false;
            u.rgGauge.RangeVisible = false;
            u.rgGauge.MiddlePinVisible = false;
            u.rgGauge.SetUpperDisplayText("0");
            // Without operating force, the inner scale shows average brake force and uses the same
            // full scale as the outer scale.
            if (fek.fekMeresMukodtetoEroNelkul)
            {
                u.rgGauge.SetScaleCaptionInner("Fékerő átlag [N]");
                u.rgGauge.SetUpperDisplayCaption("Fékerő átlag [N]");

                u.rgGauge.MiddlePinVisible = false;
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                {
                    u.rgGauge.SetInnerScale(15000);
                }
                else
                {
                    u.rgGauge.SetInnerScale(2500);
                }
            }
            else
            {
                // The inner scale starts at 250 N for pedal force and 10 bar for air pressure;
                // Rajzolas raises these to 500 and 20 on overload.
                if (fek.mukodteroEro == OperatingPower.PedalPower)
                {
                    u.rgGauge.SetInnerScale(250);
                    u.rgGauge.SetScaleCaptionInner("Pedálerő [N]");
                    u.rgGauge.SetUpperDisplayCaption("Pedálerő [N]");
                }
                else
                {
                    u.rgGauge.SetInnerScale(10);
                    u.rgGauge.SetScaleCaptionInner("Levegőnyomás [bar]");
                    u.rgGauge.SetUpperDisplayCaption("Levegőnyomás [bar]");
                }
            }
        }

        /// <summary>
        /// Lekérdezi, hogy a fázis elindítható-e
        /// </summary>
        /// <param name="koztesFazis">Ha nem indítható, akkor megadja, hogy milyen fázisra van szükség</param>
        /// <returns></returns>
        public override bool Indithato(out MeresiFazis koztesFazis)
        {
            // Null unless the tester must be started first; a missing friction measurement returns
            // false with null.
            koztesFazis = null;

            // Szükséges-e fékpad indítás
            if ((mertOldal.Count == 2 && (!fek.oldalak[Side.Left].surlodasMegmerve || !fek.oldalak[Side.Right].surlodasMegmerve)) ||
                (mertOldal.Count == 1 && !mertOldal[0].surlodasMegmerve))
            {
                // Friction has to be measured before this phase. With two sides the check uses the
                // brake's own left and right entries; with one side it uses the measured side.
                Uzenet.Invoke("SURLÓDÁSMÉRÉS SZÜKSÉGES");
                return false;
            }
            else
            {
                // Once the tester is running the phase may start, and no intermediate phase is
                // needed.
                if (drv.IsStarted)
                    return true;
                else
                {
                    // The cached start phase keeps the osszkerekOldal of the first call, even if
                    // later calls would pass another value.
                    if (fekpadInditas == null)
                        fekpadInditas = new FekpadInditas(drv, rfDrv, jarmu, fek, osszkerekOldal);

                    // Returning false with a phase tells the caller which phase must come before
                    // this one.
                    koztesFazis = fekpadInditas;
                    return false;
                }
            }
        }

        /// <summary>
        /// Indít egy mérést
        /// </summary>
        public override void Inditas()
        {
            // The base start runs first, and this phase's own state is reset after it.
            base.Inditas();

            // Clearing the latch means Vezerles cannot end a new run until the brake is pressed
            // hard again.
            megtaposta = false;

            // PC = 0 means not yet captured, and Vezerles fills it during the run; valtozoMegmerve
            // becomes true only when Kiertekeles succeeds.
            foreach (FekOldal f in mertOldal)
            {
                f.valtozoMegmerve = false;
                f.PC = 0;
            }
            
            // Only the input matching the brake's operating force is enabled, and none is enabled
            // when the brake has no measured operating force.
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
        /// Kiértékeli a mérés során kapott adatokat
        /// </summary>
        protected override void Kiertekeles()
        {
            // Used as the rounding precision: 0 decimals for pedal force and 2 for air pressure.
            int decimals;
            // Fewer than 10 samples are too few to evaluate. The tester is stopped, the side
            // values stay as they were, and stepping is set to none.
            if (dataList.Count < 10)
            {
                drv.Stop();
                Uzenet.Invoke("KEVÉS ADAT");
                Leptetes = LeptetesiMod.Semmi;
                return;
            }

            // Each side's values are cleared first, because a value of 0 also serves as "not found
            // yet" in the scans below.
            foreach (FekOldal f in mertOldal)
            {
                f.P0 = 0;
                f.P50 = 0;
                f.P100 = 0;
                // Famax starts at 0, so if a side never reads a positive force its Famax stays 0.
                f.Famax = 0;

                // Az oldal F_a-jának megkeresése
                foreach (BrakeData b in dataList)
                {
                    if (b.Side[f.oldal].BrakePower > f.Famax)
                        f.Famax = b.Side[f.oldal].BrakePower;
                }

                // The operating-force points are computed only when the brake has a measured
                // operating force; otherwise P0, P50 and P100 stay 0.
                if (!fek.fekMeresMukodtetoEroNelkul)
                {
                    // üzemi erő csökkenő ágon, hogy mikor csúszott csak meg az oldal
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        // P50 is the operating force at the first sample above half of Famax, and
                        // P100 at the first sample reaching Famax. Example: with Famax 3000, P50
                        // is taken at the first sample above 1500. A match whose operating force
                        // is 0 leaves the value at 0, so a later sample can still fill it.
                        if (f.P50 == 0 && dataList[i].Side[f.oldal].BrakePower > f.Famax / 2)
                            f.P50 = dataList[i].OperatingPower;
                        if (f.P100 == 0 && dataList[i].Side[f.oldal].BrakePower >= f.Famax)
                            f.P100 = dataList[i].OperatingPower;
                    }

                    // üzemi erő növekvő ágon, hogy mikor csúszott csak meg az oldal                
                    for (int i = dataList.Count - 1; i >= 0; i--)
                    {
                        // This scan runs backward, so P0 is the operating force at the latest
                        // sample whose force is at or below FSmax.
                        if (f.P0 == 0 && dataList[i].Side[f.oldal].BrakePower <= f.FSmax)
                            f.P0 = dataList[i].OperatingPower;
                    }

                    // A max. üzemi erők kerekítése
                    decimals = 0;
                    if (fek.mukodteroEro == OperatingPower.AirPressure)
                        decimals = 2;
                    // Math.Round with no rounding mode rounds midpoints to even, for example 2.345
                    // bar becomes 2.34.
                    f.P0 = System.Math.Round(f.P0, decimals);
                    f.P50 = System.Math.Round(f.P50, decimals);
                    f.P100 = System.Math.Round(f.P100, decimals);
                }
            }

            // A kért munkapontokon
            foreach (FekOldal f in mertOldal)
            {
                // Each work point is a share of an average taken over all measured sides, so every
                // side gets the same work points.
                for (int i = 0; i < fek.munkapontokSzama; i++)
                {
                    if (fek.fekMeresMukodtetoEroNelkul)
                    {
                        // The peak forces of all measured sides are averaged for each work point,
                        // not only the peak of the current side.
                        double FNsum = 0;
                        foreach (FekOldal fOut in mertOldal)
                        {
                            FNsum += fOut.Famax;
                        }
                        // Example: Famax 3000 and 2000 average to 2500. With felsoMunkapontHelye
                        // 0.8 and 4 work points, FN comes out as 500, 1000, 1500 and 2000 for i =
                        // 0 to 3.
                        FNsum /= mertOldal.Count;

                        // Az adott munkapont fékerejének becslése
                        f.munkapontok[i].FN = System.Math.Round(FNsum * jarmu.felsoMunkapontHelye / fek.munkapontokSzama * (i + 1));
                    }
                    else
                    {
                        // Az adott munkapont fékerejének becslése
                        double pNsum = 0;
                        // With operating force, the work points spread the average P100 the same
                        // way, so the last point is at felsoMunkapontHelye times that average.
                        foreach (FekOldal fOut in mertOldal)
                        {
                            pNsum += fOut.P100;
                        }
                        // Example: P100 values of 6.0 and 5.0 bar average to 5.5; with 0.8 and 2
                        // work points, PN becomes 2.2 and 4.4.
                        pNsum /= mertOldal.Count;

                        // Az adott munkapont fékerejének becslése                    
                        decimals = 0;
                        if (fek.mukodteroEro == OperatingPower.AirPressure)
                            decimals = 2;
                        f.munkapontok[i].PN = System.Math.Round(pNsum * jarmu.felsoMunkapontHelye / fek.munkapontokSzama * (i + 1), decimals);
                    }
                }
                // This flag is set only here, after a full evaluation, and Inditas clears it
                // again.
                f.valtozoMegmerve = true;
            }
            // After a successful evaluation the next measurement can start.
            Leptetes = LeptetesiMod.KovetkezoInditas;
        }

        /// <summary>
        /// Runs for each incoming sample. It reads data and the sliding state after the base call
        /// has processed the sample.
        /// </summary>
        public override void Vezerles(object brakeData)
        {
            base.Vezerles(brakeData);

            UcBrakeMeasure u = (UcBrakeMeasure)panel;

            // When sliding has ended, the phase finishes at once and no other checks run.
            if (csuszasVege)
            {
                this.Befejezes();
                return;
            }
            else
            {
                // Stays true only if every measured side is at or below 1.5 times its FSmax plus
                // 5.
                bool alacsonyEros = true;

                foreach (FekOldal f in mertOldal)
                {
                    // Records the operating force at the first sample where
                    // csuszasMiattLeallitasTick is nonzero, once per run.
                    if (!fek.fekMeresMukodtetoEroNelkul && f.PC == 0 && csuszasMiattLeallitasTick != 0)
                        f.PC = data.OperatingPower;

                    // Example: with FSmax 100, a side above 205 N sets the latch, and a side above
                    // 155 N means the force is no longer low.
                    if (data.Side[f.oldal].BrakePower > f.FSmax * 2 + 5)
                        megtaposta = true;
                    if (data.Side[f.oldal].BrakePower > f.FSmax * 1.5 + 5)
                        alacsonyEros = false;
                }
                // Before the latch is set, the force can rise and fall freely without ending the
                // phase.
                if (megtaposta)
                {
                    // If the watch is stopped and every side has dropped back to low force after a
                    // hard press, the phase finishes.
                    if (u.rgGauge.WatchStopped)
                    {
                        if (alacsonyEros)
                        {
                            Befejezes();
                            return;
                        }
                        else
                        {
                            // The watch starts with the axle's T0 only while
                            // csuszasMiattLeallitasTick is 0.
                            if (csuszasMiattLeallitasTick == 0)
                            {
                                u.rgGauge.StartWatch(tengely.T0);
                            }
                        }
                    }
                    else
                    {
                        // While the watch runs and force is still high, it is started again with
                        // T0 when csuszasMiattLeallitasTick is 0, and stopped otherwise. A
                        // low-force sample leaves it running.
                        if (!alacsonyEros)
                        {
                            if (csuszasMiattLeallitasTick == 0)
                            {
                                u.rgGauge.StartWatch(tengely.T0);
                            }
                            else
                                u.rgGauge.StopWatch();
                        }
                    }
                }
            }
        }

                        
        /// <summary>
        /// A rajzolási folyamatokért felelős
        /// </summary>
        public override void Rajzolas()
        {
            // Nothing is drawn until a sample has arrived.
            if (data is null)
            {
                return;
            }
            UcBrakeMeasure u = (UcBrakeMeasure)panel;

            // Without operating force, the inner pin shows brake force: one side's value, or the
            // integer average of both sides.
            if (fek.fekMeresMukodtetoEroNelkul)
            {
                int fekero = 0;
                if (mertOldal.Count == 1)
                {
                    fekero = data.Side[mertOldal[0].oldal].BrakePower;
                }
                else
                {
                    // Integer division truncates, so 1001 and 1000 average to 1000.
                    fekero = (data.Side[Side.Left].BrakePower + data.Side[Side.Right].BrakePower) / 2;
                }


                // The rounded average is shown on both the inner pin and the upper display.
                u.rgGauge.SetInnerPinValue(fekero);
                u.rgGauge.SetUpperDisplayText(fekero.ToString());

                // On overload the inner and outer scales are doubled together, so the two stay
                // comparable.
                if (u.rgGauge.InnerPinOverload)
                {
                    if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                    {
                        u.rgGauge.SetInnerScale(30000);
                        u.rgGauge.SetOuterScale(30000);
                    }
                    else
                    {
                        u.rgGauge.SetInnerScale(5000);
                        u.rgGauge.SetOuterScale(5000);
                    }
                }
            }
            else
            {
                // With operating force, the inner pin shows the raw operating force of the sample.
                u.rgGauge.SetInnerPinValue(data.OperatingPower);
                double aru = data.OperatingPower;
                if (fek.mukodteroEro != OperatingPower.AirPressure)
                {
                    u.rgGauge.SetUpperDisplayText(aru.ToString());
                }
                else
                {
                    // Air pressure is shown with two decimals, for example 6.5 as "6.50"; pedal
                    // force uses the default format.
                    u.rgGauge.SetUpperDisplayText(aru.ToString("F02"));
                }
                // Overload doubles the start scale set by ResetPanel: 10 to 20 bar, or 250 to 500
                // N.
                if (u.rgGauge.InnerPinOverload)
                {
                    if (fek.mukodteroEro == OperatingPower.AirPressure)
                    {
                        u.rgGauge.SetInnerScale(20);
                    }
                    else
                    {
                        u.rgGauge.SetInnerScale(500);
                    }
                }
            }

            // This uses the same condition ResetPanel used to pick the visible pin and label, so
            // the value never goes to a hidden pin.
            if (mertOldal.Count == 1)
            {
                // The single-side value goes to the pin and the label left visible by ResetPanel.
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.BikeBrakeTester || osszkerekOldal == Side.Left)
                {
                    u.rgGauge.SetOuterPin1Value(data.Side[mertOldal[0].oldal].BrakePower);
                    u.tdBrakeLeft.Value = data.Side[mertOldal[0].oldal].BrakePower.ToString();
                }
                else
                {
                    u.rgGauge.SetOuterPin2Value(data.Side[mertOldal[0].oldal].BrakePower);
                    u.tdBrakeRight.Value = data.Side[mertOldal[0].oldal].BrakePower.ToString();
                }
            }
            else
            {
                // The outer scale is widened here on overload; the final check below can set it
                // again.
                u.rgGauge.SetOuterPin1Value(data.Side[Side.Left].BrakePower);
                u.rgGauge.SetOuterPin2Value(data.Side[Side.Right].BrakePower);
                if (u.rgGauge.OuterPin1Overload || u.rgGauge.OuterPin2Overload)
                {
                    if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                    {
                        u.rgGauge.SetOuterScale(30000);
                    }
                    else
                    {
                        u.rgGauge.SetOuterScale(5000);
                    }
                }

                // Mutatók feliratai
                u.tdBrakeLeft.Value = data.Side[Side.Left].BrakePower.ToString();
                u.tdBrakeRight.Value = data.Side[Side.Right].BrakePower.ToString();
                // The difference is taken as a percentage of the larger side. Example: left 1000,
                // right 750 gives 25, and Convert.ToInt32 rounds the result to the nearest whole
                // number.
                if (data.Side[Side.Left].BrakePower > data.Side[Side.Right].BrakePower)
                {
                    // The left > right branch has left at least 1, so this zero test is true only
                    // in the else branch below.
                    if (data.Side[Side.Left].BrakePower == 0)
                    {
                        if (data.Side[Side.Right].BrakePower == 0)
                            u.rgGauge.SetLowerDisplayText("0");
                        else
                            u.rgGauge.SetLowerDisplayText("100");
                    }
                    else
                        u.rgGauge.SetLowerDisplayText(System.Convert.ToInt32((double)(data.Side[Side.Left].BrakePower - data.Side[Side.Right].BrakePower) / (double)data.Side[Side.Left].BrakePower * 100).ToString());
                }
                else
                {
                    // When the sides are equal this branch is taken. Both at 0 shows "0";
                    // otherwise the difference is 0 percent.
                    if (data.Side[Side.Right].BrakePower == 0)
                    {
                        if (data.Side[Side.Left].BrakePower == 0)
                            u.rgGauge.SetLowerDisplayText("0");
                        else
                            u.rgGauge.SetLowerDisplayText("100");
                    }
                    else
                        u.rgGauge.SetLowerDisplayText(System.Convert.ToInt32((double)(data.Side[Side.Right].BrakePower - data.Side[Side.Left].BrakePower) / (double)data.Side[Side.Right].BrakePower * 100).ToString());
                }
            }
            // Only visible outer pins count here. This covers the single-side case, where the
            // two-side branch above never widens the scale, and also widens the inner scale when
            // it shows brake force.
            if (u.rgGauge.OuterPin1Visible && (u.rgGauge.OuterPin1Overload) || u.rgGauge.OuterPin2Visible && (u.rgGauge.OuterPin2Overload))
            {
                if (tengely.hasznalandoFekpadTipus == PveBrakeTesterDriver.MechTypes.TruckBrakeTester)
                {
                    u.rgGauge.SetOuterScale(30000);
                    if (fek.fekMeresMukodtetoEroNelkul)
                        u.rgGauge.SetInnerScale(30000);
                }
                else
                {
                    u.rgGauge.SetOuterScale(5000);
                    if (fek.fekMeresMukodtetoEroNelkul)
                        u.rgGauge.SetInnerScale(5000);
                }
            }
        }
        #endregion

    }
}
