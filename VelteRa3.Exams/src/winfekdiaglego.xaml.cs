/*
 * Dialog that lets the user pick, for each axle and brake system of a vehicle, one of the brake
 * diagnostic measurements already stored in the work-sheet XML, and then writes the chosen ones
 * into the last examination as a non-authority brake measurement. The constructor turns the
 * vehicle and the XML into a list of axle/brake rows, draws each row as a group of radio buttons
 * whose Tag holds the measurement, and shows an overall verdict; each click on a button recomputes
 * that verdict. Ovality and deviation limits are applied both when listing and when writing. OK
 * appends the XML and closes with true, while Cancel writes nothing.
 */
using System;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Xml;
using System.Windows;
using System.Windows.Media;
using VelteRa;
using System.Collections.Generic;
using VelteRa.Common;

namespace VelteRa3.Exams
{
    public partial class WinFekDiagLego : Window
    {
        /// <summary>
        /// Vehicle whose axles and brakes decide which rows exist and which measurements are looked
        /// for.
        /// </summary>
        private Jarmu jarmu;
        /// <summary>
        /// Work-sheet document that is read for existing diagnostics and, on OK, extended in place
        /// with the new MERES node.
        /// </summary>
        private XmlDocument munkalap;

        public WinFekDiagLego(Jarmu jarmu, XmlDocument munkalap)
        {
            InitializeComponent();

            this.jarmu = jarmu;
            this.munkalap = munkalap;

            // Order matters: drawAxleList reads the tengelyek list filled here, and generateInfo
            // reads the radio buttons drawAxleList creates, so the first verdict reflects the
            // preselected measurements.
            fillAxleList();
            drawAxleList();
            generateInfo();
        }

        #region Getter/Setter
        /// <summary>
        /// Returns one line for each axle brake that has no diagnostic measurement in any
        /// examination of the work sheet, joined with CRLF, or an empty string when every brake has
        /// one. Any brake whose system is not Service is looked up under the name 'Rögzítő'.
        /// Example: axle B with a parking brake and no matching node adds the line "B" tengely
        /// rögzítőfék.
        /// </summary>
        public string MissingBrakeMeasures()
        {
            string missings = "";
            foreach (VelteRa3.Exams.Tengely t in jarmu.tengelyek.Values)
            {
                foreach (Fek f in t.fekek.Values)
                {
                    string brakeSystem = "Üzemi";
                    if (f.fekrendszer != BrakeSystem.Service)
                    {
                        brakeSystem = "Rögzítő";
                    }
                    if (munkalap.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/DIAGNOSZTIKA/FEK/MERES/TENGELY[@JELZES = '" +
                        t.jelzes + "']/FEKRENDSZER[@NEV = '" + brakeSystem + "']").Count == 0)
                    {
                        // The separator goes only between entries, so the result has no leading or
                        // trailing line break.
                        if (missings != "")
                        {
                            missings += "\r\n";
                        }
                        string brakeType = "üzemi fék";
                        if (f.fekrendszer != BrakeSystem.Service)
                        {
                            brakeType = "rögzítőfék";
                        }
                        missings += "\"" + t.jelzes + "\" tengely " + brakeType;
                    }
                }
            }
            return missings;
        }

        // true: megfelelő az oválitás

        private bool ovalitasOK(XmlElement mkp)
        {
            // mkp is a MUNKAPONT whose grandparent is the FEKRENDSZER node. Only the service brake
            // gets a 30 % ovality limit; other systems are effectively unlimited. Example: O = 35
            // returns false on a service brake and true on a parking brake. O must parse as an
            // integer, or int.Parse throws.
            int ovMax = 999999;

            // rögzítő fékek esetén nincs korlátozva
            if (((XmlElement)mkp.ParentNode.ParentNode).Attributes["NEV"].Value == "Üzemi")
                ovMax = 30;
            
            if (int.Parse(mkp.Attributes["O"].Value) > ovMax) 
                return false; else 
                return true;
        }

        /// true: megfelelő az eltérés

