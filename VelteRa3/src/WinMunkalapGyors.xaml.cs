/*
 * Builds a preset worksheet for one vehicle from a few on-screen choices. A category button (M1,
 * N1, N2, N3) sets the radio buttons and checkboxes to that category's defaults and calls
 * fillInfo, which updates the Kmax box and the summary text and stores the category in selCat. The
 * axle-count radios enable or dim the B and C axle panels, and the plate box accepts only limited
 * typed input. On OK a new Worksheetclass gets its examination tree rebuilt by fillWorksheet from
 * the control states and selCat, then fillFFA writes the per-axle split. The worksheet is then
 * saved and added to a shared collection resource, so a category must already be set when OK is
 * pressed; the constructor sets M1.
 */
using VelteRa3.Config;
using VelteRa3.Utility;
using VelteRa3.Worksheet;
using EldaTo.DataBase;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinMunkalapGyors.xaml
    /// </summary>
    public partial class WinMunkalapGyors : Window
    {
        /// <summary>
        /// Holds the category last passed to fillInfo. It starts empty and the constructor sets it
        /// to "M1". fillWorksheet and fillFFA read it to pick codes and splits, and rbChecked
        /// passes it back to fillInfo.
        /// </summary>
        private string selCat = "";

        /// <summary>
        /// Per-category axle split percentages for two-axle vehicles, by position A, B, C. fillFFA
        /// reads only the first two values here. Each row sums to 100, e.g. M1 63 + 37, and matches
        /// the two-axle values set in fillWorksheet's switch.
        /// </summary>
        private Dictionary<string, List<int>> ffa_2t = new Dictionary<string, List<int>>()
        {
            { "M1", new List<int>() { 63, 37, 0 } },
            { "N1", new List<int>() { 60, 40, 0 } },
            { "N2", new List<int>() { 44, 56, 0 } },
            { "N3", new List<int>() { 44, 56, 0 } },
        };
        /// <summary>
        /// Per-category split for three-axle vehicles, with all three values used. For example, N2
        /// gives 46 + 27 + 27 = 100, the same as fillWorksheet's three-axle N2 case.
        /// </summary>
        private Dictionary<string, List<int>> ffa_3t = new Dictionary<string, List<int>>()
        {
            { "M1", new List<int>() { 60, 20, 20 } },
            { "N1", new List<int>() { 50, 25, 25 } },
            { "N2", new List<int>() { 46, 27, 27 } },
            { "N3", new List<int>() { 40, 30, 30 } },
        };

        #region initComponents
        public WinMunkalapGyors()
        {
            // The controls must exist before btnM1_Click sets them, so InitializeComponent has to
            // run first.
            InitializeComponent();
            // Applies the M1 preset at start-up so selCat and the summary are set even if the
            // operator presses OK without choosing a category. The null arguments do no harm
            // because the handler does not read them.
            btnM1_Click(this, null);
            // Puts the cursor in the plate box, the one free-text field the operator must fill.
            tbRendszam.Focus();
        }
        #endregion

        #region tengelyszám
        private void rb1tengelyes_Checked(object sender, RoutedEventArgs e)
        {
            // With one axle, both the B and C panels are disabled and their captions dimmed to
            // half opacity. fillWorksheet then writes only axle A.
            brdB.IsEnabled = brdC.IsEnabled = false;
            tbCaptionB.Opacity = tbCaptionC.Opacity = 0.5;
        }
        private void rb2tengelyes_Checked(object sender, RoutedEventArgs e)
        {
            // With two axles, only the B panel is usable; C stays disabled and dimmed.
            brdB.IsEnabled = true;
            brdC.IsEnabled = false;
            tbCaptionB.Opacity = 1;
            tbCaptionC.Opacity = 0.5;
        }
        private void rb3tengelyes_Checked(object sender, RoutedEventArgs e)
        {
            // With three axles, both the B and C panels are enabled at full opacity.
            brdB.IsEnabled = brdC.IsEnabled = true;
            tbCaptionB.Opacity = tbCaptionC.Opacity = 1;
        }
        #endregion

        #region tbRendszam preview
        private void tbRendszam_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Eight characters is the cap: once reached, any further typed text is rejected
            // whatever it is.
            if(tbRendszam.Text.Length==8)
            {
                e.Handled = true;
                return;
            }
            // Only single-character input is filtered; input of any other length passes this
            // handler unchecked.
            if (e.Text.Length == 1)
            {
                byte x;
                // Convert.ToByte throws OverflowException for a char above 255. Catching it and
                // using 0 sends such characters to the rejecting branch.
                try { x = Convert.ToByte(e.Text[0]); } catch { x = 0; }
                // The ranges are ASCII codes: 65–90 'A'–'Z', 48–57 '0'–'9', 97–122 'a'–'z'. For
                // example, '-' (45) and 'é' (233) fall outside all three and are rejected.
                if((x>64 && x<91) || (x>47 && x<58) || (x>96 && x<123))
                {
                    return;
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        private void tbRendszam_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Blocking Paste stops pasted text from getting past the length and character checks
            // in tbRendszam_PreviewTextInput.
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region workchange
        /// <summary>
        /// Sets the Kmax box and the summary text from the fuel and mode radios and the given
        /// category, then stores the category. An unknown category, such as the initial "", leaves
        /// tbinfo unchanged but is still stored in selCat.
        /// </summary>
        private void fillInfo(string cat)
        {
            string sMotor = "";

            // Petrol (rbOtto) has no Kmax value, so the box is dimmed, disabled and cleared.
            if (rbOtto.IsChecked.Value)
            {
                txKmax.Opacity = 0.5;
                tbKmax.IsEnabled = false;
                tbKmax.Text = "";
                if (rbSzondaEsObd.IsChecked.Value) sMotor = "Euro-V (14-es kvo)";
                else if (rbCsakSzonda.IsChecked.Value) sMotor = "Euro-II (2-es kvo)";
                else sMotor = "Euro-VI (16-os kvo)";
            }
            else
            {
                // For diesel the Kmax preset depends on the mode: "1,5" with SzondaEsObd and "2,5"
                // with CsakSzonda. The comma form is accepted by the parse in fillWorksheet.
                txKmax.Opacity = 1;
                tbKmax.IsEnabled = true;
                if (rbSzondaEsObd.IsChecked.Value)
                {
                    sMotor = "Euro-V (14-es kvo)";
                    tbKmax.Text = "1,5";
                }
                else if (rbCsakSzonda.IsChecked.Value)
                {
                    sMotor = "Euro-II (4-es kvo)";
                    tbKmax.Text = "2,5";
                }
                else
                {
                    // The third diesel mode disables the Kmax box as for petrol. fillWorksheet
                    // writes no FUSTOLES element in this mode, so this text is never read.
                    txKmax.Opacity = 0.5;
                    tbKmax.IsEnabled = false;
                    tbKmax.Text = "";
                    sMotor = "Euro-VI (16-os kvo)";
                    tbKmax.Text = "1,5";
                }
            }

            // Each summary line is built from the category prefix, the engine text chosen above
            // and fixed brake wording. The B/C axle wording appears only in N3.
            switch (cat)
            {
                case "M1":
                    tbinfo.Text = "M1 - személy, " + sMotor + ", hidraulikus fék, vákuumos rásegítés, mechanikus rögzítőfék a \"B\" tengelyen, ABS";
                    break;
                case "N1":
                    tbinfo.Text = "N1 - kisteher, " + sMotor + ", hidraulikus fék, vákuumos rásegítés, mechanikus rögzítőfék a \"B\" tengelyen, ABS";
                    break;
                case "N2":
                    tbinfo.Text = "N2 - teher, " + sMotor + ", nyomó légfék, túlnyomásos rásegítés, rugóerőtárolós rögzítőfék a \"B\" tengelyen";
                    break;
                case "N3":
                    tbinfo.Text = "N3 - teher, " + sMotor + ", nyomó légfék, túlnyomásos rásegítés, rugóerőtárolós rögzítőfék a \"B\" tengelyen (és a \"C\" tengelyen ha van)";
                    break;
                default:
                    break;
            }

            // The category is stored even when it matches no case, so a later rbChecked refresh
            // and fillWorksheet see the same value.
            selCat = cat;
        }

        /// <summary>
        /// M1 preset: diesel, SzondaEsObd, two axles, driven disc-braked A, undriven drum-braked B.
        /// rb2tengelyes is checked before rb3tengelyes is disabled, so the three-axle option is
        /// never left selected while disabled.
        /// </summary>
        private void btnM1_Click(object sender, RoutedEventArgs e)
        {
            rbDiesel.IsChecked = true;
            rbSzondaEsObd.IsChecked = true;
            rb2tengelyes.IsChecked = true;
            cbHajtottA.IsChecked = true;
            rbTarcsaA.IsChecked = true;
            cbHajtottB.IsChecked = false;
            rbDobfekB.IsChecked = true;
            rb3tengelyes.IsEnabled = false;
            fillInfo("M1");
        }

        /// <summary>
        /// N1 sets the same controls as M1 and differs only in the category passed to fillInfo.
        /// </summary>
        private void btnN1_Click(object sender, RoutedEventArgs e)
        {
            rbDiesel.IsChecked = true;
            rbSzondaEsObd.IsChecked = true;
            rb2tengelyes.IsChecked = true;
            cbHajtottA.IsChecked = true;
            rbTarcsaA.IsChecked = true;
            cbHajtottB.IsChecked = false;
            rbDobfekB.IsChecked = true;
            rb3tengelyes.IsEnabled = false;
            fillInfo("N1");
        }

        private void btnN2_Click(object sender, RoutedEventArgs e)
        {
            // rb3tengelyes is enabled first so N2 and N3 can offer or select three axles. N2
            // defaults to two axles, with B driven and both axles disc-braked.
            rb3tengelyes.IsEnabled = true;
            rbDiesel.IsChecked = true;
            rbSzondaEsObd.IsChecked = true;
            rb2tengelyes.IsChecked = true;
            cbHajtottA.IsChecked = false;
            rbTarcsaA.IsChecked = true;
            cbHajtottB.IsChecked = true;
            rbTarcsaB.IsChecked = true;
            fillInfo("N2");
        }

        private void btnN3_Click(object sender, RoutedEventArgs e)
        {
            // N3 preset: three axles, only B driven, all three axles disc-braked.
            rb3tengelyes.IsEnabled = true;
            rbDiesel.IsChecked = true;
            rbSzondaEsObd.IsChecked = true;
            rb3tengelyes.IsChecked = true;
            cbHajtottA.IsChecked = false;
            rbTarcsaA.IsChecked = true;
            cbHajtottB.IsChecked = true;
            rbTarcsaB.IsChecked = true;
            cbHajtottC.IsChecked = false;
            rbTarcsaC.IsChecked = true;
            fillInfo("N3");
        }

        /// <summary>
        /// Shared handler for radio changes. It re-runs fillInfo with the current category so the
        /// Kmax box and summary follow the new choice.
        /// </summary>
        private void rbChecked(object sender, RoutedEventArgs e)
        {
            fillInfo(selCat);
        }
        #endregion

        #region OK_Cancel
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The database connection is opened before the worksheet is built and is closed in
            // finally on every path, including the early return after an exception.
            var d = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                // The collection is the ObjectInstance of the "dpWorksheetCollection" resource.
                // FindResource throws if the resource is missing and the cast throws on any other
                // type; both end in the catch below.
                var wsColl = (WorksheetCollection<Worksheetclass>)((ObjectDataProvider)FindResource("dpWorksheetCollection")).ObjectInstance;
                var ws = new Worksheetclass();
                // An ID and the defaults come first; fillWorksheet then replaces the examination
                // part of the document.
                ws.GenerateWorksheetID();
                ws.FillWithNonExistingDefaults();
                fillWorksheet(ws);
                // The worksheet joins the in-memory collection only when SaveToDatabase returns
                // true; a false result adds nothing.
                if (ws.SaveToDatabase())
                {
                    wsColl.Add(ws);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                if (d != null)
                    d.Close();
            }
            // The window closes after a successful or a failed save. An exception is shown to the
            // operator above and the window stays open.
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without building or saving anything.
            Close();
        }
        #endregion

        #region fillWorksheet
        /// <summary>
        /// Writes one examination into the worksheet from the control states and selCat. It builds
        /// vehicle, engine, emission-test and brake data, then calls fillFFA on the axle elements.
        /// </summary>
        private void fillWorksheet(Worksheetclass ws)
        {
            //----------------------------------------------------------------- munkalap törlés
            System.Xml.XmlElement vizsgalatok = ws.SelectSingleNode("MUNKALAP/VIZSGALATOK") as System.Xml.XmlElement;
            // Removes VIZSGALAT children one at a time, always the first match, until none remain.
            // If MUNKALAP/VIZSGALATOK is absent, the as-cast gives null, this call throws, and
            // btnOK_Click shows the message.
            while (vizsgalatok.SelectNodes("VIZSGALAT").Count > 0)
            {
                vizsgalatok.RemoveChild(vizsgalatok.SelectSingleNode("VIZSGALAT[1]"));
            }

            //----------------------------------------------------------------- munkalap feltöltés
            System.Xml.XmlElement VIZSGALAT = vizsgalatok.AddElement("VIZSGALAT");
            // JARMU and ADATOK sit side by side under VIZSGALAT. FEK and MOTOR go under JARMU, and
            // ZOLDKARTYA under ADATOK/MUSZAKI_VIZSGA.
            System.Xml.XmlElement JARMU = VIZSGALAT.AddElement("JARMU");

            //---------------------- muszeri
            System.Xml.XmlElement ADATOK = VIZSGALAT.AddElement("ADATOK");
            System.Xml.XmlElement MUSZAKI_VIZSGA = ADATOK.AddElement("MUSZAKI_VIZSGA");
            System.Xml.XmlElement OBFCM = MUSZAKI_VIZSGA.AddElement("OBFCM");
            OBFCM.AddAttribute("HOZZAJARULAS", "true");
            System.Xml.XmlElement ZOLDKARTYA = MUSZAKI_VIZSGA.AddElement("ZOLDKARTYA");

            //---------------------- fek
            System.Xml.XmlElement FEK = JARMU.AddElement("FEK");

            //---------------------- motor
            System.Xml.XmlElement MOTOR = JARMU.AddElement("MOTOR");

            //----------------------
            JARMU.AddAttribute("RENDSZAM", tbRendszam.Text);
            // UTEMSZAM "4" is written for both fuel types.
            MOTOR.AddAttribute("UTEMSZAM", "4");

            // The petrol branch writes a minimum engine temperature of 60, a 2500–3000 rpm band
            // with CO and lambda limits, and a 600–900 rpm idle band with a CO limit.
            if (rbOtto.IsChecked.Value)
            {
                ZOLDKARTYA.AddElement("MOTORHOMERSEKLET").AddAttribute("MIN", "60");
                MOTOR.AddAttribute("UZEMANYAG_KOD", "04402");
                MOTOR.AddAttribute("MOTOR_MUKODES_KOD", "00601");

                //----------------------
                System.Xml.XmlElement LESZABALYOZAS = ZOLDKARTYA.AddElement("LESZABALYOZAS");
                System.Xml.XmlElement FORDULATSZAM1 = LESZABALYOZAS.AddElement("FORDULATSZAM");
                FORDULATSZAM1.AddAttribute("MIN", "2500");
                FORDULATSZAM1.AddAttribute("MAX", "3000");
                System.Xml.XmlElement CO_Les = LESZABALYOZAS.AddElement("CO");
                CO_Les.AddAttribute("MAX", "0.2");
                System.Xml.XmlElement LAMBDA_Les = LESZABALYOZAS.AddElement("LAMBDA");
                LAMBDA_Les.AddAttribute("MIN", "0.97");
                LAMBDA_Les.AddAttribute("MAX", "1.03");
                //----------------------
                System.Xml.XmlElement ALAPJARAT = ZOLDKARTYA.AddElement("ALAPJARAT");
                System.Xml.XmlElement FORDULATSZAM2 = ALAPJARAT.AddElement("FORDULATSZAM");
                FORDULATSZAM2.AddAttribute("MIN", "600");
                FORDULATSZAM2.AddAttribute("MAX", "900");
                System.Xml.XmlElement CO_Alap = ALAPJARAT.AddElement("CO");
                CO_Alap.AddAttribute("MAX", "0.3");
                //----------------------

                if(rbSzondaEsObd.IsChecked.Value)
                {
                    // The mode radio picks the class code, program code and registration
                    // attribute. The last branch applies when neither SzondaEsObd nor CsakSzonda
                    // is checked.
                    MOTOR.AddAttribute("KORNYEZETVEDELMI_OSZTALY_KOD", "01320");
                    MOTOR.AddAttribute("MERESI_PROGRAM_KOD", "4");
                    JARMU.AddAttribute("ELSO_NYILVANTARTASBA_VETEL", "2014-01-01");
                }
                else if(rbCsakSzonda.IsChecked.Value)
                {
                    MOTOR.AddAttribute("KORNYEZETVEDELMI_OSZTALY_KOD", "01305");
                    MOTOR.AddAttribute("MERESI_PROGRAM_KOD", "3");
                    JARMU.AddAttribute("ELSO_NYILVANTARTASBA_VETEL", "2006-01-01");
                }
                else
                {
                    MOTOR.AddAttribute("KORNYEZETVEDELMI_OSZTALY_KOD", "01324");
                    MOTOR.AddAttribute("MERESI_PROGRAM_KOD", "7");
                    JARMU.AddAttribute("ELSO_NYILVANTARTASBA_VETEL", "2024-01-01");
                }
            }
            else
            {
                // The diesel branch writes a minimum of 80, MODUSZ "B", a 500–800 idle band, and
                // acceleration-time, hold-time and 4000–5000 rpm limits.
                ZOLDKARTYA.AddElement("MOTORHOMERSEKLET").AddAttribute("MIN", "80");
                MOTOR.AddAttribute("UZEMANYAG_KOD", "04403");
                MOTOR.AddAttribute("MOTOR_MUKODES_KOD", "00602");
                ZOLDKARTYA.AddAttribute("MODUSZ", "B");
                // SZONDA is "1" for M1 and N1 and "2" for every other value of selCat, including
                // "".
                if (selCat == "M1" || selCat == "N1")
                    ZOLDKARTYA.AddAttribute("SZONDA", "1");
                else
                    ZOLDKARTYA.AddAttribute("SZONDA", "2");

                System.Xml.XmlElement ALAPJARAT1 = ZOLDKARTYA.AddElement("ALAPJARAT");
                System.Xml.XmlElement FORDULATSZAM3 = ALAPJARAT1.AddElement("FORDULATSZAM");
                FORDULATSZAM3.AddAttribute("MIN", "500");
                FORDULATSZAM3.AddAttribute("MAX", "800");

                System.Xml.XmlElement LESZABALYOZAS1 = ZOLDKARTYA.AddElement("LESZABALYOZAS");
                System.Xml.XmlElement GYORSITASI_IDO1 = LESZABALYOZAS1.AddElement("GYORSITASI_IDO");
                GYORSITASI_IDO1.AddAttribute("MAX", "4");
                System.Xml.XmlElement TARTASI_IDO1 = LESZABALYOZAS1.AddElement("TARTASI_IDO");
                TARTASI_IDO1.AddAttribute("MIN", "2");
                System.Xml.XmlElement FORDULATSZAM4 = LESZABALYOZAS1.AddElement("FORDULATSZAM");
                FORDULATSZAM4.AddAttribute("MIN", "4000");
                FORDULATSZAM4.AddAttribute("MAX", "5000");

                if(rbSzondaEsObd.IsChecked.Value)
                {
                    MOTOR.AddAttribute("KORNYEZETVEDELMI_OSZTALY_KOD", "01321");
                    MOTOR.AddAttribute("MERESI_PROGRAM_KOD", "6");
                    JARMU.AddAttribute("ELSO_NYILVANTARTASBA_VETEL", "2014-01-01");

                    double kMax;
                    // A comma is turned into a dot and TryParse uses the invariant culture, so "1,5"
                    // parses under any culture. If parsing fails, the preset 1.5 is kept.
                    if (!double.TryParse(tbKmax.Text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out kMax))
                        kMax = 1.5;
                    System.Xml.XmlElement FUSTOLES1 = LESZABALYOZAS1.AddElement("FUSTOLES");
                    // kMax.ToString() uses the current culture, and Replace turns a comma into a
                    // dot. For example, 1.5 under a comma-decimal culture gives "1,5", which is
                    // written as "1.5".
                    FUSTOLES1.AddAttribute("MAX", kMax.ToString().Replace(",", "."));
                }
                else if(rbCsakSzonda.IsChecked.Value)
                {
                    MOTOR.AddAttribute("KORNYEZETVEDELMI_OSZTALY_KOD", "01307");
                    MOTOR.AddAttribute("MERESI_PROGRAM_KOD", "5");
                    JARMU.AddAttribute("ELSO_NYILVANTARTASBA_VETEL", "2006-01-01");

                    double kMax;
                    // Same parse as above, but the fallback when parsing fails is 2.5.
                    if (!double.TryParse(tbKmax.Text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out kMax))
                        kMax = 2.5;
                    System.Xml.XmlElement FUSTOLES1 = LESZABALYOZAS1.AddElement("FUSTOLES");
                    FUSTOLES1.AddAttribute("MAX", kMax.ToString().Replace(",", "."));
                }
                else
                {
                    // No FUSTOLES element is written in this mode; the brake and axle data follow
                    // as usual.
                    MOTOR.AddAttribute("KORNYEZETVEDELMI_OSZTALY_KOD", "01325");
                    MOTOR.AddAttribute("MERESI_PROGRAM_KOD", "8");
                    JARMU.AddAttribute("ELSO_NYILVANTARTASBA_VETEL", "2024-01-01");
                }
            }

            // M1 and N1 get one set of brake codes with ABS "true". Any other selCat gets the
            // other set plus TERVEZESI_NYOMAS "6" and ABS "false".
            if (selCat == "M1" || selCat == "N1")
            {
                FEK.AddAttribute("UZEMI_FEK_KOD", "01901");
                FEK.AddAttribute("FEKSZERVO_KOD", "02102");
                FEK.AddAttribute("ROGZITOFEK_KOD", "02706");
                FEK.AddAttribute("ABS", "true");
            }
            else
            {
                FEK.AddAttribute("UZEMI_FEK_KOD", "01902");
                FEK.AddAttribute("FEKSZERVO_KOD", "02104");
                FEK.AddAttribute("ROGZITOFEK_KOD", "02703");
                FEK.AddAttribute("TERVEZESI_NYOMAS", "6");
                FEK.AddAttribute("ABS", "false");
            }
            // These defaults remain when no case below sets them, e.g. one axle: M1 with one axle
            // keeps A = 100.
            string felosztasA = "100";
            string felosztasB = "0";
            string felosztasC = "0";

            // Each category sets its vehicle codes, total mass, brake coefficients and split. An
            // unmatched selCat writes none of these attributes.
            switch (selCat)
            {
                case "M1":
                    JARMU.AddAttribute("JARMUFAJTA_KOD", "00301");
                    JARMU.AddAttribute("JARMUKATEGORIA_KOD", "00205");
                    JARMU.AddAttribute("OSSZTOMEG", "2000");
                    FEK.AddAttribute("LSZE", "58");
                    FEK.AddAttribute("AE", "5.8");
                    FEK.AddAttribute("KT_DOBFEK", "0.9");
                    FEK.AddAttribute("KT_TARCSAFEK", "0.95");
                    // Both ifs are tested, but at most one of the two radios is checked, so at
                    // most one split is applied.
                    if (rb2tengelyes.IsChecked.Value)
                    {
                        felosztasA = "63";
                        felosztasB = "37"; //m1 2tngs
                    }
                    if (rb3tengelyes.IsChecked.Value)
                    {
                        felosztasA = "60";
                        felosztasB = "20";
                        felosztasC = "20"; //m1 3tngs
                    }
                    break;
                case "N1":
                    JARMU.AddAttribute("JARMUFAJTA_KOD", "00302");
                    JARMU.AddAttribute("JARMUKATEGORIA_KOD", "00211");
                    JARMU.AddAttribute("OSSZTOMEG", "3500");
                    FEK.AddAttribute("LSZE", "50");
                    FEK.AddAttribute("AE", "5");
                    FEK.AddAttribute("KT_DOBFEK", "0.9");
                    FEK.AddAttribute("KT_TARCSAFEK", "0.95");
                    if(rb2tengelyes.IsChecked.Value)
                    {
                        felosztasA = "60";
                        felosztasB = "40"; //n1 2te
                    }
                    if (rb3tengelyes.IsChecked.Value)
                    {
                        felosztasA = "50";
                        felosztasB = "25";
                        felosztasC = "25"; //n1 3te
                    }
                    break;
                case "N2":
                    JARMU.AddAttribute("JARMUFAJTA_KOD", "00302");
                    JARMU.AddAttribute("JARMUKATEGORIA_KOD", "00213");
                    JARMU.AddAttribute("OSSZTOMEG", "7500");
                    FEK.AddAttribute("LSZE", "50");
                    FEK.AddAttribute("AE", "5");
                    FEK.AddAttribute("KT_DOBFEK", "0.87");
                    FEK.AddAttribute("KT_TARCSAFEK", "0.92");
                    if(rb2tengelyes.IsChecked.Value)
                    {
                        felosztasA = "44";
                        felosztasB = "56"; //n2 2te
                    }
                    if(rb3tengelyes.IsChecked.Value)
                    {
                        felosztasA = "46";
                        felosztasB = "27";
                        felosztasC = "27";//n2 3te
                    }
                    break;
                case "N3":
                    JARMU.AddAttribute("JARMUFAJTA_KOD", "00302");
                    JARMU.AddAttribute("JARMUKATEGORIA_KOD", "00215");
                    JARMU.AddAttribute("OSSZTOMEG", "12000");
                    FEK.AddAttribute("LSZE", "50");
                    FEK.AddAttribute("AE", "5");
                    FEK.AddAttribute("KT_DOBFEK", "0.87");
                    FEK.AddAttribute("KT_TARCSAFEK", "0.92");
                    if(rb2tengelyes.IsChecked.Value)
                    {
                        felosztasA = "44";
                        felosztasB = "56"; //n3 2te
                    }
                    if (rb3tengelyes.IsChecked.Value)
                    {
                        felosztasA = "40";
                        felosztasB = "30";
                        felosztasC = "30"; //n3 3te
                    }
                    break;
                default:
                    break;
            }

            // The parking-brake values are the same for every category.
            FEK.AddAttribute("LSZE_ROGZ", "16");
            FEK.AddAttribute("AE_ROGZ", "2");
            // Collects the axle elements in A, B, C order. fillFFA indexes its tables by this
            // position.
            var l = new List<System.Xml.XmlElement>();

            //-------------------------------------------------A---------------
            JARMU.AddAttribute("TENGELYSZAM", "1");
            System.Xml.XmlElement TENGELY = FEK.AddElement("TENGELY");
            TENGELY.AddAttribute("JELZES", "A");
            TENGELY.AddAttribute("KORMANYZOTT", "true");
            TENGELY.AddAttribute("HAJTOTT", cbHajtottA.IsChecked.Value.ToString().ToLower());
            TENGELY.AddAttribute("ROGZITOFEKES", "false");
            TENGELY.AddAttribute("DOBFEKES", rbDobfekA.IsChecked.Value.ToString().ToLower());
            TENGELY.AddAttribute("TENGELYCSOPORT", "1");
            TENGELY.AddAttribute("FEKERO_FELOSZTAS", felosztasA);
            l.Add(TENGELY);

            //------------------------------------------------B-----------------
            if (!rb1tengelyes.IsChecked.Value)
            {
                JARMU.AddAttribute("TENGELYSZAM", "2");
                System.Xml.XmlElement TENGELY1 = FEK.AddElement("TENGELY");
                TENGELY1.AddAttribute("JELZES", "B");
                TENGELY1.AddAttribute("KORMANYZOTT", "false");
                TENGELY1.AddAttribute("HAJTOTT", cbHajtottB.IsChecked.Value.ToString().ToLower());
                TENGELY1.AddAttribute("ROGZITOFEKES", "true");
                TENGELY1.AddAttribute("DOBFEKES", rbDobfekB.IsChecked.Value.ToString().ToLower());
                TENGELY1.AddAttribute("TENGELYCSOPORT", "2");
                TENGELY1.AddAttribute("FEKERO_FELOSZTAS", felosztasB);
                l.Add(TENGELY1);
            }


            //------------------------------------------------C-----------------
            if (rb3tengelyes.IsChecked.Value)
            {
                JARMU.AddAttribute("TENGELYSZAM", "3");
                System.Xml.XmlElement TENGELY2 = FEK.AddElement("TENGELY");
                TENGELY2.AddAttribute("JELZES", "C");
                TENGELY2.AddAttribute("KORMANYZOTT", "false");
                TENGELY2.AddAttribute("HAJTOTT", cbHajtottC.IsChecked.Value.ToString().ToLower());
                TENGELY2.AddAttribute("ROGZITOFEKES", "true");
                TENGELY2.AddAttribute("DOBFEKES", rbDobfekC.IsChecked.Value.ToString().ToLower());
                TENGELY2.AddAttribute("TENGELYCSOPORT", "2");
                TENGELY2.AddAttribute("FEKERO_FELOSZTAS", felosztasC);
                l.Add(TENGELY2);
            }

            // Runs after all axles are collected, so the axle count it sees is final.
            fillFFA(l);
        }

        /// <summary>
        /// Picks the split table by axle count: ffa_2t for 2, ffa_3t for 3. For each axle it writes
        /// FEKERO_FELOSZTAS from the selCat row at the same index. For example, N3 with three axles
        /// gives A 40, B 30 and C 30.
        /// </summary>
        private void fillFFA(List<System.Xml.XmlElement> tengelyLista)
        {
            Dictionary<string, List<int>> ffa = null;

            switch (tengelyLista.Count)
            {
                case 2: ffa = ffa_2t; break;
                case 3: ffa = ffa_3t; break;
            }
            // With one axle, or a category absent from the table such as "", nothing is written
            // here.
            if (ffa == null || !ffa.ContainsKey(selCat))
                return;
            for (int i = 0; i < tengelyLista.Count; i++)
            {
                System.Xml.XmlElement tengelyElem = tengelyLista[i];
                string attrName = "FEKERO_FELOSZTAS";
                // Index i stays within each row because every row holds three values and the list
                // has at most three axles.
                string strVal = Convert.ToInt32(ffa[selCat][i]).ToString();
                tengelyElem.AddAttribute(attrName, strVal);
            }
        }
        #endregion
    }
}
