/*
 * Runs a non-official emission measurement as a modal WPF dialog. Measure gives the dialog its own
 * worksheet document, shows the window, and returns that document only if a matching analyser
 * result arrived; otherwise it returns null. While the inspection form is open, a camera preview
 * runs through the separate "VelteRa 3" window, driven by posted window messages or, for an IP
 * camera, by reloading a JPEG every second. OK records the chassis number and start minute, takes
 * a photo and starts a ten-second poll for analyser XML files. A matching file becomes a new MERES
 * element holding the form results, the photo and the rounded readings, which is then evaluated.
 * The closable flag gates every close, and saveMunkalap tells Measure whether to return the
 * worksheet.
 */
using VelteRa3.Config;
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using EldaTo.Xml;
using VelteRa.Common;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;

namespace VelteRa3.Exams
{
    public partial class ZkPumpa : Window, IExam
    {
        #region Beléptetőfunkciók

        /// <summary>
        /// Win32 imports used to reach the main application window; window handles travel as int,
        /// and PostMessage returns without waiting for the receiver to process the message.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int PostMessage(int hWnd, int Msg, int wParam, int lParam);
        [DllImport("User32.dll")]
        private static extern int FindWindow(string className, string windowName);

        /// <summary>
        /// Folder of the running executable, set in Window_Loaded; the camera files webcam.jpg and
        /// ipcam.jpg are kept in its inherited subfolder.
        /// </summary>
        private string exeMappa = "";
        /// <summary>
        /// Chassis number of the last VIZSGALAT in the worksheet, captured on OK and compared with
        /// each analyser file.
        /// </summary>
        private string alvazszam = "";
        /// <summary>
        /// Measure replaces konfig, szotar and munkalap before the window is shown, so the handlers
        /// below only ever see the caller's data.
        /// </summary>
        private XmlExtendedDocument konfig = new XmlExtendedDocument();
        private XmlExtendedDocument szotar = new XmlExtendedDocument();
        private XmlExtendedDocument munkalap = new XmlExtendedDocument();
        /// <summary>
        /// Local time of the OK press; only its hour and minute are compared with the times in
        /// analyser file names.
        /// </summary>
        private System.DateTime ExamStartTime;
        /// <summary>
        /// Polls for the analyser result every 10 seconds from OK until a match or a cancel.
        /// </summary>
        private System.Windows.Forms.Timer fileTimer;
        /// <summary>
        /// Reloads the IP camera still once a second while the preview runs.
        /// </summary>
        private System.Windows.Forms.Timer ipCamImageRefresh;

        private System.Threading.SynchronizationContext Context;

        private string ZkMappa;
        /// <summary>
        /// Handle of the window titled "VelteRa 3" as found by camStart; zero means it was not
        /// found.
        /// </summary>
        private int winMainHandler;
        /// <summary>
        /// Set when the configured camera type is "IP-kamera"; it switches camShot to copying files
        /// and turns on the refresh timer.
        /// </summary>
        private bool camIsIP;

        /// <summary>
        /// Window_Closing cancels every close until this is set, which happens only in
        /// btnMegsem_Click and after a matched result.
        /// </summary>
        private bool closable;
        /// <summary>
        /// Set from the user's rights on load and cleared when the main window is missing; while it
        /// is false, camStart, camShot and camStop return at once.
        /// </summary>
        private bool fotoJogVan;
        /// <summary>
        /// Set only after a matched result has been converted and evaluated; Measure returns the
        /// worksheet only when it is true.
        /// </summary>
        private bool saveMunkalap;