        private bool elteresOK(XmlElement mkp)
        {
            // Deviation limit: 30 % for any non-service brake. For the service brake it is 20 %,
            // except on M1 and N1 vehicles, where only axle A keeps 20 % and other axles allow 30
            // %. The axle mark comes from the TENGELY node three levels above the work point.
            // Example: N1 vehicle, service brake, E = 25 returns true on axle B and false on axle
            // A.
            int elMax = 999999;

            if (((XmlElement)mkp.ParentNode.ParentNode).Attributes["NEV"].Value != "Üzemi")

            {
                elMax = 30;

            }
            else
            {
                if (jarmu.foKategoria == "M1" || jarmu.foKategoria == "N1")
                {
                    if (((XmlElement)mkp.ParentNode.ParentNode.ParentNode).Attributes["JELZES"].Value == "A") {
                        elMax = 20; 
                    }
                    else
                    {
                        elMax = 30;
                    }
                }
                else
                {
                    elMax = 20;
                }
            }


            if (int.Parse(mkp.Attributes["E"].Value) > elMax)
                return false;
            else
                return true;
        }

        #endregion

        #region Filling

        /// <summary>
        /// One stored measurement of an axle brake: its timestamp, the fault text from hibaLista,
        /// alkalmas (true only when that text is empty), the FEKRENDSZER element, and a copy of the
        /// row it belongs to.
        /// </summary>
        private struct Meres
        {
            public DateTime datum;
            public bool alkalmas;
            public string hibalista;
            public XmlElement element;
            public Tengely owner;
        }

        /// <summary>
        /// One row per axle and brake system. uzemi is true for the service brake, and meresek
        /// lists every matching measurement from all examinations.
        /// </summary>
        private struct Tengely
        {
            public char jelzes;
            public bool uzemi;
            public List<Meres> meresek;
        }
        
        /// <summary>
        /// Filled by fillAxleList in the vehicle's axle and brake order, and drawn in that same
        /// order.
        /// </summary>
        private List<Tengely> tengelyek = new List<Tengely> { };

        /// <summary>
        /// Builds the fault text for one FEKRENDSZER element from the last work point of each OLDAL
        /// child. Deviation is tested only on the first side and ovality on every side. Each
        /// ovality fault gets a comma prefix, which is stripped if it ends up leading. Example:
        /// deviation within limit and 35 % ovality on the left side gives "ovalitás bal 35 %". An
        /// empty result means the measurement passes.
        /// </summary>
        private string hibaLista(XmlElement meres)
        {
            string hl = "";

            bool kerekSzet = (((XmlElement)meres.ParentNode).Attributes["JELZES"].Value == "A");

            int i = 0;
            foreach (XmlElement oldal in meres.SelectNodes("OLDAL"))
            {
                // Only the last MUNKAPONT of a side counts; earlier work points are ignored.
                XmlElement mkp = (XmlElement)oldal.SelectSingleNode("MUNKAPONT[last()]");
                if (i == 0)
                {
                    if (!elteresOK(mkp))
                    {
                        hl = "eltérés " + mkp.Attributes["E"].Value + " %";
                    }
                }
                i++;
                if (!ovalitasOK(mkp))
                {
                    hl += ", ovalitás " + oldal.Attributes["NEV"].Value.ToLower() + " " + mkp.Attributes["O"].Value + " %";
                }
            }
            if (hl.StartsWith(", "))
                hl = hl.Substring(2);
            return hl;
        }

        /// <summary>
        /// Creates one row for each brake of each vehicle axle and collects the matching
        /// measurements from every examination, not only the last one.
        /// </summary>
        private void fillAxleList()
        {
            foreach (VelteRa3.Exams.Tengely t in jarmu.tengelyek.Values)
            {
                foreach (Fek f in t.fekek.Values)
                {
                    Tengely tSor = new Tengely {
                        jelzes = t.jelzes,
                        uzemi = (f.fekrendszer == BrakeSystem.Service),
                    };

                    string brakeSystem = "Üzemi";
                    if (!tSor.uzemi)
                    {
                        brakeSystem = "Rögzítő";
                    }
                    tSor.meresek = new List<Meres> { };
                    foreach (XmlElement m in munkalap.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/DIAGNOSZTIKA/FEK/MERES/TENGELY[@JELZES = '" +
                        t.jelzes + "']/FEKRENDSZER[@NEV = '" + brakeSystem + "']")) {
                        Meres mSor;
                        // The date is the KELT attribute of the MERES element two levels up. The
                        // ISO 'T' separator is replaced by a space before parsing.
                        mSor.datum = DateTime.Parse(((XmlElement)m.ParentNode).ParentNode.Attributes["KELT"].Value.Replace("T"," "));
                        mSor.hibalista = hibaLista(m);
                        mSor.alkalmas = (mSor.hibalista == "");
                        mSor.element = m;
                        // owner is a struct copy taken after meresek was assigned, so it carries
                        // the axle mark, the brake kind and the same list reference.
                        mSor.owner = tSor;
                        tSor.meresek.Add(mSor);
                    }
                    tengelyek.Add(tSor);
                }
            }
        }

