/*
 * Edits the brake section (FEK) of the last inspection in a work-sheet XML. It shows or hides
 * panels depending on brake codes, fills computed brake values into FEK attributes, and keeps the
 * per-axle TENGELY elements in a separate document bound to a list box. On load, FEK is copied
 * into that document, and later changes to the vehicle's axle count add or remove TENGELY entries
 * there. Combo and checkbox changes rerun checkControls, then checkContent; both set checkEnabled
 * to false while they run. Axle edits reach the main XML only when saveTengelyek copies them back.
 */
using VelteRa3.Config;
using VelteRa3.Exams;
using VelteRa3.Utility;
using EldaTo.Toolbox;
using EldaTo.Visual;
using EldaTo.DataBase;
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.XPath;

namespace VelteRa3.Exams
{
	/// <summary>
	/// Interaction logic for UIBrakeData.xaml
	/// </summary>
	public partial class UIBrakeData : UserControlWithXml
	{
        /// <summary>
        /// Created once in the Loaded handler; being non-null marks that the axle copy and the
        /// NodeChanged subscription already exist, so a second Loaded does neither again.
        /// </summary>
        XmlDataProvider dpTengelyek;
        /// <summary>
        /// Separate working copy of the FEK element whose TENGELY children the UI edits; changes
        /// stay here until saveTengelyek writes them back.
        /// </summary>
        XmlDocument tengelyek = new XmlDocument();

		public UIBrakeData()
		{
		}

        /// <summary>
        /// The visual tree is built here rather than in the constructor, which is empty.
        /// </summary>
        protected override void init()
        {
            this.InitializeComponent();
        }

        protected override void checkControls()
        {
            // While checkEnabled is false, the handlers below that test it skip their rerun of the
            // checks.
            if (!checkEnabled) return;
            checkEnabled = false;
            
            // Pótkiegészítő rögzítőfék meghatározása
            try
            {
                // The panel is shown if either brake code matches. A missing attribute or any
                // thrown exception leaves the current visibility unchanged.
                if ((getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@UZEMI_FEK_KOD") == "01902" ) ||(getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@ROGZITOFEK_KOD") == "02703" ))
                {
                    stpPterv.Visibility = Visibility.Visible;
                }
                else
                {
                    stpPterv.Visibility = Visibility.Collapsed;
                }
            }
            catch { }
            
            // Biztonsági mérőcsonk bekötésének meghatározása
            try
            {
                // Ha van rögzítőfék mérőcsonkja
                if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@ROGZITOFEK_KOD") == "02703")
                {
                    // Lehet meghatározni biztonsági bekötést
                    stpNincsMerocsonk.Visibility = Visibility.Visible;

                    // ToLower makes the test case-insensitive, so "True" and "TRUE" also hide the
                    // safety-connection panel.
                    if (getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@NINCS_MEROCSONK").ToLower() == "true")
                    {
                        // Nem lehetséges a biztonsági mérőcsonk bekötése
                        // nem kell biztonsági bekötésről dönteni
                        // rejtve maradnak a vezérlők
                        stpBiztonsagi.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Meg kell felelni vagy nem a Biztonsági mérőcsonk bekötés feltételeknek
                        // engedélyezni kell a művelet végrehajtását - láthatóvá tenni a vezérlőket
                        stpBiztonsagi.Visibility = Visibility.Visible;
                        
                    }
                }
                else
                {
                    // A rögzítőfék nem biztonsági, nincs a mérőscsonk kivezetve
                    // nem lehet meghatározni biztonsági bekötést
                    // nem lehet tenni ilyen nyilatkozatot - rejtve maradnak a vezérlők
                    stpNincsMerocsonk.Visibility = Visibility.Collapsed;
                    // Both panels are collapsed together, so stpBiztonsagi can be visible only
                    // while stpNincsMerocsonk is visible.
                    stpBiztonsagi.Visibility = Visibility.Collapsed;
                }
            }
            catch { }
            
            // Each block above swallows its own exceptions, so this line always runs and the flag
            // is restored.
            checkEnabled = true;
        }