        /// <summary>
        /// Creates both timers stopped and fills the table that maps analyser result attributes to
        /// paths under the new MERES element.
        /// </summary>
        public ZkPumpa()
        {
            InitializeComponent();

            Context = System.Threading.SynchronizationContext.Current;
            fileTimer = new System.Windows.Forms.Timer();
            fileTimer.Tick += new EventHandler(fileTimer_Tick);
            fileTimer.Interval = 10000;

            ipCamImageRefresh = new System.Windows.Forms.Timer();
            ipCamImageRefresh.Tick += new EventHandler(ipCamImageRefresh_Tick);
            ipCamImageRefresh.Interval = 1000;

            // Keys are paths relative to the analyser's measuring-program element. alapj_ keys
            // feed ALAPJARAT, while emelt_uresj_, leszab_ and jellemzo_fust keys feed
            // LESZABALYOZAS. Several keys share one target, such as alapj_fordszam and
            // alapj_fordszam_2.
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@alapj_fordszam", "ALAPJARAT/FORDULATSZAM/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@alapj_fordszam_2", "ALAPJARAT/FORDULATSZAM/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@alapj_co", "ALAPJARAT/CO/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@alapj_ch", "ALAPJARAT/CH/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@alapj_lambda", "ALAPJARAT/LAMBDA/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@alapj_co2", "ALAPJARAT/CO2/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@alapj_o2", "ALAPJARAT/O2/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@emelt_uresj_fordszam", "LESZABALYOZAS/FORDULATSZAM/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@leszab_fordszam", "LESZABALYOZAS/FORDULATSZAM/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@leszab_fordszam_2", "LESZABALYOZAS/FORDULATSZAM/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@emelt_uresj_co", "LESZABALYOZAS/CO/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@emelt_uresj_ch", "LESZABALYOZAS/CH/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@emelt_uresj_lambda", "LESZABALYOZAS/LAMBDA/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@emelt_uresj_lambda_odb", "LESZABALYOZAS/LAMBDA/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@emelt_uresj_lambda_gazelemzo", "LESZABALYOZAS/LAMBDA/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@emelt_uresj_co2", "LESZABALYOZAS/CO2/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@emelt_uresj_o2", "LESZABALYOZAS/O2/@MERT");
            meresAdatParok.Add("*[contains(name(),'_eredmeny')]/@jellemzo_fust", "LESZABALYOZAS/FUSTOLES/@MERT");
        }

        private void camStart()
        {
            if (!fotoJogVan) return;

            // GAZELEMZO is the config branch for OTTO worksheets and FUSTOLESMERO for all others;
            // the camera type is read from the chosen branch.
            string prgTipus = "GAZELEMZO";
            MunkalapErtelmezo ertelmezo = new MunkalapErtelmezo(munkalap);
            if (!ertelmezo.OTTO) prgTipus = "FUSTOLESMERO";
            if (konfig.GetAttributeValue("KONFIG/LOKALIS/MERES/EMISSZIO/" + prgTipus + "/KAMERA_TIPUS/@ERTEK") == "IP-kamera") camIsIP = true;
            
            // The camera is driven through the main "VelteRa 3" window; without it photo rights
            // are switched off for the rest of the window's life, so camShot and camStop become
            // no-ops.
            winMainHandler = FindWindow(null, "VelteRa 3");
            if (winMainHandler == 0)
            {
                //VelteRa 3 nem fut
                fotoJogVan = false;
                return;
            }
            // Message 1181 carries the picture box's native handle and its client size packed into
            // one int as width + height × 10000. A 640×480 box gives 4800640.
            PostMessage(winMainHandler, 1181, (int)pKamera.Handle, (pKamera.ClientSize.Width + pKamera.ClientSize.Height * 10000));
            // For an IP camera, the picture box takes its host's size, and the WPF image and host
            // are set to the same size. The once-a-second refresh then drives the preview.
            if (camIsIP)
            {
                ipCamImageRefresh.Enabled = true;
                pKamera.Width = (int)wfhKamera.Width;
                pKamera.Height = (int)wfhKamera.Height;
                iKamera.Width = Convert.ToDouble(pKamera.Width);
                iKamera.Height = Convert.ToDouble(pKamera.Height);
                ehKamera.Width = pKamera.Width;
                ehKamera.Height = pKamera.Height;
            }
        }

        /// <summary>
        /// For an IP camera, the latest ipcam.jpg is copied to webcam.jpg. The old copy is deleted
        /// first because File.Copy without overwrite throws when the target exists. Failures are
        /// swallowed and may leave no webcam.jpg, in which case ConvertZkToWorksheet attaches no
        /// photo.
        /// </summary>
        private void camShot()
        {
            if (!fotoJogVan) return;

            if (camIsIP)
            {
                try
                {
                    File.Delete(exeMappa + @"\inherited\webcam.jpg");
                    File.Copy(exeMappa + @"\inherited\ipcam.jpg", exeMappa + @"\inherited\webcam.jpg");
                }
                catch { }
            }
            else
            {
                // Otherwise the shot is requested from the main window with message 1180.
                PostMessage(winMainHandler, 1180, 0, 0);
            }
        }

