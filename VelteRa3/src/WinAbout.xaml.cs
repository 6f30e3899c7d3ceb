/*
 * Backs the About window. It shows the program version and the workstation fingerprint, and opens
 * further dialogs as children of this window. These dialogs cover the function check, a
 * declaration print that needs a loaded company node, version notes, and a summary of the device
 * serial numbers from the local configuration.
 */
using System;
using System.Windows;
using System.Xml;

namespace VelteRa3
{    
    public partial class WinAbout : Window
    {
        public WinAbout()
        {
            InitializeComponent();

            Version ver1 = new Version(System.Windows.Forms.Application.ProductVersion);
            lVerzio.Text = "Verzió: " + ver1.Major + "." + ver1.Minor + "." + ver1.Build;
            lFingerPrint.Text = Config.ConfigProvider.Instance.workstation.fingerprint.Hashstring;
        }

        private void btnFnCheck_Click(object sender, RoutedEventArgs e)
        {
            // Each dialog gets this window as Owner and is shown modally, so it stays above the
            // About window until it is closed.
            WinCheckFunctions win = new WinCheckFunctions(Config.FullConfigProvider.GetFullConfig());
            win.Owner = this;
            win.ShowDialog();
        }


        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnDeclConf_Click(object sender, RoutedEventArgs e)
        {
            // The declaration needs the GLOBALIS/CEG/ADATOK element in the converted
            // configuration. When it is absent, the user is told to log in first and nothing else
            // happens.
            if (!(Config.ConfigProvider.Instance.Converted.DocumentElement.SelectSingleNode("GLOBALIS/CEG/ADATOK") is XmlElement))
            {
                System.Windows.MessageBox.Show("A nyilatkozat nyomtatáshoz először jelentkezzen be.");
                return;
            }

            EldaTo.Xml.XmlExtendedElement lNode = VelteRa3.Config.LokalisProvider.GetLokalisNode();

            // Each flag is true when the local node has a FUNKCIO entry with that SORSZAM under
            // GEP/FUNKCIOK. The four flags go to WinMegfelelosegi in this order.
            bool hasFunctionBrake = lNode.Exists("GEP/FUNKCIOK/FUNKCIO[@SORSZAM = '21']");
            bool hasFunctionExhaust = lNode.Exists("GEP/FUNKCIOK/FUNKCIO[@SORSZAM = '16']");
            bool hasFunctionExhaustOpacity = lNode.Exists("GEP/FUNKCIOK/FUNKCIO[@SORSZAM = '33']");
            bool hasFunctionExhaustCO = lNode.Exists("GEP/FUNKCIOK/FUNKCIO[@SORSZAM = '34']");

            WinMegfelelosegi lVzWindow = new WinMegfelelosegi(hasFunctionBrake, hasFunctionExhaust, hasFunctionExhaustOpacity, hasFunctionExhaustCO);

            lVzWindow.Owner = this;
            lVzWindow.ShowDialog();
        }

        private void btnShowInfo_Click(object sender, RoutedEventArgs e)
        {
            // The last accepted version comes from the ini file, with 0 when the key is missing.
            WinVersionInfo lWindow = new WinVersionInfo(App.IniFile.GetInt32("beallitasok", "LastAcceptedVersion", 0), true);
            lWindow.Owner = this;
            lWindow.ShowDialog();
        }

        private void btnShowSerials_Click(object sender, RoutedEventArgs e)
        {
            String lSerialText = "";

            // Each call appends one "device: serial" line when that device's serial is filled in,
            // so the call order is the order of lines in the message box.
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/VIZSGASOR/FEKPAD/SZEMELY", "Személy fékpad");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/VIZSGASOR/FEKPAD/TEHER", "Teher fékpad");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/VIZSGASOR/FEKPAD/MOTOR", "Motorkerékpár fékpad");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/VIZSGASOR/FEKPAD/TELJESITMENY", "Teljesítménymérő pad");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/VIZSGASOR/LENGPAD", "Lengpad");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/VIZSGASOR/TENGELYTERHELES_MERO", "Tengelyterhelés mérő");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/VIZSGASOR/OLDALCSUSZASMERO", "Oldalcsúszás mérő");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/VIZSGASOR/FENYSZORO_BEALLITO", "Fényszóró beállító");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/EMISSZIO/GAZELEMZO", "Gázelemző");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/EMISSZIO/FUSTOLESMERO", "Füstölés mérő");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/EMISSZIO/FORDULATSZAMMERO", "Fordulatszám mérő");
            lSerialText = addSerialIfNotEmpty(lSerialText, "MERES/EMISSZIO/OBD", "OBD olvasó");

            // With every serial blank or "n/a", the accumulated text stays empty and this fallback
            // sentence is shown instead.
            if (lSerialText == "")
            {
                lSerialText = "Egyetlen eszköz gyári száma sincs kitöltve a beállításokban.";
            }

            MessageBox.Show(lSerialText, "INFÓ", MessageBoxButton.OK, MessageBoxImage.Information);

        }
        /// <summary>
        ///  Gyári szám(ok) összerakása 
        /// </summary>
        /// <param name="serials">Eddigi gyári számok</param>
        /// <param name="serialPath">Gyári szám útvonala</param>
        /// <param name="device">Eszköz azonosítója</param>
        /// <returns>Egy string</returns>
        private String addSerialIfNotEmpty(String serials, String serialPath, String device)
        {
            String lSource = serials;

            // Each listed path must have a SERIAL_NO child with an ERTEK attribute in the local
            // node, because the value is read without checks.
            String lSerialNo = VelteRa3.Config.LokalisProvider.GetLokalisNode().SelectSingleNode(serialPath + "/SERIAL_NO").Attributes["ERTEK"].Value;               

            // "N/A" in any case or padding, and blank values, count as not filled in and leave the
            // text unchanged.
            if ((lSerialNo.ToLower().Trim() != "n/a") &&
                (!String.IsNullOrWhiteSpace(lSerialNo)))
            {
                // The newline is added only before the second and later entries. For example,
                // "Lengpad: 12" followed by "Gázelemző: 7" gives those two lines with no leading
                // blank line.
                if (!String.IsNullOrWhiteSpace(lSource))
                {
                    lSource = lSource + Environment.NewLine;
                }

                lSource = lSource + device + ": " + lSerialNo;
            }

            return lSource;
        }
    }
}