        protected override void checkContent()
        {
            if (!checkEnabled) return;
            checkEnabled = false;

            // Fékerő felosztás beállítása a fékezési inoutok szerint
            try
            {
                // MunkalapErtelmezo computes the brake values from the whole XML.
                MunkalapErtelmezo me = new MunkalapErtelmezo(XML);
                
                // Replace(',', '.') turns a culture-formatted number into a dot-decimal string,
                // for example 0.65 printed as "0,65" becomes "0.65".
                setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@LSZE", me.lsze.ToString().Replace(',','.'));
                setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@LSZE_ROGZ", me.lsze_r.ToString().Replace(',', '.'));
                setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@AE", me.ae.ToString().Replace(',', '.'));
                setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@AE_ROGZ", me.ae_r.ToString().Replace(',', '.'));
                setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@KT_DOBFEK", me.ktd.ToString().Replace(',', '.'));
                setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@KT_TARCSAFEK", me.ktt.ToString().Replace(',', '.'));
                // The per-axle brake-force shares are written into the local axle copy, not into
                // the main XML.
                foreach (XmlNode tengely in tengelyek.DocumentElement.SelectNodes("TENGELY"))
                {
                    double ff;
                    // Axles A to F map to ffa1 to ffa6. Any other JELZES gets 0.
                    switch (tengely.Attributes["JELZES"].Value)
                    {
                        case "A": ff = me.ffa1; break;
                        case "B": ff = me.ffa2; break;
                        case "C": ff = me.ffa3; break;
                        case "D": ff = me.ffa4; break;
                        case "E": ff = me.ffa5; break;
                        case "F": ff = me.ffa6; break;
                        default : ff = 0d; break;
                    }

                    // The loop and the block stop at the first exception, so axles after a failing
                    // one keep their old value.
                    tengely.Attributes["FEKERO_FELOSZTAS"].Value = ff.ToString().Replace(',', '.');
                }
            }
            catch { }

            checkEnabled = true;
        }

        private void btnHatargorbe_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the whole XML.
            WinHatargorbe win = new WinHatargorbe(XML);
            win.ShowDialog();
        }