        /// <summary>
        /// Stops the IP refresh and posts message 1182 to the main window. On OK it runs after the
        /// shot; on cancel it runs before the window closes.
        /// </summary>
        private void camStop()
        {
            if (!fotoJogVan) return;

            ipCamImageRefresh.Enabled = false;
            PostMessage(winMainHandler, 1182, 0, 0);
        }

        /// <summary>
        /// Shows the current ipcam.jpg, then posts message 1180 to the main window, the same
        /// message camShot posts. A missing or unreadable file is swallowed and the previous image
        /// stays.
        /// </summary>
        private void ipCamImageRefresh_Tick(object sender, EventArgs e)
        {
            try
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                // OnLoad reads the whole file during EndInit and releases it, and IgnoreImageCache
                // stops WPF reusing an earlier decode of the same URI, so each tick shows the file
                // as it is now.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bi.UriSource = new Uri(exeMappa + @"\inherited\ipcam.jpg");
                bi.EndInit();
                iKamera.Source = bi;
            }
            catch { }
            PostMessage(winMainHandler, 1180, 0, 0);
        }

        #endregion

        #region Ablakműveletek

        /// <summary>
        /// Runs after Measure has installed the worksheet, so MunkalapErtelmezo reads real data. It
        /// starts the camera and disables the inspection inputs that do not apply to the emission
        /// program.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            exeMappa = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            fotoJogVan = UserManager.Instance.ActiveUser.CheckFunction(25);

            MunkalapErtelmezo ertelmezo = new MunkalapErtelmezo(munkalap);
            lRendszam.Content = "Rendszám: " + ertelmezo.rendszam;

            camStart();

            // The OTTO cascade is nested. PetrolRegulatedCatalyst only loses cbToltesszabalyozo.
            // PetrolUnregulatedCatalyst also loses cbKartergazVisszavezetes, cbLambdaSzonda and
            // cbMIL, and PetrolNoCatalyst further loses cbKatalizator and cbTankSzukito. Any other
            // program, such as PetrolWithOBD or None, loses four more.
            if (ertelmezo.OTTO)
            {
                cbToltesszabalyozo.IsEnabled = false;
                if (ertelmezo.EmiPrg != EmissionProgram.PetrolRegulatedCatalyst)
                {
                    cbKartergazVisszavezetes.IsEnabled = false;
                    cbLambdaSzonda.IsEnabled = false;
                    cbMIL.IsEnabled = false;
                    if (ertelmezo.EmiPrg != EmissionProgram.PetrolUnregulatedCatalyst)
                    {
                        cbKatalizator.IsEnabled = false;
                        cbTankSzukito.IsEnabled = false;
                        if (ertelmezo.EmiPrg != EmissionProgram.PetrolNoCatalyst)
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
                // For non-OTTO worksheets these four inputs are always off; only DieselWithOBD
                // keeps cbKartergazVisszavezetes, cbEgyebErzekelok and cbLambdaSzonda.
                tbZarasszog.IsEnabled = false;
                cbKatalizator.IsEnabled = false;
                cbSzekunderLevego.IsEnabled = false;
                cbTankSzukito.IsEnabled = false;
                if (ertelmezo.EmiPrg != EmissionProgram.DieselWithOBD)
                {
                    cbKartergazVisszavezetes.IsEnabled = false;
                    cbEgyebErzekelok.IsEnabled = false;
                    cbLambdaSzonda.IsEnabled = false;
                }
            }

            this.InvalidateVisual();
        }

        #endregion

        #region Felhasználó lépen kívüli funkciók

        /// <summary>
        /// The chassis number and start time are captured before the timer starts, because the
        /// first tick, ten seconds later, needs both.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            MunkalapErtelmezo ertelmezo = new MunkalapErtelmezo(munkalap);
            if (ertelmezo.OTTO)
            {
                ZkMappa = konfig.GetAttributeValue("KONFIG/GLOBALIS/ZOLDKARTYA/MAPPA_BENZIN/@ERTEK");
            }
            else
            {
                ZkMappa = konfig.GetAttributeValue("KONFIG/GLOBALIS/ZOLDKARTYA/MAPPA_DIZEL/@ERTEK");
            }
            alvazszam = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@ALVAZSZAM");
            // Only hour and minute count, so a file stamped in the same minute as this press is
            // still accepted.
            ExamStartTime = System.DateTime.Now;
            fileTimer.Start();

            //Adatlap bezárása
            gAdatlap.Visibility = Visibility.Collapsed;

            //Várakozás megnyitása
            gVarakozas.Visibility = Visibility.Visible;
            // The shot is taken while the preview is still running; camStop comes after it.
            camShot();
            camStop();
        }

