/*
 * Shows one worksheet as a WPF item, decides which measurement buttons it enables, and runs those
 * measurements. When the DataContext becomes a Worksheetclass, UserControl_DataContextChanged
 * stores it in Worksheet and sets each button from three inputs: the vehicle category code read
 * through MunkalapErtelmezo, the workstation's function rights and the active user's function
 * rights. Every measurement button goes through StartMeasure. StartMeasure checks limits, rights,
 * calibration and data, opens WinMeasure modally, copies the result's VIZSGALATOK back into the
 * worksheet, stamps the newest photo, saves, and may email PDFs. Worksheet.mutex is held while a
 * measurement or a data edit touches the worksheet. The other handlers print, edit vehicle data,
 * close the item, send to KÖKIR, and chain a towing vehicle's brake measurement before this one.
 */
using VelteRa.Common;
using VelteRa3.Config;
using VelteRa3.Exams;
using VelteRa3.Utility;
using VelteRa3.Worksheet;
using Ionic.Zip;
using EldaTo.Devices;
using EldaTo.Hardware;
using EldaTo.Log;
using EldaTo.Toolbox;
using EldaTo.Xml;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Xml;
using System.Windows.Markup;

namespace VelteRa3
{
    public partial class UIWorkSheetItem : UserControl, IComponentConnector
    {
        /// <summary>
        /// Selects which exam object StartMeasure creates and which instruments it checks for
        /// calibration. SetCamType only reacts to Fek, Vizsgasor and Emisszio; FekDiag reaches it
        /// as Fek.
        /// </summary>
        private enum VizsgalatTipus
        {
            Lassulas,
            Fek,
            FekDiag,
            Leng,
            LengDiag,
            Futomu,
            Vizsgasor,
            TengelyTerheles,
            Emisszio,
            OBFCM,
            Tachograf
        }

        /// <summary>
        /// The containing list binds this property. btnAdatlapRegi_Click and btnClose_Click cast
        /// its value explicitly to WorksheetCollection&lt;Worksheetclass&gt;, so any other type
        /// makes them throw. The popup code uses "as", so there it gets null instead.
        /// </summary>
        public static readonly DependencyProperty WorksheetCollectionProperty = DependencyProperty.Register("WorksheetCollection", typeof(object), typeof(UIWorkSheetItem));

        /// <summary>
        /// Assigned only when the DataContext becomes a Worksheetclass and stays null before that,
        /// which is why nearly every handler checks it first.
        /// </summary>
        private Worksheetclass Worksheet;
        /// <summary>
        /// Keeps the popup opened by a right click on the brake button, so the mouse-leave and
        /// selection handlers can close it.
        /// </summary>
        private Popup popup;
        /// <summary>
        /// A WinForms timer used as a one-shot delay: the Tick handler stops it and re-enables
        /// btnKokir.
        /// </summary>
        private System.Windows.Forms.Timer kokirButtonTimer = new System.Windows.Forms.Timer();

        public object WorksheetCollection
        {
            get { return GetValue(WorksheetCollectionProperty); }
            set { SetValue(WorksheetCollectionProperty, value); }
        }

        public string WsId
        {
            // Requires a bound worksheet; reading it before any Worksheetclass DataContext has
            // arrived dereferences null.
            get { return Worksheet.ID; }
        }

        public UIWorkSheetItem()
        {
            InitializeComponent();
            btnFeny.Visibility = Visibility.Collapsed;
            btnVilagitas.Visibility = Visibility.Collapsed;
            btnZaj.Visibility = Visibility.Collapsed;
            // Ties the make image's opacity to bAlap: full opacity when bAlap is enabled, 0.3 when
            // it is disabled.
            bAlap.IsEnabledChanged += bAlap_IsEnabledChanged;
            // The interval is in milliseconds, so btnKokir stays disabled for five seconds after
            // each send.
            kokirButtonTimer.Interval = 5000;
            kokirButtonTimer.Tick += kokirButtonTimer_Tick;
        }

        /// <summary>
        /// Public entry point that another item's popupChild_OnSelect uses to run this item's brake
        /// measurement. Returns false when no worksheet is bound, or when StartMeasure refuses, is
        /// cancelled or fails. rcButtonsEnabled is passed on to StartMeasure, which then marks the
        /// config with it.
        /// </summary>
        public bool StartBrakeMeasure(bool rcButtonsEnabled = false)
        {
            if (Worksheet == null)
                return false;
            return StartMeasure(VizsgalatTipus.Fek, rcButtonsEnabled);
        }

        private void kokirButtonTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick fire only once per Start.
            kokirButtonTimer.Stop();
            btnKokir.IsEnabled = true;
        }

