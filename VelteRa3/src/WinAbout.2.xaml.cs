/*
 * About window that shows the program version and the workstation fingerprint, and opens further
 * dialogs for function check, declaration printing and version info. It also lists the configured
 * device serial numbers in a message box, reading each one from the local configuration node
 * through addSerialIfNotEmpty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VelteRa3.Exams;
using VelteRa3.Config;
using VelteRa3.Exams.Muszaki;
using System.Xml;
using EldaTo.Xml;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinAbout.xaml
    /// </summary>
    public partial class WinAbout
    {
        public WinAbout()
        {
            InitializeComponent();
            // Version parses the Windows Forms product version; the label shows Major.Minor
            // followed by Build in parentheses, and the revision part is not shown.
            System.Version v = new Version(System.Windows.Forms.Application.ProductVersion);

            this.lVerzio.Content = "Verzió: " + v.Major + "." + v.Minor + " (" + v.Build + ")";
            lFingerPrint.Content = ConfigProvider.Instance.workstation.fingerprint.Hashstring;
            btnFnCheck.Visibility = System.Windows.Visibility.Hidden;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnFnCheck_Click(object sender, RoutedEventArgs e)
        {
            // Builds the full configuration and passes it to a modal WinCheckFunctions window.
            XmlExtendedDocument fullConf = Config.FullConfigProvider.GetFullConfig();
            WinCheckFunctions win = new WinCheckFunctions(fullConf);
            win.ShowDialog();
        }

        private void btnDeclConf_Click(object sender, RoutedEventArgs e)
        {
            // The declaration window opens only when the converted configuration has a
            // GLOBALIS/CEG/ADATOK element; otherwise a message is shown and nothing else happens.
            System.Xml.XmlElement n = ConfigProvider.Instance.Converted.DocumentElement.SelectSingleNode("GLOBALIS/CEG/ADATOK") as System.Xml.XmlElement;
            if (n == null)
            {
                System.Windows.MessageBox.Show("A nyilatkozat nyomtatáshoz először jelentkezzen be.");
                return;
            }
            WinMegfelelosegi win = new WinMegfelelosegi();
            win.Owner = this;
            win.ShowDialog();
        }

        private void btnShowInfo_Click(object sender, RoutedEventArgs e)
        {
            WinVersionInfo wnd = new WinVersionInfo(true);
            wnd.Owner = this;
            wnd.ShowDialog();
        }

        private void btnShowSerials_Click(object sender, RoutedEventArgs e)
        {
            // Each device path adds a line only when its serial is filled in; if none do, a single
            // notice replaces the empty text.
            string serials = "";
            serials = addSerialIfNotEmpty(serials, "MERES/VIZSGASOR/FEKPAD/SZEMELY", "Személy fékpad");
            serials = addSerialIfNotEmpty(serials, "MERES/VIZSGASOR/FEKPAD/TEHER", "Teher fékpad");
            serials = addSerialIfNotEmpty(serials, "MERES/VIZSGASOR/FEKPAD/MOTOR", "Motorkerékpár fékpad");
            serials = addSerialIfNotEmpty(serials, "MERES/VIZSGASOR/FEKPAD/TELJESITMENY", "Teljesítménymérő pad");
            serials = addSerialIfNotEmpty(serials, "MERES/VIZSGASOR/LENGPAD", "Lengpad");
            serials = addSerialIfNotEmpty(serials, "MERES/VIZSGASOR/TENGELYTERHELES_MERO", "Tengelyterhelés mérő");
            serials = addSerialIfNotEmpty(serials, "MERES/VIZSGASOR/OLDALCSUSZASMERO", "Oldalcsúszás mérő");
            serials = addSerialIfNotEmpty(serials, "MERES/VIZSGASOR/FENYSZORO_BEALLITO", "Fényszóró beállító");

            serials = addSerialIfNotEmpty(serials, "MERES/EMISSZIO/GAZELEMZO", "Gázelemző");
            serials = addSerialIfNotEmpty(serials, "MERES/EMISSZIO/FUSTOLESMERO", "Füstölés mérő");
            serials = addSerialIfNotEmpty(serials, "MERES/EMISSZIO/FORDULATSZAMMERO", "Fordulatszám mérő");
            serials = addSerialIfNotEmpty(serials, "MERES/EMISSZIO/OBD", "OBD olvasó");

            if (serials == "")
            {
                serials = "Egyetlen eszköz gyári száma sincs kitöltve a beállításokban.";
            }
            MessageBox.Show(serials, "INFÓ", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Reads the ERTEK attribute of SERIAL_NO under serialPath in the local configuration node
        /// and appends "device: serial". Blank values and "n/a" in any letter case, with
        /// surrounding spaces, are skipped. CRLF goes only between entries, so "" plus Lengpad 12
        /// gives "Lengpad: 12", and a later Gázelemző 7 makes "Lengpad: 12\r\nGázelemző: 7".
        /// </summary>
        string addSerialIfNotEmpty(string serials, string serialPath, string device)
        {
            string serialsRet = serials;
            XmlElement e = Config.LokalisProvider.GetLokalisNode();
            string serial = e.SelectSingleNode(serialPath + "/SERIAL_NO").Attributes["ERTEK"].Value;
            if (serial.ToLower().Trim() != "n/a" && !String.IsNullOrWhiteSpace(serial))
            {
                if (!String.IsNullOrWhiteSpace(serialsRet))
                {
                    serialsRet += "\r\n";
                }
                serialsRet += device + ": " + serial;
            }

            return serialsRet;
        }

    }
}