        /// <summary>
        /// Leaves without a result: saveMunkalap stays false, so Measure returns null.
        /// </summary>
        private void btnMegsem_Click(object sender, RoutedEventArgs e)
        {
            camStop();
            closable = true;
            this.Close();
        }

        /// <summary>
        /// Refuses every close, including the title-bar button, until closable is set. An allowed
        /// close deletes both camera files; this happens after ConvertZkToWorksheet has already
        /// embedded webcam.jpg.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!closable)
            {
                e.Cancel = true;
                return;
            }
            File.Delete(exeMappa + @"\inherited\webcam.jpg");
            File.Delete(exeMappa + @"\inherited\ipcam.jpg");
        }

        /// <summary>
        /// Returns from the wait screen to the form: polling stops and the camera restarts, and the
        /// next OK captures a fresh start time.
        /// </summary>
        private void btnMegsemVar_Click(object sender, RoutedEventArgs e)
        {
            fileTimer.Stop();
            //Adatlap visszaállítása
            gAdatlap.Visibility = Visibility.Visible;
            //Várakozás visszaállítása
            gVarakozas.Visibility = Visibility.Collapsed;
            camStart();
        }

        /// <summary>
        /// Scans for the analyser result; the first accepted file with a matching chassis number
        /// ends the measurement and closes the dialog.
        /// </summary>
        void fileTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Results are looked for in c:\emisszio\<current year>; if that folder is missing,
                // the tick does nothing and the next one tries again.
                DirectoryInfo zkDir = new DirectoryInfo(@"c:\emisszio\" + DateTime.Now.Year);

                if (!zkDir.Exists) return;
                // Only files whose names start with today's month and day, such as 0314 on 14
                // March, are checked.
                foreach (FileInfo fi in zkDir.GetFiles(DateTime.Now.ToString("MMdd") + "*.xml"))
                {
                    // Characters 4–7 of the name are read as hour and minute and converted to
                    // minutes since midnight. For example, 03141425.xml gives 14×60+25 = 865; a
                    // start at 14:20 gives 860, so that file is accepted.
                    int xmlIdo = Convert.ToInt32(fi.Name.Substring(4, 2)) * 60 + Convert.ToInt32(fi.Name.Substring(6, 2));
                    int startIdo = ExamStartTime.Hour * 60 + ExamStartTime.Minute;
                    if (xmlIdo >= startIdo)
                    {
                        XmlExtendedDocument zkXml = new XmlExtendedDocument();
                        // With XmlResolver set to null, loading fetches no external DTDs or
                        // entities referenced by the file.
                        zkXml.XmlResolver = null;
                        zkXml.Load(fi.FullName);
                        // The file's chassis number is upper-cased, then compared ordinally and
                        // case-sensitively with the worksheet value.
                        string fileAlvaz = zkXml.GetAttributeValue("uzenet/torzs/azonosito/gepkocsi/@alvazszam").ToUpper();
                        if (fileAlvaz == alvazszam)
                        {
                            // Polling and the cancel button are stopped before the conversion, so
                            // no further tick or cancel follows the match.
                            fileTimer.Stop();
                            btnMegsemVar.IsEnabled = false;
                            // The conversion writes into munkalap, and the evaluator then works on
                            // that same document together with the configuration.
                            ConvertZkToWorksheet(zkXml);
                            EvaluatorForNotControlledEmissionMeasures evaluator = new EvaluatorForNotControlledEmissionMeasures(munkalap, konfig);
                            evaluator.Evaluate();

                            // Both flags are set before Close: Window_Closing reads closable, and
                            // Measure reads saveMunkalap once ShowDialog returns.
                            saveMunkalap = true;
                            closable = true;
                            this.Close();
                            return;
                        }
                    }
                }
            }
            catch 
            {
                // Any exception restarts polling and re-enables cancel, and the remaining files of
                // that tick are not checked. Causes include a name too short for the time digits,
                // non-numeric digits, unreadable XML or a failed conversion.
                fileTimer.Start();
                btnMegsemVar.IsEnabled = true;
            }         
        }

        /// <summary>
        /// Appends one new MERES under ZOLDKARTYA in the last VIZSGALAT's MERESEK and fills it from
        /// the form. It then adds the photo as a separate FOTO and finally copies the analyser
        /// readings into the same MERES.
        /// </summary>
        private void ConvertZkToWorksheet(XmlExtendedDocument ZkDoc)
        {
            MunkalapErtelmezo ertelmezo = new MunkalapErtelmezo(munkalap);

            XmlNode zkNode = munkalap.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA");

            XmlExtendedElement meres = munkalap.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/ZOLDKARTYA/MERES[new()]") as XmlExtendedElement;
            InsertMainMeasureData(meres);

            if (File.Exists(exeMappa + @"\inherited\webcam.jpg"))
            {
                XmlExtendedElement foto = (XmlExtendedElement)munkalap.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/FOTOK/FOTO[new()]");
                // The whole JPEG is read into memory and stored base64-encoded in the KEP
                // attribute.
                FileStream fs = new FileStream(exeMappa + @"\inherited\webcam.jpg", FileMode.Open);
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, (int)fs.Length);
                fs.Close();
                foto.AddNodeWithPath("@KEP", Convert.ToBase64String(bytes));
                foto.AddNodeWithPath("@SZOVEG", "Emissziómérés");
                foto.AddNodeWithPath("@MERES_TIPUS", "Nem hatósági");
            }

            CopyMeresAdat(ZkDoc, meres);
        }

        /// <summary>
        /// Maps a three-state checkbox to an inspection code: unchecked gives "0", checked gives
        /// "1" and indeterminate (null) gives "2".
        /// </summary>
        private string GetSzemrevetel(CheckBox cb)
        {
            string ks_ertek = "0";
            switch (cb.IsChecked)
            {
                case false:
                    ks_ertek = "0";
                    break;
                case true:
                    ks_ertek = "1";
                    break;
                case null:
                    ks_ertek = "2";
                    break;
                default:
                    ks_ertek = "0";
                    break;
            }
            return ks_ertek;
        }

        /// <summary>
        /// Writes the form part of the measurement: type, timestamp, program code, engine
        /// temperature, fuel code and the inspection items that the emission program calls for.
        /// </summary>
        private void InsertMainMeasureData(XmlExtendedElement meres)
        {
            string tmp;
            meres.AddNodeWithPath("@MERES_TIPUS", "Nem hatósági");
            meres.AddNodeWithPath("@KELT", System.DateTime.Now.ToString("s"));

            MunkalapErtelmezo ertelmezo = new MunkalapErtelmezo(munkalap);
            // None and any unlisted program fall back to B1, the same code as PetrolNoCatalyst.
            switch (ertelmezo.EmiPrg)
            {
                case EmissionProgram.None:
                tmp = "B1";
                break;
                case EmissionProgram.PetrolNoCatalyst:
                    tmp = "B1";
                    break;
                case EmissionProgram.PetrolUnregulatedCatalyst:
                    tmp = "B2";
                    break;
                case EmissionProgram.PetrolRegulatedCatalyst:
                    tmp = "B3";
                    break;
                case EmissionProgram.PetrolWithOBD:
                    tmp = "B4";
                    break;
                case EmissionProgram.Diesel:
                    tmp = "D1";
                    break;
                case EmissionProgram.DieselWithOBD:
                    tmp = "D2";
                    break;
                default:
                    tmp = "B1";
                    break;
            }

            meres.AddNodeWithPath("@MERESI_PROGRAM", tmp);
           
            // Engine temperature falls back to 60 when the field is empty or not an integer: "85"
            // stays 85, while "85.5" fails and gives 60.
            tmp = "60";
            try
            {
                tmp = Convert.ToInt32(tbMotorhomerseklet.Text).ToString();
            }
            catch { }
            meres.AddNodeWithPath("MOTORHOMERSEKLET/@MERT", tmp);
            meres.AddNodeWithPath("MOTORHOMERSEKLET/@NEM_KELL", "true");

            if (ertelmezo.OTTO)
            {
                // The closing angle falls back to 0. It is parsed and written back with the
                // current culture, so its decimal separator follows the machine settings.
                tmp = "0";
                try
                {
                    tmp = Convert.ToDouble(tbZarasszog.Text).ToString();
                }
                catch { }
                meres.AddNodeWithPath("ZARASSZOG/@MERT", tmp);
                meres.AddNodeWithPath("ZARASSZOG/@NEM_KELL", "true");

                // The fuel code is 04402 here and 04403 in the non-OTTO branch; DataIsValid
                // rejects each of these for the opposite engine type.
                meres.AddNodeWithPath("@UZEMANYAG", "04402");

                meres.AddNodeWithPath("SZEMREVETELEZES/@KIPUFOGORENDSZER_TOMITETTSEG", GetSzemrevetel(cbKipufogorendszer));
                meres.AddNodeWithPath("SZEMREVETELEZES/@OLAJSZIVARGAS", GetSzemrevetel(cbOlajszivargas));
                meres.AddNodeWithPath("SZEMREVETELEZES/@HUTOVIZSZIVARGAS", GetSzemrevetel(cbHutovizszivargas));
                meres.AddNodeWithPath("SZEMREVETELEZES/@LEGKONDICIONALO", GetSzemrevetel(cbLegkondicionalo));

                // Programs other than PetrolWithOBD get the extra inspection items; PetrolWithOBD
                // instead gets an OBD readiness rating of Minosites.NemVizsgalhato.
                if (ertelmezo.EmiPrg != EmissionProgram.PetrolWithOBD)
                {
                    meres.AddNodeWithPath("SZEMREVETELEZES/@KIPUFOGOGAZ_VISSZAVEZETES", GetSzemrevetel(cbKipufogogazVisszavezetes));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@LEGSZURO", GetSzemrevetel(cbLegszuro));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@SZEKUNDER_LEVEGO", GetSzemrevetel(cbSzekunderLevego));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@EGYEB_ERZEKELOK", GetSzemrevetel(cbEgyebErzekelok));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@KATALIZATOR_SERTETLEN", GetSzemrevetel(cbKatalizator));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@TANK_SZUKITO", GetSzemrevetel(cbTankSzukito));
                    
                    // Every program except PetrolNoCatalyst and PetrolUnregulatedCatalyst also
                    // gets KARTERGAZ_VISSZAVEZETES, LAMBDA_SZONDAK and MIL.
                    if (ertelmezo.EmiPrg != EmissionProgram.PetrolNoCatalyst && ertelmezo.EmiPrg != EmissionProgram.PetrolUnregulatedCatalyst)
                    {

                        meres.AddNodeWithPath("SZEMREVETELEZES/@KARTERGAZ_VISSZAVEZETES", GetSzemrevetel(cbKartergazVisszavezetes));
                        meres.AddNodeWithPath("SZEMREVETELEZES/@LAMBDA_SZONDAK", GetSzemrevetel(cbLambdaSzonda));

                        meres.AddNodeWithPath("SZEMREVETELEZES/@MIL", GetSzemrevetel(cbMIL));
                    }
                }
                else
                {
                    meres.AddNodeWithPath("OBD/READINESS/@MINOSITES", Minosites.NemVizsgalhato);
                }
            }
            else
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

                // Diesel stops at the eight items above; every other non-OTTO program, including
                // DieselWithOBD, gets three more items and a NemVizsgalhato readiness rating.
                if (ertelmezo.EmiPrg != EmissionProgram.Diesel)
                {
                    meres.AddNodeWithPath("SZEMREVETELEZES/@KARTERGAZ_VISSZAVEZETES", GetSzemrevetel(cbKartergazVisszavezetes));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@EGYEB_ERZEKELOK", GetSzemrevetel(cbEgyebErzekelok));
                    meres.AddNodeWithPath("SZEMREVETELEZES/@LAMBDA_SZONDAK", GetSzemrevetel(cbLambdaSzonda));

                    meres.AddNodeWithPath("OBD/READINESS/@MINOSITES", Minosites.NemVizsgalhato);
                }

                // The hold time is taken from the MIN attribute of the worksheet's ZOLDKARTYA
                // data, and 2 is used when that reads as empty.
                string ElozoTomegConstans = munkalap.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/TARTASI_IDO/@MIN");
                if (ElozoTomegConstans == "")
                    ElozoTomegConstans = "2";
                meres.AddNodeWithPath("LESZABALYOZAS/TARTASI_IDO/@MERT", ElozoTomegConstans);

            }
        }

        /// <summary>
        /// Filled in the constructor and read by CopyMeresAdat; each key can be added only once,
        /// because Dictionary.Add throws on a duplicate.
        /// </summary>
        Dictionary<string, string> meresAdatParok = new Dictionary<string, string>();

        private void CopyMeresAdat(XmlExtendedDocument ZkDoc, XmlExtendedElement meres)
        {
            string tmp = "";

            foreach (KeyValuePair<string, string> item in meresAdatParok)
            {
                tmp = ZkDoc.GetAttributeValue("uzenet/torzs/*[contains(name(),'meresi_prg_')]/" + item.Key);
                try
                {
                    // The analyser writes a dot as decimal separator; it is parsed with the
                    // invariant culture, and the reverse swap below keeps the dot for the
                    // worksheet. Example: "12.34567" becomes 12.346 and
                    // is stored as "12.346".
                    Double tmpDouble = Convert.ToDouble(tmp.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    tmpDouble = Math.Round(tmpDouble, 3);
                    // After the three-digit rounding, CH is rounded to a whole number. Math.Round
                    // rounds halves to even here, so 152.5 gives 152 and 153.5 gives 154.
                    if (item.Value.Contains("/CH/")) { tmpDouble = Math.Round((double)tmpDouble, 0); }
                    // Gas and smoke values are clamped at zero, while speed and lambda values may
                    // stay negative. For example, a CH of -3.6 rounds to -4 and is stored as 0.
                    if (item.Value.Contains("/CH/") || item.Value.Contains("/CO/") || item.Value.Contains("/CO2/") || item.Value.Contains("/O2/") || item.Value.Contains("/FUSTOLES/"))
                    {
                        if (tmpDouble < 0)
                        {
                            tmpDouble = 0;
                        }
                    }
                    
                    tmp = tmpDouble.ToString().Replace(',', '.');

                }
                catch { };
                // An empty read writes nothing; text that failed to parse is written exactly as
                // read, without rounding.
                if (tmp != "") meres.AddNodeWithPath(item.Value, tmp);
            }
        }

        #endregion

        public string MeasureName() => "Emissziómérés";

        public int RequiredAccessLevel() => 50;

        /// <summary>
        /// Builds a new set of three data-entry controls on each call, keyed by their display
        /// titles.
        /// </summary>
        public Dictionary<string, UserControlWithXml> DataSheet()
        {
            Dictionary<string, UserControlWithXml> uista = new Dictionary<string, UserControlWithXml>();
            uista.Add("Tulajdonos adatai", new UIOwnerData());
            uista.Add("Jármű adatai", new UIVehicleData());
            uista.Add("Emisszió adatok", new UIEmissionData());
            return uista;
        }

        /// <summary>
        /// Returns the error text collected in hiba. The per-field checks run only when the
        /// chassis-number check returns a non-empty value.
        /// </summary>
        public string DataIsValid(XmlExtendedDocument workSheet)
        {
            string ret = "";
            string hiba = "";
            bool obdNincs = false;
            try
            {
                // A missing NINCS_KOMMUNIKACIO attribute, or one that is not a boolean, counts as
                // false.
                obdNincs = Convert.ToBoolean(workSheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@NINCS_KOMMUNIKACIO").Value);
            }
            catch { obdNincs = false; }

            MunkalapDataChecker mdc = new MunkalapDataChecker(workSheet);
            ret = mdc.CheckData(VehicleData.MOTOR_ALVAZSZAM, ref hiba);
            if (ret != "")
            {
                MunkalapErtelmezo ertelmezo = new MunkalapErtelmezo(workSheet);
                ret = mdc.CheckData(VehicleData.MOTOR_UZEMANYAG, ref hiba);
                // Fuel codes from the other engine type's list add an error line: for OTTO, for
                // example, 04403; for non-OTTO, for example, 04402.
                if ((ertelmezo.OTTO && (ret == "04403" || ret == "04407" || ret == "04409" || ret == "04411" || ret == "04413")) ||
                    (!ertelmezo.OTTO && (ret == "04401" || ret == "04402" || ret == "04406" || ret == "044412" || ret == "04415" || ret == "04416")))
                {
                    hiba += "  - üzemanyag hibás\n\r";
                }
                mdc.CheckData(VehicleData.ONBD_CSAR, ref hiba);

                if (ertelmezo.OTTO)
                {
                    // OTTO without OBD, or with OBD marked as not communicating, needs the manual
                    // readings.
                    if (!ertelmezo.OBD || obdNincs)
                    {
                        mdc.CheckData(VehicleData.ONBD_BENZINMOTORFORDULAT, ref hiba);
                        mdc.CheckData(VehicleData.ONBD_TELIESTER, ref hiba);
                        mdc.CheckData(VehicleData.ONBD_ZARASSZOG, ref hiba);
                        // When KVOkod is 2, the engine temperature check is skipped.
                        if (ertelmezo.KVOkod != 2)
                        {
                            mdc.CheckData(VehicleData.ONBD_MOTORHOMERSEKLET, ref hiba);
                        }
                    }
                    if (ertelmezo.OBD)
                    {
                        mdc.CheckData(VehicleData.ONBD_ONBD, ref hiba);
                    }
                    // KVOkod 0 adds no extra checks. 1 adds ONBD_DUGATTYU1_URITETT,
                    // ONBD_DUGATTYU1_HULLAM and ONBD_LAMBDAJELZON1; any other value also adds the
                    // two ONBD_DUGATTYU2 checks.
                    if (ertelmezo.KVOkod != 0)
                    {
                        mdc.CheckData(VehicleData.ONBD_DUGATTYU1_URITETT, ref hiba);
                        mdc.CheckData(VehicleData.ONBD_DUGATTYU1_HULLAM, ref hiba);
                        mdc.CheckData(VehicleData.ONBD_LAMBDAJELZON1, ref hiba);
                        if (ertelmezo.KVOkod != 1)
                        {
                            mdc.CheckData(VehicleData.ONBD_DUGATTYU2_URITETT, ref hiba);
                            mdc.CheckData(VehicleData.ONBD_DUGATTYU2_HULLAM, ref hiba);
                        }
                    }
                }
                else
                {
                    // Non-OTTO worksheets always get the same fixed set of eight checks.
                    mdc.CheckData(VehicleData.ONBD_BENZINMOTORFORDULAT, ref hiba);
                    mdc.CheckData(VehicleData.ONBD_TELIESTER, ref hiba);
                    mdc.CheckData(VehicleData.ONBD_DUGATTYU1_URITETT, ref hiba);
                    mdc.CheckData(VehicleData.ONBD_DUGATTYU1_HULLAM, ref hiba);
                    mdc.CheckData(VehicleData.ONBD_NYOMAS, ref hiba);
                    mdc.CheckData(VehicleData.ONBD_OLAJHOMERSEKLET, ref hiba);
                    mdc.CheckData(VehicleData.ONBD_MOTORHOMERSEKLET, ref hiba);
                    mdc.CheckData(VehicleData.ONBD_MUSZAKICSAR, ref hiba);
                }

            }
            return hiba;
        }

        /// <summary>
        /// The result is always empty.
        /// </summary>
        public string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
        {
            string ret = "";
            return ret;
        }

        public XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            // The dialog works on this local document: the caller's root element is passed to
            // CopyTo with a new MUNKALAP node of it, and konfig and szotar are stored for the
            // handlers.
            munkalap = new XmlExtendedDocument();
            konfig = config;
            this.szotar = szotar;
            ((XmlExtendedElement)workSheet.DocumentElement).CopyTo(munkalap.AddNodeWithPath("MUNKALAP"));
            // Blocks until the window closes, which Window_Closing allows only once closable is
            // set.
            this.ShowDialog();
            // null means the dialog ended without a matched result; otherwise the converted and
            // evaluated worksheet is returned.
            if (saveMunkalap == false)
            {
                return null;
            }
            else
            {
                return munkalap;
            }
        }

        /// <summary>
        /// Any click on cbAlkalmas leaves it checked.
        /// </summary>
        private void cbAlkalmas_Click(object sender, RoutedEventArgs e)
        {
            cbAlkalmas.IsChecked = true;
        }

        /// <summary>
        /// Any click on cbAlkalmatlan leaves it unchecked.
        /// </summary>
        private void cbAlkalmatlan_Click(object sender, RoutedEventArgs e)
        {
            cbAlkalmatlan.IsChecked = false;
        }

        /// <summary>
        /// Any click on cbNemVizsgalhato leaves it indeterminate.
        /// </summary>
        private void cbNemVizsgalhato_Click(object sender, RoutedEventArgs e)
        {
            cbNemVizsgalhato.IsChecked = null;
        }
    }
}
