/*
 * Rates the program's readiness from the configuration and shows the result as a grid of status
 * marks with a summary line. On load, CheckFunctions looks up numbered functions in the XML config
 * through FunctionEnbled. It gives each of eleven test areas one of three Keszultsegek levels and
 * folds them into the overall Keszultseg. PrintFunctions then writes those fields onto the labels
 * through SetPipa. The fields are the only state the two share, so they must run in that order;
 * info labels open a page in the browser found in the registry.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Microsoft.Win32;

using EldaTo.Xml;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinCheckFunctions.xaml
    /// </summary>
    public partial class WinCheckFunctions : Window
    {
        /// <summary>
        /// Ordered from 0 to 2, but CheckFunctions compares levels only by equality. The overall
        /// result is worst-wins because of the order of its last two checks, not because of these
        /// numbers.
        /// </summary>
        private enum Keszultsegek : int { Alkalmas = 0, KorlatozottanAlkalmas = 1, Alkalmatlan = 2 };

        /// <summary>
        /// Set by the constructor; FunctionEnbled queries it with XPath, so it must be non-null
        /// before the window loads.
        /// </summary>
        private XmlExtendedDocument Config = null;
        /// <summary>
        /// Overall level; this and the per-area fields below hold Alkalmatlan until CheckFunctions
        /// overwrites every one of them.
        /// </summary>
        private Keszultsegek Keszultseg = Keszultsegek.Alkalmatlan;
        private Keszultsegek EmiBenzin = Keszultsegek.Alkalmatlan;
        private Keszultsegek EmiBenzinOBD = Keszultsegek.Alkalmatlan;
        private Keszultsegek EmiDizel = Keszultsegek.Alkalmatlan;
        private Keszultsegek EmiDizelOBD = Keszultsegek.Alkalmatlan;
        private Keszultsegek EmiFoto = Keszultsegek.Alkalmatlan;
        private Keszultsegek FekSzemely = Keszultsegek.Alkalmatlan;
        private Keszultsegek FekTeher = Keszultsegek.Alkalmatlan;
        private Keszultsegek FekMotor = Keszultsegek.Alkalmatlan;
        private Keszultsegek FekFoto = Keszultsegek.Alkalmatlan;
        private Keszultsegek Lenges = Keszultsegek.Alkalmatlan;
        private Keszultsegek Kokir = Keszultsegek.Alkalmatlan;

        public WinCheckFunctions(XmlExtendedDocument config)
        {
            this.InitializeComponent();
            this.Config = config;
        }

        /// <summary>
        /// CheckFunctions has to come first, otherwise PrintFunctions would show the initial
        /// Alkalmatlan of every field.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CheckFunctions();
            PrintFunctions();
        }

        /// <summary>
        /// A function counts as enabled when at least one FUNKCIO node with a matching SORSZAM
        /// attribute exists. Its content and other attributes are ignored, and duplicate nodes
        /// count the same as one.
        /// </summary>
        private bool FunctionEnbled(int functionNumber)
        {
            //Ha ez nem global funkció, akkor a lokális gépben kell keresni
            string searchString = "KONFIG/LOKALIS/GEP/FUNKCIOK/FUNKCIO[@SORSZAM = '" + functionNumber.ToString() + "']";
            // Only numbers 23 and 63 are looked up in the global section. Every other number is
            // searched in the local machine section only, even if it appears in the global one.
            if ((functionNumber == 23) || (functionNumber == 63))
            {
                //Ez global funkció, akkor a glonális konfig tartalmazza
                searchString = "KONFIG/GLOBALIS/FUNKCIOK/FUNKCIO[@SORSZAM = '" + functionNumber.ToString() + "']";
            }
            // A konfigurációban keresünk ilyen csomópontot. És megszámoljuk a megtalált csomópontokat.
            XmlNodeList search = Config.SelectNodes(searchString);
            bool enabled = false;
            // Ha van legalább egy megtalált csomópont, akkor az azt jelenti, hogy a funkció engedélyezve van.
            if (search.Count > 0)
            {
                enabled = true;
            }
            return enabled;
        }

        /// <summary>
        /// Each area starts at a default and is raised to Alkalmas by its function number. The
        /// cross-area rules below then adjust the defaults before the overall level is derived.
        /// </summary>
        private void CheckFunctions()
        {
            // The overall level starts at Alkalmas and can only be lowered by the two final
            // checks.
            Keszultseg = Keszultsegek.Alkalmas;
            EmiBenzin = Keszultsegek.Alkalmatlan;
            EmiBenzinOBD = Keszultsegek.Alkalmatlan;
            EmiDizel = Keszultsegek.Alkalmatlan;
            EmiDizelOBD = Keszultsegek.Alkalmatlan;
            EmiFoto = Keszultsegek.Alkalmatlan;
            // The brake, photo brake and Lenges areas default to KorlatozottanAlkalmas. The
            // emission areas and Kokir default to Alkalmatlan.
            FekSzemely = Keszultsegek.KorlatozottanAlkalmas;
            FekTeher = Keszultsegek.KorlatozottanAlkalmas;
            FekMotor = Keszultsegek.KorlatozottanAlkalmas;
            FekFoto = Keszultsegek.KorlatozottanAlkalmas;
            Lenges = Keszultsegek.KorlatozottanAlkalmas;
            Kokir = Keszultsegek.Alkalmatlan;

            // Function 28 alone makes all four petrol and diesel areas Alkalmas; numbers 5, 26, 6
            // and 27 are consulted only when it is absent.
            if (FunctionEnbled(28))
            {
                EmiBenzin = Keszultsegek.Alkalmas;
                EmiBenzinOBD = Keszultsegek.Alkalmas;
                EmiDizel = Keszultsegek.Alkalmas;
                EmiDizelOBD = Keszultsegek.Alkalmas;
            }
            else
            {
                if (FunctionEnbled(5))
                {
                    EmiBenzin = Keszultsegek.Alkalmas;
                }
                if (FunctionEnbled(26))
                {
                        EmiBenzinOBD = Keszultsegek.Alkalmas;
                }
                if (FunctionEnbled(6))
                {
                    EmiDizel = Keszultsegek.Alkalmas;
                }
                if (FunctionEnbled(27))
                {
                        EmiDizelOBD = Keszultsegek.Alkalmas;
                }
            }

            if (FunctionEnbled(25))
            {
                EmiFoto = Keszultsegek.Alkalmas;
            }

            if (FunctionEnbled(0))
            {
                FekSzemely = Keszultsegek.Alkalmas;
            }

            if (FunctionEnbled(1))
            {
                FekTeher = Keszultsegek.Alkalmas;
            }

            if (FunctionEnbled(21))
            {
                FekMotor = Keszultsegek.Alkalmas;
            }

            if (FunctionEnbled(24))
            {
                FekFoto = Keszultsegek.Alkalmas;
            }

            if (FunctionEnbled(2))
            {
                Lenges = Keszultsegek.Alkalmas;
            }

                // Kokir has no softening rule below. When function 23 is missing it stays
                // Alkalmatlan and forces the overall result to Alkalmatlan.
                if (FunctionEnbled(23))
                {
                    Kokir = Keszultsegek.Alkalmas;
                }

            // A pair missing entirely drops to KorlatozottanAlkalmas, but a half-present pair
            // keeps its missing member Alkalmatlan. For example, with only function 5 enabled,
            // EmiBenzin is Alkalmas, EmiBenzinOBD stays Alkalmatlan, and the overall result
            // becomes Alkalmatlan.
            if ((EmiBenzin == Keszultsegek.Alkalmatlan) && (EmiBenzinOBD == Keszultsegek.Alkalmatlan))
            {
                EmiBenzin = Keszultsegek.KorlatozottanAlkalmas;
                EmiBenzinOBD = Keszultsegek.KorlatozottanAlkalmas;
            }

            if ((EmiDizel == Keszultsegek.Alkalmatlan) && (EmiDizelOBD == Keszultsegek.Alkalmatlan))
            {
                EmiDizel = Keszultsegek.KorlatozottanAlkalmas;
                EmiDizelOBD = Keszultsegek.KorlatozottanAlkalmas;
            }

            // EmiBenzin and EmiDizel can be KorlatozottanAlkalmas here only through the two pair
            // rules above. So the photo emission area is softened only when both fuel pairs were
            // entirely absent.
            if ((EmiFoto != Keszultsegek.Alkalmas) && (EmiBenzin == Keszultsegek.KorlatozottanAlkalmas)
                && (EmiDizel == Keszultsegek.KorlatozottanAlkalmas))
            {
                EmiFoto = Keszultsegek.KorlatozottanAlkalmas;
            }

            // Without function 24, the photo brake area keeps its default KorlatozottanAlkalmas
            // only while none of the three brake areas nor Lenges is Alkalmas. Any one of those
            // enabled makes it Alkalmatlan.
            if (FekFoto != Keszultsegek.Alkalmas)
            {
                if ((FekSzemely == Keszultsegek.Alkalmas) || (FekTeher == Keszultsegek.Alkalmas) ||
                    (FekMotor == Keszultsegek.Alkalmas) || (Lenges == Keszultsegek.Alkalmas))
                {
                    FekFoto = Keszultsegek.Alkalmatlan;
                }
            }

            // This check runs before the Alkalmatlan one, so a single Alkalmatlan area overrides
            // any number of KorlatozottanAlkalmas areas. Swapping the two checks would let the
            // milder level win.
            if ((EmiBenzin == Keszultsegek.KorlatozottanAlkalmas) || (EmiBenzinOBD == Keszultsegek.KorlatozottanAlkalmas) ||
                (EmiDizel == Keszultsegek.KorlatozottanAlkalmas) || (EmiDizelOBD == Keszultsegek.KorlatozottanAlkalmas) ||
                (EmiFoto == Keszultsegek.KorlatozottanAlkalmas) ||
                (FekSzemely == Keszultsegek.KorlatozottanAlkalmas) || (FekTeher == Keszultsegek.KorlatozottanAlkalmas) ||
                (FekMotor == Keszultsegek.KorlatozottanAlkalmas) || (FekFoto == Keszultsegek.KorlatozottanAlkalmas) ||
                (Lenges == Keszultsegek.KorlatozottanAlkalmas) || (Kokir == Keszultsegek.KorlatozottanAlkalmas))
            {
	            Keszultseg = Keszultsegek.KorlatozottanAlkalmas;
            }

            if ((EmiBenzin == Keszultsegek.Alkalmatlan) || (EmiBenzinOBD == Keszultsegek.Alkalmatlan) ||
                (EmiDizel == Keszultsegek.Alkalmatlan) || (EmiDizelOBD == Keszultsegek.Alkalmatlan) ||
                (EmiFoto == Keszultsegek.Alkalmatlan) ||
                (FekSzemely == Keszultsegek.Alkalmatlan) || (FekTeher == Keszultsegek.Alkalmatlan) ||
                (FekMotor == Keszultsegek.Alkalmatlan) || (FekFoto == Keszultsegek.Alkalmatlan) ||
                (Lenges == Keszultsegek.Alkalmatlan) || (Kokir == Keszultsegek.Alkalmatlan))
            {
                Keszultseg = Keszultsegek.Alkalmatlan;
            }
        }

        /// <summary>
        /// Sets the mark symbol and colour of one label from a level: green for Alkalmas, yellow
        /// for KorlatozottanAlkalmas and red for Alkalmatlan. The latter two share the same symbol.
        /// </summary>
        private void SetPipa(Keszultsegek kesz, System.Windows.Controls.Label pipa)
        {
            switch (kesz)
            {
                case Keszultsegek.Alkalmas:
                    pipa.Content = "ü";
                    pipa.Foreground = new SolidColorBrush(Color.FromRgb(0x00, 0xC0, 0x00));
                    break;
                case Keszultsegek.KorlatozottanAlkalmas:
                    pipa.Content = "û";
                    pipa.Foreground = new SolidColorBrush(Colors.Yellow);
                    break;
                case Keszultsegek.Alkalmatlan:
                    pipa.Content = "û";
                    pipa.Foreground = new SolidColorBrush(Colors.Red);
                    break;
            }
        }

        /// <summary>
        /// Writes the eleven area levels and then the overall level onto their labels. The switch
        /// after that may overwrite what SetPipa put on the summary label.
        /// </summary>
        private void PrintFunctions()
        {
            SetPipa(EmiBenzin, lEmiBenzinPipa);
            SetPipa(EmiBenzinOBD, lEmiBenzinOBDPipa);
            SetPipa(EmiDizel, lEmiDizelPipa);
            SetPipa(EmiDizelOBD, lEmiDizelOBDPipa);
            SetPipa(EmiFoto, lEmiFotoPipa);
            SetPipa(FekSzemely, lFekSzemelyPipa);
            SetPipa(FekTeher, lFekTeherPipa);
            SetPipa(FekMotor, lFekMotorPipa);
            SetPipa(FekFoto, lFekFotoPipa);
            SetPipa(Lenges, lLengesPipa);
            SetPipa(Kokir, lKokirPipa);

            SetPipa(Keszultseg, lSummaryPipa);
            switch (Keszultseg)
            {
                case Keszultsegek.Alkalmas:
                    lSummary.Text = "Az Ön VelteRa 3 szoftvere alkalmas a műszaki vizsgáztatásra.";
                    // Only the Alkalmas result hides the footer line; the other two leave its
                    // visibility unchanged.
                    tbFootLine.Visibility = Visibility.Hidden;
                    break;
                case Keszultsegek.KorlatozottanAlkalmas:
                    lSummary.Text = "Az Ön VelteRa 3 szoftvere alkalmas a műszaki vizsgáztatásra, de bizonyos funkciók hiányoznak belőle.";
                    // Replaces the symbol SetPipa just set with the one used for Alkalmas while
                    // the yellow brush stays, so a limited result shows that symbol in yellow.
                    lSummaryPipa.Content = "ü";
                    break;
                case Keszultsegek.Alkalmatlan:
                    lSummary.Text = "Az Ön VelteRa 3 szoftvere alkalmatlan a műszaki vizsgáztatásra. Bővebb információért kattintson a 'Több infó...' feliratra.";
                    break;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the HKEY_CLASSES_ROOT htmlfile open command key read-only and returns the text
        /// between the first pair of double quotes in its default value.
        /// </summary>
        private static string GetDefaultBrowserPath()
        {
            string key = @"htmlfile\shell\open\command";
            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(key, false);
            // Splitting on '"' puts the quoted executable at index 1. For a value of the form
            // "<exe>" "%1" the parts are empty, <exe>, a space, %1 and empty. A missing key, a
            // missing value or a value without quotes throws here.
            return ((string)registryKey.GetValue(null, null)).Split('"')[1];
        }

        /// <summary>
        /// Starts that executable with the URL as its argument. Any exception from the registry
        /// lookup or the process start is caught and shown in an error message box instead of
        /// reaching the click handler.
        /// </summary>
        private void LaunchBrowser(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(GetDefaultBrowserPath(), url);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("A böngésző-ablak megnyitása nem lehetséges!\r\n\r\nHiba:\r\n" + ex.Message, "Hiba", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each info handler opens the same page at the anchor for its own row; the handlers differ
        /// only in that anchor.
        /// </summary>
        private void tbEmiBenzinInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#eb");
        }

        private void tbEmiBenzinOBDInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#ebo");
        }

        private void tbEmiDizelInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#ed");
        }

        private void tbEmiDizelOBDInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#edo");
        }

        private void tbEmiFotoInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#ef");
        }

        private void tbFekSzemelyInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#fsz");
        }

        private void tbFekTeherInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#ft");
        }

        private void tbFekMotorInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#fm");
        }

        private void tbFekFotoInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#ff");
        }

        private void tbLengesInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#l");
        }

        private void tbKokirInfo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/check.html#k");
        }

        /// <summary>
        /// The footer opens a separate page rather than an anchor on the shared page.
        /// </summary>
        private void tbFootLine_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchBrowser("http://www.vendor.example/forg.html");
        }
    }
}