        private void drawAxleList()
        {
            // Earlier content is cleared first so the panel holds exactly one child per row.
            spMeresek.Children.Clear();
            foreach (Tengely t in tengelyek)
            {
                // Buttons of one row share this panel as their parent, which in WPF groups their
                // checked state per row when no GroupName is set.
                StackPanel spTengely = new StackPanel();
                TextBlock tb = new TextBlock { Margin = new Thickness(0, 20, 0, 0) };
                string fektipus = "üzemi fék";
                if (!t.uzemi) {
                    fektipus = "rögzítőfék";
                }
                tb.Text = "\"" + t.jelzes + "\" tengely " + fektipus;
                spTengely.Children.Add(tb);
                RadioButton firstMatching = null;
                foreach (Meres m in t.meresek)
                {
                    RadioButton rb = new RadioButton { Margin = new Thickness(0, 5, 0, 0) };
                    // Preselection takes the first button and is then replaced by every suitable
                    // measurement, so the last suitable one ends up checked, or the first one when
                    // none is suitable. A row with no measurements has nothing checked.
                    if ((firstMatching == null) || (m.alkalmas))
                    {
                        firstMatching = rb;
                    }
                    string minosites = "MEGFELELŐ";
                    if (!m.alkalmas)
                    {
                        minosites = "HIBÁS (" + hibaLista(m.element) + ")";
                    }
                    rb.Content = m.datum.ToString("yyyy.MM.dd. HH:mm") + " - " + minosites;
                    // Tag carries the Meres value; generateInfo and insertRevisionElement read the
                    // choice back from it.
                    rb.Tag = m;
                    rb.Click += rbMeres_Click;
                    spTengely.Children.Add(rb);
                }
                if (firstMatching != null)
                {
                    firstMatching.IsChecked = true;
                }
                spMeresek.Children.Add(spTengely);
            }
        }

        private void rbMeres_Click(object sender, RoutedEventArgs e)
        {
            generateInfo();
        }

        private void generateInfo()
        {
            // The verdict is TELJESÍTI only if every checked button holds a suitable measurement.
            // Unchecked buttons and rows without a selection do not count against it.
            bool isOK = true;
            foreach (StackPanel spTengely in spMeresek.Children)
            {
                foreach (UIElement uie in spTengely.Children)
                {
                    if (uie is RadioButton) {
                        if ((bool)(uie as RadioButton).IsChecked && !((Meres)(uie as RadioButton).Tag).alkalmas)
                        {
                            isOK = false;
                        }
                    }
                }
            }

            if (isOK)
            {
                tbMinosites.Foreground = new SolidColorBrush(Colors.DarkGreen);
                tbMinosites.Text = "TELJESÍTI";
            }
            else
            {
                tbMinosites.Foreground = new SolidColorBrush(Colors.Red);
                tbMinosites.Text = "NEM TELJESÍTI";
            }
        }

        #endregion

        #region Inserting

        /// <summary>
        /// Maps a pass flag to the qualification text written into the XML.
        /// </summary>
        private string booleanToMinosites(bool val)
        {
            if (val) {
                return "Alkalmas";
            }
            return "Alkalmatlan";
        }

        private void insertRevisionElement()
        {
            // The new MERES goes under the technical-exam brake node of the last examination and
            // is stamped with the current time in invariant culture.
            XmlElement fekDiag = XmlUtil.AddElement(munkalap.DocumentElement, "VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/FEK/MERES");
            XmlUtil.AddAttribute(fekDiag, "MERES_TIPUS", "Nem hatósági");
            XmlUtil.AddAttribute(fekDiag, "KELT", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));

            // isOKx gathers service-brake results and isOKr parking-brake results. Both start
            // true, so a group with no entries does not fail the overall result.
            bool isOKx = true; // ut
            bool isOKr = true; // rf