        private void btnRendeleti_Click(object sender, RoutedEventArgs e)
        {
            // The database is closed in the finally block even if the query, the dictionary lookup
            // or the dialog throws. Such an exception still propagates to the caller.
            IBaseX database = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                XmlDocument srg = database.QueryToXml("ROOT/KAT")[0];

                string kategoria = getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@JARMUKATEGORIA_KOD");
                if (kategoria != "")
                {
                    // The category ID from the XML is turned into its display name through the
                    // dictionary. An empty ID skips this step, and "" is passed on to
                    // WinKategoria.
                    kategoria = ConfigProvider.Instance.Szotar.SelectSingleNode("SZOTAR/JARMUKATEGORIA/ELEM[@ID='" + kategoria + "']/@MEGNEVEZES").Value;
                    // Names ending in G are reduced to their base category, for example "N2G"
                    // becomes "N2". An empty name becomes "M1", and every other name passes
                    // unchanged.
                    switch (kategoria)
                    {
                        case "M1G": kategoria = "M1"; break;
                        case "M2G": kategoria = "M2"; break;
                        case "M3G": kategoria = "M3"; break;
                        case "N1G": kategoria = "N1"; break;
                        case "N2G": kategoria = "N2"; break;
                        case "N3G": kategoria = "N3"; break;
                        case "": kategoria = "M1"; break;
                        default: break;
                    }
                }
                WinKategoria win = new WinKategoria(kategoria);
                win.ShowDialog();
                // Only a confirmed dialog overwrites the FEK values. Here the dialog's strings are
                // stored as they are, without the comma-to-dot conversion used in checkContent.
                if (win.OK)
                {
                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@LSZE", win.lsze);
                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@LSZE_ROGZ", win.lsze_rogz);
                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@AE", win.ae);
                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@AE_ROGZ", win.ae_rogz);
                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@KT_DOBFEK", win.ktd);
                    setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@KT_TARCSAFEK", win.ktt);
                    // Only axles A to E are set from the dialog. An axle F keeps its current
                    // value.
                    setFfaValue("A", win.ffa1);
                    setFfaValue("B", win.ffa2);
                    setFfaValue("C", win.ffa3);
                    setFfaValue("D", win.ffa4);
                    setFfaValue("E", win.ffa5);
                }
            }
            finally
            {
                if (database != null) database.Close();
            }
        }

        /// <summary>
        /// Looks up the axle by its letter in the local copy. If no such axle exists, or the lookup
        /// throws, nothing changes.
        /// </summary>
        private void setFfaValue(String Tng, String Value)
        {
            try
            {
                XmlAttribute xa = tengelyek.DocumentElement.SelectSingleNode("TENGELY[@JELZES='" + Tng + "']/@FEKERO_FELOSZTAS") as XmlAttribute;
                if (xa != null) xa.Value = Value;
            }
            catch { }
        }

        private void cmbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The checks rerun only when the XML reports a change and no check is already running.
            if (XMLchanged() && checkEnabled) {
                checkControls();
                checkContent();
            }

        }

        /// <summary>
        /// Replaces the TENGELY children of FEK in the main XML with copies of the edited local
        /// axles. The caller decides when this happens.
        /// </summary>
        public void saveTengelyek()
        {
            try
            {
                XmlElement ele = ((XmlNode)XML).SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK") as XmlElement;
                foreach (XmlElement node in ele.SelectNodes("TENGELY"))
                {
                    ele.RemoveChild(node);
                }
                foreach (XmlElement node in tengelyek.DocumentElement.SelectNodes("TENGELY"))
                {
                    // Nodes from tengelyek belong to another document, so each one is rebuilt from
                    // its markup inside a fragment owned by the main XML before it is appended.
                    XmlDocumentFragment xmldf = ((XmlDocument)XML).CreateDocumentFragment();
                    xmldf.InnerXml = node.OuterXml;
                    ele.AppendChild(xmldf);
                }
            }
            catch { }
        }

        /// <summary>
        /// If FEK cannot be found, the exception is swallowed and dpTengelyek stays null, so the
        /// next Loaded event tries again.
        /// </summary>
        private void UserControlWithXml_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dpTengelyek == null)
                {
                    tengelyek.LoadXml(((XmlNode)XML).SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK").OuterXml);                    
                    dpTengelyek = new XmlDataProvider();
                    dpTengelyek.Document = tengelyek;
                    lbTengelyek.DataContext = dpTengelyek;
                    ((XmlDocument)XML).NodeChanged += new XmlNodeChangedEventHandler(XML_NodeChanged);
                }
            }
            catch{ }
            
        }

        /// <summary>
        /// Runs for every node change in the main XML but acts only when the changed node is the
        /// child of the TENGELYSZAM attribute, that is, when the attribute's value has been set.
        /// </summary>
        void XML_NodeChanged(object sender, XmlNodeChangedEventArgs e)
        {
            XmlAttribute tengelySzam = ((XmlNode)XML).SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@TENGELYSZAM") as XmlAttribute;

            if ((e.Node.ParentNode != null) && ((XmlNode)e.Node.ParentNode == tengelySzam))
            {
                try
                {
                    int ujSzam = Convert.ToInt32(tengelySzam.Value);
                    // Only counts 1 to 5 are accepted. A non-numeric value makes Convert throw,
                    // and the catch ignores it.
                    if ((ujSzam < 1) || (ujSzam > 5)) return; // ha nem jó számot állítottak be

                    XmlNodeList tengelyLista = tengelyek.DocumentElement.SelectNodes("TENGELY");
                    if (tengelyLista.Count == ujSzam) return; // ha egyezik a tengelyek száma is
                    if (tengelyLista.Count > ujSzam) // ha több tengely szerepel, mint amennyi szükséges, töröljük a felesleget
                    {
                        // Removes from the end, for example count 4 to 2 removes items 3 and 2
                        // (zero-based), leaving the first two axles.
                        for (int j = tengelyLista.Count; j > ujSzam; j--)
                        {
                            tengelyek.DocumentElement.RemoveChild(tengelyLista.Item(j - 1));
                        }
                        return;
                    }
                    // ha kevesebb tengely szerepel, hozzáadjuk hiányzókat

                    for (Int32 k = tengelyLista.Count + 1; k <= ujSzam; k++)
                    {
                        XmlElement b = tengelyek.CreateElement("TENGELY");
                        // The letter comes from the position: 64 + k gives 'A' for k = 1, so k = 3
                        // gives 'C'. New axles therefore continue the sequence after the existing
                        // ones.
                        b.AddAttribute("JELZES", Convert.ToChar(k + 64).ToString(), true);
                        b.AddAttribute("KORMANYZOTT", "false", true);
                        b.AddAttribute("HAJTOTT", "false", true);
                        b.AddAttribute("ROGZITOFEKES", "false", true);
                        b.AddAttribute("DOBFEKES", "false", true);
                        b.AddAttribute("TENGELYCSOPORT", "", true);
                        // The brake-force share starts at "0", and the measurement pairs start
                        // empty.
                        b.AddAttribute("FEKERO_FELOSZTAS", "0", true);
                        b.AddAttribute("P1", "", true);
                        b.AddAttribute("F1", "", true);
                        b.AddAttribute("P2", "", true);
                        b.AddAttribute("F2", "", true);
                        b.AddAttribute("P3", "", true);
                        b.AddAttribute("F3", "", true);
                        tengelyek.DocumentElement.AppendChild(b);
                    }
                }
                catch { }
            }

        }

        private void btnHatargorbeTorles_Click(object sender, RoutedEventArgs e)
        {
            // Clears the limit-curve reference by storing an empty string rather than removing the
            // attribute.
            setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@HATARGORBE_SORSZAM", "");
        }

        private void cbxClick(object sender, RoutedEventArgs e)
        {
            // Same rerun rule as the combo handler: check the controls first, then recompute the
            // content.
            if (XMLchanged() && checkEnabled)
            {
                checkControls();
                checkContent();
            }
        }
    }
}
