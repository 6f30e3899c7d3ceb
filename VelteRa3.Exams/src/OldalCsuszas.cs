/*
 * Measures wheel toe-in or toe-out from a side-slip plate as one track measurement phase. Inditas
 * clears the stage flags, then each sample given to Vezerles moves through three stages: wait
 * until the last 500 shifts stay within 0.5 of each other and take their average as zero, wait for
 * the first sample off zero and start a 3-second timer, then, once that timer has stopped, finish
 * when the last 100 samples are back near zero. Kiertekeles turns the largest deviations either
 * side of zero into m/km and stores the larger one on the axle.
 */
using EldaTo.Hardware.Drivers;
using System;
using System.Linq;
using System.Windows.Forms;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Oldalcsúszásból a kerekek összetartásának / széttartásának mérése
    /// </summary>
    public class OldalCsuszas : TrackMeresiFazis
    {
        /// <summary>
        /// Becomes true once the zero reference is set; selects which Vezerles stage runs.
        /// </summary>
        private bool nullazva;
        /// <summary>
        /// Average shift of the zeroing window; the reference for the band checks, the result and
        /// the drawing.
        /// </summary>
        private double nulla;
        private bool megkezdve;
        /// <summary>
        /// While this Windows Forms timer is enabled, finishing is blocked, so at least 3 seconds
        /// pass between leaving zero and the end of the measurement.
        /// </summary>
        private Timer rahajtott = new Timer();

        ///Oldalcsuszós rázó képpont eltérés tűrésmezö
        private double turesmezo = 0.5;
        ///Nulla értékének mennyiségének mintaszáma
        private int nullazasMintaSzam = 500;
        ///Vissza nullázás mintaszáma
        private int visszaAlltNullaraMintaszam = 100;

        public OldalCsuszas(ITrackTesterDriver drv, RFDriver rfDrv, Jarmu jarmu, Tengely tengely) : base(drv, rfDrv, jarmu, tengely)
        {
            panel = new UcTrackMeasure();

            // 3000 ms minimum crossing time before a return to zero can end the run.
            rahajtott.Interval = 3000;
            rahajtott.Tick += Rahajtott_Tick;
        }

        public override void ResetPanel()
        {
            var panel = (UcTrackMeasure)this.panel;
            // Puts the shift gauge back to its centre for a new run.
            panel.hgShift.SetPinValue(0);
            panel.tdTengely.Value = tengely.jelzes.ToString();
        }

        public override bool Indithato(out MeresiFazis koztesFazis)
        {
            koztesFazis = null;
            return true;
        }

        public override void Inditas()
        {
            base.Inditas();
            nullazva = false;
            megkezdve = false;
            ((UcTrackMeasure)this.panel).tdTengely.Value = tengely.jelzes.ToString();
            Uzenet.Invoke("NULLÁZÁS");
        }

        public override void Megszakitas()
        {
            base.Megszakitas();
            Uzenet.Invoke("MEGSZAKÍTVA");
        }

        protected override void Kiertekeles()
        {
            var panel = (UcTrackMeasure)this.panel;
            // The names are swapped: max starts at MaxValue and collects the smallest shift, and
            // min starts at MinValue and collects the largest.
            double max = double.MaxValue, min = double.MinValue;
            double o, s;
            for (int i = 0; i < dataList.Count; i++)
            {
                if (dataList[i].Shift > min)
                    min = dataList[i].Shift;
                if (dataList[i].Shift < max)
                    max = dataList[i].Shift;
            }
            // o is how far the lowest sample fell below zero and s is how far the highest rose
            // above it, both scaled by 1000 over the plate length; for example nulla 2.0, lowest
            // 1.4, length 500 gives o = 0.6 × 2 = 1.2.
            o = (nulla - max) * (1000d / jarmu.csuszolapHossz);
            o = Math.Round(o, 2);
            s = (min - nulla) * (1000d / jarmu.csuszolapHossz);
            s = Math.Round(s, 2);

            // The larger side wins; on a tie the SZÉTTARTÁS branch runs, and toe-in is stored as a
            // negative number.
            if (o > s)
            {
                tengely.kerekOsszetartas = -o;
                Uzenet.Invoke($"ÖSSZETARTÁS\r\n{o.ToString()} m/km");
            }   
            else
            {
                tengely.kerekOsszetartas = s;
                Uzenet.Invoke($"SZÉTTARTÁS\r\n{s.ToString()} m/km");
            }

            tengely.kerekOsszetartasMegmerve = true;
            Leptetes = LeptetesiMod.KovetkezoInditas;
        }

        public override void Vezerles(object trackData)
        {
            if (Statusz == MeresiFazisStatusz.Fut)
            {
                base.Vezerles(trackData);
                var panel = (UcTrackMeasure)this.panel;
                if (!nullazva)
                {
                    // Needs strictly more than 500 samples, and only the latest 500 are averaged,
                    // so zero reflects the most recent stable stretch.
                    if (dataList.Count > nullazasMintaSzam && UtolsoMintakTuresmezoben(nullazasMintaSzam, turesmezo, out this.nulla))
                    {
                        nullazva = true;
                        Uzenet.Invoke("HAJTSON ÁT");
                        return;
                    }
                }
                else
                {
                    if (!megkezdve)
                    {
                        // A single sample outside the zero band is enough to start the crossing.
                        if (!UtolsoMintakNullan(1, turesmezo))
                        {
                            megkezdve = true;
                            rahajtott.Start();
                            return;
                        }
                    }
                    else
                    {
                        // Enabled turns false only after the timer's first tick stops it.
                        if (!rahajtott.Enabled && UtolsoMintakNullan(visszaAlltNullaraMintaszam, turesmezo))
                        {
                            Befejezes();
                        }
                    }
                }
            }
        }

        public override void Rajzolas()
        {
            // Before zeroing nulla is 0, so the raw shift is shown.
            if (data == null)
                return;

            ((UcTrackMeasure)panel).hgShift.SetPinValue((data.Shift - nulla) * 2);
        }

        /// <summary>
        /// Az új mintákból visszaadja, hogy van-e elég minta a méréshez amik között a különbség tűrésmezőn belül maradnak adott átlag esetén.
        /// </summary>
        /// <param name="mintaSzam">Mintavételek szama</param>
        /// <param name="turesmezo">Pozíció változásának hibatűrése legnagyobb legkisebb közötti különbség</param>
        /// <param name="atlag">A kapott értékek atlaga illetve referenciaként használjuk rá</param>
        private bool UtolsoMintakTuresmezoben(int mintaSzam, double turesmezo, out double atlag)
        {
            atlag = 0;
            if (dataList.Count < mintaSzam)
                return false;

            double min = double.MaxValue, max = double.MinValue;
            for (int i = dataList.Count - mintaSzam; i < dataList.Count; i++)
            {
                if (dataList[i].Shift < min)
                    min = dataList[i].Shift;
                if (dataList[i].Shift > max)
                    max = dataList[i].Shift;
                atlag += dataList[i].Shift;
            }
            // The sum always has mintaSzam terms, because of the count check above.
            atlag /= mintaSzam;

            // Passes only when the spread between the highest and lowest sample is at most the
            // tolerance.
            if (Math.Abs(min - max) > turesmezo)
                return false;
            return true;
        }

        /// <summary>
        /// Az új mintákból visszaadja, hogy mindegyikük a tűrésmezőn belül nullán van-e
        /// </summary>
        /// <param name="mintaSzam">Mintavételek szama</param>
        /// <param name="turesmezo">Pozíció változásának hibatűrése legnagyobb legkisebb közötti különbség</param>
        private bool UtolsoMintakNullan(int mintaSzam, double turesmezo)
        {
            if (dataList.Count < mintaSzam)
                return false;

            bool ok = true;
            for (int i = dataList.Count - mintaSzam; i < dataList.Count; i++)
            {
                // The band is inclusive: a shift exactly at nulla ± turesmezo still counts as on
                // zero.
                if ((dataList[i].Shift < nulla && dataList[i].Shift < nulla - turesmezo) || (dataList[i].Shift > nulla && dataList[i].Shift > nulla + turesmezo))
                { ok = false; break; }
            }
            if (!ok)
                return false;
            return true;
        }

        #region Timer
        private void Rahajtott_Tick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes the timer fire only once per start.
            rahajtott.Stop();
        }
        #endregion
    }
}
