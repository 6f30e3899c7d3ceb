/*
 * Builds and runs a brake diagnostic on a brake-tester rig, then writes the results into the
 * worksheet XML. Prepare queues the measurement phases for each brake of each axle and enables the
 * brake driver. After the run, ShowDataScreen shows the collected data, and SaveAndQuit writes one
 * MERES record. The record holds the per-side values, the work points and a time/force diagram for
 * every measured brake. All three methods read and change the shared jarmu model and the munkalap
 * document that come from the base class. SaveAndQuit also attaches a photo if the examination has
 * none yet.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using EldaTo.Hardware.Drivers;
using EldaTo.Visual;
using EldaTo.Toolbox;
using VelteRa.Common;

namespace VelteRa3.Exams
{
    public class FekDiagMeresVezerlo : FekLengMeresVezerlo
    {

        public FekDiagMeresVezerlo(XmlDocument munkalap, XmlDocument konfig, XmlDocument szotar)
            : base(munkalap, konfig, szotar)
        { }

        /// <summary>
        /// Phases are queued in a fixed order for each brake: Surlodas, Kifekezes, an optional
        /// Munkapont, and, once per driven axle, Befekezes.
        /// </summary>
        protected override void Prepare()
        {
            base.Prepare();
            // The preview is reset first so that it stays null unless some brake below matches the
            // camera condition.
            CamPreviewWinControl = null;
            foreach (Tengely tengely in jarmu.tengelyek.Values)
            {
                foreach (Fek fek in tengely.fekek.Values)
                {
                    AddMeresiFazis(new Surlodas(fekDrv, rfDrv, jarmu, fek));
                    // Only the service brake of the axle marked 'A' takes the camera preview, and
                    // only when the vehicle is set to measure brakes with a camera; if several
                    // brakes match, the last one wins.
                    if (tengely.jelzes == 'A' && fek.fekrendszer == BrakeSystem.Service && jarmu.fekMeresKameraval)
                    {
                        // This expects fazisok.Last() to be the Surlodas added just above; if it
                        // were any other type, the cast would throw InvalidCastException.
                        CamPreviewWpfControl = ((Surlodas)fazisok.Last()).Panel().wfhCamPreview;
                        CamPreviewWinControl = ((Surlodas)fazisok.Last()).Panel().pCamPreview;
                        ((Surlodas)fazisok.Last()).Panel().gCamBox.Visibility = System.Windows.Visibility.Visible;
                    }
                    AddMeresiFazis(new Kifekezes(fekDrv, rfDrv, jarmu, fek));
                    // Brakes with no configured work points (munkapontokSzama of zero or less)
                    // skip the Munkapont phase entirely.
                    if (fek.munkapontokSzama > 0)
                    {
                        AddMeresiFazis(new Munkapont(fekDrv, rfDrv, jarmu, fek));
                    }
                    // On a driven axle, Befekezes is added once, after that axle's last brake, so
                    // it follows every phase of every brake on the axle.
                    if (tengely.hajtott && tengely.fekek.Values.Last() == fek)
                        AddMeresiFazis(new Befekezes(fekDrv, rfDrv, jarmu, fek));
                }
            }
            // The driver is enabled only after every phase has been queued.
            fekDrv.Enable();
        }

        protected override bool ShowDataScreen()
        {
            // The result is the dialog's DialogResult; .Value throws if ShowDialog returns null.
            WinFekDiagData winFekDiagData = new WinFekDiagData(jarmu, munkalap, konfig);
            return winFekDiagData.ShowDialog().Value;
        }

        protected override void SaveAndQuit()
        {
            // A record is written only when at least one brake on any axle has its megmerve flag
            // set.
            bool adatRogzitendo = false;

            foreach (Tengely tengely in jarmu.tengelyek.Values)
            {
                foreach (Fek fek in tengely.fekek.Values)
                {
                    if (fek.megmerve)
                        adatRogzitendo = true;
                }
            }

            if (adatRogzitendo)
            {

                // Through XmlUtil.AddElement, the existing path down to FEK is reused under the
                // last VIZSGALAT, but MERES is always newly appended, so each save adds another
                // MERES.
                XmlElement eMeres = XmlUtil.AddElement(munkalap.DocumentElement, "VIZSGALATOK/VIZSGALAT[last()]/MERESEK/DIAGNOSZTIKA/FEK/MERES");
                // Any format other than DateAndTime falls back to a date-only KELT.
                if (biziIdoFormatum == PhotoDateFormat.DateAndTime)
                {
                    XmlUtil.AddAttribute(eMeres, "KELT", DateTime.Now.ToString(@"yyyy-MM-ddTHH:mm:ss"));
                }
                else
                {
                    XmlUtil.AddAttribute(eMeres, "KELT", DateTime.Now.ToString(@"yyyy-MM-dd"));
                }

                foreach (Tengely tengely in jarmu.tengelyek.Values)
                {
                    // An axle gets a TENGELY element only if at least one of its brakes was
                    // measured; brakes that were not measured are then skipped inside it.
                    bool tengelyFigyelembe = false;
                    foreach (Fek fek in tengely.fekek.Values)
                    {
                        if (fek.megmerve)
                            tengelyFigyelembe = true;
                    }

                    if (tengelyFigyelembe)
                    {
                        XmlElement eTengely = XmlUtil.AddElement(eMeres, "TENGELY");
                        XmlUtil.AddAttribute(eTengely, "JELZES", tengely.jelzes.ToString());

                        foreach (Fek fek in tengely.fekek.Values)
                        {
                            if (fek.megmerve)
                            {
                                XmlElement ePedal = XmlUtil.AddElement(eTengely, "FEKRENDSZER");
                                // Any brake system other than Parking is written as "Üzemi". The
                                // same text is reused below to build the diagram title.
                                string szoveg = "Üzemi";
                                if (fek.fekrendszer == BrakeSystem.Parking)
                                    szoveg = "Rögzítő";
                                XmlUtil.AddAttribute(ePedal, "NEV", szoveg);

                                // One OLDAL element is written per side, with that side's values
                                // and all of its work points.
                                foreach (FekOldal oldal in fek.oldalak.Values)
                                {
                                    XmlElement eOldal = XmlUtil.AddElement(ePedal, "OLDAL");
                                    String oldalSzoveg = "";
                                    // A side value outside Left, Bike and Right leaves NEV empty.
                                    switch (oldal.oldal)
                                    {
                                        case Side.Left: oldalSzoveg = "Bal"; break;
                                        case Side.Bike: oldalSzoveg = "Közép"; break;
                                        case Side.Right: oldalSzoveg = "Jobb"; break;
                                    }

                                    XmlUtil.AddAttribute(eOldal, "NEV", oldalSzoveg);
                                    XmlUtil.AddAttribute(eOldal, "CN", oldal.CN.ToString());
                                    XmlUtil.AddAttribute(eOldal, "FS", oldal.FS.ToString());
                                    XmlUtil.AddAttribute(eOldal, "FSMAX", oldal.FSmax.ToString());
                                    // P100, PC and PN go through ToString and then have ","
                                    // replaced with ".", so a decimal comma culture still yields
                                    // values like "12.5".
                                    XmlUtil.AddAttribute(eOldal, "P100", oldal.P100.ToString().Replace(",", "."));
                                    XmlUtil.AddAttribute(eOldal, "PC", oldal.PC.ToString().Replace(",", "."));
                                    XmlUtil.AddAttribute(eOldal, "FAMAX", oldal.Famax.ToString());
                                    foreach (FekMunkapont munkapont in oldal.munkapontok)
                                    {
                                        XmlElement eMunkapont = XmlUtil.AddElement(eOldal, "MUNKAPONT");
                                        XmlUtil.AddAttribute(eMunkapont, "SORSZAM", munkapont.sorszam.ToString());
                                        XmlUtil.AddAttribute(eMunkapont, "PN", munkapont.PN.ToString().Replace(",", "."));
                                        XmlUtil.AddAttribute(eMunkapont, "FN", munkapont.FN.ToString());
                                        XmlUtil.AddAttribute(eMunkapont, "FMIN", munkapont.Fmin.ToString());
                                        XmlUtil.AddAttribute(eMunkapont, "FATL", munkapont.Fatl.ToString());
                                        XmlUtil.AddAttribute(eMunkapont, "FMAX", munkapont.Fmax.ToString());
                                        XmlUtil.AddAttribute(eMunkapont, "O", munkapont.O.ToString());
                                        XmlUtil.AddAttribute(eMunkapont, "E", munkapont.E.ToString());
                                        XmlUtil.AddAttribute(eMunkapont, "MKT", munkapont.mkT.ToString());
                                        XmlUtil.AddAttribute(eMunkapont, "MVT", munkapont.mvT.ToString());
                                    }
                                }

                                XmlElement eDiagram = XmlUtil.AddElement(ePedal, "DIAGRAM");
                                // s is "k" when the brake has more than one side and empty when it
                                // has exactly one, and it is appended in both the title and the Y
                                // axis label.
                                String s = "k";
                                if (fek.oldalak.Count == 1)
                                    s = "";
                                // The lowered text gets a space unless it starts with "r". A
                                // service brake gives "üzemi fék", a parking brake "rögzítőfék",
                                // and axle A with two sides then reads "Fékerők az idő
                                // függvényében (&quot;A&quot; tengely üzemi fék)".
                                szoveg = szoveg.ToLower();
                                if (!szoveg.StartsWith("r"))
                                    szoveg += " ";
                                szoveg += "fék";
                                // The quotes are written as literal &quot; text, which the
                                // attribute value escapes again.
                                XmlUtil.AddAttribute(eDiagram, "CIM", "Fékerő" + s + " az idő függvényében (&quot;" + fek.owner.jelzes + "&quot; tengely " + szoveg + ")");
                                XmlUtil.AddAttribute(eDiagram, "X_TENGELY", "Idő [s]");
                                XmlUtil.AddAttribute(eDiagram, "Y_TENGELY", "Fékerő" + s + " [N]");

                                foreach (FekOldal fekOldal in fek.oldalak.Values)
                                {
                                    // Each side gets one continuous line curve taken from its
                                    // brakeDataAllando samples.
                                    XmlElement eGorbe = XmlUtil.AddElement(eDiagram, "GORBE");

                                    String nev = "";
                                    switch (fekOldal.oldal)
                                    {
                                        case Side.Left: nev = "Bal"; break;
                                        case Side.Bike: nev = "Közép"; break;
                                        case Side.Right: nev = "Jobb"; break;
                                    }

                                    XmlUtil.AddAttribute(eGorbe, "NEV", nev);
                                    XmlUtil.AddAttribute(eGorbe, "TIPUS", "Vonal");
                                    XmlUtil.AddAttribute(eGorbe, "VONALSTILUS", "Folytonos");

                                    // The right side's curve is drawn thinner (1) than the others
                                    // (2).
                                    if (fekOldal.oldal == Side.Right)
                                    {
                                        XmlUtil.AddAttribute(eGorbe, "VASTAGSAG", "1");
                                    }
                                    else
                                    {
                                        XmlUtil.AddAttribute(eGorbe, "VASTAGSAG", "2");
                                    }

                                    // PONTOK takes the form "t,F;t,F;…". Time is stored in
                                    // milliseconds and divided by 1000, so a sample at 1500 ms
                                    // with BrakePower 2300 becomes "1.5,2300". The separator is
                                    // added only before the second and later points.
                                    StringBuilder pontokSb = new StringBuilder();
                                    foreach (BrakeData brakeData in fekOldal.brakeDataAllando)
                                    {
                                        if (pontokSb.Length > 0)
                                            pontokSb.Append(";");
                                        pontokSb.Append((brakeData.time / 1000.0).ToString().Replace(",", "."));
                                        pontokSb.Append(",");
                                        pontokSb.Append((brakeData.Side[fekOldal.oldal].BrakePower));
                                    }
                                    XmlUtil.AddAttribute(eGorbe, "PONTOK", pontokSb.ToString());
                                }

                                // The legend flag is local to this brake's diagram. Only the first
                                // work-point line here is named "Munkapont"; the rest get an empty
                                // name.
                                bool marVanMunkapontLegend = false;

                                bool osszkerekes = jarmu.osszkerekes;

                                // With sperrDifi set, the vehicle takes the averaged branch even
                                // when osszkerekes is true.
                                if (jarmu.sperrDifi)
                                    osszkerekes = false;

                                if (!osszkerekes)
                                {
                                    // One line is drawn per work point of the first side, at the
                                    // mean Fatl of that point across all sides.
                                    foreach (FekMunkapont fekMunkapont in fek.oldalak.Values.ElementAt(0).munkapontok)
                                    {
                                        double t = 0;
                                        foreach (FekOldal fekOldal in fek.oldalak.Values)
                                        {
                                            // This looks up the matching point on every side by
                                            // sorszam - 1, so each side's munkapontok must hold
                                            // the point with sorszam n at index n - 1.
                                            t += (double)fekOldal.munkapontok[fekMunkapont.sorszam - 1].Fatl;
                                        }
                                        // For example, two sides with Fatl 1000 and 1200 give a
                                        // line at Y = 1100.
                                        t = t / fek.oldalak.Count;

                                        // When the brake is measured without operating force, the
                                        // line sits at the point's FN instead of the averaged
                                        // Fatl.
                                        if (fek.fekMeresMukodtetoEroNelkul)
                                        {
                                            // The X span runs from mkTvalos to mvT and is
                                            // converted from milliseconds to seconds. The MKT
                                            // attribute written above uses mkT, not mkTvalos.
                                            addMunkapontVonal(eDiagram, ref marVanMunkapontLegend, (double)fekMunkapont.mkTvalos / 1000, (double)fekMunkapont.mvT / 1000, (double)fekMunkapont.FN);
                                        }
                                        else
                                        {
                                            addMunkapontVonal(eDiagram, ref marVanMunkapontLegend, (double)fekMunkapont.mkTvalos / 1000, (double)fekMunkapont.mvT / 1000, (double)t);
                                        }
                                    }
                                }
                                else
                                {
                                    // In the other branch, each side's work points are drawn
                                    // separately at that side's own Fatl (or FN), so a two-side
                                    // brake with three points gets six lines.
                                    foreach (FekOldal fekOldal in fek.oldalak.Values)
                                    {
                                        foreach (FekMunkapont fekMunkapont in fekOldal.munkapontok)
                                        {
                                            if (fek.fekMeresMukodtetoEroNelkul)
                                            {
                                                addMunkapontVonal(eDiagram, ref marVanMunkapontLegend, (double)fekMunkapont.mkTvalos / 1000, (double)fekMunkapont.mvT / 1000, (double)fekMunkapont.FN);
                                            }
                                            else
                                            {
                                                addMunkapontVonal(eDiagram, ref marVanMunkapontLegend, (double)fekMunkapont.mkTvalos / 1000, (double)fekMunkapont.mvT / 1000, (double)fekMunkapont.Fatl);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //Fotó hozzáadása
                if (munkalap.DocumentElement.SelectSingleNode("VIZSGALATOK/VIZSGALAT[last()]/MERESEK/DIAGNOSZTIKA/FOTOK/FOTO") == null && fotoByteArray.Length > 0)
                {
                    // The photo path is shared with the shock-absorber diagnostic, so whichever
                    // controller saves first attaches the photo and later saves skip it. An empty
                    // fotoByteArray also skips the photo.
                    XmlElement eFoto = XmlUtil.AddElement(munkalap.DocumentElement, "VIZSGALATOK/VIZSGALAT[last()]/MERESEK/DIAGNOSZTIKA/FOTOK/FOTO");
                    XmlUtil.AddAttribute(eFoto, "MERES_TIPUS", "Diagnosztika");
                    XmlUtil.AddAttribute(eFoto, "KEP", Convert.ToBase64String(fotoByteArray));
                    XmlUtil.AddAttribute(eFoto, "SZOVEG", "Fékdiagnosztika");

                    // For a fotoIdoFormatum that is neither DateAndTime nor DateOnly, no KELT is
                    // written.
                    if (fotoIdoFormatum == PhotoDateFormat.DateAndTime)
                    {
                        XmlUtil.AddAttribute(eFoto, "KELT", DateTime.Now.ToString(@"yyyy-MM-ddTHH:mm:ss"));
                    }
                    else if (fotoIdoFormatum == PhotoDateFormat.DateOnly)
                    {
                        XmlUtil.AddAttribute(eFoto, "KELT", DateTime.Now.ToString(@"yyyy-MM-dd"));
                    }
                }
            }
            else
            {
                // When nothing was measured, the worksheet reference is cleared before the base
                // class finishes.
                munkalap = null;
            }

            // The base is called on both paths, after the worksheet has been filled or cleared.
            base.SaveAndQuit();
        }

        /// <summary>
        /// Adds a horizontal line segment from (X1, Y) to (X2, Y) as one more curve on the diagram.
        /// The ref flag makes sure the "Munkapont" legend name appears only once per diagram.
        /// </summary>
        private void addMunkapontVonal(XmlElement parent, ref bool marVanMunkapontLegend, double X1, double X2, double Y)
        {
            XmlElement eGorbe = XmlUtil.AddElement(parent, "GORBE");
            if (!marVanMunkapontLegend)
            {
                XmlUtil.AddAttribute(eGorbe, "NEV", "Munkapont");
                marVanMunkapontLegend = true;
            }
            else XmlUtil.AddAttribute(eGorbe, "NEV", "");
            XmlUtil.AddAttribute(eGorbe, "TIPUS", "Vonal");
            XmlUtil.AddAttribute(eGorbe, "VONALSTILUS", "Folytonos");
            XmlUtil.AddAttribute(eGorbe, "VASTAGSAG", "3");
            // For X1 = 1.5, X2 = 3.2 and Y = 1100, PONTOK becomes "1.5,1100;3.2,1100"; a comma
            // from the culture is turned into ".".
            StringBuilder sb = new StringBuilder();
            sb.Append((X1).ToString().Replace(",", "."));
            sb.Append(",");
            sb.Append((Y).ToString().Replace(",", "."));
            sb.Append(";");
            sb.Append((X2).ToString().Replace(",", "."));
            sb.Append(",");
            sb.Append((Y).ToString().Replace(",", "."));
            XmlUtil.AddAttribute(eGorbe, "PONTOK", sb.ToString());
        }
    }
}
