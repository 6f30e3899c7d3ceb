using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using EldaTo.Xml;
using VelteRa.Common;
using System.Xml;
using WinForms = System.Windows.Forms;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Interaction logic for EmisszioIxdalin.xaml
    /// </summary>
    public partial class EmisszioIxdalin : Window, IExam
    {
        #region Konstansok

        [DllImport("User32.dll", EntryPoint = "PostMessage")]
        private static extern int PostMessage(int hWnd, int Msg, int wParam, int lParam);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern int FindWindow(string className, string windowName);

        #endregion

        #region Változók
        DateTime ExamStartTime;
        int winMainHandler;
        bool camIsIP, closable, fotoJogVan, saveMunkalap;
        WinForms.Timer fileTimer, ipCamImageRefresh;
        SynchronizationContext Context;
        string rendszam = "", alvazszam = "";
        XmlExtendedDocument konfig = new XmlExtendedDocument();
        XmlExtendedDocument szotar = new XmlExtendedDocument();
        XmlExtendedDocument munkalap = new XmlExtendedDocument();
        Dictionary<string, string> jarmuAdatParok = new Dictionary<string, string>(); //Ixdalin - Munkalap
        Dictionary<string, string> meresAdatParok = new Dictionary<string, string>(); //Ixdalin - Munkalap
        #endregion

        #region Initialization
        public EmisszioIxdalin(Window owner)
            : base()
        {
            InitializeComponent();
            Owner = owner;
            Context = SynchronizationContext.Current;

            fileTimer = new WinForms.Timer();
            fileTimer.Tick += new System.EventHandler(fileTimer_Tick);
            fileTimer.Interval = 1000;

            ipCamImageRefresh = new WinForms.Timer();
            ipCamImageRefresh.Tick += new System.EventHandler(ipCamImageRefresh_Tick);
            ipCamImageRefresh.Interval = 1000;

            //Jármű adatok
            jarmuAdatParok.Add("TULAJDONOS/@IRANYITOSZAM", "CUSTOMER/ZIP");
            jarmuAdatParok.Add("TULAJDONOS/@TELEPULES", "CUSTOMER/CITY");
            jarmuAdatParok.Add("JARMU/@RENDSZAM", "VEHICLE/IDENT/REGISTRATION");
            jarmuAdatParok.Add("JARMU/@GYARTMANY_KOD", "VEHICLE/IDENT/MANUFACTURER");
            jarmuAdatParok.Add("JARMU/@TIPUS", "VEHICLE/IDENT/TYPE");
            jarmuAdatParok.Add("JARMU/@ALVAZSZAM", "VEHICLE/IDENT/VIN");
            jarmuAdatParok.Add("JARMU/MOTOR/@MOTORSZAM", "VEHICLE/IDENT/ENGINECODE");
            jarmuAdatParok.Add("JARMU/MOTOR/@HENGERURTARTALOM", "VEHICLE/IDENT/PISTONDISPLACEMENT");
            jarmuAdatParok.Add("JARMU/MOTOR/@UZEMANYAG_KOD", "VEHICLE/IDENT/FUEL1");
            jarmuAdatParok.Add("JARMU/@ELSO_NYILVANTARTASBA_VETEL", "VEHICLE/IDENT/PRODUCTIONDATE");
            jarmuAdatParok.Add("JARMU/@FUTOTT_KM", "VEHICLE/DATA/ODOMETER");

            //Benzin meres
            meresAdatParok.Add("BENZIN/@LL", "ALAPJARAT/FORDULATSZAM/@MERT");
            meresAdatParok.Add("BENZIN/@COLL", "ALAPJARAT/CO/@MERT");
            meresAdatParok.Add("BENZIN/@HCLL", "ALAPJARAT/CH/@MERT");
            meresAdatParok.Add("BENZIN/@LAMBDALL", "ALAPJARAT/LAMBDA/@MERT");
            meresAdatParok.Add("BENZIN/@CO2LL", "ALAPJARAT/CO2/@MERT");
            meresAdatParok.Add("BENZIN/@O2LL", "ALAPJARAT/O2/@MERT");
            meresAdatParok.Add("BENZIN/@ERHDREZ", "LESZABALYOZAS/FORDULATSZAM/@MERT");
            meresAdatParok.Add("BENZIN/@COERH", "LESZABALYOZAS/CO/@MERT");
            meresAdatParok.Add("BENZIN/@HCERH", "LESZABALYOZAS/CH/@MERT");
            meresAdatParok.Add("BENZIN/@LAMBDAERH", "LESZABALYOZAS/LAMBDA/@MERT");
            meresAdatParok.Add("BENZIN/@CO2ERH", "LESZABALYOZAS/CO2/@MERT");
            meresAdatParok.Add("BENZIN/@O2ERH", "LESZABALYOZAS/O2/@MERT");

            //Diesel meres
            meresAdatParok.Add("DIESEL/@LL3", "ALAPJARAT/FORDULATSZAM/@MERT");
            meresAdatParok.Add("DIESEL/@ABRDREZ3", "LESZABALYOZAS/FORDULATSZAM/@MERT");
            meresAdatParok.Add("DIESEL/@BESCHLZEIT3", "LESZABALYOZAS/GYORSITASI_IDO/@MERT");
            meresAdatParok.Add("DIESEL/@HALTEZEIT3", "LESZABALYOZAS/TARTASI_IDO/@MERT");
            meresAdatParok.Add("DIESEL/@KMITTEL", "LESZABALYOZAS/FUSTOLES/@MERT");
        }
        #endregion

        #region Automatteszt kamera
        /// <summary>
        /// Kép indítása az VelteRa 3-ból
        /// </summary>
        private void camStart()
        {
            if (!fotoJogVan) return;
            String modID = "GAZELEMZO";
            MunkalapErtelmezo mErt = new MunkalapErtelmezo(munkalap);
            if (!mErt.OTTO)
                modID = "FUSTOLESMERO";

            if (konfig.GetAttributeValue("KONFIG/LOKALIS/MERES/EMISSZIO/" + modID + "/KAMERA_TIPUS/@ERTEK") == "Web-kamera")
                camIsIP = false;
            else camIsIP = true;

            // Without the main window there is no one to post camera messages to, so the photo
            // right is dropped for the rest of this dialog.
            winMainHandler = FindWindow(null, "VelteRa 3");
            if (winMainHandler == 0)
            {
                fotoJogVan = false;
                return;
            }
            // The packed lParam carries the panel size as width + height*10000, e.g. 320x240 gives
            // 2400320; the message numbers 1180-1182 are shared with the main window that owns the
            // camera.
            PostMessage(winMainHandler, 1181, (int)(pKamera.Handle), pKamera.ClientSize.Width + (pKamera.ClientSize.Height * 10000));
            if (camIsIP)
            {
                ipCamImageRefresh.Enabled = true;
                pKamera.Width = (int)wfhKamera.Width;
                pKamera.Height = (int)wfhKamera.Height;
                iKamera.Width = pKamera.Width;
                iKamera.Height = pKamera.Height;
                ehKamera.Width = pKamera.Width;
                ehKamera.Height = pKamera.Height;
            }
        }

        /// <summary>
        /// Kép készítése az VelteRa 3-ból
        /// </summary>
        private void camShot()
        {
            if (!fotoJogVan) return;
            if (camIsIP)
            {
                try
                {
                    // The latest IP camera frame becomes the snapshot by copying it over
                    // webcam.jpg; failures are ignored and then no photo is attached.
                    File.Delete(App.ExeDir + "\\inherited\\webcam.jpg");
                    File.Copy(App.ExeDir + "\\inherited\\ipcam.jpg", App.ExeDir + "\\inherited\\webcam.jpg");
                }
                catch { }
            }
            else PostMessage(winMainHandler, 1180, 0, 0);
        }

        /// <summary>
        /// Kamera leállítása az VelteRa 3-ból
        /// </summary>
        private void camStop()
        {
            if (!fotoJogVan) return;
            ipCamImageRefresh.Enabled = false;
            PostMessage(winMainHandler, 1182, 0, 0);
        }

        private void ipCamImageRefresh_Tick(object sender, System.EventArgs e)
        {
            try
            {
                BitmapImage logo = new BitmapImage();
                logo.BeginInit();
                // OnLoad with IgnoreImageCache reads the file fully and then releases it, so the
                // camera can overwrite ipcam.jpg on the next tick and the new frame is shown
                // rather than a cached one.
                logo.CacheOption = BitmapCacheOption.OnLoad;
                logo.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                logo.UriSource = new Uri(App.ExeDir + "\\inherited\\ipcam.jpg");
                logo.EndInit();
                iKamera.Source = logo;
            }
            catch { }
            // Each refresh also asks the main window for a new frame, so IP snapshots keep flowing
            // once per second while the timer runs.
            PostMessage(winMainHandler, 1180, 0, 0);
        }
        #endregion

        #region Methods
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            fotoJogVan = VelteRa3.Config.UserManager.Instance.ActiveUser.CheckFunction(25);

            MunkalapErtelmezo mErt = new MunkalapErtelmezo(munkalap);
            lRendszam.Content = "Rendszám: " + mErt.rendszam;
            camStart();

            if (mErt.OTTO)
            {               
                cbToltesszabalyozo.IsEnabled = false;
                if (mErt.EmiPrg != EmissionProgram.PetrolRegulatedCatalyst)
                {
                    cbKartergazVisszavezetes.IsEnabled = false;
                    cbLambdaSzonda.IsEnabled = false;
                    cbMIL.IsEnabled = false;
                    if (mErt.EmiPrg != EmissionProgram.PetrolUnregulatedCatalyst)
                    {
                        cbKatalizator.IsEnabled = false;
                        cbTankSzukito.IsEnabled = false;
                        if (mErt.EmiPrg != EmissionProgram.PetrolNoCatalyst)
                        {
                            cbKipufogogazVisszavezetes.IsEnabled = false;
                            cbLegszuro.IsEnabled = false;
                            cbSzekunderLevego.IsEnabled = false;
                            cbEgyebErzekelok.IsEnabled = false;
                        }
                    }
                }
            }
            else
            {
                tbZarasszog.IsEnabled = false;
                cbKatalizator.IsEnabled = false;
                cbSzekunderLevego.IsEnabled = false;
                cbTankSzukito.IsEnabled = false;
                if (mErt.EmiPrg != EmissionProgram.DieselWithOBD)
                {
                    cbKartergazVisszavezetes.IsEnabled = false;
                    cbEgyebErzekelok.IsEnabled = false;
                    cbLambdaSzonda.IsEnabled = false;
                }
            }
            this.InvalidateVisual();//kényszeríti a módosult szövegek visszarajzolását
            Activate();
        }

        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            rendszam = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM");
            alvazszam = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@ALVAZSZAM");
            XmlExtendedDocument ixdalinDoc = ConvertWorksheetToIxdalin();

            string ixdalinMappa = konfig.GetAttributeValue("KONFIG/LOKALIS/MERES/EMISSZIO/MAPPA_XNET/@ERTEK");
            if (Directory.Exists(ixdalinMappa))
            {
                ixdalinDoc.Save(ixdalinMappa + "\\order.xml");

                try
                {
                    File.Delete(ixdalinMappa + "\\awnres.dtd");
                    File.Copy(App.ExeDir + "\\nyomtatas\\awnres.dtd", ixdalinMappa + "\\awnres.dtd");
                }
                catch { }

                ExamStartTime = DateTime.Now;
                fileTimer.Start();

                gAdatlap.Visibility = Visibility.Hidden;
                gVarakozas.Visibility = Visibility.Visible;

                // The snapshot is taken before the camera is stopped; camStop posts the stop
                // message, so the order matters.
                camShot();
                camStop();
            }
            else MessageBox.Show("A megadott mappa nem létezik! Ellenőrizze: Beállítások -> Lokális -> Mérés -> Emisszió\n\r\n\r"
                                + "A beállított mappa: " + ixdalinMappa, "Hiba", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        void btnMegsem_Click(object sender, RoutedEventArgs e)
        {
            camStop();
            closable = true;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The window closes only through an explicit cancel or a matched result; any other
            // close attempt is refused.
            if (!closable)
                e.Cancel = true;
            else
            {
                // The camera image files are removed on every real close so a later exam cannot
                // pick up this vehicle's photo.
                File.Delete(App.ExeDir + "\\inherited\\webcam.jpg");
                File.Delete(App.ExeDir + "\\inherited\\ipcam.jpg");
            }
        }
        #endregion

        #region Ixdalin és munkalap konverziók
        private void btnMegsemVar_Click(object sender, RoutedEventArgs e)
        {
            fileTimer.Stop();

            gAdatlap.Visibility = Visibility.Visible;
            gVarakozas.Visibility = Visibility.Hidden;
            
            camStart();
        }

        private XmlExtendedDocument ConvertWorksheetToIxdalin()
        {
            XmlExtendedDocument ixdalinDoc = new XmlExtendedDocument();
            CopyJarmuAdat(ixdalinDoc);
            return ixdalinDoc;
        }

        private void CopyJarmuAdat(XmlExtendedDocument IxdalinDoc)
        {
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULTSHEADER/COUNTRY/REGULATION");
            IxdalinDoc.SelectSingleNode("RESULTS/RESULTSHEADER/COUNTRY/REGULATION").InnerText = "HUNGARIAN";
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULTSHEADER/COUNTRY/LANGUAGE");
            IxdalinDoc.SelectSingleNode("RESULTS/RESULTSHEADER/COUNTRY/LANGUAGE").InnerText = "HUNGARIAN";

            // The declaration is inserted before the root element so the order file starts with
            // it.
            XmlDeclaration xmldecl = IxdalinDoc.CreateXmlDeclaration("1.0", "iso-8859-1", "no");
            IxdalinDoc.InsertBefore(xmldecl, IxdalinDoc.DocumentElement);

            string uzemAnyag = "";
            string sUzem;
            MunkalapErtelmezo mErt = new MunkalapErtelmezo(munkalap);
            if (mErt.OTTO) sUzem = "GAS";
            else sUzem = "SMOKE";

            foreach (KeyValuePair<string, string> kv in jarmuAdatParok)
            {
                uzemAnyag = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/" + kv.Key);
                try
                {
                    // Manufacturer codes are replaced by their dictionary name in upper case; a
                    // missing dictionary entry throws and is swallowed, leaving the raw code.
                    if (kv.Key.EndsWith("GYARTMANY_KOD") && uzemAnyag != "")
                        uzemAnyag = szotar.SelectSingleNode("SZOTAR/GYARTMANY/ELEM[@ID='" + uzemAnyag + "']/@MEGNEVEZES").Value.ToUpper();
                    if (kv.Key.EndsWith("TIPUS"))
                        uzemAnyag = uzemAnyag.ToUpper();
                    if (kv.Key.EndsWith("ELSO_NYILVANTARTASBA_VETEL"))
                        uzemAnyag = Convert.ToDateTime(uzemAnyag).ToString("yyMMdd");
                    if (kv.Key.EndsWith("UZEMANYAG_KOD"))
                    {
                        // The fuel field is always derived from the engine type rather than the
                        // stored fuel code.
                        if (mErt.OTTO) uzemAnyag = "PETROL";
                        else uzemAnyag = "DIESEL";
                    }
                }
                catch { }
                // Empty values are left out of the order file entirely instead of written as empty
                // elements.
                if (uzemAnyag != "")
                {
                    IxdalinDoc.AddNodeWithPath("RESULTS/RESULTSHEADER/" + kv.Value);
                    IxdalinDoc.SelectSingleNode("RESULTS/RESULTSHEADER/" + kv.Value).InnerText = uzemAnyag;
                }
            }
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULTSHEADER/VEHICLE/DATA");

            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/@OBJECT", "EMISSION");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/TITLE");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/HEADER/EQUIPMENT/@TYPE", sUzem);
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/HEADER/EQUIPMENT/TITLE");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/HEADER/EQUIPMENT/MANUFACTURER");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/HEADER/EQUIPMENT/MODEL");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/HEADER/EQUIPMENT/VERSION");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/HEADER/START_TEST");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/HEADER/END_TEST");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/SECTION/@OBJECT", "MEASUREMENT");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/SECTION/TITLE");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/SECTION/MEAS/@OBJECT", "");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/SECTION/MEAS/TITLE");
            IxdalinDoc.AddNodeWithPath("RESULTS/RESULT/SECTION/MEAS/VALUE");
        }

        void fileTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                DirectoryInfo ixdalinDir = new DirectoryInfo("c:\\VIZSGA\\" + DateTime.Now.Year);
                if (!ixdalinDir.Exists) return;
                foreach (FileInfo fi in ixdalinDir.GetFiles(DateTime.Now.ToString("MMdd") + "*.xml"))
                {
                    // Result files are matched by name: characters 4-5 are the hour and 6-7 the
                    // minute, so "0314" + "0930..." gives 9*60+30 = 570 minutes, compared with the
                    // exam start in minutes since midnight. The date prefix comes from GetFiles,
                    // so only files from today's folder and today's month-day are looked at.
                    int fileMin = int.Parse(fi.Name.Substring(4, 2)) * 60 + int.Parse(fi.Name.Substring(6, 2));
                    if (fileMin >= ((ExamStartTime.Hour * 60) + ExamStartTime.Minute))
                    {
                        XmlExtendedDocument ixdalinDoc = new XmlExtendedDocument();
                        ixdalinDoc.Load(fi.FullName);

                        string ixdalinKennzei = ixdalinDoc.GetAttributeValue("IXDALIN/@KENNZEI").ToUpper();
                        string ixdalinIdentNr = ixdalinDoc.GetAttributeValue("IXDALIN/@IDENTNR").ToUpper();
                        // A file belongs to this exam if either the registration or the VIN
                        // matches; both sides are compared in upper case from the result file but
                        // as stored in the worksheet.
                        if (ixdalinKennzei == rendszam || ixdalinIdentNr == alvazszam)
                        {
                            // The timer is stopped and cancel disabled before conversion so a
                            // second tick or a cancel click cannot run while the worksheet is
                            // being filled.
                            fileTimer.Stop();
                            btnMegsemVar.IsEnabled = false;

                            // saveMunkalap is set before ConvertIxdalinToWorksheet, so the false
                            // that an incomplete diesel result sets there stands; the window
                            // closes either way.
                            saveMunkalap = true;
                            ConvertIxdalinToWorksheet(ixdalinDoc);

                            EvaluatorForNotControlledEmissionMeasures eval = new EvaluatorForNotControlledEmissionMeasures(munkalap, konfig);
                            eval.Evaluate();

                            closable = true;
                            this.Close();
                            return;
                        }
                    }
                }
            }
            catch
            {
                fileTimer.Start();
                btnMegsemVar.IsEnabled = true;
            }
        }

        private void ConvertIxdalinToWorksheet(XmlExtendedDocument IxdalinDoc)
        {
            MunkalapErtelmezo mErt = new MunkalapErtelmezo(munkalap, true);
            XmlNode zoldkartyaNode = munkalap.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA");
            XmlExtendedElement meres = munkalap.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/ZOLDKARTYA/MERES[new()]") as XmlExtendedElement;

            InsertMainMeasureData(IxdalinDoc, meres);

            if (File.Exists(App.ExeDir + "\\inherited\\webcam.jpg"))
            {
                XmlExtendedElement fotoNode = (XmlExtendedElement)munkalap.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/FOTOK/FOTO[new()]");
                FileStream fs = new FileStream(App.ExeDir + "\\inherited\\webcam.jpg", FileMode.Open);
                byte[] kp = new byte[fs.Length];
                fs.Read(kp, 0, (int)fs.Length);
                fs.Close();
                fotoNode.AddNodeWithPath("@KEP", Convert.ToBase64String(kp));
                fotoNode.AddNodeWithPath("@SZOVEG", "Emissziómérés");
                fotoNode.AddNodeWithPath("@MERES_TIPUS", "Nem hatósági");
            }
            // Only the diesel programs that use the Ixdalin smoke routine need the third
            // acceleration values; if any is missing the measurement is not recorded.
            if (mErt.EmiPrg == EmissionProgram.Diesel || mErt.EmiPrg == EmissionProgram.DieselWithOBD)
            {
                string sErr = "";
                if (!ixdalinDataOK(IxdalinDoc, "IXDALIN/DIESEL/@LL3")) sErr += (sErr != "" ? "\r\n" : "") + " - harmadik gyorsítás alapjárati fordulatszáma";
                if (!ixdalinDataOK(IxdalinDoc, "IXDALIN/DIESEL/@ABRDREZ3")) sErr += (sErr != "" ? "\r\n" : "") + " - harmadik gyorsítás leszabályozási fordulatszáma";
                if (!ixdalinDataOK(IxdalinDoc, "IXDALIN/DIESEL/@BESCHLZEIT3")) sErr += (sErr != "" ? "\r\n" : "") + " - harmadik gyorsítás kigyorsítási ideje";
                if (!ixdalinDataOK(IxdalinDoc, "IXDALIN/DIESEL/@HALTEZEIT3")) sErr += (sErr != "" ? "\r\n" : "") + " - harmadik gyorsítás leszabályozáson tartás ideje";
                if (!ixdalinDataOK(IxdalinDoc, "IXDALIN/DIESEL/@KMITTEL")) sErr += (sErr != "" ? "\r\n" : "") + " - a három gyorsítás füstölés átlagértéke";
                if (sErr != "")
                {
                    MessageBox.Show("A Ixdalin mérőszoftverből érkezett mérési eredmények hiányosak, ezért a mérés nem rögzíthető. A hiányzó adatok:\r\n" + sErr, "HIBA");
                    saveMunkalap = false;
                    return;
                }
                CopyMeresAdat("DIESEL", IxdalinDoc, meres);
            }
            else CopyMeresAdat("BENZIN", IxdalinDoc, meres);
        }

        private bool ixdalinDataOK(XmlExtendedDocument doc, string path)
        {
            string attrValue = doc.GetAttributeValue(path);
            // A value counts as present only if it is non-empty and does not start with "--".
            return (String.Compare(attrValue, "") != 0) && !attrValue.StartsWith("--");
        }

        /// <summary>
        /// Three-state check boxes map to checked = 1, unchecked = 0, indeterminate = 2.
        /// </summary>
        private string GetSzemrevetel(System.Windows.Controls.CheckBox cb)
        {
            string szrev = "0";
            if (cb.IsChecked == true)
                szrev = "1";
            else if (cb.IsChecked == false)
                szrev = "0";
            else
                szrev = "2";
            return szrev;
        }

        private void InsertMainMeasureData(XmlExtendedDocument IxdalinDoc, XmlExtendedElement meres)
        {
            meres.AddNodeWithPath("@MERES_TIPUS", "Nem hatósági");
            meres.AddNodeWithPath("@KELT", DateTime.Now.ToString("s"));
            string MERESIPROGRAM = "B1";
            MunkalapErtelmezo mErt = new MunkalapErtelmezo(munkalap, true);
            switch (mErt.EmiPrg)
            {
                case EmissionProgram.None:
                    MERESIPROGRAM = "B1";
                    break;
                case EmissionProgram.PetrolNoCatalyst:
                    MERESIPROGRAM = "B1";
                    break;
                case EmissionProgram.PetrolUnregulatedCatalyst:
                    MERESIPROGRAM = "B2";
                    break;
                case EmissionProgram.PetrolRegulatedCatalyst:
                    MERESIPROGRAM = "B3";
                    break;
                case EmissionProgram.PetrolWithOBD:
                    MERESIPROGRAM = "B4";
                    break;
                case EmissionProgram.Diesel:
                    MERESIPROGRAM = "D1";
                    break;
                case EmissionProgram.DieselWithOBD:
                    MERESIPROGRAM = "D2";
                    break;
                default:
                    MERESIPROGRAM = "B1";
                    break;
            }
            meres.AddNodeWithPath("@MERESI_PROGRAM", MERESIPROGRAM);
            // An unreadable engine temperature falls back to 60, the same as the form's default.
            string tMot = "60";
            try
            {
                tMot = Convert.ToInt32(tbMotorhomerseklet.Text).ToString();
            }
            catch { }

            meres.AddNodeWithPath("MOTORHOMERSEKLET/@MERT", tMot);
            meres.AddNodeWithPath("MOTORHOMERSEKLET/@NEM_KELL", "true");
            //zárófok csak ottonál

            if (mErt.OTTO)
            {
                string zarfok = "0";
                try
                {
                    zarfok = Convert.ToDouble(tbZarasszog.Text).ToString();
                }
                catch { }

                meres.AddNodeWithPath("ZARASSZOG/@MERT", zarfok);
                meres.AddNodeWithPath("ZARASSZOG/@NEM_KELL", "true");
                meres.AddNodeWithPath("@UZEMANYAG", "04402");

                //közös ottó/diesz jellemzők
                meres.AddNodeWithPath("SZEMREVETELEZES/@KIPUFOGORENDSZER_TOMITETTSEG", GetSzemrevetel(cbKipufogorendszer));
                meres.AddNodeWithPath("SZEMREVETELEZES/@OLAJSZIVARGAS", GetSzemrevetel(cbOlajszivargas));
                meres.AddNodeWithPath("SZEMREVETELEZES/@HUTOVIZSZIVARGAS", GetSzemrevetel(cbHutovizszivargas));
                meres.AddNodeWithPath("SZEMREVETELEZES/@LEGKONDICIONALO", GetSzemrevetel(cbLegkondicionalo));

                if (mErt.EmiPrg != EmissionProgram.PetrolWithOBD)
                {
                    meres.AddNodeWithPath("SZEMREVETELEZES/@KIPUFOGOGAZ_VISSZAVEZETES", GetSzemrevetel(cbKipufogogazVisszavezetes));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@LEGSZURO", GetSzemrevetel(cbLegszuro));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@SZEKUNDER_LEVEGO", GetSzemrevetel(cbSzekunderLevego));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@EGYEB_ERZEKELOK", GetSzemrevetel(cbEgyebErzekelok));

                    if (mErt.EmiPrg != EmissionProgram.PetrolNoCatalyst)
                    {
                        meres.AddNodeWithPath("SZEMREVETELEZES/@KATALIZATOR_SERTETLEN", GetSzemrevetel(cbKatalizator));
                        meres.AddNodeWithPath("SZEMREVETELEZES/@TANK_SZUKITO", GetSzemrevetel(cbTankSzukito));

                        if (mErt.EmiPrg != EmissionProgram.PetrolUnregulatedCatalyst)
                        {
                            meres.AddNodeWithPath("SZEMREVETELEZES/@KARTERGAZ_VISSZAVEZETES", GetSzemrevetel(cbKartergazVisszavezetes));
                            meres.AddNodeWithPath("SZEMREVETELEZES/@LAMBDA_SZONDAK", GetSzemrevetel(cbLambdaSzonda));
                            meres.AddNodeWithPath("SZEMREVETELEZES/@MIL", GetSzemrevetel(cbMIL));
                        }
                    }
                    else
                    {
                        meres.AddNodeWithPath("SZEMREVETELEZES/@KATALIZATOR_SERTETLEN", "2");
                        meres.AddNodeWithPath("SZEMREVETELEZES/@TANK_SZUKITO", "2");
                    }
                }
                else
                {
                    meres.AddNodeWithPath("OBD/READINESS/@MINOSITES", Minosites.NemVizsgalhato);

                    if (mErt.masodlagosUzemanyag != FuelType.None)
                    {
                        meres.AddNodeWithPath("SZEMREVETELEZES/@KIPUFOGORENDSZER_TOMITETTSEG", "2");
                        meres.AddNodeWithPath("SZEMREVETELEZES/@OLAJSZIVARGAS", "2");
                        meres.AddNodeWithPath("SZEMREVETELEZES/@HUTOVIZSZIVARGAS", "2");
                        meres.AddNodeWithPath("SZEMREVETELEZES/@LEGKONDICIONALO", "2");
                    }
                }
            }
            else//ha nem otto, hanem dizel
            {
                meres.AddNodeWithPath("@UZEMANYAG", "04403");
                meres.AddNodeWithPath("SZEMREVETELEZES/@KIPUFOGORENDSZER_TOMITETTSEG", GetSzemrevetel(cbKipufogorendszer));
                meres.AddNodeWithPath("SZEMREVETELEZES/@KIPUFOGOGAZ_VISSZAVEZETES", GetSzemrevetel(cbKipufogogazVisszavezetes));
                meres.AddNodeWithPath("SZEMREVETELEZES/@LEGSZURO", GetSzemrevetel(cbLegszuro));
                meres.AddNodeWithPath("SZEMREVETELEZES/@TOLTESSZABALYOZO", GetSzemrevetel(cbToltesszabalyozo));
                meres.AddNodeWithPath("SZEMREVETELEZES/@OLAJSZIVARGAS", GetSzemrevetel(cbOlajszivargas));
                meres.AddNodeWithPath("SZEMREVETELEZES/@HUTOVIZSZIVARGAS", GetSzemrevetel(cbHutovizszivargas));
                meres.AddNodeWithPath("SZEMREVETELEZES/@LEGKONDICIONALO", GetSzemrevetel(cbLegkondicionalo));
                meres.AddNodeWithPath("SZEMREVETELEZES/@MIL", GetSzemrevetel(cbMIL));
                if (mErt.EmiPrg != EmissionProgram.Diesel)
                {
                    meres.AddNodeWithPath("SZEMREVETELEZES/@KARTERGAZ_VISSZAVEZETES", GetSzemrevetel(cbKartergazVisszavezetes));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@EGYEB_ERZEKELOK", GetSzemrevetel(cbEgyebErzekelok));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@LAMBDA_SZONDAK", GetSzemrevetel(cbLambdaSzonda));
                    meres.AddNodeWithPath("OBD/READINESS/@MINOSITES", Minosites.NemVizsgalhato);
                }
                string sTartIdo = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/TARTASI_IDO/@MIN");
                if (sTartIdo == "") sTartIdo = "2";
                meres.AddNodeWithPath("LESZABALYOZAS/TARTASI_IDO/@MERT", sTartIdo);
            }
        }

        void CopyMeresAdat(string motorUzem, XmlExtendedDocument IxdalinDoc, XmlExtendedElement meres)
        {            
            string ixdalinAttrValue = "";
            double d;
            foreach (KeyValuePair<string, string> m in meresAdatParok)
                if (m.Key.StartsWith(motorUzem))
                {
                    ixdalinAttrValue = IxdalinDoc.GetAttributeValue("IXDALIN/" + m.Key);
                    try
                    {
                        // The decimal point is parsed with the invariant culture and turned back
                        // into a dot after, so the result does not depend on the current culture.
                        d = Convert.ToDouble(ixdalinAttrValue.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                        d = Math.Round(d, 3);

                        // HC readings are rounded to whole numbers; other readings keep three
                        // decimals, e.g. 0.12345 becomes 0.123.
                        if (m.Value.Contains("/CH/"))
                            d = Math.Round(d);

                        // Concentration and smoke values below zero are clamped to 0; speeds and
                        // times keep their sign.
                        if (m.Value.Contains("/CH/") || m.Value.Contains("/CO/") || m.Value.Contains("/CO2/") || m.Value.Contains("/O2/") || m.Value.Contains("/FUSTOLES/"))                        
                            if (d < 0) d = 0;

                        ixdalinAttrValue = d.ToString().Replace(',', '.');
                    }
                    catch { }
                    if (ixdalinAttrValue != "")
                        meres.AddNodeWithPath(m.Value, ixdalinAttrValue);                    
                }
        }
        #endregion

        #region Automatteszt interface methods

        public string MeasureName() { return "Emissziómérés"; }

        public int RequiredAccessLevel() { return 50; }

        public Dictionary<string, UserControlWithXml> DataSheet()
        {
            Dictionary<string, UserControlWithXml> data = new Dictionary<string, UserControlWithXml>();
            data.Add("Tulajdonos adatai", new UIOwnerData());
            data.Add("Jármű adatai", new UIVehicleData());
            data.Add("Emisszió adatok", new UIEmissionData());
            return data;
        }
        public string DataIsValid(XmlExtendedDocument workSheet)
        {
            string sErr = "";
            string sHibas = "";
            bool redKom = false;
            try
            {
                redKom = Convert.ToBoolean(workSheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@NINCS_KOMMUNIKACIO").Value);
            }
            catch { redKom = false; }

            MunkalapDataChecker check = new MunkalapDataChecker(workSheet);
            //tulajdonos                        
            sErr = check.CheckData(VehicleData.TULAJDONOSIranyitoszam, ref sHibas);
            // The vehicle-specific checks run only when the owner postcode check returns
            // something.
            if (sErr != "" )
            {                
                MunkalapErtelmezo mErt = new MunkalapErtelmezo(workSheet, true);
                sErr = check.CheckData(VehicleData.JarmuTipusKod, ref sHibas);
                if ((mErt.OTTO && (sErr == "04403" || sErr == "04407" || sErr == "04409" || sErr == "04411" || sErr == "04413"))
                              || (!mErt.OTTO && (sErr == "04401" || sErr == "04402" || sErr == "04406" || sErr == "044412" ||
                                                  sErr == "04415" || sErr == "04416")))
                    sHibas += "  - üzemanyag hibás\n\r"; 
                
                check.CheckData(VehicleData.JarmuciklusIdeje, ref sHibas);

                if (mErt.EmiPrg != EmissionProgram.Diesel && mErt.EmiPrg != EmissionProgram.DieselWithOBD)
                {
                    if (!mErt.OBD || redKom)
                    {
                        check.CheckData(VehicleData.RangletartasiIdo, ref sHibas);
                        check.CheckData(VehicleData.RelaxacioIdo, ref sHibas);
                        check.CheckData(VehicleData.SzabalyozoResetIdo, ref sHibas);
                        // The KVOkod value gates which lambda and catalyst checks are needed: 0
                        // skips them, 1 skips the measuring range and minimum speed checks.
                        if (mErt.KVOkod != 2)
                            check.CheckData(VehicleData.TuloldottARendszertulDiagnosztika, ref sHibas);
                    }
                    if (mErt.OBD)
                        check.CheckData(VehicleData.CommunicationUnitReady, ref sHibas);

                    if (mErt.KVOkod != 0)
                        check.CheckData(VehicleData.FoLambdaHibaKijelzo, ref sHibas);                    
                    if (mErt.KVOkod != 0)
                    {
                        check.CheckData(VehicleData.FoLambdaHibaTarolt, ref sHibas);
                        check.CheckData(VehicleData.FoLambdaHibaAktualis, ref sHibas);

                        if (mErt.KVOkod != 1)
                        {
                            check.CheckData(VehicleData.KVmeresiSzelesseg, ref sHibas);
                            check.CheckData(VehicleData.KVminimalFordulatszam, ref sHibas);
                        }
                    }
                }
                else//IXDALIN-os DIESZEL
                {
                    check.CheckData(VehicleData.RangletartasiIdo, ref sHibas);
                    check.CheckData(VehicleData.RelaxacioIdo, ref sHibas);
                    check.CheckData(VehicleData.FoLambdaHibaKijelzo, ref sHibas);
                    check.CheckData(VehicleData.FoLambdaHibaTarolt, ref sHibas);
                    check.CheckData(VehicleData.SzabalyozoResetIdoIxdalin, ref sHibas);
                    check.CheckData(VehicleData.FoLambdaHibaAktualisIxdalin, ref sHibas);
                    check.CheckData(VehicleData.KVOkodIxdalin, ref sHibas);
                    check.CheckData(VehicleData.KVmeresiSzelessegIxdalin, ref sHibas);
                    check.CheckData(VehicleData.KVminimalFordulatszamIxdalin, ref sHibas);
                }
            }
            return sHibas;
        }
        public string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
        {
            string measureStartable = "";
            return measureStartable;
        }
        public XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            munkalap = new XmlExtendedDocument();
            konfig = config;
            this.szotar = szotar;

            ((XmlExtendedElement)workSheet.DocumentElement).CopyTo(munkalap.AddNodeWithPath("MUNKALAP"));
            ShowDialog();
            if (!saveMunkalap) return null;
            return munkalap;
        }
        #endregion

        /// <summary>
        /// These legend boxes are display only: each click resets them to their fixed state.
        /// </summary>
        private void cbAlkalmas_Click(object sender, RoutedEventArgs e)
        {
            cbAlkalmas.IsChecked = true;
        }

        private void cbAlkalmatlan_Click(object sender, RoutedEventArgs e)
        {
            cbAlkalmatlan.IsChecked = false;
        }

        private void cbNemVizsgalhato_Click(object sender, RoutedEventArgs e)
        {
            cbNemVizsgalhato.IsChecked = null;
        }
    }
}
