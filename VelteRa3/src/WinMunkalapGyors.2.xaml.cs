/*
 * Builds and saves a single vehicle worksheet from a few presets chosen in a WPF window. The
 * category buttons set the fuel, OBD, axle-count, drive and brake controls, then call fillInfo,
 * which rebuilds the summary text and stores the category in selCat. On OK, a new Worksheetclass
 * gets an ID and defaults, and fillWorksheet writes one VIZSGALAT subtree from the control states
 * and selCat. fillFFA then writes the per-axle FEKERO_FELOSZTAS values from ffa_2t or ffa_3t.
 * selCat is state shared by all these steps, and the constructor selects M1 first, so selCat is
 * never empty when OK is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using VelteRa3.Worksheet;
using System.Xml;
using EldaTo.Xml;
using VelteRa3.Utility;
using EldaTo.DataBase;
using VelteRa3.Config;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinMunkalapGyors.xaml
    /// </summary>
    public partial class WinMunkalapGyors : Window
    {
        /// <summary>
        /// InitializeComponent must run first, because the M1 preset sets named controls. Applying
        /// the preset here sets selCat and the summary before the window is shown, and focus then
        /// goes to the registration box.
        /// </summary>
        public WinMunkalapGyors()
        {
            InitializeComponent();
            btnM1_Click(this, null);
            tbRendszam.Focus();
        }
        /// <summary>
        /// Brake split per category for two axles, indexed by axle position (A, B). The third entry
        /// is never read with two axles. Each pair sums to 100, for example M1 gives 63 + 37.
        /// </summary>
        private Dictionary<string, List<int>> ffa_2t = new Dictionary<string, List<int>>()
        {
            {"M1",new List<int>(){63,37,0}},
            {"N1",new List<int>(){60,40,0}},
            {"N2",new List<int>(){44,56,0}},
            {"N3",new List<int>(){44,56,0}},
        };
        /// <summary>
        /// Brake split per category for three axles, in A, B, C order. Each row sums to 100, for
        /// example N3 gives 40 + 30 + 30.
        /// </summary>
        private Dictionary<string, List<int>> ffa_3t = new Dictionary<string, List<int>>()
        {
            {"M1",new List<int>(){60,20,20}},
            {"N1",new List<int>(){50,25,25}},
            {"N2",new List<int>(){46,27,27}},
            {"N3",new List<int>(){40,30,30}}
        };

        /// <summary>
        /// With one axle, the B and C groups are disabled and their captions are dimmed to half
        /// opacity.
        /// </summary>
        private void rb1tengelyes_Checked(object sender, RoutedEventArgs e)
        {
            brdB.IsEnabled = brdC.IsEnabled = false;
            tbCaptionB.Opacity = tbCaptionC.Opacity = 0.5;
        }

        /// <summary>
        /// Two axles enable only the B group, so C stays disabled and dimmed.
        /// </summary>
        private void rb2tengelyes_Checked(object sender, RoutedEventArgs e)
        {
            brdB.IsEnabled = true; brdC.IsEnabled = false;
            tbCaptionB.Opacity = 1; tbCaptionC.Opacity = 0.5;
        }

        private void rb3tengelyes_Checked(object sender, RoutedEventArgs e)
        {
            brdB.IsEnabled = brdC.IsEnabled = true;
            tbCaptionB.Opacity = tbCaptionC.Opacity = 1;
        }

        /// <summary>
        /// Once the box holds eight characters, every further text input is swallowed. A single
        /// character is accepted only if it is an ASCII letter or digit. Input longer than one
        /// character passes this filter unchecked.
        /// </summary>
        private void tbRendszam_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (tbRendszam.Text.Length == 8)
            {
                e.Handled = true;
            }
            else if (e.Text.Length == 1)
            {
                // Convert.ToByte throws for characters above 255. Mapping those to 0 makes them
                // fail the range test below, so they are rejected.
                byte asc;
                try
                {
                    asc = System.Convert.ToByte(e.Text[0]);
                }
                catch
                {
                    asc = 0;
                }
                // The ranges 65–90, 48–57 and 97–122 are A–Z, 0–9 and a–z. An empty block keeps
                // the input, and any other code marks it handled so it is dropped.
                if ((asc > 64 && asc < 91) || (asc > 47 && asc < 58) || (asc > 96 && asc < 123)) { }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Blocking Paste stops pasted text from bypassing the length and character filter above.
        /// </summary>
        private void tbRendszam_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste) { e.Handled = true; }
        }

        /// <summary>
        /// Sets the K max box and the info text from the fuel and OBD controls, then records cat in
        /// selCat. With Otto, the box is disabled and cleared. With Diesel, it is enabled and
        /// preset to "1,5" with OBD or "2,5" without, and fillWorksheet later parses that text. A
        /// cat outside the four cases leaves tbinfo unchanged but is still stored in selCat.
        /// </summary>
        private void fillInfo(string cat)
        {
            string px10;
            if (rbOtto.IsChecked == true)
            { txKmax.Opacity = 0.5; tbKmax.IsEnabled = false; tbKmax.Text = ""; }
            else 
            { txKmax.Opacity = 1.0; tbKmax.IsEnabled = true; }

            if (rbOtto.IsChecked == true)
            {
                if (cbOBD.IsChecked == true)
                { px10 = "Euro-V (14-es kvo)"; }
                else { px10 = "Euro-II (2-es kvo)"; }
            }
            else
            {
                if (cbOBD.IsChecked == true)
                { px10 = "Euro-V (14-es kvo)"; tbKmax.Text = "1,5"; }
                else { px10 = "Euro-II (4-es kvo)"; tbKmax.Text = "2,5"; }
            }
            switch (cat)
            {
                case "M1": tbinfo.Text = "M1 - személy, " + px10 + ", hidraulikus fék, vákuumos rásegítés, mechanikus rögzítőfék a \"B\" tengelyen, ABS"; break;
                case "N1": tbinfo.Text = "N1 - kisteher, " + px10 + ", hidraulikus fék, vákuumos rásegítés, mechanikus rögzítőfék a \"B\" tengelyen, ABS"; break;
                case "N2": tbinfo.Text = "N2 - teher, " + px10 + ", nyomó légfék, túlnyomásos rásegítés, rugóerőtárolós rögzítőfék a \"B\" tengelyen"; break;
                case "N3": tbinfo.Text = "N3 - teher, " + px10 + ", nyomó légfék, túlnyomásos rásegítés, rugóerőtárolós rögzítőfék a \"B\" tengelyen (és a \"C\" tengelyen ha van)"; break;
            }
            selCat = cat;
        }

        /// <summary>
        /// Current category ("M1", "N1", "N2" or "N3") read by fillWorksheet and fillFFA. fillFFA
        /// uses it as a key into ffa_2t or ffa_3t.
        /// </summary>
        string selCat = "";

        /// <summary>
        /// If the Checked handlers fire while these controls are set, they call fillInfo with the
        /// previous category. The final fillInfo call settles the text and selCat for M1.
        /// rb2tengelyes is checked before rb3tengelyes is disabled, so a disabled three-axle option
        /// is never left selected.
        /// </summary>
        private void btnM1_Click(object sender, RoutedEventArgs e)
        {
            rbDiesel.IsChecked = true;
            cbOBD.IsChecked = true;
            rb2tengelyes.IsChecked = true;
            cbHajtottA.IsChecked = true; rbTarcsaA.IsChecked = true;
            cbHajtottB.IsChecked = false; rbDobfekB.IsChecked = true;
            rb3tengelyes.IsEnabled = false;
            fillInfo("M1");
        }

        /// <summary>
        /// Same preset as M1 except for the category. It gives two axles, A driven with disc, B
        /// undriven with drum.
        /// </summary>
        private void btnN1_Click(object sender, RoutedEventArgs e)
        {
            rbDiesel.IsChecked = true;
            cbOBD.IsChecked = true;
            rb2tengelyes.IsChecked = true;
            cbHajtottA.IsChecked = true; rbTarcsaA.IsChecked = true;
            cbHajtottB.IsChecked = false; rbDobfekB.IsChecked = true;
            rb3tengelyes.IsEnabled = false;
            fillInfo("N1");
        }

        /// <summary>
        /// rb3tengelyes is enabled first so the operator can switch to three axles. The preset
        /// itself stays at two axles, with B driven and both axles on disc.
        /// </summary>
        private void btnN2_Click(object sender, RoutedEventArgs e)
        {
            rb3tengelyes.IsEnabled = true;
            rbDiesel.IsChecked = true;
            cbOBD.IsChecked = true;
            rb2tengelyes.IsChecked = true;
            cbHajtottA.IsChecked = false; rbTarcsaA.IsChecked = true;
            cbHajtottB.IsChecked = true; rbTarcsaB.IsChecked = true;
            fillInfo("N2");
        }

        /// <summary>
        /// Enables rb3tengelyes before checking it. The preset sets three axles, with only B driven
        /// and all of them on disc.
        /// </summary>
        private void btnN3_Click(object sender, RoutedEventArgs e)
        {
            rb3tengelyes.IsEnabled = true;
            rbDiesel.IsChecked = true;
            cbOBD.IsChecked = true;
            rb3tengelyes.IsChecked = true;
            cbHajtottA.IsChecked = false; rbTarcsaA.IsChecked = true;
            cbHajtottB.IsChecked = true; rbTarcsaB.IsChecked = true;
            cbHajtottC.IsChecked = false; rbTarcsaC.IsChecked = true;
            fillInfo("N3");
        }

        /// <summary>
        /// Changing fuel or OBD reruns fillInfo with the current category, so the K max state and
        /// the summary follow the new choice.
        /// </summary>
        private void rbOtto_Checked(object sender, RoutedEventArgs e) { fillInfo(selCat); }
        private void rbDiesel_Checked(object sender, RoutedEventArgs e) { fillInfo(selCat); }
        private void cbOBD_Click(object sender, RoutedEventArgs e) { fillInfo(selCat); }

        /// <summary>
        /// The database handle is closed in finally whether or not saving succeeds. The worksheet
        /// is added to the collection bound as dpWorksheetCollection only when SaveToDatabase
        /// returns true.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            EldaTo.DataBase.BaseX BXdb = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                // The collection comes from the ObjectDataProvider resource, so adding to it
                // updates whatever is bound to that provider.
                WorksheetCollection<Worksheetclass> wc = (WorksheetCollection<Worksheetclass>)((ObjectDataProvider)FindResource("dpWorksheetCollection")).ObjectInstance;
                Worksheetclass workSheetInstance = new Worksheetclass();
                workSheetInstance.GenerateWorksheetID();
                workSheetInstance.FillWithNonExistingDefaults();
                // Any exception thrown while the worksheet is filled or saved is shown in the
                // message box below.
                fillWorksheet(workSheetInstance);
                if (workSheetInstance.SaveToDatabase()) wc.Add(workSheetInstance);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally { if (BXdb != null) BXdb.Close(); }
            // The window closes once no exception was thrown. An exception is shown to the
            // operator above and the window stays open.
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching the database or the collection.
            Close();
        }

        /// <summary>
        /// Writes one examination into the worksheet XML from the current controls and selCat. The
        /// variable adatok points to the ZOLDKARTYA element, not to ADATOK. If MUNKALAP/VIZSGALATOK
        /// is absent, vizsgalatok is null and the loop throws, and btnOK_Click shows the error.
        /// </summary>
        private void fillWorksheet(Worksheetclass ws)
        {
            XmlElement vizsgalatok = ws.SelectSingleNode("MUNKALAP/VIZSGALATOK") as XmlElement;
            // Removes the first VIZSGALAT on each pass until none remain, so the worksheet ends up
            // holding only the examination built below.
            while (vizsgalatok.SelectNodes("VIZSGALAT").Count > 0) { vizsgalatok.RemoveChild(vizsgalatok.SelectSingleNode("VIZSGALAT[1]")); }

            XmlElement vizsgalat = vizsgalatok.AddElement("VIZSGALAT"),
                jarmu = vizsgalat.AddElement("JARMU"),
                adatok = vizsgalat.AddElement("ADATOK").AddElement("MUSZAKI_VIZSGA").AddElement("ZOLDKARTYA");
            XmlElement fekek = jarmu.AddElement("FEK"),
                motorok = jarmu.AddElement("MOTOR");
            jarmu.AddAttribute("RENDSZAM", this.tbRendszam.Text);
            motorok.AddAttribute("UTEMSZAM", "4");
            // The Otto branch writes the MOTOR codes, a minimum engine temperature of 60, and two
            // test blocks. LESZABALYOZAS gets 2500–3000 rpm, CO at most 0.2 and lambda 0.97–1.03.
            // ALAPJARAT gets 600–900 rpm and CO at most 0.3. The variables fonuksebesseg and
            // coT1elso are reused for the second block.
            if (rbOtto.IsChecked == true)
            {
                adatok.AddElement("MOTORHOMERSEKLET").AddAttribute("MIN", "60");
                motorok.AddAttribute("UZEMANYAG_KOD", "04402");
                motorok.AddAttribute("MOTOR_MUKODES_KOD", "00601");
                XmlElement leszabalyozas = adatok.AddElement("LESZABALYOZAS");
                XmlElement fonuksebesseg = leszabalyozas.AddElement("FORDULATSZAM");
                fonuksebesseg.AddAttribute("MIN", "2500");
                fonuksebesseg.AddAttribute("MAX", "3000");
                XmlElement coT1elso = leszabalyozas.AddElement("CO");
                coT1elso.AddAttribute("MAX", "0.2");
                XmlElement lambda = leszabalyozas.AddElement("LAMBDA");
                lambda.AddAttribute("MIN", "0.97");
                lambda.AddAttribute("MAX", "1.03");
                XmlElement alapjarat = adatok.AddElement("ALAPJARAT");
                fonuksebesseg = alapjarat.AddElement("FORDULATSZAM");
                fonuksebesseg.AddAttribute("MIN", "600");
                fonuksebesseg.AddAttribute("MAX", "900");
                coT1elso = alapjarat.AddElement("CO");
                coT1elso.AddAttribute("MAX", "0.3");
                // OBD picks the pair of class and program codes and a fixed
                // ELSO_NYILVANTARTASBA_VETEL value.
                if (cbOBD.IsChecked == true)
                {
                    motorok.AddAttribute("KORNYEZETVEDELMI_OSZTALY_KOD", "01320");
                    motorok.AddAttribute("MERESI_PROGRAM_KOD", "4");
                    jarmu.AddAttribute("ELSO_NYILVANTARTASBA_VETEL", "2014-01-01");
                }
                else
                {
                    motorok.AddAttribute("KORNYEZETVEDELMI_OSZTALY_KOD", "01305");
                    motorok.AddAttribute("MERESI_PROGRAM_KOD", "3");
                    jarmu.AddAttribute("ELSO_NYILVANTARTASBA_VETEL", "2006-01-01");
                }
            }
            else
            {
                // The Diesel branch uses a minimum temperature of 80 and MODUSZ "B". SZONDA is "1"
                // for M1 and N1 and "2" for every other category. ALAPJARAT is added before
                // LESZABALYOZAS here, the reverse of the Otto branch, and the XML child order
                // follows these calls.
                adatok.AddElement("MOTORHOMERSEKLET").AddAttribute("MIN", "80");
                motorok.AddAttribute("UZEMANYAG_KOD", "04403");
                motorok.AddAttribute("MOTOR_MUKODES_KOD", "00602");
                adatok.AddAttribute("MODUSZ", "B");
                if (selCat == "M1" || selCat == "N1")
                { adatok.AddAttribute("SZONDA", "1"); }
                else
                { adatok.AddAttribute("SZONDA", "2"); }
                XmlElement alapjarat = adatok.AddElement("ALAPJARAT");
                XmlElement fonuksebesseg = alapjarat.AddElement("FORDULATSZAM");
                fonuksebesseg.AddAttribute("MIN", "500");
                fonuksebesseg.AddAttribute("MAX", "800");
                XmlElement leszabalyozas = adatok.AddElement("LESZABALYOZAS");
                XmlElement gyorsitasiido = leszabalyozas.AddElement("GYORSITASI_IDO");
                gyorsitasiido.AddAttribute("MAX", "4");
                XmlElement tartasiido = leszabalyozas.AddElement("TARTASI_IDO");
                tartasiido.AddAttribute("MIN", "2");
                fonuksebesseg = leszabalyozas.AddElement("FORDULATSZAM");
                fonuksebesseg.AddAttribute("MIN", "4000");
                fonuksebesseg.AddAttribute("MAX", "5000");
                XmlElement fustolesack = leszabalyozas.AddElement("FUSTOLES");
                // The preset smoke MAX is 1.5 with OBD and 2.5 without, the same values fillInfo
                // puts into tbKmax.
                if (cbOBD.IsChecked == true)
                {
                    motorok.AddAttribute("KORNYEZETVEDELMI_OSZTALY_KOD", "01321");
                    motorok.AddAttribute("MERESI_PROGRAM_KOD", "6");
                    jarmu.AddAttribute("ELSO_NYILVANTARTASBA_VETEL", "2014-01-01");
                    fustolesack.AddAttribute("MAX", "1.5");
                }
                else
                {
                    motorok.AddAttribute("KORNYEZETVEDELMI_OSZTALY_KOD", "01307");
                    motorok.AddAttribute("MERESI_PROGRAM_KOD", "5");
                    jarmu.AddAttribute("ELSO_NYILVANTARTASBA_VETEL", "2006-01-01");
                    fustolesack.AddAttribute("MAX", "2.5");
                }
                // Overrides the default smoke limit with the operator's K max when it parses.
                // A comma is turned into a dot and the text is parsed with the invariant culture,
                // so "1,5" gives 1.5 under any culture and the XML holds "1.5". Unparsable
                // or empty text keeps the preset limit.
                try { fustolesack.AddAttribute("MAX", Double.Parse(tbKmax.Text.Replace(",", "."), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); }
                catch { }
            }
            // M1 and N1 get the first set of brake codes with ABS "true". Every other category, N2
            // and N3 included, gets the second set with TERVEZESI_NYOMAS "6" and ABS "false".
            if (selCat == "M1" || selCat == "N1")
            {
                fekek.AddAttribute("UZEMI_FEK_KOD", "01901");
                fekek.AddAttribute("FEKSZERVO_KOD", "02102");
                fekek.AddAttribute("ROGZITOFEK_KOD", "02706");
                fekek.AddAttribute("ABS", "true");
            }
            else
            {
                fekek.AddAttribute("UZEMI_FEK_KOD", "01902");
                fekek.AddAttribute("FEKSZERVO_KOD", "02104");
                fekek.AddAttribute("ROGZITOFEK_KOD", "02703");
                fekek.AddAttribute("TERVEZESI_NYOMAS", "6");
                fekek.AddAttribute("ABS", "false");
            }
            // The defaults 100/0/0 stay when neither rb2tengelyes nor rb3tengelyes is checked, so
            // a single axle A gets "100". Each case otherwise sets the same split as the matching
            // row in ffa_2t or ffa_3t.
            string feko1 = "100", feko2 = "0", feko3 = "0";
            switch (selCat)
            {
                case "M1":
                    jarmu.AddAttribute("JARMUFAJTA_KOD", "00301");
                    jarmu.AddAttribute("JARMUKATEGORIA_KOD", "00205"); jarmu.AddAttribute("OSSZTOMEG", "2000");
                    fekek.AddAttribute("LSZE", "58");
                    fekek.AddAttribute("KT_DOBFEK", "0.9");
                    fekek.AddAttribute("KT_TARCSAFEK", "0.95");
                    if (rb2tengelyes.IsChecked == true) { feko1 = "63"; feko2 = "37"; }
                    if (rb3tengelyes.IsChecked == true) { feko1 = "60"; feko2 = feko3 = "20"; }
                    break;
                case "N1":
                    jarmu.AddAttribute("JARMUFAJTA_KOD", "00302");
                    jarmu.AddAttribute("JARMUKATEGORIA_KOD", "00211");
                    jarmu.AddAttribute("OSSZTOMEG", "3500");
                    fekek.AddAttribute("LSZE", "50");
                    fekek.AddAttribute("KT_DOBFEK", "0.9");
                    fekek.AddAttribute("KT_TARCSAFEK", "0.95");
                    if (rb2tengelyes.IsChecked == true) { feko1 = "60"; feko2 = "40"; }
                    if (rb3tengelyes.IsChecked == true) { feko1 = "50"; feko2 = feko3 = "25"; }
                    break;
                case "N2":
                    jarmu.AddAttribute("JARMUFAJTA_KOD", "00302");
                    jarmu.AddAttribute("JARMUKATEGORIA_KOD", "00213");
                    jarmu.AddAttribute("OSSZTOMEG", "7500");
                    fekek.AddAttribute("LSZE", "50");
                    fekek.AddAttribute("KT_DOBFEK", "0.87");
                    fekek.AddAttribute("KT_TARCSAFEK", "0.92");
                    if (rb2tengelyes.IsChecked == true) { feko1 = "44"; feko2 = "56"; }
                    // For example, N2 with three axles sets feko1 = "46" and feko2 = feko3 = "27",
                    // which sum to 100.
                    if (rb3tengelyes.IsChecked == true) { feko1 = "46"; feko2 = feko3 = "27"; }
                    break;
                case "N3":
                    jarmu.AddAttribute("JARMUFAJTA_KOD", "00302");
                    jarmu.AddAttribute("JARMUKATEGORIA_KOD", "00215");
                    jarmu.AddAttribute("OSSZTOMEG", "12000");
                    fekek.AddAttribute("LSZE", "50");
                    fekek.AddAttribute("KT_DOBFEK", "0.87");
                    fekek.AddAttribute("KT_TARCSAFEK", "0.92");
                    if (rb2tengelyes.IsChecked == true) { feko1 = "44"; feko2 = "56"; }
                    if (rb3tengelyes.IsChecked == true) { feko1 = "40"; feko2 = feko3 = "30"; }
                    break;
            }
            // tengelyLista keeps the axles in A, B, C order, because fillFFA matches list index to
            // table index.
            List<XmlElement> tengelyLista = new List<XmlElement>();
            // TENGELYSZAM is written as "1" here, then written again with "2" or "3" as B and C
            // are added.
            jarmu.AddAttribute("TENGELYSZAM", "1");
            XmlElement tengely = fekek.AddElement("TENGELY");
            tengely.AddAttribute("JELZES", "A");
            tengely.AddAttribute("KORMANYZOTT", "true");
            // IsChecked.Value needs the box to be true or false, because a null (indeterminate)
            // state throws here. ToLower gives the "true"/"false" form used by the other
            // attributes.
            tengely.AddAttribute("HAJTOTT", cbHajtottA.IsChecked.Value.ToString().ToLower());
            tengely.AddAttribute("ROGZITOFEKES", "false");
            tengely.AddAttribute("DOBFEKES", rbDobfekA.IsChecked.Value.ToString().ToLower());
            tengely.AddAttribute("TENGELYCSOPORT", "1");
            tengely.AddAttribute("FEKERO_FELOSZTAS", feko1);
            tengelyLista.Add(tengely);
            // B is added whenever rb1tengelyes is not checked, so a three-axle choice always has B
            // before C.
            if (rb1tengelyes.IsChecked != true)
            {
                jarmu.AddAttribute("TENGELYSZAM", "2");
                tengely = fekek.AddElement("TENGELY");
                tengely.AddAttribute("JELZES", "B");
                tengely.AddAttribute("KORMANYZOTT", "false");
                tengely.AddAttribute("HAJTOTT", cbHajtottB.IsChecked.Value.ToString().ToLower());
                tengely.AddAttribute("ROGZITOFEKES", "true");
                tengely.AddAttribute("DOBFEKES", rbDobfekB.IsChecked.Value.ToString().ToLower());
                tengely.AddAttribute("TENGELYCSOPORT", "2");
                tengely.AddAttribute("FEKERO_FELOSZTAS", feko2);
                tengelyLista.Add(tengely);
            }
            // C shares TENGELYCSOPORT "2" with B and is, like B, marked as carrying the parking
            // brake.
            if (rb3tengelyes.IsChecked == true)
            {
                jarmu.AddAttribute("TENGELYSZAM", "3");
                tengely = fekek.AddElement("TENGELY");
                tengely.AddAttribute("JELZES", "C");
                tengely.AddAttribute("KORMANYZOTT", "false");
                tengely.AddAttribute("HAJTOTT", cbHajtottC.IsChecked.Value.ToString().ToLower());
                tengely.AddAttribute("ROGZITOFEKES", "true");
                tengely.AddAttribute("DOBFEKES", rbDobfekC.IsChecked.Value.ToString().ToLower());
                tengely.AddAttribute("TENGELYCSOPORT", "2");
                tengely.AddAttribute("FEKERO_FELOSZTAS", feko3);
                tengelyLista.Add(tengely);
            }
            fillFFA(tengelyLista);
        }

        /// <summary>
        /// Writes FEKERO_FELOSZTAS again on each axle from the table for the axle count. A count
        /// other than 2 or 3 returns early and leaves the values from fillWorksheet. With three N3
        /// axles, C gets ffa_3t["N3"][2] = 30. A selCat missing from the table throws
        /// KeyNotFoundException, which btnOK_Click reports.
        /// </summary>
        private void fillFFA(List<XmlElement> tengelyLista)
        {
            Dictionary<string, List<int>> ffa = null;
            switch (tengelyLista.Count)
            {
                case 2: ffa = ffa_2t; break;
                case 3: ffa = ffa_3t; break;
            }
            if (ffa == null) return;
            for (int a = 0; a < tengelyLista.Count; a++)
            {
                tengelyLista[a].AddAttribute("FEKERO_FELOSZTAS", ffa[selCat][a].ToString());
            }
        }
    }
}