        private void bAlap_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            imgGyartmany.Opacity = bAlap.IsEnabled ? 1d : 0.3;
        }

        /// <summary>
        /// Recomputes the whole item each time the DataContext changes to a Worksheetclass. Any
        /// other new value, including null, returns here and keeps the previous Worksheet.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is Worksheetclass))
                return;

            Worksheet = e.NewValue as Worksheetclass;
            ((ObjectDataProvider)FindResource("dpWorksheetInstance")).ObjectInstance = Worksheet;

            if (!string.IsNullOrEmpty(Worksheet.Rendszam))
            {
                tbAlvazszam.Visibility = Visibility.Hidden;
                // Normalizes the plate number, then passes it through the two masking helpers.
                // Only a result exactly equal to "AAAA999" switches to the new-style plate text
                // and plate image; every other pattern uses the classic plate text.
                string minta = MunkalapDataValidator.blindLicenseLetters(MunkalapDataValidator.blindLicenseDigits(MunkalapDataValidator.normalizeLicenseNumber(Worksheet.Rendszam)));
                if (minta == "AAAA999")
                {
                    tbRendszam.Visibility = Visibility.Hidden;
                    tbRendszamUj.Visibility = Visibility.Visible;
                    imgTablaUj.Visibility = Visibility.Visible;
                }
                else
                {
                    tbRendszam.Visibility = Visibility.Visible;
                    tbRendszamUj.Visibility = Visibility.Hidden;
                    imgTablaUj.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // With no plate number, the chassis-number text is shown and all three plate
                // elements are hidden.
                imgTablaUj.Visibility = Visibility.Hidden;
                tbRendszamUj.Visibility = Visibility.Hidden;
                tbRendszam.Visibility = Visibility.Hidden;
                tbAlvazszam.Visibility = Visibility.Visible;
            }

            string gyartmanyTipus = Worksheet.GyartmanyTipus;
            // The tooltip is "#" plus the ID, with " - " and the make/type appended only when that
            // text is non-empty. For example, ID 123 with no type gives "#123".
            imgGyartmany.ToolTip = "#" + Worksheet.ID + (string.IsNullOrEmpty(gyartmanyTipus) ? "" : " - " + gyartmanyTipus);

            MunkalapErtelmezo ertelmezo = new MunkalapErtelmezo(Worksheet);
            // elerhetoMeresek counts the measurements this workstation supports for the vehicle,
            // and engedelyezettMeresek counts those the active user may also run. Only brake and
            // suspension add to them, and btnVizsgasor needs both counts above one.
            int elerhetoMeresek = 0;
            int engedelyezettMeresek = 0;
            byte funkcio;

            bool fekEngedelyezve = false;
            // An empty category code leaves funkcio unset here and both brake buttons disabled.
            if (ertelmezo.JKkod != "")
            {
                // The code prefix selects the brake right. M1, N1, O1 and O2 use the passenger-car
                // right. L codes other than LJ use the motorcycle right. Everything else, LJ
                // included, uses the truck right. SetCamType applies the same mapping for camera
                // sections.
                if (ertelmezo.JKkod.StartsWith("M1") || ertelmezo.JKkod.StartsWith("N1") || ertelmezo.JKkod.StartsWith("O1") || ertelmezo.JKkod.StartsWith("O2"))
                    funkcio = Funkcio.FekMeresSzemely;
                else if (ertelmezo.JKkod.StartsWith("L") && !ertelmezo.JKkod.StartsWith("LJ"))
                    funkcio = Funkcio.FekMeresMotorkerekpar;
                else
                    funkcio = Funkcio.FekMeresTeher;

                if (ConfigProvider.Instance.workstation.CheckFunction(funkcio))
                {
                    // Starts as "" so that a missing attribute, or an exception from the XPath
                    // query, counts as not all-wheel.
                    string osszkerekesErtek = "";
                    try
                    {
                        // Reads the all-wheel flag from the last VIZSGALAT only. The value is
                        // lowered, so "True" and "TRUE" also match below.
                        XmlNode osszkerekesNode = Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@OSSZKEREKES");
                        if (osszkerekesNode != null)
                            osszkerekesErtek = osszkerekesNode.Value.ToLower();
                    }
                    catch
                    {
                    }
                    bool osszkerekes = osszkerekesErtek == "true";

                    // An all-wheel vehicle needs the extra all-wheel brake right, first on the
                    // workstation here and then on the user below. Other vehicles need only the
                    // category's own brake right.
                    if (!osszkerekes || ConfigProvider.Instance.workstation.CheckFunction(Funkcio.FekMeresOsszkerek))
                    {
                        elerhetoMeresek++;
                        if ((!osszkerekes || UserManager.Instance.ActiveUser.CheckFunction(Funkcio.FekMeresOsszkerek))
                            && UserManager.Instance.ActiveUser.CheckFunction(funkcio))
                        {
                            engedelyezettMeresek++;
                            fekEngedelyezve = true;
                        }
                    }
                }
            }
            btnFek.IsEnabled = fekEngedelyezve;
            // The diagnostic brake button follows exactly the same permission as the regular brake
            // button.
            btnFekDiag.IsEnabled = fekEngedelyezve;

            // The deceleration button depends only on the workstation right, not on the user or
            // the vehicle category.
            btnLassulas.IsEnabled = ConfigProvider.Instance.workstation.CheckFunction(Funkcio.FekMeresLassulas);

            bool lengesEngedelyezve = false;
            // Suspension testing needs the workstation right and one of these eight prefixes. L
            // codes and other O codes, such as O3, are excluded, and an empty code matches none of
            // them.
            if (ConfigProvider.Instance.workstation.CheckFunction(Funkcio.LengesMeres)
                && new[] { "M1", "N1", "M2", "N2", "M3", "N3", "O1", "O2" }.Any(ertelmezo.JKkod.StartsWith))
            {
                elerhetoMeresek++;
                if (UserManager.Instance.ActiveUser.CheckFunction(Funkcio.LengesMeres))
                {
                    engedelyezettMeresek++;
                    lengesEngedelyezve = true;
                }
            }
            btnLenges.IsEnabled = lengesEngedelyezve;

            // Axle load is allowed for every non-L code and for LJ, and needs both the workstation
            // and the user right. It does not count toward the test-line totals.
            btnTengelyTerheles.IsEnabled = ConfigProvider.Instance.workstation.CheckFunction(Funkcio.TengelyTerhelesMeres)
                && (!ertelmezo.JKkod.StartsWith("L") || ertelmezo.JKkod.StartsWith("LJ"))
                && UserManager.Instance.ActiveUser.CheckFunction(Funkcio.TengelyTerhelesMeres);

            // The tachograph button checks only the workstation right.
            btnTacho.IsEnabled = ConfigProvider.Instance.workstation.CheckFunction(Funkcio.TachografVizsgalat);

            // An empty environmental class disables emission testing. The attribute is read from
            // the engine node of the last VIZSGALAT, and any XPath failure leaves it empty.
            string kornyezetvedelmiOsztaly = "";
            try
            {
                XmlAttribute osztalyAttr = Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@KORNYEZETVEDELMI_OSZTALY_KOD") as XmlAttribute;
                if (osztalyAttr != null)
                    kornyezetvedelmiOsztaly = osztalyAttr.Value;
            }
            catch
            {
            }
            // && binds tighter than ||, so this clears the class for any O code and for L codes
            // other than LJ. Those vehicles never get the emission button, whatever class is
            // stored.
            if (ertelmezo.JKkod.StartsWith("O") || ertelmezo.JKkod.StartsWith("L") && !ertelmezo.JKkod.StartsWith("LJ"))
                kornyezetvedelmiOsztaly = "";

            bool emisszioEngedelyezve = false;
            if (kornyezetvedelmiOsztaly != "")
            {
                string muszer;
                // OTTO selects the gas-analyser rights, otherwise the smoke-meter rights; OBD
                // picks the OBD variant of either. muszer names the matching config section.
                if (ertelmezo.OTTO)
                {
                    funkcio = ertelmezo.OBD ? Funkcio.EmisszioMeresBenzinOBD : Funkcio.EmisszioMeresBenzin;
                    muszer = "GAZELEMZO";
                }
                else
                {
                    funkcio = ertelmezo.OBD ? Funkcio.EmisszioMeresDizelOBD : Funkcio.EmisszioMeresDizel;
                    muszer = "FUSTOLESMERO";
                }
                // When the configured instrument driver for that section is "Külső", the
                // external-emission right replaces the fuel-specific right in both checks below.
                if ((ConfigProvider.Instance.Converted as XmlExtendedDocument).GetAttributeValue("KONFIG/LOKALIS/MERES/EMISSZIO/" + muszer + "/DLL/@ERTEK") == "Külső")
                    funkcio = Funkcio.EmisszioMeresKulso;

                emisszioEngedelyezve = ConfigProvider.Instance.workstation.CheckFunction(funkcio)
                    && UserManager.Instance.ActiveUser.CheckFunction(funkcio);
            }
            btnEmisszio.IsEnabled = emisszioEngedelyezve;

            // The OBFCM button checks only the user's right.
            btnObfcm.IsEnabled = UserManager.Instance.ActiveUser.CheckFunction(Funkcio.OBFCMadatKiolvasas);

            // For example, if brake and suspension are both supported and both allowed, the counts
            // are 2 and 2 and the button is enabled. If the user lacks the suspension right,
            // engedelyezettMeresek is 1 and the button stays disabled.
            btnVizsgasor.IsEnabled = ConfigProvider.Instance.workstation.CheckFunction(Funkcio.VizsgasoriMukodes)
                && elerhetoMeresek > 1
                && engedelyezettMeresek > 1;
        }

        /// <summary>
        /// Sets WinMain.CameraType and WinMain.CameraURL from the local config before the
        /// measurement window opens. Brake and test-line exams read the brake-bench section for the
        /// vehicle class, and emission reads the instrument section. For any other exam, or an
        /// empty category code, kameraTipus stays "", the switch picks WebCamera and CameraURL
        /// keeps its previous value.
        /// </summary>
        private void SetCamType(VizsgalatTipus vizsgalat, XmlExtendedDocument konfig)
        {
            string muszer = "";
            MunkalapErtelmezo ertelmezo = new MunkalapErtelmezo(Worksheet);
            string kameraTipus = "";

            if (vizsgalat == VizsgalatTipus.Fek || vizsgalat == VizsgalatTipus.Vizsgasor)
            {
                if (ertelmezo.JKkod != "")
                {
                    if (ertelmezo.JKkod.StartsWith("M1") || ertelmezo.JKkod.StartsWith("N1") || ertelmezo.JKkod.StartsWith("O1") || ertelmezo.JKkod.StartsWith("O2"))
                        muszer = "SZEMELY";
                    else if (ertelmezo.JKkod.StartsWith("L") && !ertelmezo.JKkod.StartsWith("LJ"))
                        muszer = "MOTOR";
                    else
                        muszer = "TEHER";

                    // muszer becomes part of the XPath, so the config needs SZEMELY, MOTOR and
                    // TEHER sections under FEKPAD for the classes that occur.
                    kameraTipus = konfig.GetAttributeValue("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/" + muszer + "/KAMERA_TIPUS/@ERTEK");
                    // The camera URL or moniker is stored Base64-encoded in the config and decoded
                    // to a UTF-8 string here before use.
                    WinMain.CameraURL = new Base64toUTF8stringConverter().Convert(konfig.GetAttributeValue("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/" + muszer + "/IP_KAMERA_URL/@ERTEK"), typeof(string), null, CultureInfo.CurrentCulture) as string;
                    Log.Add("Cam type is {0}, url/moniker is {1}.", kameraTipus, WinMain.CameraURL);
                }
            }

            if (vizsgalat == VizsgalatTipus.Emisszio)
            {
                muszer = ertelmezo.OTTO ? "GAZELEMZO" : "FUSTOLESMERO";
                kameraTipus = konfig.GetAttributeValue("KONFIG/LOKALIS/MERES/EMISSZIO/" + muszer + "/KAMERA_TIPUS/@ERTEK");
                WinMain.CameraURL = new Base64toUTF8stringConverter().Convert(konfig.GetAttributeValue("KONFIG/LOKALIS/MERES/EMISSZIO/" + muszer + "/IP_KAMERA_URL/@ERTEK"), typeof(string), null, CultureInfo.CurrentCulture) as string;
                Log.Add("Cam type is {0}, url/moniker is {1}.", kameraTipus, WinMain.CameraURL);
            }

            // Matches the exact display strings stored in the config. Unknown or empty values fall
            // through to the default case, WebCamera.
            switch (kameraTipus)
            {
                case "Web-kamera (snapshot)":
                    WinMain.CameraType = CameraType.WebCameraSnapshot;
                    break;
                case "Web-kamera (moniker)":
                    WinMain.CameraType = CameraType.WebCameraMoniker;
                    break;
                case "IP-kamera":
                    WinMain.CameraType = CameraType.IPCamera;
                    break;
                case "IP-kamera (nincs mjpeg)":
                    WinMain.CameraType = CameraType.IPCameraWithoutMjpeg;
                    break;
                case "Web-kamera":
                default:
                    WinMain.CameraType = CameraType.WebCamera;
                    break;
            }
        }

        /// <summary>
        /// Adds the instruments whose calibration StartMeasure checks for this bench type: two for
        /// Car, two for Truck, one for Bike, and none for any other value.
        /// </summary>
        private static void AddFekpadMuszerek(List<Muszer> muszerek, BrakeBenchType fekpadFajta)
        {
            switch (fekpadFajta)
            {
                case BrakeBenchType.Car:
                    muszerek.Add(Muszer.Pedaleromero);
                    muszerek.Add(Muszer.SzemelyFekpad);
                    break;
                case BrakeBenchType.Truck:
                    muszerek.Add(Muszer.Nyomastavado);
                    muszerek.Add(Muszer.TeherFekpad);
                    break;
                case BrakeBenchType.Bike:
                    muszerek.Add(Muszer.MotorFekpad);
                    break;
            }
        }

        /// <summary>
        /// Gives each instrument the readable name, with article, used in the expired-calibration
        /// message. Instruments not listed return null, and StartMeasure then leaves them out of
        /// the message.
        /// </summary>
        private static string MuszerNeve(Muszer muszer)
        {
            switch (muszer)
            {
                case Muszer.Gazelemzo:
                    return "a gázelemző műszer";
                case Muszer.Fustolesmero:
                    return "a füstölésmérő műszer";
                case Muszer.Pedaleromero:
                    return "a pedálerőmérő";
                case Muszer.Nyomastavado:
                    return "a nyomástávadó";
                case Muszer.SzemelyFekpad:
                    return "a személy fékpad";
                case Muszer.TeherFekpad:
                    return "a teher fékpad";
                case Muszer.MotorFekpad:
                    return "a motorkerékpár fékpad";
                case Muszer.Lengpad:
                    return "a lengéscsillapítottság vizsgáló";
                case Muszer.TengelyTerhelesMero:
                    return "a tengelyterhelés-mérő";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The single path for every measurement. The checks run in this order: bound worksheet,
        /// measurement cap, exam creation, user level, calibration, data and preconditions,
        /// external worksheet number. Then, holding Worksheet.mutex, it shows WinMeasure, merges
        /// the result, stamps the newest photo, saves and may email PDFs. Returns true only when
        /// the window produced a result and nothing in the merge threw.
        /// </summary>
        private bool StartMeasure(VizsgalatTipus measure, bool rcButtonsEnabled = false)
        {
            if (Worksheet == null)
                return false;

            // "//MERES" counts measurements in every VIZSGALAT of the worksheet, not only the last
            // one, so 50 stored measurements block any further measurement.
            if (Worksheet.SelectNodes("//MERES").Count >= 50)
            {
                MessageBox.Show("Ezen a munkalapon már legalább 50 mérési eredmény van rögzítve, ezért további mérés nem lehetséges.", "HIBA");
                return false;
            }

            XmlExtendedDocument szotar = new XmlExtendedDocument();
            // The dictionary is copied by reparsing its XML, so the measurement window works on a
            // document separate from the shared one.
            szotar.LoadXml(ConfigProvider.Instance.Szotar.OuterXml);
            XmlExtendedDocument konfig = FullConfigProvider.GetFullLocalConfig();
            XmlExtendedDocument munkalap = Worksheet;
            XmlExtendedDocument eredmeny = new XmlExtendedDocument();
            eredmeny.PreserveWhitespace = true;
            IExam exam = null;
            List<Muszer> muszerek = new List<Muszer>();
            // Built with the extra true argument; here it supplies fekpadFajta and OTTO for the
            // instrument list.
            MunkalapErtelmezo ertelmezo = new MunkalapErtelmezo(Worksheet, true);

            switch (measure)
            {
                case VizsgalatTipus.Lassulas:
                    exam = new Lassulas();
                    break;
                case VizsgalatTipus.Fek:
                case VizsgalatTipus.FekDiag:
                    // FekDiag is passed to SetCamType as Fek, so the diagnostic brake test uses
                    // the same camera settings as the regular one.
                    SetCamType(VizsgalatTipus.Fek, konfig);
                    if (measure == VizsgalatTipus.FekDiag)
                        exam = new FekDiag();
                    else
                        exam = new FekMeres();
                    AddFekpadMuszerek(muszerek, ertelmezo.fekpadFajta);
                    break;
                case VizsgalatTipus.Leng:
                case VizsgalatTipus.LengDiag:
                    if (measure == VizsgalatTipus.LengDiag)
                        exam = new LengDiag();
                    else
                        exam = new LengesMeres();
                    muszerek.Add(Muszer.Lengpad);
                    break;
                case VizsgalatTipus.Futomu:
                    exam = new FutomuMeres();
                    break;
                case VizsgalatTipus.Vizsgasor:
                    SetCamType(VizsgalatTipus.Vizsgasor, konfig);
                    exam = new VizsgasoriMeres();
                    AddFekpadMuszerek(muszerek, ertelmezo.fekpadFajta);
                    muszerek.Add(Muszer.Lengpad);
                    break;
                case VizsgalatTipus.TengelyTerheles:
                    exam = new TengelyTerhelesMeres();
                    muszerek.Add(Muszer.TengelyTerhelesMero);
                    break;
                case VizsgalatTipus.Emisszio:
                    SetCamType(VizsgalatTipus.Emisszio, konfig);
                    exam = new EmisszioMeres();
                    muszerek.Add(ertelmezo.OTTO ? Muszer.Gazelemzo : Muszer.Fustolesmero);
                    break;
                case VizsgalatTipus.OBFCM:
                    exam = new ObfcmMeres();
                    break;
                case VizsgalatTipus.Tachograf:
                    exam = new Tachograf();
                    break;
            }

            // Every enum value creates an exam above, so exam is set here. The exam's required
            // level is compared with the user's numeric right level, and a higher requirement
            // stops the measurement.
            if (exam.RequiredAccessLevel() > UserManager.Instance.ActiveUser.RightLevel)
            {
                MessageBox.Show("Nincs jogosultsága a művelet elvégzéséhez!", "HIBA", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // Collects the names of instruments whose calibration is not valid at the current
            // time. Instruments without a name are skipped.
            List<string> lejartMuszerek = new List<string>();
            foreach (Muszer muszer in muszerek)
            {
                if (!ConfigProvider.Instance.workstation.IsDeviceCalibrationValid(muszer, DateTime.Now))
                {
                    string nev = MuszerNeve(muszer);
                    if (nev != null)
                        lejartMuszerek.Add(nev);
                }
            }
            string lejartKalibracio = string.Join(", ", lejartMuszerek);
            if (lejartKalibracio != "")
            {
                // Replaces the final comma with " és" so the list reads as prose, e.g. "a
                // pedálerőmérő, a személy fékpad" becomes "a pedálerőmérő és a személy fékpad". A
                // single name has no comma, LastIndexOf returns -1 and nothing changes.
                int utolsoVesszo = lejartKalibracio.LastIndexOf(",");
                if (utolsoVesszo > 0)
                    lejartKalibracio = lejartKalibracio.Remove(utolsoVesszo, 1).Insert(utolsoVesszo, " és");
                lejartKalibracio = "Lejárt " + lejartKalibracio + " kalibrálási határideje!";
                // Cancel stops the measurement. OK continues, and this same message text is later
                // written to the new measurement's MEGJEGYZES attribute.
                if (MessageBox.Show(lejartKalibracio + "\r\n\r\nAz OK gomb megnyomásával (diagnosztikai célra) elindíthatja a mérést, de a tanúsítvány megjegyzés rovatában fel lesz(nek) tüntetve a lejárt kalibrálási határidejű műszer(ek).", "FIGYELEM!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                    return false;
            }

            // Both checks return "" when everything is fine and error lines otherwise. Both always
            // run, so every problem appears in one message.
            string adatHibak = exam.DataIsValid(munkalap);
            string feltetelHibak = exam.MeasureStartable(munkalap, konfig);

            // With the external worksheet-number setting on, the worksheet's KULSO_AZONOSITO must
            // be present and must match the configured regular expression. Either failure is
            // appended to the data errors.
            if (EldaTo.Toolbox.ExtensionMethods.GetValueAsBoolean(konfig, "KONFIG/LOKALIS/MERES/UGYVITELI_MUNKALAPSZAM/@ERTEK"))
            {
                string kulsoAzonosito = EldaTo.Toolbox.ExtensionMethods.GetValueAsString(munkalap.DocumentElement, "@KULSO_AZONOSITO");
                if (string.IsNullOrEmpty(kulsoAzonosito))
                {
                    adatHibak += "  - nincs külső munkalap szám\r\n";
                }
                else
                {
                    // The pattern is stored Base64-encoded and decoded as UTF-8. Regex.IsMatch
                    // succeeds on a match anywhere in the value unless the pattern itself is
                    // anchored.
                    string formatum = Encoding.UTF8.GetString(Convert.FromBase64String(EldaTo.Toolbox.ExtensionMethods.GetValueAsString(konfig, "KONFIG/LOKALIS/MERES/UGYVITELI_MUNKALAPSZAM_FORMATUM/@ERTEK")));
                    if (!Regex.IsMatch(kulsoAzonosito, formatum))
                        adatHibak += "  - nem megfelelő a külső munkalap szám formátuma";
                }
            }

            // Any error text blocks the measurement. The message lists data errors first and unmet
            // preconditions second.
            if (adatHibak != "" || feltetelHibak != "")
            {
                string uzenet = "A mérés nem indítható el!\n\n";
                if (adatHibak != "")
                    uzenet = uzenet + "A méréshez szükséges adatok hiányosak, vagy hibásak:\n" + adatHibak + "\n";
                if (feltetelHibak != "")
                    uzenet = uzenet + "A méréshez szükséges feltételek nem adottak:\n" + feltetelHibak + "\n";
                MessageBox.Show(uzenet, "Hiba!", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            try
            {
                // Held across the modal window, the merge and the save; the finally block releases
                // it even when something throws.
                Worksheet.mutex.Lock();
                // These counts, taken before the window opens, let the code later identify the
                // measurements and photos the window added by comparing counts.
                int meresekSzamaElotte = munkalap.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/*/*/MERES").Count;
                int fotokSzamaElotte = munkalap.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/*/FOTOK/FOTO").Count;

                // Adds rcButtonsEnabled="ok" to the config root only for a brake measurement
                // chained from the popup selection.
                if (rcButtonsEnabled)
                    (konfig.DocumentElement as XmlExtendedElement).AddNodeWithPath("@rcButtonsEnabled", "ok");

                // For emission, the CAP3300 is stopped before the window opens and the Capelec
                // timer is started again after it closes.
                if (measure == VizsgalatTipus.Emisszio)
                    App.MainWindow.SendStopCAP3300();

                WinMeasure meresAblak = new WinMeasure(exam, munkalap, konfig, szotar);
                meresAblak.Owner = App.MainWindow;
                // MeasureInProgress is true only while the modal window is open.
                WinMain.MeasureInProgress = true;
                WinMain.StarFallEnabled = false;
                Log.Add("[Measure started ({0}).]", exam.GetType().Name);
                meresAblak.ShowDialog();
                WinMain.MeasureInProgress = false;
                // ResultXml is null when the measurement was cancelled or ended without a result;
                // that null decides the return value.
                eredmeny = meresAblak.ResultXml;

                // Archives and clears the temp measurement folders on a background thread, so the
                // UI does not wait for file I/O.
                new Thread(backupNewMeasuresToZip) { IsBackground = true }.Start();

                if (measure == VizsgalatTipus.Emisszio)
                    App.MainWindow.StartCapelecTimer();

                if (eredmeny != null)
                {
                    // Takes the last MERES in document order across all VIZSGALAT elements of the
                    // result, and adds the calibration remark to it.
                    XmlExtendedElement utolsoMeres = eredmeny.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/*/*/MERES)[last()]") as XmlExtendedElement;
                    if (lejartKalibracio != "")
                        utolsoMeres.AddNodeWithPath("@MEGJEGYZES", lejartKalibracio);

                    Mouse.OverrideCursor = Cursors.Wait;

                    XmlNodeList fotok = eredmeny.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/*/FOTOK/FOTO");
                    // Only the last photo, and only when this measurement added at least one, gets
                    // a stamp; photos that existed before are left as they are.
                    if (fotok.Count > fotokSzamaElotte)
                    {
                        try
                        {
                            XmlExtendedElement utolsoFoto = fotok.Item(fotok.Count - 1) as XmlExtendedElement;
                            // The setting chooses date and time, date only, or no stamp. Any other
                            // value, including an empty one, is logged as skipped.
                            string datumBeallitas = konfig.SelectSingleNode("KONFIG/GLOBALIS/KOKIR/DATUM_A_FOTORA/@ERTEK").Value;
                            if (datumBeallitas == "Dátum és idő")
                            {
                                if (DrawTimestampOnPhoto(utolsoFoto, false))
                                    Log.Add("Timestamp successfully drawn to last measure photo.");
                                else
                                    Log.Add("Timestamp drawing to last measure photo failed.");
                            }
                            else if (datumBeallitas == "Csak dátum")
                            {
                                if (DrawDatestampOnPhoto(utolsoFoto))
                                    Log.Add("Datestamp successfully drawn to last measure photo.");
                                else
                                    Log.Add("Datestamp drawing to last measure photo failed.");
                            }
                            else
                            {
                                Log.Add("Datestamp drawing to last measure photo skipped.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Add("Timestamp or datestamp drawing to last measure photo failed with exception.");
                            Log.Add(ex);
                        }
                    }

                    (munkalap.DocumentElement.SelectSingleNode("VIZSGALATOK") as XmlElement).InnerXml = eredmeny.DocumentElement.SelectSingleNode("VIZSGALATOK").InnerXml;
                    // The line before this one copies the result's VIZSGALATOK content over the
                    // worksheet's. So the examiner and default fill-ins run on the merged data,
                    // and the save stores it.
                    Worksheet.FillWithNonExistingExaminer();
                    Worksheet.FillWithNonExistingDefaults();
                    Worksheet.SaveToDatabase();
                    Log.Add("[Measure ended with result, latter saved.]");

                    // This path is relative to the document element, unlike the absolute
                    // KONFIG/... paths used above.
                    if (EldaTo.Toolbox.ExtensionMethods.GetValueAsBoolean(konfig.DocumentElement, "LOKALIS/MERES/UGYVITELI_EMAIL_KULDES/@ERTEK"))
                    {
                        XmlNodeList meresek = eredmeny.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/*/*/MERES");
                        // New measurements are those after the earlier count. For example, 3
                        // before and 5 after sends the items at indexes 3 and 4.
                        if (meresek.Count > meresekSzamaElotte)
                        {
                            List<XmlNode> ujMeresek = new List<XmlNode>();
                            for (int i = meresekSzamaElotte; i < meresek.Count; i++)
                                ujMeresek.Add(meresek.Item(i));
                            sendMeasurePdfsInEmail(ujMeresek.ToArray(), konfig);
                        }
                    }
                }
                else
                {
                    Log.Add("[Measure cancelled or ended without result.]");
                }
            }
            catch (Exception ex)
            {
                Log.Add(ex);
                // Any exception during the window, the merge or the save is logged and makes the
                // method return false.
                eredmeny = null;
            }
            finally
            {
                Worksheet.mutex.Unlock();
                // Clears the wait cursor set when a result arrived; this also runs on the cancel
                // and exception paths.
                Mouse.OverrideCursor = null;
            }

            // Brings the main window back to the front after the modal dialogs.
            App.MainWindow.Activate();
            return eredmeny != null;
        }

        /// <summary>
        /// Decodes Base64 image data into a separate Bitmap. An Image loaded from a stream needs
        /// that stream to stay open, so copying lets the source image and stream be released at
        /// once.
        /// </summary>
        private static Bitmap Base64StringToBitmap(string base64String)
        {
            MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64String)) { Position = 0L };
            System.Drawing.Image forras = System.Drawing.Image.FromStream(stream);
            Bitmap bitmap = new Bitmap(forras);
            forras.Dispose();
            stream.Close();
            return bitmap;
        }

        private bool DrawDatestampOnPhoto(XmlExtendedElement fotoElement)
        {
            // Uses the same drawing path with the date-only format.
            return DrawTimestampOnPhoto(fotoElement, true);
        }

        /// <summary>
        /// Draws the KELT time onto the bottom-left corner of the KEP photo and writes the photo
        /// back as Base64 JPEG. Returns false when the element or its KELT attribute is missing, or
        /// when any step throws.
        /// </summary>
        private bool DrawTimestampOnPhoto(XmlExtendedElement fotoElement, bool dateOnly = false)
        {
            if (fotoElement == null || fotoElement.Attributes["KELT"] == null)
                return false;

            try
            {
                int margo = 2;
                int maxSzelesseg = 300;
                // Removing "Z" keeps the clock time as written, instead of letting DateTime.Parse
                // treat it as UTC and convert it to local time.
                DateTime kelt = DateTime.Parse(fotoElement.Attributes["KELT"].Value.Replace("Z", ""));
                // Four-digit year, month and day separated and followed by dots; the full form
                // adds 24-hour hours and minutes.
                string felirat = kelt.ToString(dateOnly ? "yyyy.MM.dd." : "yyyy.MM.dd. HH:mm");

                System.Drawing.Font betu = new System.Drawing.Font("Tahoma", 12f, System.Drawing.FontStyle.Bold, GraphicsUnit.Pixel);
                Bitmap kep = Base64StringToBitmap(fotoElement.Attributes["KEP"].Value);
                Graphics grafika = Graphics.FromImage(kep);
                grafika.SmoothingMode = SmoothingMode.AntiAlias;
                grafika.PixelOffsetMode = PixelOffsetMode.HighQuality;
                grafika.InterpolationMode = InterpolationMode.HighQualityBicubic;
                grafika.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

                // Measured with a 300-pixel layout width, so a caption longer than that would wrap
                // onto more lines.
                SizeF meret = grafika.MeasureString(felirat, betu, maxSzelesseg);
                int szovegSzelesseg = (int)Math.Ceiling((double)meret.Width);
                int szovegMagassag = (int)Math.Ceiling((double)meret.Height);
                // The box sits against the bottom-left corner, with the text inset by margo on
                // every side. For example, a 15-pixel caption on a 480-pixel-high image gives a
                // box top of 480 - (15 + 4) = 461.
                int felso = kep.Height - (szovegMagassag + 2 * margo);
                Rectangle hatter = new Rectangle(0, felso, szovegSzelesseg + 2 * margo, szovegMagassag + 2 * margo);
                Rectangle szovegTerulet = new Rectangle(margo, felso + margo, szovegSzelesseg, szovegMagassag);

                // Semi-transparent black (alpha 128 of 255) behind lime-green text, so the stamp
                // stays readable on light and dark photos.
                grafika.FillRectangle(new SolidBrush(System.Drawing.Color.FromArgb(128, 0, 0, 0)), hatter);
                grafika.DrawString(felirat, betu, System.Drawing.Brushes.LimeGreen, szovegTerulet);
                grafika.Flush();

                // Re-encodes the image as JPEG and replaces the KEP attribute, so the stamp
                // becomes part of the stored photo.
                byte[] jpeg = VelteRa.Common.ExtensionMethods.ToJpeg(kep, 102399);
                fotoElement.Attributes["KEP"].Value = Convert.ToBase64String(jpeg);
                Log.Add("Timestamp \"{0}\" placed on measure photo.", felirat);
                return true;
            }
            catch (Exception ex)
            {
                Log.Add(ex);
                return false;
            }
        }

        private void btnNyomtatas_Click(object sender, RoutedEventArgs e)
        {
            // Printing requires a right level of at least 50; the same threshold guards the data,
            // close and KÖKIR buttons.
            if (50 > UserManager.Instance.ActiveUser.RightLevel)
            {
                MessageBox.Show("Nincs jogosultsága a művelet elvégzéséhez!", "HIBA", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Worksheet == null)
                return;

            // Saves only when FillWithNonExistingDefaults reports that it added something.
            if (Worksheet.FillWithNonExistingDefaults())
                Worksheet.SaveToDatabase();

            // Printing works on a parsed copy of the worksheet XML, not on the live document.
            XmlDocument nyomtatando = new XmlDocument();
            nyomtatando.LoadXml(Worksheet.DocumentElement.OuterXml);
            new PrintWindow(nyomtatando, false) { Owner = App.MainWindow }.ShowDialog();
        }

        /// <summary>
        /// Edits vehicle data by appending a copy of the last VIZSGALAT for WinDatasheet to change.
        /// If the dialog is cancelled or the result equals the base, every added element is removed
        /// again. Otherwise the base is removed, the edited copy becomes the last VIZSGALAT, and
        /// the worksheet is validated and saved.
        /// </summary>
        private void btnAdatlap_Click(object sender, RoutedEventArgs e)
        {
            if (50 > UserManager.Instance.ActiveUser.RightLevel)
            {
                MessageBox.Show("Nincs jogosultsága a művelet elvégzéséhez!", "HIBA", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Worksheet == null)
                return;

            object adatKontextus = DataContext;
            // Detaches bindings while the worksheet temporarily holds extra VIZSGALAT elements;
            // the DataContext is restored at the end.
            DataContext = null;

            XmlExtendedElement eredeti;
            XmlExtendedElement szerkesztett;
            // vanMeres decides which layout is built: whether the last VIZSGALAT already has
            // measurements.
            bool vanMeres = Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]").SelectSingleNode("MERESEK") != null;
            XmlNode vizsgalatok = Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK");

            if (!vanMeres)
            {
                // Without measurements, the live last VIZSGALAT is the base. A changed copy
                // therefore replaces it in place when the base is removed.
                eredeti = Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]") as XmlExtendedElement;
                szerkesztett = eredeti.CloneNode(true) as XmlExtendedElement;
                vizsgalatok.AppendChild(szerkesztett);
            }
            else
            {
                // With measurements, the measured VIZSGALAT stays untouched. A measurement-free
                // copy is appended as the base and a second copy as the edited one, so a change
                // leaves a new measurement-free VIZSGALAT after the measured one.
                eredeti = Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]").CloneNode(true) as XmlExtendedElement;
                XmlNode meresek = eredeti.SelectSingleNode("MERESEK");
                meresek.ParentNode.RemoveChild(meresek);
                vizsgalatok.AppendChild(eredeti);
                szerkesztett = eredeti.CloneNode(true) as XmlExtendedElement;
                vizsgalatok.AppendChild(szerkesztett);
            }

            // Adds every possible empty node so the datasheet has something to bind to;
            // DeleteEmptyNodes removes them again before the comparison.
            szerkesztett.AddPossibleNodesWithoutMERESEK(true);
            Vehicle jarmu = Vehicle.FromXml(szerkesztett.SelectSingleNode("JARMU") as XmlElement);
            WinDatasheet adatlap = new WinDatasheet(Worksheet, jarmu) { Owner = App.MainWindow };

            try
            {
                Worksheet.mutex.Lock();
                if (adatlap.ShowDialog().Value)
                {
                    jarmu.ToXml(szerkesztett.SelectSingleNode("JARMU") as XmlElement);
                    szerkesztett.DeleteEmptyNodes();
                    // Comparing after DeleteEmptyNodes means nodes added only for editing do not
                    // count as a change.
                    if (szerkesztett.IsEquivalentTo(eredeti))
                    {
                        szerkesztett.ParentNode.RemoveChild(szerkesztett);
                        if (vanMeres)
                            eredeti.ParentNode.RemoveChild(eredeti);
                    }
                    else
                    {
                        eredeti.ParentNode.RemoveChild(eredeti);
                        Worksheet.FillWithNonExistingDefaults();
                        // Runs the validator before the save; its return value is not used here.
                        MunkalapDataValidator.IsValid(Worksheet, null);
                        Worksheet.SaveToDatabase();
                    }
                }
                else
                {
                    szerkesztett.ParentNode.RemoveChild(szerkesztett);
                    if (vanMeres)
                        eredeti.ParentNode.RemoveChild(eredeti);
                }
            }
            catch
            {
            }
            finally
            {
                Worksheet.mutex.Unlock();
            }

            DataContext = adatKontextus;
        }

        /// <summary>
        /// Older editing path. When the last VIZSGALAT has measurements, it appends a
        /// measurement-free copy for WinExamData to edit. An unchanged or cancelled edit reloads
        /// the worksheet from the database; a change is saved, rebuilt and pushed to the
        /// collection.
        /// </summary>
        private void btnAdatlapRegi_Click(object sender, RoutedEventArgs e)
        {
            if (50 > UserManager.Instance.ActiveUser.RightLevel)
            {
                MessageBox.Show("Nincs jogosultsága a művelet elvégzéséhez!", "HIBA", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Worksheet == null)
                return;

            object adatKontextus = DataContext;
            DataContext = null;

            XmlNode eredeti = Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]").CloneNode(true);
            bool vanMeres = eredeti.SelectSingleNode("MERESEK") != null;
            XmlNode uj = null;
            if (vanMeres)
            {
                XmlNode meresek = eredeti.SelectSingleNode("MERESEK");
                meresek.ParentNode.RemoveChild(meresek);
                uj = eredeti.CloneNode(true);
                Worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK").AppendChild(uj);
            }

            WinExamData vizsgaAdatok = new WinExamData(Worksheet) { Owner = App.MainWindow };
            // Locked before the dialog and unlocked after it, inside a try that swallows unlock
            // exceptions.
            Worksheet.mutex.Lock();
            vizsgaAdatok.ShowDialog();
            if (vizsgaAdatok.result == System.Windows.Forms.DialogResult.OK)
            {
                if ((eredeti as XmlExtendedElement).IsEquivalentTo(uj))
                {
                    // Reloading from the database discards the appended copy and any in-memory
                    // edits.
                    Worksheet.LoadFromDatabase();
                }
                else
                {
                    Worksheet.FillWithNonExistingDefaults();
                    Worksheet.SaveToDatabase();
                    // ReBuild and then the collection's Refresh let the list show the saved
                    // changes.
                    Worksheet.ReBuild();
                    ((VelteRa3.Worksheet.WorksheetCollection<Worksheetclass>)WorksheetCollection).Refresh();
                }
            }
            else
            {
                Worksheet.LoadFromDatabase();
            }

            try
            {
                Worksheet.mutex.Unlock();
            }
            catch
            {
            }

            DataContext = adatKontextus;
        }

        /// <summary>
        /// Each measurement button handler calls StartMeasure with rcButtonsEnabled false and
        /// ignores the result; the checks and messages inside StartMeasure apply to all of them.
        /// </summary>
        private void btnVizsgasor_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.Vizsgasor, false);
        }

        private void btnFek_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.Fek, false);
        }

        private void btnLassulas_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.Lassulas, false);
        }

        private void btnFekDiag_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.FekDiag, false);
        }

        private void btnLengDiag_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.LengDiag, false);
        }

        private void btnLenges_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.Leng, false);
        }

        private void btnFutomu_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.Futomu, false);
        }

        private void btnTengely_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.TengelyTerheles, false);
        }

        private void btnEmisszio_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.Emisszio, false);
        }

        private void btnObfcm_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.OBFCM, false);
        }

        private void btnTacho_Click(object sender, RoutedEventArgs e)
        {
            if (Worksheet == null)
                return;
            StartMeasure(VizsgalatTipus.Tachograf, false);
        }

        /// <summary>
        /// Removes this worksheet from the bound collection after the level-50 check.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (50 > UserManager.Instance.ActiveUser.RightLevel)
            {
                MessageBox.Show("Nincs jogosultsága a művelet elvégzéséhez!", "HIBA", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Worksheet == null)
                return;
            ((VelteRa3.Worksheet.WorksheetCollection<Worksheetclass>)WorksheetCollection).Remove(Worksheet);
        }

        /// <summary>
        /// Sends the worksheet to KÖKIR after several checks: the level-50 right, at least one
        /// non-diagnostic measurement, a brake type that fits the vehicle, and confirmation for a
        /// resend. The button is then disabled until the timer tick five seconds later.
        /// </summary>
        private void btnKokir_Click(object sender, RoutedEventArgs e)
        {
            if (50 > UserManager.Instance.ActiveUser.RightLevel)
            {
                MessageBox.Show("Nincs jogosultsága a művelet elvégzéséhez!", "HIBA", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Worksheet == null)
                return;

            Log.Add("KÖKIR send button pressed ({0}, {1}, {2}).", UserManager.Instance.ActiveUser.Name, Worksheet.ID, Worksheet.Rendszam);

            // An XPath != comparison on a missing attribute is false, so a MERES without
            // MERES_TIPUS does not count here; only those with a type other than 'Diagnosztika'
            // do.
            if (Worksheet.SelectNodes("MUNKALAP//MERES[@MERES_TIPUS != 'Diagnosztika']").Count == 0)
            {
                MessageBox.Show("Ez a munkalap nem tartalmaz olyan méréseket vagy fotókat, melyeket a KÖKIR-be fel lehetne küldeni.", "HIBA!", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The last non-diagnostic brake measurement across all VIZSGALAT elements, used for
            // the motorcycle consistency check.
            XmlNode utolsoFekMeres = Worksheet.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/FEK/MERES[@MERES_TIPUS != 'Diagnosztika'])[last()]");
            if (utolsoFekMeres != null)
            {
                MunkalapErtelmezo ertelmezo = new MunkalapErtelmezo(Worksheet);
                string figyelmeztetes = "";
                // A MOTORKEREKPAR child marks a motorcycle brake measurement. A mismatch either
                // way builds a warning that the user can still override with OK.
                bool motorkerekparMeres = utolsoFekMeres.SelectSingleNode("MOTORKEREKPAR") != null;
                bool motorkerekparJarmu = ertelmezo.fekpadFajta == BrakeBenchType.Bike;

                if (!motorkerekparJarmu && motorkerekparMeres)
                    figyelmeztetes = "Az utolsó fékmérés egy motorkerékpár-fékmérés, viszont a jármű nem motorkerékpár, ezért nem küldhető be hozzá motorkerékpár-fékmérés.";
                if (motorkerekparJarmu && !motorkerekparMeres)
                    figyelmeztetes = "Az utolsó fékmérés nem motorkerékpár-fékmérés, viszont a jármű egy motorkerékpár, ezért csak motorkerékpár-fékmérés küldhető be hozzá.";

                if (figyelmeztetes != "" && MessageBox.Show(figyelmeztetes + "\r\n\r\nMégis megpróbálja beküldeni?", "FIGYELEM!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                    return;
            }

            // Any 'Hatósági' measurement means something was already sent, so a resend needs
            // confirmation and is logged.
            if (Worksheet.SelectNodes("MUNKALAP//MERES[@MERES_TIPUS = 'Hatósági']").Count > 0)
            {
                if (MessageBox.Show("Ez a munkalap tartalmaz olyan méréseket és/vagy fotókat, melyek korábban már fel lettek küldve a KÖKIR-be.\r\n\r\nBiztosan felküldi újra?", "FIGYELEM!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                    return;
                Log.Add("KÖKIR resend allowed by user ({0}, {1}, {2}).", UserManager.Instance.ActiveUser.Name, Worksheet.ID, Worksheet.Rendszam);
            }

            // Disabled before the send; kokirButtonTimer turns the button back on five seconds
            // later.
            btnKokir.IsEnabled = false;
            kokirButtonTimer.Start();
            Worksheet.SendToKOKIR();
        }

        /// <summary>
        /// HIBAS_ADATOK holds messages separated by '|', shown one per line. Nothing is shown when
        /// the attribute is empty.
        /// </summary>
        private void InvalidData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string hibak = EldaTo.Toolbox.ExtensionMethods.GetValueAsString(Worksheet, "MUNKALAP/@HIBAS_ADATOK").Replace("|", "\r\n");
            if (hibak != "")
                MessageBox.Show("A munkalapon hibás adatok találhatók, ellenőrizze:\r\n" + hibak, "FIGYELEM!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Only for categories starting with O, R or S, opens a popup of worksheets to choose from;
        /// an empty list opens nothing. Worksheet is used here without a null check.
        /// </summary>
        private void btnFek_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Worksheet.Kategoria.StartsWith("O") || Worksheet.Kategoria.StartsWith("R") || Worksheet.Kategoria.StartsWith("S"))
            {
                popup = new Popup();
                UIWorksheetPopup popupChild = new UIWorksheetPopup(WorksheetCollection as VelteRa3.Worksheet.WorksheetCollection<Worksheetclass>, Worksheet);
                if (popupChild.IsEmpty)
                    return;

                popupChild.OnSelect += new StringEventHandler(popupChild_OnSelect);
                popupChild.MouseLeave += popupChild_MouseLeave;
                popup.Child = popupChild;
                // StaysOpen false closes the popup on a click outside it; leaving it with the
                // mouse also closes it.
                popup.StaysOpen = false;
                popup.AllowsTransparency = true;
                popup.Effect = new DropShadowEffect();
                popup.Placement = PlacementMode.MousePoint;
                popup.HorizontalOffset = -30d;
                popup.VerticalOffset = -30d;
                popup.PopupAnimation = PopupAnimation.Fade;
                popup.IsOpen = true;
            }
        }

        private void popupChild_MouseLeave(object sender, MouseEventArgs e)
        {
            if (popup != null)
                popup.IsOpen = false;
        }

        /// <summary>
        /// The selected string is a worksheet ID. That item's brake measurement runs first while
        /// this worksheet's mutex is held, and this item's own brake measurement runs, with
        /// rcButtonsEnabled true, only if the first one returned a result.
        /// </summary>
        private void popupChild_OnSelect(object sender, StringEventArgs e)
        {
            if (popup != null)
                popup.IsOpen = false;

            bool vontatoMerve = false;
            UIWorkSheetItem vontato = App.MainWindow.GetUIWorkSheetItemByWsId(e.String);
            if (vontato == null)
                return;

            try
            {
                Worksheet.mutex.Lock();
                vontatoMerve = vontato.StartBrakeMeasure(false);
            }
            catch
            {
            }
            finally
            {
                // Released before this worksheet's own StartBrakeMeasure, which locks the same
                // mutex again inside StartMeasure.
                Worksheet.mutex.Unlock();
            }

            if (vontatoMerve)
                StartBrakeMeasure(true);
        }

        private void kokirErrorImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // KOKIR_HIBA holds '|'-separated errors, which are converted for display.
            // Whitespace-only or empty text shows nothing.
            string hiba = EldaTo.Toolbox.ExtensionMethods.GetValueAsString(Worksheet, "MUNKALAP/@KOKIR_HIBA").Replace("|", "\r\n");
            if (!string.IsNullOrWhiteSpace(hiba))
                MessageBox.Show(new KokirErrorToTooltipConverter().Convert(hiba, null, null, CultureInfo.CurrentCulture) as string, "FIGYELEM!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Runs on a background thread after each measurement. For every subfolder of temp\meres it
        /// writes the files into a sibling folder-name.zip, unless the folder holds nothing or only
        /// header.txt. It then deletes the files and the folder. Errors are logged per folder and
        /// the loop goes on.
        /// </summary>
        private void backupNewMeasuresToZip()
        {
            string meresMappa = AppDomain.CurrentDomain.BaseDirectory + "temp\\meres";
            if (!Directory.Exists(meresMappa))
                return;

            foreach (string mappa in Directory.GetDirectories(meresMappa))
            {
                try
                {
                    string[] fajlok = Directory.GetFiles(mappa);
                    // For example, a folder with only header.txt is deleted without an archive,
                    // while header.txt plus one data file gives an archive.
                    if (fajlok.Length > 1 || fajlok.Length == 1 && !fajlok[0].EndsWith("header.txt"))
                    {
                        try
                        {
                            // Removes an older archive of the same name first; a failed delete is
                            // ignored.
                            File.Delete(mappa + ".zip");
                        }
                        catch
                        {
                        }
                        using (ZipFile zip = new ZipFile(mappa + ".zip"))
                        {
                            // The archive is password-protected with App.IamVIP.
                            zip.Password = App.IamVIP;
                            foreach (string fajl in fajlok)
                                zip.AddEntry(Path.GetFileName(fajl), File.ReadAllBytes(fajl));
                            zip.Save();
                        }
                    }
                    // The files are deleted whether or not an archive was written for them.
                    foreach (string fajl in fajlok)
                        File.Delete(fajl);
                    // Directory.Delete without recursion needs the folder empty; a leftover
                    // subfolder throws and is only logged.
                    Directory.Delete(mappa);
                }
                catch (Exception ex)
                {
                    Log.Add(ex);
                }
            }
        }

        /// <summary>
        /// Renders each measurement's certificate to PDF and lists every failed render in a
        /// warning. If at least one PDF succeeded, it mails all of them as attachments on a
        /// background task.
        /// </summary>
        private void sendMeasurePdfsInEmail(XmlNode[] meresek, XmlExtendedDocument konfig)
        {
            int sorszam = 1;
            string targy = null;
            string kuldheto = "";
            string sikertelen = "";
            Dictionary<string, byte[]> csatolmany = new Dictionary<string, byte[]>();

            foreach (XmlNode meres in meresek)
            {
                byte[] pdf = PrintWindow.CertificateToPdf(meres);
                if (pdf != null)
                {
                    if (string.IsNullOrEmpty(targy))
                        targy = EldaTo.Toolbox.ExtensionMethods.GetValueAsString(meres, "../../../../../../@KULSO_AZONOSITO");
                    string fajlnev = "jegyzokonyv";
                    // Numbering counts only successful PDFs. The first is jegyzokonyv.pdf and the
                    // second jegyzokonyv2.pdf, so a failed render leaves no gap.
                    if (sorszam > 1)
                        fajlnev += sorszam.ToString();
                    sorszam++;
                    csatolmany.Add(fajlnev + ".pdf", pdf);
                    // kuldheto holds one "title - date" line per attached PDF and is reused in the
                    // success and failure messages.
                    kuldheto = kuldheto + (kuldheto == "" ? "" : "\r\n") + PrintWindow.GetCim(meres) + " - " + PrintWindow.GetDatum(meres);
                }
                else
                {
                    sikertelen = sikertelen + (sikertelen == "" ? "" : "\r\n") + PrintWindow.GetCim(meres) + " - " + PrintWindow.GetDatum(meres);
                }
            }

            if (sikertelen != "")
                MessageBox.Show("Egy vagy több mérési jegyzőkönyv elkészítése a külső ügyviteli rendszer számára sikertelen volt. A részletes hibajelentést megtalálja a hibanaplóban.\r\n\r\n" + sikertelen, "FIGYELEM", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            // Nothing is mailed when no PDF was produced.
            if (kuldheto == "")
                return;

            // Shared failure handling for both the setup here and the background send.
            Action<Exception> kuldesiHiba = ex =>
            {
                Log.Add(ex);
                MessageBox.Show("A mérési jegyzőkönyv(ek) küldése a külső ügyviteli rendszerbe sikertelen volt. A részletes hibajelentést megtalálja a hibanaplóban.\r\n\r\n" + kuldheto, "FIGYELEM", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            };

            try
            {
                string smtp = EldaTo.Toolbox.ExtensionMethods.GetValueAsString(konfig.DocumentElement, "LOKALIS/MERES/UGYVITELI_EMAIL_SMTP/@ERTEK");
                string cimzett = EldaTo.Toolbox.ExtensionMethods.GetValueAsString(konfig.DocumentElement, "LOKALIS/MERES/UGYVITELI_EMAIL_CIM/@ERTEK");
                // Falls back to a fixed subject when no worksheet number was found.
                if (string.IsNullOrEmpty(targy))
                    targy = "Mérési jegyzőkönyv(ek) az VelteRa 3 vizsgasori mérőszoftverből.";
                string szoveg = "Tisztelt cím!\r\n\r\nCsatolva talál egy vagy több mérési jegyzőkönyvet az VelteRa 3 vizsgasori mérőszoftverből. Ha meg volt adva, akkor a munkalap-számot e levél tárgya tartalmazza.";

                // SendMail runs on a thread-pool task, so this method returns before sending
                // finishes. The success or failure message box is raised from that task.
                Task.Run(() =>
                {
                    try
                    {
                        EldaTo.Toolbox.Util.SendMail(smtp, cimzett, targy, szoveg, csatolmany);
                        MessageBox.Show("A mérési jegyzőkönyv(ek) sikeresen elküldve az ügyviteli rendszer számára.\r\n\r\n" + kuldheto, "INFORMÁCIÓ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    catch (Exception ex)
                    {
                        kuldesiHiba(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                kuldesiHiba(ex);
            }
        }

        /// <summary>
        /// A right click on print offers to mail only the newest measurement, when one exists and
        /// email sending is enabled. Worksheet is used here without a null check.
        /// </summary>
        private void btnNyomtatas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            XmlExtendedDocument konfig = FullConfigProvider.GetFullLocalConfig();
            XmlNode utolsoMeres = Worksheet.SelectSingleNode("(MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/*/*/MERES)[last()]");
            if (utolsoMeres != null
                && EldaTo.Toolbox.ExtensionMethods.GetValueAsBoolean(konfig.DocumentElement, "LOKALIS/MERES/UGYVITELI_EMAIL_KULDES/@ERTEK")
                && MessageBox.Show("Elküldjük az ügyviteli rendszerbe az utolsó mérést?\r\n\r\n" + PrintWindow.GetCim(utolsoMeres) + " - " + PrintWindow.GetDatum(utolsoMeres), "KÉRDÉS", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                sendMeasurePdfsInEmail(new XmlNode[] { utolsoMeres }, konfig);
            }
        }
    }
}
