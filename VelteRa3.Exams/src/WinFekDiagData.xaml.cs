/*
 * A WPF dialog for brake diagnostic settings. The constructor reads the stored settings from an
 * ini file beside the executable into dependency properties, and Window_Loaded sets the source
 * radio buttons and hides the pLego panel when the right is missing or measurements are lacking.
 * btnOK_Click copies the values onto jarmu, converts the two percentage settings to fractions,
 * writes every setting back to the ini and closes with true. btnLego_Click opens WinFekDiagLego
 * only when legoJog is set, the vehicle is not a trike and no measurements are missing.
 */
using VelteRa3.Utility;
using Microsoft.Win32;
using EldaTo.Hardware.Drivers;
using EldaTo.Log;
using EldaTo.Toolbox;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Xml;
using VelteRa3.Config;
using EldaTo.Xml;
using EldaTo.Visual;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Interaction logic for WinFekDiagData.xaml
    /// </summary>
    public partial class WinFekDiagData : Window
    {
        /// <summary>
        /// kameraKell and mukodtetoEroNelkul are registered as dependency properties and go
        /// unchanged into jarmu and the ini in btnOK_Click.
        /// </summary>
        public static readonly DependencyProperty kameraKellProperty = DependencyProperty.Register("kameraKell", typeof(bool), typeof(WinFekDiagData));
        public bool kameraKell
        {
            get { return (bool)GetValue(kameraKellProperty); }
            set { SetValue(kameraKellProperty, value); }
        }

        public static readonly DependencyProperty mukodtetoEroNelkulProperty = DependencyProperty.Register("mukodtetoEroNelkul", typeof(bool), typeof(WinFekDiagData));
        public bool mukodtetoEroNelkul
        {
            get { return (bool)GetValue(mukodtetoEroNelkulProperty); }
            set { SetValue(mukodtetoEroNelkulProperty, value); }
        }
        
        /// <summary>
        /// vezetekes is read only in Window_Loaded to pick the radio button; btnOK_Click reads the
        /// radio buttons, not this property.
        /// </summary>
        public static readonly DependencyProperty vezetekesProperty = DependencyProperty.Register("vezetekes", typeof(bool), typeof(WinFekDiagData));
        public bool vezetekes
        {
            get { return (bool)GetValue(vezetekesProperty); }
            set { SetValue(vezetekesProperty, value); }
        }
        
        public static readonly DependencyProperty munkapontSzamProperty = DependencyProperty.Register("munkapontSzam", typeof(int), typeof(WinFekDiagData));
        private int munkapontSzam
        {
            get { return (int)GetValue(munkapontSzamProperty); }
            set { SetValue(munkapontSzamProperty, value); }
        }
        
        public static readonly DependencyProperty munkapontSzamRProperty = DependencyProperty.Register("munkapontSzamR", typeof(int), typeof(WinFekDiagData));
        private int  munkapontSzamR
        {
            get { return (int)GetValue(munkapontSzamRProperty); }
            set { SetValue(munkapontSzamRProperty, value); }
        }

        /// <summary>
        /// munkapontHelye and kivarasMunkaponton hold whole percentages, such as 80, and become
        /// fractions only in btnOK_Click.
        /// </summary>
        public static readonly DependencyProperty munkapontHelyeProperty = DependencyProperty.Register("munkapontHelye", typeof(int), typeof(WinFekDiagData));
        private int munkapontHelye
        {
            get { return (int)GetValue(munkapontHelyeProperty); }
            set { SetValue(munkapontHelyeProperty, value); }
        }
        
        public static readonly DependencyProperty kivarasMunkapontonProperty = DependencyProperty.Register("kivarasMunkaponton", typeof(int), typeof(WinFekDiagData));
        private int kivarasMunkaponton
        {
            get { return (int)GetValue(kivarasMunkapontonProperty); }
            set { SetValue(kivarasMunkapontonProperty, value); }
        }
        
        /// <summary>
        /// jarmu receives the results on OK, and munkalap is passed only to WinFekDiagLego.
        /// </summary>
        private Jarmu jarmu;
        private XmlDocument munkalap;
        private bool legoJog;
        /// <summary>
        /// hianyzoMeresek is filled in Window_Loaded, so btnLego_Click relies on the window having
        /// loaded first; an empty string means nothing is missing.
        /// </summary>
        private string hianyzoMeresek;
        private IniFile ini;
        
        public WinFekDiagData(Jarmu jarmu, XmlDocument munkalap, XmlDocument konfig)
        {
            InitializeComponent();

            this.jarmu = jarmu;
            this.munkalap = munkalap;

            // An exception while setting the owner is swallowed, so the dialog still opens without
            // an owner.
            try
            {
                //Ez azért kell hogy a form mindig középen legyen
                this.Owner = Application.Current.MainWindow;
            }
            catch { }

            // legoJog is true only when this exact FUNKCIO node exists in konfig; when it is
            // false, the panel is hidden and the button shows an information message instead.
            legoJog = (konfig.SelectSingleNode("KONFIG/LOKALIS/GEP/FUNKCIOK/FUNKCIO[@SORSZAM = '32']") != null);

            // The ini path is the executable path with its extension swapped, for example
            // C:\App\X.exe becomes C:\App\X.ini.
            ini = new IniFile(Path.ChangeExtension(System.Windows.Forms.Application.ExecutablePath, "ini"));

            kameraKell = ini.GetBoolean("FékDiagnosztika", "MérésKamerával", false);
            mukodtetoEroNelkul = ini.GetBoolean("FékDiagnosztika", "MérésMűködtetőerőNélkül", true);
            // Only the exact string "V" gives true; "R" or any other stored value selects the
            // radio source.
            vezetekes = ini.GetString("FékDiagnosztika", "MűködtetőerőForrása", "V") == "V";
            munkapontSzam = ini.GetInt32("FékDiagnosztika", "MunkapontokSzámaÜzemiFék", 3);
            munkapontSzamR = ini.GetInt32("FékDiagnosztika", "MunkapontokSzámaRögzítőFék", 1);
            // The default is 80, which btnOK_Click turns into 0.8.
            munkapontHelye = ini.GetInt32("FékDiagnosztika", "FelsőMunkapontHelye", 80);
            kivarasMunkaponton = ini.GetInt32("FékDiagnosztika", "KivárásMunkaponton", 100);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;            

            WinFekDiagLego fl = new WinFekDiagLego(jarmu, munkalap);
            // The temporary WinFekDiagLego instance is only asked for the list of missing
            // measurements and is never shown.
            hianyzoMeresek = fl.MissingBrakeMeasures();
            // The panel is hidden if either condition fails; the button's handler checks both
            // conditions again.
            if (hianyzoMeresek != "" || !legoJog) pLego.Visibility = Visibility.Hidden;

            if (vezetekes) {
                rbForrasVezetekes.IsChecked = true;
            } else {
                rbForrasRadios.IsChecked = true;
            }
        }

        #region LEGÓ

        private void btnLego_Click(object sender, RoutedEventArgs e)
        {
            if (legoJog)
            {
                if (!jarmu.trike)
                {
                    if (hianyzoMeresek != "")
                    {
                        MessageBox.Show("Revíziókivonat összeállításához nem áll\r\nrendelkezésre mérés a következőkhöz:\r\n\r\n" + hianyzoMeresek, "FIGYELEM", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        WinFekDiagLego fekDiagLego = new WinFekDiagLego(jarmu, munkalap)
                        {
                            Owner = this
                        };
                        // On success, the vehicle is marked for saving and this dialog closes with
                        // false, so the settings on this form are neither copied to jarmu nor
                        // written to the ini.
                        if (fekDiagLego.ShowDialog() == true)
                        {
                            jarmu.menteniKell = true;
                            DialogResult = false;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Trike-hoz nem állítható össze revíziókivonat." + hianyzoMeresek, "FIGYELEM", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                MessageBox.Show("A \"Revíziókivonat összeállítás\" funkció segítségével diagnosztikai fékmérésből lehet összeállítani olyan munkapontos fékmérést, " +
                    "ami a hatósági értékek szerint minősítve van. Ennek feltétele hogy minden tengely minden fékrendszere legalább egyszer meg legyen mérve " +
                    "diagnosztikai fékméréssel.\r\n" +
                    "\r\n" +
                    "A \"Revíziókivonat összeállítás\" funkció az Ön rendszerében jelenleg nem aktív. Az aktiválással kapcsolatban keresse vizsgasori " +
                    "rendszerének forgalmazóját, vagy hívja munkatársunkat a +36 1 555 0100 telefonszámon.", "INFORMÁCIÓ");
            }
        }

        #endregion

        #region OK

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            jarmu.fekMeresKameraval = kameraKell;
            jarmu.fekMeresMukodtetoEroNelkul = mukodtetoEroNelkul;
            if (rbForrasRadios.IsChecked.Value)
            {
                jarmu.fekMeresMukodtetoEroForras = "R";
            }
            else
            {
                jarmu.fekMeresMukodtetoEroForras = "V";
            }
            // Both work point counts are passed as read; the code here checks no range.
            jarmu.SetMunkapontok(munkapontSzam, munkapontSzamR);
            // Percent becomes a fraction: 80 gives 0.8 and 100 gives 1.0.
            jarmu.felsoMunkapontHelye = munkapontHelye / 100d;
            jarmu.kivarasMunkaponton = kivarasMunkaponton / 100d;

            // The settings are persisted only here, so cancelling or a successful LEGÓ run leaves
            // the ini unchanged.
            ini.WriteValue("FékDiagnosztika", "MérésKamerával", kameraKell);
            ini.WriteValue("FékDiagnosztika", "MérésMűködtetőerőNélkül", mukodtetoEroNelkul);
            ini.WriteValue("FékDiagnosztika", "MűködtetőerőForrása", jarmu.fekMeresMukodtetoEroForras);
            ini.WriteValue("FékDiagnosztika", "MunkapontokSzámaÜzemiFék", munkapontSzam);
            ini.WriteValue("FékDiagnosztika", "MunkapontokSzámaRögzítőFék", munkapontSzamR);
            ini.WriteValue("FékDiagnosztika", "FelsőMunkapontHelye", munkapontHelye);
            ini.WriteValue("FékDiagnosztika", "KivárásMunkaponton", kivarasMunkaponton);

            // Setting DialogResult closes the window and returns true from ShowDialog to the
            // caller.
            DialogResult = true;
        }

        #endregion

        #region CANCEL

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching jarmu or the ini.
            DialogResult = false;
        }
        #endregion

        /// <summary>
        /// Checking hides spForras and unchecking shows it again; btnOK_Click still reads the radio
        /// choice even while the panel is hidden.
        /// </summary>
        private void cbMukodtetoEroNelkul_Checked(object sender, RoutedEventArgs e)
        {
            spForras.Visibility = Visibility.Hidden;
        }

        private void cbMukodtetoEroNelkul_Unchecked(object sender, RoutedEventArgs e)
        {
            spForras.Visibility = Visibility.Visible;
        }
    }
}