            // For motorcycles only service-brake choices are written, taken from the side named
            // Közép, and only ovality decides their result. Parking-brake choices are skipped.
            if (jarmu.motorkerekpar)
            {
                XmlElement mkr = XmlUtil.AddElement(fekDiag, "MOTORKEREKPAR");
                XmlUtil.AddAttribute(mkr, "MERESI_MOD", "Munkapont");

                foreach (StackPanel spTengely in spMeresek.Children)
                {
                    foreach (UIElement uie in spTengely.Children)
                    {
                        if (uie is RadioButton)
                        {
                            if ((bool)(uie as RadioButton).IsChecked)
                            {
                                Meres m = (Meres)(uie as RadioButton).Tag;
                                if (m.owner.uzemi)
                                {
                                    XmlElement tx = XmlUtil.AddElement(mkr, "TENGELY");
                                    XmlUtil.AddAttribute(tx, "JELZES", m.owner.jelzes.ToString());
                                    XmlElement ox = (XmlElement)m.element.SelectSingleNode("OLDAL[@NEV = 'Közép']");
                                    XmlElement mkp = (XmlElement)ox.SelectSingleNode("MUNKAPONT[last()]");
                                    XmlUtil.AddAttribute(tx, "FEKERO_MAX", XmlUtil.GetString(ox, "@FAMAX"));
                                    XmlUtil.AddAttribute(tx, "FEKERO_ATLAG", XmlUtil.GetString(mkp, "@FATL"));
                                    XmlUtil.AddAttribute(tx, "OVALITAS", XmlUtil.GetString(mkp, "@O"));
                                    XmlUtil.AddAttribute(tx, "OVALITAS_MINOSITES", booleanToMinosites(ovalitasOK(mkp)));
                                    if (!ovalitasOK(mkp))
                                    {
                                        isOKx = false;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                XmlElement gk = XmlUtil.AddElement(fekDiag, "GEPKOCSI");
                XmlUtil.AddAttribute(gk, "MERESI_MOD", "Munkapont");

                XmlElement ut = XmlUtil.AddElement(gk, "UZEMI");

                // ROGZITO is created only when some checked measurement is a parking brake. That
                // same condition leads into the branch that writes into rf, so rf is not null when
                // it is used there.
                bool hasRozgitoTengely = false;
                foreach (StackPanel spTengely in spMeresek.Children)
                {
                    foreach (UIElement uie in spTengely.Children)
                    {
                        if (uie is RadioButton) {
                            if ((bool)(uie as RadioButton).IsChecked && !((Meres)(uie as RadioButton).Tag).owner.uzemi)
                            {
                                hasRozgitoTengely = true;
                            }
                        }
                    }
                }
                XmlElement rf = null;
                if (hasRozgitoTengely)
                {
                    rf = XmlUtil.AddElement(gk, "ROGZITO");
                }

                foreach (StackPanel spTengely in spMeresek.Children)
                {
                    foreach (UIElement uie in spTengely.Children)
                    {
                        if (uie is RadioButton)
                        {
                            if ((bool)(uie as RadioButton).IsChecked)
                            {
                                Meres m = (Meres)(uie as RadioButton).Tag;
                                if (m.owner.uzemi)
                                {
                                    bool osszes = true;
                                    XmlElement tx = XmlUtil.AddElement(ut, "TENGELY");
                                    XmlUtil.AddAttribute(tx, "JELZES", m.owner.jelzes.ToString());
                                    foreach (XmlElement ox in m.element.SelectNodes("OLDAL"))
                                    {
                                        XmlElement mkp = (XmlElement)ox.SelectSingleNode("MUNKAPONT[last()]");
                                        string ovback = "JOBB";
                                        // The left side supplies the axle-level PN, PC and
                                        // deviation values and is written as BAL; any other side
                                        // is written as JOBB. PN and PC are copied only when
                                        // nonzero.
                                        if (XmlUtil.GetString(ox, "@NEV") == "Bal")
                                        {
                                            ovback = "BAL";
                                            if (XmlUtil.GetDouble(mkp,"@PN") != 0) { XmlUtil.AddAttribute(tx, "PN", XmlUtil.GetString(mkp, "@PN")); }
                                            if (XmlUtil.GetDouble(ox, "@PC") != 0) { XmlUtil.AddAttribute(tx, "PC", XmlUtil.GetString(ox, "@PC")); }
                                            XmlUtil.AddAttribute(tx, "ELTERES", XmlUtil.GetString(mkp, "@E"));
                                            XmlUtil.AddAttribute(tx, "ELTERES_MINOSITES", booleanToMinosites(elteresOK(mkp)));
                                            if (!elteresOK(mkp))
                                            {
                                                osszes = false;
                                            }
                                        }
                                        XmlElement eztengely = XmlUtil.AddElement(tx, ovback);
                                        XmlUtil.AddAttribute(eztengely, "FEKERO_MAX", XmlUtil.GetString(ox, "@FAMAX"));
                                        XmlUtil.AddAttribute(eztengely, "FEKERO_ATLAG", XmlUtil.GetString(mkp, "@FATL"));
                                        XmlUtil.AddAttribute(eztengely, "OVALITAS", XmlUtil.GetString(mkp, "@O"));
                                        XmlUtil.AddAttribute(eztengely, "OVALITAS_MINOSITES", booleanToMinosites(ovalitasOK(mkp)));
                                        if (!ovalitasOK(mkp))
                                        {
                                            osszes = false;
                                        }
                                        XmlUtil.AddAttribute(tx, "MINOSITES", booleanToMinosites(osszes));
                                        if (!osszes)
                                        {
                                            isOKx = false;
                                        }
                                    }
                                }
                                else
                                {
                                    // Parking-brake sides get braking forces and the deviation
                                    // check but no ovality values, so only deviation can fail
                                    // them.
                                    bool osszes = true;
                                    XmlElement ry = XmlUtil.AddElement(rf, "TENGELY");
                                    XmlUtil.AddAttribute(ry, "JELZES", m.owner.jelzes.ToString());
                                    foreach (XmlElement ox in m.element.SelectNodes("OLDAL"))
                                    {
                                        XmlElement mkp = (XmlElement)ox.SelectSingleNode("MUNKAPONT[last()]");
                                        string ovback = "JOBB";
                                        if (XmlUtil.GetString(ox, "@NEV") == "Bal")
                                        {
                                            ovback = "BAL";
                                            if (XmlUtil.GetDouble(mkp, "@PN") != 0) { XmlUtil.AddAttribute(ry, "PN", XmlUtil.GetString(mkp, "@PN")); }
                                            if (XmlUtil.GetDouble(ox, "@PC") != 0) { XmlUtil.AddAttribute(ry, "PC", XmlUtil.GetString(ox, "@PC")); }
                                            XmlUtil.AddAttribute(ry, "ELTERES", XmlUtil.GetString(mkp, "@E"));
                                            XmlUtil.AddAttribute(ry, "ELTERES_MINOSITES", booleanToMinosites(elteresOK(mkp)));
                                            if (!elteresOK(mkp))
                                            {
                                                osszes = false;
                                            }
                                        }
                                        XmlElement eztengely = XmlUtil.AddElement(ry, ovback);
                                        XmlUtil.AddAttribute(eztengely, "FEKERO_MAX", XmlUtil.GetString(ox, "@FAMAX"));
                                        XmlUtil.AddAttribute(eztengely, "FEKERO_ATLAG", XmlUtil.GetString(mkp, "@FATL"));
                                        XmlUtil.AddAttribute(ry, "MINOSITES", booleanToMinosites(osszes));
                                        if (!osszes)
                                        {
                                            isOKr = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // UZEMI always receives a qualification; ROGZITO gets one only when it was
                // created.
                XmlUtil.AddAttribute(ut, "MINOSITES", booleanToMinosites(isOKx));
                if (rf != null)
                {
                    XmlUtil.AddAttribute(rf, "MINOSITES", booleanToMinosites(isOKr));
                }
            }

            // The overall qualification passes only if both the service and the parking brake
            // groups passed.
            XmlUtil.AddAttribute(fekDiag, "MINOSITES", booleanToMinosites(isOKx && isOKr));
        }

        #endregion

        #region Buttons

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The chosen measurements are written before DialogResult is set, so a caller that
            // sees true finds the new node already present.
            insertRevisionElement();
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false and leaves the work sheet untouched.
            DialogResult = false;
        }

        #endregion
    }
}
