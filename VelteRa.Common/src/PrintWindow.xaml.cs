/*
 * Builds exam certificates from a worksheet's exam results and shows, prints or exports them. In
 * the interactive window, the list box holds one label per exam result. Picking a label builds
 * that result's certificate pages, writes them to a temporary XPS file and shows it in the
 * document viewer, which can then be printed. CertificateToPdf uses the same page builder from a
 * zero-sized window instead: it renders each page to a PNG and stacks the images into a PDF. The
 * fields ws and site, set once in the constructor, feed the page headers, and previewDoc keeps the
 * temporary file open while it is on screen.
 */
using EldaTo.Toolbox;
using MongoDB.Bson;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;

namespace VelteRa.Common
{
    public partial class PrintWindow : Window
    {
        /// <summary>
        /// When true, Window_Loaded skips filling the list box, so no labels are built and no
        /// empty-list message is shown.
        /// </summary>
        private bool hidden;

        /// <summary>
        /// Tracks which zoom btnView_Click applies next. It starts true to match the
        /// two-pages-across fit that lbxMeresek_SelectionChanged applies after each preview.
        /// </summary>
        private bool fitToHeight = true;

        private Worksheet ws;

        private Site site;

        /// <summary>
        /// Full path of the XPS preview file, built in the constructor. It is deleted and rewritten
        /// on every selection change and stays open through previewDoc while shown.
        /// </summary>
        private string tempFile = "";

        /// <summary>
        /// Package currently shown in dv1. It must be closed before tempFile can be deleted and
        /// rewritten, and the Closed handler closes it when the window goes away.
        /// </summary>
        private XpsDocument previewDoc;

        /// <summary>
        /// Characters kept by normalizeLicenseNumber and recognised as letters by
        /// blindLicenseLetters. Only the 26 upper-case Latin letters count, so accented or
        /// lower-case characters are not letters here.
        /// </summary>
        private static List<string> validLicensePlateLetters = new List<string>()
        {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"};

        /// <summary>
        /// Characters kept by normalizeLicenseNumber and replaced by blindLicenseDigits. The same
        /// list also tells partializeLicenseNumber where digits sit.
        /// </summary>
        private static List<string> validLicensePlateDigits = new List<string>()
        { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

        /// <summary>
        /// Display layouts for plate numbers. Each '9' is a slot for one digit and every other
        /// character is literal. partializeLicenseNumber matches a plate against the normalized
        /// form of each entry in list order, so "CK 99-99" matches the normalized "CK9999". The
        /// first match supplies the spacing and dashes shown on the certificate.
        /// </summary>
        private static List<string> licensePlatePatterns = new List<string>()
        {
            "M99  9999",
            "CK 99-99",
            "DT 99-99",
            "HC 99-99",
            "CD 99-99",
            "HA 99-99",
            "HB 99-99",
            "HE 99-99",
            "HF 99-99",
            "HI 99-99",
            "HK 99-99",
            "HL 99-99",
            "HM 99-99",
            "HN 99-99",
            "HP 99-99",
            "HR 99-99",
            "HS 99-99",
            "HT 99-99",
            "HV 99-99",
            "HX 99-99",
            "MA 99-99",
            "OT 99-99",
            "RA 99-99",
            "RB 99-99",
            "RC 99-99",
            "RR 99-99",
            "C-C 9999",
            "C-X 9999",
            "X-A 9999",
            "X-B 9999",
            "X-C 9999",
            "999999"
        };

        /// <summary>
        /// Maps a power unit's fuel code to the label printed on the certificate. MakePageFrame
        /// prints codes that are not in this table unchanged.
        /// </summary>
        private static Dictionary<string, string> fuels = new Dictionary<string, string>
        {
            {"04416", "Benzin/etanol"},
            {"04410", "Biogáz"},
            {"04420", "Biogáz/benzin"},
            {"04421", "Biogáz/gázolaj"},
            {"04405", "CNG"},
            {"04415", "CNG/benzin"},
            {"04407", "CNG/gázolaj"},
            {"04429", "Compressed air (sür.lev)"},
            {"04497", "Egyéb"},
            {"04414", "Elektromos meghajtás"},
            {"04403", "Gázolaj"},
            {"04411", "Gázolaj v. növényolaj"},
            {"04427", "H2NG"},
            {"04428", "He-15"},
            {"044412", "Hybrid elektromos/benzin"},
            {"04422", "Hybrid elektromos/benzin/LPG"},
            {"04413", "Hybrid elektromos/gázolaj"},
            {"04423", "Hybrid elektromos/gázolaj/CNG"},
            {"04424", "Hybrid elektromos/hidrogén"},
            {"04419", "Hidrogén"},
            {"04418", "LNG"},
            {"04425", "LNG/gázolaj"},
            {"04404", "LPG"},
            {"04406", "LPG/benzin"},
            {"04417", "LPG/gázolaj"},
            {"04408", "Metanol"},
            {"04426", "Mixture (keverék)"},
            {"04409", "Növényolaj"},
            {"04401", "Ólmozott benzin"},
            {"04402", "Ólommentes benzin"}
    };

        /// <summary>
        /// Throws ArgumentNullException before InitializeComponent when the worksheet or the site
        /// is null, so every later method can read ws and site without checks. The hidden flag only
        /// affects Window_Loaded.
        /// </summary>
        public PrintWindow(string path, Worksheet worksheet, Site s, bool hidden = false)
        {
            if (null == worksheet)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (null == s)
            {
                throw new ArgumentNullException("site");
            }
            InitializeComponent();

            ws = worksheet;
            site = s;
            this.hidden = hidden;

            // The path argument is used as a directory, and the file name is appended with a
            // backslash. A path that already ends in a backslash produces a doubled separator.
            tempFile = path + "\\examCertificate.xps";
            // Closing the window releases the preview package, so the temporary XPS file is no
            // longer held open by this window.
            Closed += (sender, args) => { if (previewDoc != null) previewDoc.Close(); };
        }

        /// <summary>
        /// Returns the heading for an exam result by its runtime type. Brake results are further
        /// split by program. A result type that is not listed, or a brake program with no case,
        /// keeps the default "Vizsgállattípus". Both the list labels and the page subtitle use this
        /// text.
        /// </summary>
        public static string GetCim(ExamResult exam)
        {
            string res = "Vizsgállattípus";
            switch (exam)
            {
                case BrakeResult _:
                    {
                        switch (((BrakeResult)exam).Program)
                        {
                            case BrakeProgram.FT:
                                {
                                    res = "FT fékmérés";
                                    break;
                                }
                            case BrakeProgram.EFT:
                                {
                                    res = "EFT fékmérés";
                                    break;
                                }
                            case BrakeProgram.Steps:
                                {
                                    res = "Munkapontos fékmérés";
                                    break;
                                }
                            case BrakeProgram.Torque:
                                {
                                    res = "Fékmérés lassulásmérővel";
                                    break;
                                }
                            case BrakeProgram.Other:
                                {
                                    res = "Egyéb fékmérés";
                                    break;
                                }
                            case BrakeProgram.Diagnostic:
                                {
                                    res = "Diagnosztikai fékmérés";
                                    break;
                                }
                        }
                        break;
                    }
                case SuspensionResult _:
                    {
                        res = "Lengéscsillapítottság-mérés";
                        break;
                    }
                case EmissionResult _:
                    {
                        string desc = "";
                        res = "Emissziómérés" + (desc == "" ? "" : "(" + desc + ")");
                        break;
                    }
                case DecelerationResult _:
                    {
                        res = "Lassulás mérés";
                        break;
                    }
                case ObfcmResult _:
                    {
                        res = "OBFCM adatok";
                        break;
                    }
                case WeightResult _:
                    {
                        res = "Tengelyterhelés mérés";
                        break;
                    }
                case WheelAlignmentResult _:
                    {
                        res = "Kerékösszetartás mérés";
                        break;
                    }
            }
            return res;
        }

        /// <summary>
        /// Builds the certificate pages for one exam result inside a temporary off-screen window,
        /// renders each page to a PNG and packs the images into a PDF byte array. Any exception
        /// from building, rendering or packing is logged, and null is returned instead of a partial
        /// document.
        /// </summary>
        public static byte[] CertificateToPdf(string path, Worksheet ws, Site site)
        {
            try
            {
                int meresNodeIndex = int.MinValue;
                // A zero-sized, borderless window with no taskbar entry gives the page controls a
                // real window to be created and laid out in, without showing anything usable.
                PrintWindow printWindow = new PrintWindow(path, ws, site) { Width = 0, Height = 0, WindowStyle = WindowStyle.None, ShowInTaskbar = false };
                printWindow.Show();
                List<UcPage> pages = printWindow.MakeCertificate(meresNodeIndex);
                List<byte[]> bitmaps = new List<byte[]>();
                // Each page becomes one PNG through ControlToBitmap, in page order, so the PDF
                // pages follow the same order as the pages list.
                foreach (var p in pages)
                {
                    bitmaps.Add(ControlToBitmap(p));
                }
                // The window is closed before the PDF is assembled, because only the PNG bytes are
                // needed from here on. Closing also runs the Closed handler that releases
                // previewDoc.
                printWindow.Close();
                printWindow = null;
                // BitmapsToPdf returns null for an empty list, so a certificate with no pages also
                // yields null.
                return BitmapsToPdf(bitmaps);
            }
            catch(Exception e)
            {
                EldaTo.Log.Log.Add(e);
                return null;
            }

        }

        // -============= EVENTEK =============-
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces the viewer's template to be built before any document is assigned to it in
            // the selection handler.
            dv1.ApplyTemplate();

            try
            {
                // In the visible mode, labels are built first and the throbber is then hidden. If
                // the worksheet has no exam results, the user is told that nothing can be printed
                // and the window closes at once.
                if (!hidden)
                {
                    MakeLabelList();
                    HideThrobber();
                    if (lbxMeresek.Items.Count == 0)
                    {
                        MessageBox.Show("Nincs nyomtatható mérés.", "HIBA");
                        Close();
                    }

                }
            }
            catch (Exception Err)
            {
                // A failure while building labels is logged and the window closes. This keeps a
                // partly filled list from being shown.
                EldaTo.Log.Log.Add(Err);
                Close();
            }

        }

        /// <summary>
        /// Draws one diagram described by an XML node into a 700×400 chart and returns it as a WPF
        /// bitmap. The node's attributes supply the title (CIM) and the axis names (X_TENGELY,
        /// Y_TENGELY). Each child node becomes one series.
        /// </summary>
        private BitmapImage DiagramNodeToBitmap(System.Xml.XmlNode node)
        {
            Chart chart = new Chart();
            chart.Size = new System.Drawing.Size(700, 400);
            chart.HorizontalAxis.Grid = new System.Drawing.Pen(System.Drawing.Color.LightGray);
            chart.HorizontalAxis.Name.Margin = 5;
            chart.VerticalAxis.Name.Margin = 5;
            chart.VerticalAxis.Grid = new System.Drawing.Pen(System.Drawing.Color.LightGray);
            chart.HorizontalAxis.Pen.Width = 2;
            chart.VerticalAxis.Pen.Width = 2;
            chart.Legend.BackColor = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            chart.Legend.Border = new System.Drawing.Pen(System.Drawing.Color.Black);
            chart.Legend.HorizontalAlign = HorizontalAlign.Right;
            chart.Legend.VerticalAlign = VerticalAlign.Bottom;
            chart.Title.Font = new System.Drawing.Font("Times New Roman", 14, System.Drawing.FontStyle.Bold);
            // A missing CIM attribute is added to the node as an empty attribute. This changes the
            // caller's XML document, but it means the title line below always finds a value.
            if (node.Attributes["CIM"] == null)
            {
                System.Xml.XmlAttribute cim = node.OwnerDocument.CreateAttribute("CIM");
                node.Attributes.Append(cim);
            }
            // The title is HTML-decoded, so entities such as &amp; in the attribute appear as
            // plain characters.
            chart.Title.Text = HttpUtility.HtmlDecode(node.Attributes["CIM"].Value);
            if (node.Attributes["X_TENGELY"] != null)
            {
                chart.HorizontalAxis.Name.Text = node.Attributes["X_TENGELY"].Value;
            }
            if (node.Attributes["Y_TENGELY"] != null)
            {
                chart.VerticalAxis.Name.Text = node.Attributes["Y_TENGELY"].Value;
            }
            // Each child node is one series. It is a line series by default and a point series
            // when TIPUS is "Háromszögek".
            foreach (System.Xml.XmlNode pontNode in node.ChildNodes)
            {
                ChartSeriesBase currCurve = new ChartLineSeries();
                if (pontNode.Attributes["TIPUS"] != null && pontNode.Attributes["TIPUS"].Value == "Háromszögek")
                {
                    currCurve = new ChartPointSeries();
                }

                // Line style and width apply only to line series. VONALSTILUS "Folytonos" gives a
                // solid pen, "Szaggatott" a dotted one, and any other value keeps the pen's
                // default.
                if (currCurve is ChartLineSeries)
                {
                    if (pontNode.Attributes["VONALSTILUS"] != null)
                    {
                        switch (pontNode.Attributes["VONALSTILUS"].Value)
                        {
                            case "Folytonos":
                                ((ChartLineSeries)currCurve).Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                                break;
                            case "Szaggatott":
                                ((ChartLineSeries)currCurve).Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                                break;
                        }
                    }
                    // VASTAGSAG must be an integer string. It is parsed outside the try block
                    // below, so a bad width escapes this method as an exception instead of
                    // dropping the series.
                    if (pontNode.Attributes["VASTAGSAG"] != null)
                    {
                        ((ChartLineSeries)currCurve).Pen.Width = int.Parse(pontNode.Attributes["VASTAGSAG"].Value);
                    }
                }

                if (pontNode.Attributes["NEV"] != null)
                {
                    currCurve.Name = pontNode.Attributes["NEV"].Value;
                }

                // A series is added to the chart only after all its points parse. A missing PONTOK
                // attribute, a point without a comma or a number that does not parse drops the
                // whole series without notice. A trailing ';' also drops it, because it yields an
                // empty point.
                try
                {
                    // PONTOK holds "x,y" pairs separated by ';'. For example, "0,1.5;2,3.25"
                    // becomes the points (0, 1.5) and (2, 3.25).
                    foreach (string pont in pontNode.Attributes["PONTOK"].Value.Split(';'))
                    {
                        System.Drawing.PointF currPoint = new System.Drawing.PointF();
                        // The current culture is copied and given '.' as its decimal separator.
                        // This way "1.5" parses as one and a half even where the culture uses a
                        // comma, and the comma stays free to split x from y.
                        var formatter = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
                        formatter.NumberDecimalSeparator = ".";
                        currPoint.X = float.Parse(pont.Split(',')[0], formatter);
                        currPoint.Y = float.Parse(pont.Split(',')[1], formatter);
                        currCurve.Points.Add(currPoint);
                    }
                    chart.SeriesList.Add(currCurve);
                }
                catch
                {

                }
            }
            // The background is set just before rendering, so the returned bitmap has a white fill
            // behind the axes and series.
            chart.BackGround = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            return chart.GetBitmap().ToBitmapImage();
        }

        /// <summary>
        /// Adds one label per exam result in worksheet order. Each label carries its result in Tag,
        /// which is what the selection handler reads back.
        /// </summary>
        private void MakeLabelList()
        {
            foreach(ExamResult m in ws.ExamResults)
            {
                lbxMeresek.Items.Add(MakeLabelForCertificate(m));
            }
        }
        private TextBlock MakeLabelForCertificate(ExamResult m)
        {
            TextBlock res = new TextBlock();
            string cim = GetCim(m);
            // An exam time of exactly midnight counts as "no time recorded", so 00:00 prints only
            // the date. Any other time, for example 09:30, adds hours and minutes. The month name
            // comes from the current culture.
            string idopont;
            // ha van meresnode idő pont
            if (m.Time.Hour != 0 || m.Time.Minute != 0)
            {
                idopont = m.Time.ToString("yyyy. MMMM d. HH:mm");
            }
            else //v üres a vizsga ideje, ekkor azt írunk ki hogy..
            {
                idopont = m.Time.ToString("yyyy. MMMM d.");
            }

            res.Inlines.Add(new LineBreak());
            res.Inlines.Add(new Run(cim) { FontSize = 24, FontWeight = FontWeights.Bold});
            res.Inlines.Add(new LineBreak());
            res.Inlines.Add(new Run(idopont) { FontSize = 16 });
            res.Inlines.Add(new LineBreak());

            // The selection handler reads the exam result back from Tag to build the matching
            // certificate.
            res.Tag = m;

            return res;
        }

        /// <summary>
        /// Builds the first page of a certificate with everything except the measurement itself.
        /// This covers the issuing site's name and address, the vehicle data, the worksheet number,
        /// the place and date, the qualification sentence, the subtitle, the examiner and the
        /// comment. The page must exist before MakeCertificate adds the result-specific content to
        /// its stpContent.
        /// </summary>
        private UcPage MakePageFrame(ExamResult m)
        {
            UcPage result = new UcPage();
            bool cimOnDiag = false;
            string idopont;
            // ha van meresnode idő pont
            if (m.Time.Hour != 0 || m.Time.Minute != 0)
            {
                idopont = m.Time.ToString("yyyy. MMMM d. HH:mm");
            }
            else //v üres a vizsga ideje, ekkor azt írunk ki hogy..
            {
                idopont = m.Time.ToString("yyyy. MMMM d.");
            }

            result.tbCompanyName.Text = site.Name;
            // The address line is built as "postal code city, addressee". It reads site.Postal
            // without a null check, so the site must have postal data.
            result.tbCompanyAddress.Text = site.Postal.PostalCode + " " + site.Postal.City + ", " + site.Postal.Addressee;
            Vehicle v = m.Vehicle;
            result.tbVehicleLicenseNumber.Text = "Rendszám: " + partializeLicenseNumber(v.LicenseNo);
            result.tbVehicleType.Text = "Tipus: " + v.MakeCode + " " + v.Name + " (" + v.Model + ")";
            result.tbVehicleYear.Text = "Évjárat: " + v.Year.ToString();
            result.tbVehicleKm.Text = "Futott: " + v.Mileage.ToString() + " km";
            result.tbVehicleIdNumber.Text = "Alvázszám: " + v.Vin;
            result.tbVehicleEngineID.Text = "Motorszám: " + v.PowerUnit.EngineNo;
            result.tbVehicleMassWeight.Text = "Össztömeg: " + v.GrossWeight.ToString();
            // The fuel variable first holds the category code for the category line and is then
            // reused for the fuel code. A code found in the fuels table is replaced by its label.
            // An unknown code is printed as it is, and a null code leaves the label with nothing
            // after it.
            string fuel = v.CategoryCode;
            result.tbVehicleCategory.Text = "Kategória: " + fuel;
            fuel = v.PowerUnit.FuelCode;

            if (fuel != null && fuels.ContainsKey(fuel))
            {
                fuel = fuels[fuel];
            }

            result.tbVehicleFuel.Text = "Üzemanyag: " + fuel;
            result.tbVehicleEmissionClass.Text = "Környezetvédelmi osztály: " + v.PowerUnit.EmissionClassCode;

            // Without an external worksheet number, only the internal code is printed. With one,
            // the external number is printed with the internal code in parentheses. Both forms add
            // the issuing software on a second line.
            string wsNo = ws.ExternalId;
            if (String.IsNullOrEmpty(wsNo))
            {
                result.tbWsNo.Text = "Munkalap azonosító: " + ws.Code + "\r\n" + "Kiállító szoftver: VelteRa 3";
            }
            else
            {
                result.tbWsNo.Text = "Munkalap szám: " + wsNo + " (id: " + ws.Code + ")\r\n" + "Kiállító szoftver: VelteRa 3";
            }
            result.tbDate.Text = "Kelt: " + site.Postal.City + ", " + idopont;

            // The qualification sentence is hidden for OBFCM results. For every other result, the
            // qualification is upper-cased and appended to the fixed sentence.
            if (cimOnDiag || m is ObfcmResult)
            {
                result.tbQualification.Visibility = Visibility.Collapsed;
            }
            else
            {
                result.tbQualification.Text = "A jármű a vizsgált jellemzők szempontjából a közúti közlekedésben való részvételre " + Worksheet.ParseQualificationToString(m.Qualification).ToUpper();
            }

            // Each Replace swaps an emission program code inside the heading for its long
            // description. The text is left unchanged wherever none of these codes appears.
            result.tbSubTitle.Text = GetCim(m)
                .Replace("B1", "Hagyományos, benzinmotoros jármű vizsgálata")
                .Replace("B2", "Szabályozatlan katalizátoros, benzinmotoros jármű vizsgálata")
                .Replace("B3", "Szabályozott katalizátoros, benzinmotoros jármű vizsgálata")
                .Replace("B4", "Szabályozott katalizátoros, benzinmotoros, OBD-vel szerelt jármű vizsgálata")
                .Replace("B5", "Benzinmotoros, OBD-vel szerelt jármű vizsgálata csak OBD kiolvasással")
                .Replace("D1", "Dízelmotoros jármű vizsgálata")
                .Replace("D2", "Dízelmotoros, OBD-vel szerelt jármű vizsgálata")
                .Replace("D3", "Dízelmotoros, OBD-vel szerelt jármű vizsgálata csak OBD kiolvasással")
                .Replace("E1", "Elektromos hajtású jármű vizsgálata csak OBD kiolvasással");
            string xAuthorCode = m.ExaminerCode;
            // The examiner code is appended in parentheses only when it is non-empty. The
            // signature line always uses the name alone.
            result.tbAuthor.Text = "Vizsgabiztos: " + m.ExaminerName + (string.IsNullOrEmpty(xAuthorCode) ? "" : " (kód: " + xAuthorCode + ")");
            result.tbSign.Text = m.ExaminerName + " sk.";
                
            string xComment = m.Comment;
            // The "Megjegyzés: " prefix appears only when there is a comment, so an empty comment
            // leaves the line blank.
            result.tbComment.Text = (string.IsNullOrEmpty(xComment) ? "" : "Megjegyzés: ") + xComment;

            return result;
        }

        /// <summary>
        /// The index must be a valid position in ws.ExamResults, because the list is indexed
        /// directly.
        /// </summary>
        private List<UcPage> MakeCertificate(int meresNodeIndex)
        {
            return MakeCertificate(ws.ExamResults[meresNodeIndex]);
        }

        /// <summary>
        /// Builds the full certificate for one exam result. MakePageFrame supplies the page header.
        /// The first matching type branch below adds the measurement panels to stpContent and may
        /// collect diagram placeholders into a graph grid. The grid is attached only if it received
        /// something. Finally every page is numbered.
        /// </summary>
        private List<UcPage> MakeCertificate(ExamResult m)
        {
            // Every certificate produced here has exactly one page, so PageSum is 1 and the single
            // page gets number 1.
            int pageSum = 1;
            List<UcPage> pages = new List<UcPage>();
            UcPage page = MakePageFrame(m);

            // This grid gathers diagram images across all branches. It is placed under the page
            // only when at least one image was added, so results without graphs leave no empty
            // block.
            UcGraphGrid content = new UcGraphGrid();

            Vehicle v = m.Vehicle;
            {                    
                // Only the first branch whose type test succeeds runs, so decelerometer results
                // are handled here before the BrakeResult test is reached.
                if (m is DecelerationResult)
                {
                    DecelerationResult xMeres = (DecelerationResult)m;
                    // For vehicles other than bikes, the service brake and the parking brake each
                    // get their own panel, and only when that brake's result exists. A bike gets a
                    // single panel that is built from the service brake result.
                    if (!v.IsBike)
                    {
                        if (xMeres.ServiceBrake != null)
                        {
                            var tesztVonal = new UcBrakeVehicle
                                { FtMode = false, BrakeType = "Üzemi fék", Qualification = Worksheet.ParseQualificationToString(xMeres.ServiceBrake.Qualification), ColumnHeaderVisibility = Visibility.Collapsed };
                            DecelerationBrakeSystemResult decStart = xMeres.ServiceBrake;
                            // A null DriveTrain gives a null minimum, and that is handled like a
                            // zero minimum.
                            double? minDec = v.DriveTrain?.DecelerationMinService;
                            // If the required deceleration is positive (for example 5.8), the
                            // panel shows "5.8 m/s²" as the limit and leaves the braking-rate
                            // column empty. If it is null or zero, the limit is left empty, the
                            // measured braking rate is shown instead, and a required-braking-rate
                            // line is added below.
                            bool showMin = minDec == null ? false : minDec > 0;
                            UcBrakeDeceleration axlestmp = new UcBrakeDeceleration((showMin ? minDec.ToString() + " m/s²" : null), decStart.AverageDeceleration.ToString() + " m/s²", decStart.Speed.ToString() + " km/h", decStart.Distance.ToString() + " m", (showMin ? null : decStart.BrakingRate.ToString() + "%"));
                            tesztVonal.stpAxles.Children.Add(axlestmp);
                            if (decStart.Graph != null) content.wrpGraphs.Children.Add(new Image { Source = null, Stretch = Stretch.Uniform, Margin = new Thickness(10), MaxWidth = 340 });
                            // This line appears only when no deceleration limit was shown, so each
                            // panel states exactly one kind of requirement.
                            if (!showMin)
                                tesztVonal.stpAxles.Children.Add(new UcText { Text = "Előírt lefékezettség: " + v.DriveTrain?.BrakingRateMinService.ToString() + "%", Margin = new Thickness(0, 5, 0, 0) });
                            page.stpContent.Children.Add(tesztVonal);
                        }
                        if (xMeres.ParkingBrake != null)
                        {
                            DecelerationBrakeSystemResult decStart = xMeres.ParkingBrake;
                            var tesztVonal_ = new UcBrakeVehicle
                                { FtMode = false, BrakeType = "Rögzítőfék", Qualification = Worksheet.ParseQualificationToString(decStart.Qualification), ColumnHeaderVisibility = Visibility.Collapsed };
                            double? minDec = v.DriveTrain?.DecelerationMinParking;
                            bool showMin = minDec == null ? false : minDec > 0;
                            UcBrakeDeceleration axlestmp = new UcBrakeDeceleration((showMin ? minDec.ToString() + " m/s²" : null), decStart.AverageDeceleration.ToString() + " m/s²", decStart.Speed.ToString() + " km/h", decStart.Distance.ToString() + " m", (showMin ? null : decStart.BrakingRate.ToString() + "%"));
                            tesztVonal_.stpAxles.Children.Add(axlestmp);
                            if (decStart.Graph != null) content.wrpGraphs.Children.Add(new Image { Source = null, Stretch = Stretch.Uniform, Margin = new Thickness(10), MaxWidth = 340 });
                            if (!showMin)
                                tesztVonal_.stpAxles.Children.Add(new UcText { Text = "Előírt lefékezettség: " + v.DriveTrain?.BrakingRateMinParking.ToString() + "%", Margin = new Thickness(0, 5, 0, 0) });
                            page.stpContent.Children.Add(tesztVonal_);
                        }
                    }
                    else
                    {
                        // The bike branch reads the service brake result without a null check, so
                        // a bike decelerometer result must have ServiceBrake set. The parking
                        // brake is not shown here.
                        DecelerationBrakeSystemResult decStart = xMeres.ServiceBrake;
                        // This repeats the limit-or-rate choice of the other branches inline. A
                        // positive DecelerationMinService is shown as the limit; otherwise the
                        // measured braking rate is shown.
                        UcBrakeDeceleration axlestmp = new UcBrakeDeceleration((v.DriveTrain?.DecelerationMinService == null || v.DriveTrain?.DecelerationMinService <= 0 ? null : v.DriveTrain?.DecelerationMinService.ToString() + " m/s²"), decStart.AverageDeceleration.ToString() + " m/s²", decStart.Speed.ToString() + " km/h", decStart.Distance.ToString() + " m", (v.DriveTrain?.DecelerationMinService == null || v.DriveTrain?.DecelerationMinService <= 0 ? decStart.BrakingRate.ToString() + "%" : null));
                        var tesztVonal = new UcBrakeVehicleBike { Qualification = Worksheet.ParseQualificationToString(xMeres.Qualification), ColumnHeaderVisibility = Visibility.Collapsed };
                        tesztVonal.stpAxles.Children.Add(axlestmp);
                        if (decStart.Graph != null) content.wrpGraphs.Children.Add(new Image { Source = null, Stretch = Stretch.Uniform, Margin = new Thickness(10), MaxWidth = 340 });
                        if (v.DriveTrain?.DecelerationMinService == null || v.DriveTrain?.DecelerationMinService <= 0)
                            tesztVonal.stpAxles.Children.Add(new UcText { Text = "Előírt lefékezettség: " + v.DriveTrain?.BrakingRateMinService.ToString() + "%", Margin = new Thickness(0, 5, 0, 0) });
                        page.stpContent.Children.Add(tesztVonal);
                    }
                }
                else if (m is BrakeResult)
                {
                    BrakeResult xMeres = (BrakeResult)m;
                    if (!v.IsBike)
                    {
                        // Panels are built only for programs other than Steps, so a Steps brake
                        // result adds nothing to the page content.
                        if (xMeres.Program != BrakeProgram.Steps)
                        {
                            // Only the FT program turns on FtMode and the per-axle whole-vehicle
                            // braking lines. Other programs get the two panels with their
                            // qualifications only.
                            bool ft = xMeres.Program == BrakeProgram.FT;
                            UcBrakeVehicle tesztVonal = new UcBrakeVehicle { FtMode = ft, BrakeType = "Üzemi fék", Qualification = Worksheet.ParseQualificationToString(xMeres.ServiceBrakeQualification), ColumnHeaderVisibility = Visibility.Visible };
                            UcBrakeVehicle tesztVonal_ = new UcBrakeVehicle { FtMode = ft, BrakeType = "Rögzítőfék", Qualification = Worksheet.ParseQualificationToString(xMeres.ParkingBrakeQualification), ColumnHeaderVisibility = Visibility.Visible };

                            // Each axle with a service or a parking brake result adds one line to
                            // the matching panel in FT mode. The axles appear in the order of
                            // xMeres.Axles.
                            foreach (BrakeAxleResult brakeResult in xMeres.Axles)
                            {
                                
                                BrakeAxleResult brAxle = brakeResult;
                                if (brAxle.ServiceBrake != null)
                                {
                                    if (ft)
                                    {
                                        tesztVonal.stpAxles.Children.Add(new UcText { Text = "Teljes jármű lefékezettség: " + brAxle.ServiceBrake.Lsz.ToString() + "% (előírt: )", Margin = new Thickness(0, 5, 0, 0) });
                                    }
                                }
                                if (brAxle.ParkingBrake != null)
                                {
                                    if (ft)
                                    {
                                        tesztVonal_.stpAxles.Children.Add(new UcText { Text = "Teljes jármű lefékezettség: " + brAxle.ParkingBrake.Lsz.ToString() + "% (előírt: )", Margin = new Thickness(0, 5, 0, 0) });
                                    }
                                }
                            }
                            page.stpContent.Children.Add(tesztVonal);
                            page.stpContent.Children.Add(tesztVonal_);

                        }
                    }
                    else
                    {
                        // For bikes, a brake result shows just the overall qualification in a
                        // single bike panel.
                        UcBrakeVehicleBike tesztVonal = new UcBrakeVehicleBike { Qualification = Worksheet.ParseQualificationToString(xMeres.Qualification), ColumnHeaderVisibility = Visibility.Collapsed };
                        page.stpContent.Children.Add(tesztVonal);

                    }
                }
                else if (m is SuspensionResult)
                {
                    SuspensionResult xMeres = (SuspensionResult)m;

                    UcSuspensionVehicle tesztVonal = new UcSuspensionVehicle();
                    tesztVonal.uctHeader.Text = "Lengéscsillapítottság";
                    tesztVonal.uctQualification.Text = "Lengéscsillapítottság minősítés";
                    tesztVonal.uctQualification.Qualification = Worksheet.ParseQualificationToString(xMeres.Qualification);

                    // Adds one table row per axle and, when the axle has a chart, a placeholder
                    // image in the graph grid.
                    foreach (SuspensionAxleResult r in xMeres.Axles)
                    {
                        UcSuspensionAxle axletmp = new UcSuspensionAxle();
                        axletmp.tblAxle_.Text = r.Mark;
                        // A damping value with a Failed qualification is set in bold. The same
                        // applies to the right side and the left–right difference below.
                        axletmp.tblCsb__.Text = r.Left.Damping.ToString() + " %";
                        if (r.Left.DampingQualification == Qualification.Failed)
                        {
                            axletmp.tblCsb__.FontWeight = FontWeights.Bold;
                        }

                        axletmp.tblCsj__.Text = r.Right.Damping.ToString();
                        if (r.Right.DampingQualification == Qualification.Failed)
                        {
                            axletmp.tblCsj__.FontWeight = FontWeights.Bold;
                        }

                        axletmp.tblE____.Text = r.Difference.ToString() + " %";
                        if (r.DifferenceQualification == Qualification.Failed)
                        {
                            axletmp.tblE____.FontWeight = FontWeights.Bold;
                        }

                        // The static load shown is the sum of both sides, so 320 kg on the left
                        // and 315 kg on the right prints "635 kg".
                        int teher = r.Left.SataticLoad + r.Right.SataticLoad;
                        axletmp.tblStat_.Text = teher.ToString() + " kg";
                        axletmp.tblQuali.Text = Worksheet.ParseQualificationToString(r.Qualification);
                        tesztVonal.stpAxles.Children.Add(axletmp);
                        if (r.Chart != null) content.wrpGraphs.Children.Add(new Image { Source = null, Stretch = Stretch.Uniform, Margin = new Thickness(10), MaxWidth = 340 });
                    }
                    page.stpContent.Children.Add(tesztVonal);

                }
                else if (m is WeightResult)
                {
                    WeightResult xMeres = (WeightResult)m;

                    // Axle weights are laid out side by side, one cell per axle, followed by the
                    // "Szum" total cell.
                    StackPanel tableContent = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(5) };
                    foreach (WeightAxleResult r in xMeres.Axles)
                    {
                        UcWeightAxle axletmp = new UcWeightAxle();
                        axletmp.tblAxleNo.Text = r.Mark;
                        axletmp.tblWeight.Text = r.StaticLoad.ToString() + " kg";
                        tableContent.Children.Add(axletmp);
                    }

                    UcWeightAxle total = new UcWeightAxle();
                    total.tblAxleNo.Text = "Szum";
                    // The total comes from the result's own StaticLoad, not from adding up the
                    // axle cells here.
                    total.tblWeight.Text = xMeres.StaticLoad.ToString() + " kg";
                    tableContent.Children.Add(total);

                    page.stpContent.Children.Add(tableContent);
                }
                else if (m is EmissionResult)
                {
                    EmissionResult xMeres = (EmissionResult)m;

                    // The program enum's name decides the layout. For B5, D3 and E1, the diesel
                    // flag is set and the engine temperature, dwell angle and both rev blocks are
                    // skipped, leaving the visual inspection and OBD.
                    string program = xMeres.Program.ToString();
                    bool diesel = program == "B5" || program == "D3" || program == "E1";

                    EmissionVisualResult inspResult = xMeres.VisualInspection;

                    // The panel is created with the visual inspection's overall qualification, so
                    // VisualInspection must not be null.
                    UcEmiControl tesztVonal = new UcEmiControl(Worksheet.ParseQualificationToString(inspResult.Qualification));
                    // Each line adds one check to the wrap panel. GetInspection skips checks whose
                    // parsed value is null, so checks that were not recorded leave no gap.
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.Exhaust), " • Kipufogórendszer tömitettség");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.Catalyst), " • Katalizátor sértetlen");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.Egr), " • Kipufogógáz visszavezetés");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.AirFilter), " • Légszűrő");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.SecondaryAir), " • Szekunder levegő");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.OtherSensors), " • Egyéb érzékelők");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.Oil), " • Olajszivárgás");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.Coolant), " • Hűtővíz szivárgás");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.AirConditioner), " • Légkondícionáló");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.TankReducer), " • Tank szűkítő");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.BlowByGas), " • Kartergáz visszavezetés");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.LambdaSensors), " • Lambda szondák");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.MilStatus), " • MIL");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.ControlBox), " • Töltésszabályozó");
                    GetInspection(tesztVonal.wrpInspections, inspResult.parseVisualResult(inspResult.Other), " • Egyéb");

                    // A value marked Skipped gets " (más forrásból)" after its reading. Each
                    // reading carries its own qualification in bold.
                    if (!diesel)
                    {
                        if (xMeres.EngineTemp != null)
                            tesztVonal.stpContent.Children.Add(new UcTextAndQualification() { Text = "Motorhőmérséklet: " + xMeres.EngineTemp.Value.ToString() + " °C" + (xMeres.EngineTemp.Skipped ? " (más forrásból)" : ""), Qualification = Worksheet.ParseQualificationToString(xMeres.EngineTemp.Qualification), QualificationWeight = FontWeights.Bold, Margin = new Thickness(0, 5, 0, 0) });

                        if (xMeres.DwellAngle != null)
                            tesztVonal.stpContent.Children.Add(new UcTextAndQualification() { Text = "Zárásszög: " + xMeres.DwellAngle.Value.ToString() + " °" + (xMeres.DwellAngle.Skipped ? " (más forrásból)" : ""), Qualification = Worksheet.ParseQualificationToString(xMeres.DwellAngle.Qualification), QualificationWeight = FontWeights.Bold, Margin = new Thickness(0, 5, 0, 0) });
                    }

                    // The OBD line lists the fault codes, using the singular prefix for one code
                    // and the plural prefix for more. For example, codes P0300 and P0420 print
                    // "OBD(hibakódok: P0300, P0420)". With no faults, only "OBD" is printed.
                    if (xMeres.OBD != null)
                    {
                        string faultString = "";
                        if (xMeres.OBD.ObdFaults.Count > 0)
                        {
                            string faultPrefix = xMeres.OBD.ObdFaults.Count > 1 ? "(hibakódok: " : "(hibakód: ";
                            IEnumerable<string> faultCodes = xMeres.OBD.ObdFaults.Select(f => f.Code);
                            faultString = faultPrefix + string.Join(", ", faultCodes) + ")";
                        }
                        tesztVonal.stpContent.Children.Add(new UcTextAndQualification() { Text = "OBD" + faultString, Qualification = Worksheet.ParseQualificationToString(xMeres.OBD.Qualification), QualificationWeight = FontWeights.Bold, Margin = new Thickness(0, 5, 0, 0) });
                    }

                    // GetEmiVal collapses the row of any reading that is null. The
                    // null-conditional reads pass null for both value and qualification when a
                    // qualified reading is missing. Formats give RPM and HC as whole numbers,
                    // times with one decimal, and ratios and percentages with two decimals.
                    if (!diesel)
                    {
                        EmissionRevolutionResult tmp;
                        if (xMeres.LowRev != null)
                        {
                            UcEmiValues lowitem = new UcEmiValues();
                            lowitem.uctHeader.Text = "Alapjárat";

                            tmp = xMeres.LowRev;
                            GetEmiVal(tmp.RPM?.Value, tmp.RPM?.Qualification, lowitem.stpRpm, "1/min");
                            GetEmiVal(tmp.RpmMeasureTime, null, lowitem.stpRpmTime, "sec", "0.0");
                            GetEmiVal(tmp.Tgy, null, lowitem.stpTgy, "sec", "0.0");
                            GetEmiVal(tmp.Tx, null, lowitem.stpTx, "sec", "0.0");
                            GetEmiVal(tmp.K?.Value, tmp.K?.Qualification, lowitem.stpK, "1/1", "0.00");
                            GetEmiVal(tmp.CO?.Value, tmp.CO?.Qualification, lowitem.stpCO, "%", "0.00");
                            GetEmiVal(tmp.CH?.Value, tmp.CH?.Qualification, lowitem.stpHC, "ppm");
                            GetEmiVal(tmp.CO2, null, lowitem.stpCO2, "%", "0.00");
                            GetEmiVal(tmp.O2, null, lowitem.stpO2, "%", "0.00");
                            GetEmiVal(tmp.Lambda?.Value, tmp.Lambda?.Qualification, lowitem.stpLambda, "1/1", "0.00");

                            lowitem.uctQualification.Text = "Alapjárat minősítés";
                            lowitem.uctQualification.Qualification = Worksheet.ParseQualificationToString(xMeres.LowRev.Qualification);
                            
                            tesztVonal.stpContent.Children.Add(lowitem);
                        }

                        if (xMeres.HighRev != null)
                        {
                            UcEmiValues highitem = new UcEmiValues();

                            string tmpcim = "Leszabályozás";
                            // The high-rev block is titled "Emelt üresjárat" only when the
                            // emission program is a petrol (B) program. Otherwise it is titled
                            // "Leszabályozás".
                            if (program.StartsWith("Petrol")) tmpcim = "Emelt üresjárat";
                            highitem.uctHeader.Text = tmpcim;

                            tmp = xMeres.HighRev;
                            GetEmiVal(tmp.RPM?.Value, tmp.RPM?.Qualification, highitem.stpRpm, "1/min");
                            GetEmiVal(tmp.RpmMeasureTime, null, highitem.stpRpmTime, "sec", "0.0");
                            GetEmiVal(tmp.Tgy, null, highitem.stpTgy, "sec", "0.0");
                            GetEmiVal(tmp.Tx, null, highitem.stpTx, "sec", "0.0");
                            GetEmiVal(tmp.K?.Value, tmp.K?.Qualification, highitem.stpK, "1/1", "0.00");
                            GetEmiVal(tmp.CO?.Value, tmp.CO?.Qualification, highitem.stpCO, "%", "0.00");
                            GetEmiVal(tmp.CH?.Value, tmp.CH?.Qualification, highitem.stpHC, "ppm");
                            GetEmiVal(tmp.CO2, null, highitem.stpCO2, "%", "0.00");
                            GetEmiVal(tmp.O2, null, highitem.stpO2, "%", "0.00");
                            GetEmiVal(tmp.Lambda?.Value, tmp.Lambda?.Qualification, highitem.stpLambda, "1/1", "0.00");

                            highitem.uctQualification.Text = tmpcim + " minősítés";
                            highitem.uctQualification.Qualification = Worksheet.ParseQualificationToString(xMeres.HighRev.Qualification);
                            
                            tesztVonal.stpContent.Children.Add(highitem);
                        }

                    }
                    
                    page.stpContent.Children.Add(tesztVonal);
                }
                else if (m is ObfcmResult)
                {
                    ObfcmResult xMeres = (ObfcmResult)m;
                    UcObfcmVehicle tesztVonal = new UcObfcmVehicle(xMeres.Successful, xMeres.Dataset, xMeres.VIN, xMeres.KmSum, xMeres.LiterSum, xMeres.KmDischargeEngineOn, xMeres.KmDischargeEngineOff, xMeres.LiterDischarge, xMeres.KmCharge, xMeres.LiterCharge, xMeres.KWhSum, Worksheet.ParseQualificationToString(xMeres.Qualification));
                    page.stpContent.Children.Add(tesztVonal);
                }
            }
            
            // The graph grid is attached only when some branch added a diagram image to it.
            if (content.wrpGraphs.Children.Count > 0)
            {
                page.grdAdditionalContent.Children.Add(content);
            }

            pages.Add(page);

            // Pages are numbered from 1 in list order, and each page also gets the total page
            // count.
            int inc = 1;
            foreach (UcPage p in pages)
            {
                p.PageNum = inc++;
                p.PageSum = pageSum;
            }

            return pages;
        }

        /// <summary>
        /// Writes the pages into an XPS file, one fixed page of 794×1122 units per certificate
        /// page, with a print ticket of the same size. It returns true only when the write
        /// finished. Any exception is logged and yields false, and the file package is closed in
        /// every case.
        /// </summary>
        private bool SaveToXPS(List<UcPage> pages, string fileName)
        {
            bool res = false;
            try
            {

                FixedDocument document = new FixedDocument();

                // The loop takes the pages out of the caller's list, so the list is empty
                // afterwards and cannot be passed in a second time.
                while (pages.Count > 0)
                {
                    PageContent pageContent = new PageContent();
                    FixedPage page = new FixedPage()
                    {
                        Width = 794,
                        Height = 1122,
                    };

                    UcPage p = pages.First();
                    pages.RemoveAt(0);
                    // The page margin is zeroed so the control starts at the fixed page's corner.
                    p.Margin = new Thickness(0);

                    page.Children.Add(p);
                    pageContent.Child = page;

                    document.Pages.Add(pageContent);
                }

                XpsDocument doc = null;
                try
                {
                    // The file is opened for read and write. The selection handler deletes the
                    // previous file first, so each preview is written into a new package.
                    doc = new XpsDocument(fileName, System.IO.FileAccess.ReadWrite);

                    XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);
                    PrintTicket printTicket = new PrintTicket();
                    printTicket.PageMediaSize = new PageMediaSize(794, 1122);
                    writer.Write(document.DocumentPaginator, printTicket);
                    res = true;
                }
                finally
                {
                    if (doc != null) doc.Close();
                }
            }
            catch (Exception Err)
            {
                // A failure is only logged here. A caller that then opens the file for reading
                // gets its own exception if nothing usable was written.
                EldaTo.Log.Log.Add(Err);
            }

            return res;
        }

        /// <summary>
        /// Rebuilds the preview for the newly selected label. The steps are: detach and close the
        /// old document, delete the old file, build and save the new pages, then reopen the file
        /// read-only for the viewer.
        /// </summary>
        private void lbxMeresek_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The viewer is detached before the package is closed, so it no longer shows pages
                // from a closed document.
                dv1.Document = null;
                // The old package must be closed before the file can be deleted. The reference is
                // cleared so the Closed handler does not close it a second time.
                if (previewDoc != null) { previewDoc.Close(); previewDoc = null; }
                // File.Delete does not throw when the file does not exist, so the first selection
                // also passes here.
                System.IO.File.Delete(tempFile);
                SaveToXPS(MakeCertificate(((FrameworkElement)lbxMeresek.SelectedItem).Tag as ExamResult), tempFile);

                // The document is opened read-only and kept open while the viewer shows its
                // FixedDocumentSequence. Any failure in deleting, building, saving or opening lands in the catch
                // below and clears the viewer.
                previewDoc = new XpsDocument(tempFile, System.IO.FileAccess.Read);
                dv1.Document = previewDoc.GetFixedDocumentSequence();
                // A new preview always opens at two pages across, regardless of the zoom chosen
                // earlier with btnView.
                dv1.FitToMaxPagesAcross(2);
            }
            catch
            {
                // Any failure clears the viewer and shows the same message, whatever its cause.
                System.Windows.MessageBox.Show("Nem jeleníthető meg a dokumentum.", "HIBA!");
                dv1.Document = null;
            }
        }

        /// <summary>
        /// Prints the document currently shown in the viewer, so a certificate must already be on
        /// screen. The user can pick a page range in the dialog.
        /// </summary>
        private void CommandBinding_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            PrintDialog dialog = new PrintDialog();
            dialog.UserPageRangeEnabled = true;

            if (dialog.ShowDialog() == true)
            {
                var adoc = ((DocumentPaginator)dv1.Document.DocumentPaginator);


                if (dialog.PageRangeSelection == PageRangeSelection.UserPages)
                { 
                    // When the user chose a page range, the paginator is wrapped in a
                    // PageRangeDocumentPaginator built with that range, and the wrapper is printed
                    // instead.
                    adoc = new PageRangeDocumentPaginator(adoc, dialog.PageRange);
                }

                // Duplex long-edge printing is requested only when more than one page is left to
                // print, so a single page is printed one-sided.
                if (adoc.PageCount > 1) dialog.PrintTicket.Duplexing = System.Printing.Duplexing.TwoSidedLongEdge;
                dialog.PrintDocument(adoc, "Nyomtatás");
            }
        }

        /// <summary>
        /// Each click toggles the zoom between two pages across and fitting the page width.
        /// </summary>
        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            fitToHeight = !fitToHeight;

            if (fitToHeight == true)
            {
                dv1.FitToMaxPagesAcross(2);
            }
            else
            {
                dv1.FitToWidth();
            }
        }

        /// <summary>
        /// Closing runs the Closed handler, which releases the preview package.
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // -============= STATIC =============-

        private static byte[] ControlToBitmap(UIElement ControlToPrint)
        {
            // Renders one page control to PNG bytes. The steps are: wrap the control in a fixed
            // page of its own size, write that page into an in-memory XPS package, read the first
            // page back, draw it at 96 dpi and encode the result as PNG. The control must be a
            // UserControl, because its Width and Height set the page size.
            byte[] resultImage = null;

            //Create a FixedDocument to generate the XpsDocument
            //FixedDocument will hold all your controls
            FixedDocument fixedDoc = new FixedDocument();

            //Create a PageContent for the document and Fixed Page for the PageContent
            PageContent pg = new PageContent();
            // The page takes its size from the control's explicit Width and Height.
            FixedPage page = new FixedPage();

            //Set the fixed page size size
            page.Width = ((UserControl)ControlToPrint).Width;
            page.Height = ((UserControl)ControlToPrint).Height;

            //Add the control to print to the fixed page
            page.Children.Add(ControlToPrint);

            //Add the fixed page cotent to the page
            pg.Child = page;

            //Add the page to the document
            fixedDoc.Pages.Add(pg);

            // The XPS package lives in memory only, so no file is created for the PDF path.
            using (MemoryStream ms = new MemoryStream())
            {
                // Create the memory based package.
                using (Package package = Package.Open(ms, System.IO.FileMode.Create))
                {
                    // Add package to PackageStore.
                    string packageUriText = @"memorystream://myXps" + EldaTo.Toolbox.Util.Rnd.Next(10000000).ToString() + ".xps";
                    // The package is registered in PackageStore under this URI so the XpsDocument
                    // can resolve its parts. A random number is part of the name, and the
                    // registration is removed again after rendering.
                    Uri packageUri = new Uri(packageUriText);

                    // Add Package to PackageStore
                    PackageStore.AddPackage(packageUri, package);

                    // Create document
                    using (XpsDocument gXpsDoc = new XpsDocument(package, CompressionOption.Maximum, packageUriText))
                    {
                        // Write document to XPS document using XpsDocumentWriter
                        XpsDocument.CreateXpsDocumentWriter(gXpsDoc).Write(fixedDoc.DocumentPaginator);

                        // Retrieve Fixed Page using XpsDocument.
                        DocumentPage firstPage = gXpsDoc.GetFixedDocumentSequence().DocumentPaginator.GetPage(0);
                        // The bitmap's pixel size is the page size in device-independent units at
                        // 96 dpi, so one unit becomes one pixel.
                        RenderTargetBitmap bitMapRender = new RenderTargetBitmap((int)firstPage.Size.Width, (int)firstPage.Size.Height, 96d, 96d, PixelFormats.Default);
                        bitMapRender.Render(firstPage.Visual);

                        // The image is encoded as PNG in memory. The resulting bytes are what
                        // AddBitmapPage later loads into the PDF.
                        BitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitMapRender));

                        // Save as PNG image (PDFsharp takes no GIF)
                        using (MemoryStream jpgStream = new MemoryStream())
                        {
                            encoder.Save(jpgStream);
                            resultImage = jpgStream.ToArray();
                        }

                        // The package is removed from PackageStore before the document closes, so
                        // its URI does not stay registered after this call.
                        PackageStore.RemovePackage(packageUri);
                        gXpsDoc.Close();
                    }
                }
            }

            return resultImage;
        }

        /// <summary>
        /// Turns each PNG byte array into one PDF page, in list order, and returns the saved PDF
        /// bytes. An empty list returns null instead of an empty PDF.
        /// </summary>
        private static byte[] BitmapsToPdf(List<byte[]> pageBitmaps)
        {
            if (pageBitmaps.Count == 0) return null;
            using (PdfDocument pdfdoc = new PdfDocument())
            {
                foreach (byte[] pageBuffer in pageBitmaps)
                {
                    AddBitmapPage(pdfdoc, pageBuffer);
                }

                using (var ms = new System.IO.MemoryStream())
                {
                    pdfdoc.Save(ms);
                    return ms.ToArray();
                }

            }
        }

        /// <summary>
        /// Adds a new page to the PDF and draws the image on it, using millimetres as the drawing
        /// unit.
        /// </summary>
        private static void AddBitmapPage(PdfDocument doc, byte[] pageBuffer)
        {
            PdfPage page = doc.AddPage();
            PdfSharp.Drawing.XGraphics graph = PdfSharp.Drawing.XGraphics.FromPdfPage(page, PdfSharp.Drawing.XGraphicsUnit.Millimeter);
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(pageBuffer))
            {
                XImage image = XImage.FromStream(memoryStream);
                // The image is stretched to 209×296 mm from the top-left corner, whatever its own
                // pixel size.
                graph.DrawImage(image, 0, 0, 209, 296);
            }
        }

        /// <summary>
        /// Adds one visual-inspection check to the wrap panel. A null value or name adds nothing.
        /// </summary>
        private static void GetInspection(WrapPanel wp, string inspValue, string inspName)
        {
            if (inspName == null || inspValue == null) return;
            UcTextAndQualification tmp = new UcTextAndQualification();
            tmp.Text = inspName;
            // "0" maps to "Alkalmatlan" and "1" to "Alkalmas". Any other string gives "Nem
            // vizsgálh.".
            tmp.Qualification = (inspValue == "0" ? "Alkalmatlan" : (inspValue == "1" ? "Alkalmas" : "Nem vizsgálh."));
            tmp.Margin = new Thickness(0, 5, 0, 0);
            tmp.tblInspc.Width = 205;
            // A spacer of width 10 is added before every second check. In C#, (0 − 1) % 3 is −1,
            // so an empty panel gets no spacer. After that, counts 1, 4, 7 and so on qualify. The
            // children run check, spacer, check, check, spacer, check, so each pair of checks is
            // split by a gap.
            if ((wp.Children.Count - 1) % 3 == 0)
                wp.Children.Add(new Grid() { Width = 10 });

            wp.Children.Add(tmp);
        }

        /// <summary>
        /// A call with four arguments binds to this overload rather than the one with a default
        /// format, and it passes "0", so the value is printed with no decimals.
        /// </summary>
        private static void GetEmiVal(double? value, Qualification? qualification, StackPanel sp, string unit)
        {
            GetEmiVal(value, qualification, sp, unit, "0");
        }

        /// <summary>
        /// Fills one row of emission readings. A null value collapses the row. Otherwise the row is
        /// made visible and the value is formatted with its unit into the row's second child when
        /// that child is a TextBlock. For example, 0.4567 with format "0.00" and unit "%" prints
        /// "0.46 %".
        /// </summary>
        private static void GetEmiVal(double? value, Qualification? qualification, StackPanel sp, string unit, string format = "0")
        {
            if (value == null)
            {
                sp.Visibility = Visibility.Collapsed;
            }
            else
            {
                sp.Visibility = Visibility.Visible;
                string val = value.Value.ToString(format) + " " + unit;
                // Only an explicit Failed qualification makes the value bold. A null qualification
                // counts as not failed.
                bool correct = qualification != Qualification.Failed;

                // The row must hold at least two children, with the value text in the second one.
                // Otherwise only the visibility is changed.
                if (sp.Children.Count > 1 && sp.Children[1] is TextBlock src)
                {
                    src.FontWeight = correct ? FontWeights.Normal : FontWeights.Bold;
                    src.Text = val;
                }
            }
        }

        /// <summary>
        /// Upper-cases the plate and removes every character that is not an A–Z letter or a 0–9
        /// digit. For example, "ab-12 3" becomes "AB123". An input with none of these characters
        /// gives an empty string.
        /// </summary>
        private static string normalizeLicenseNumber(string license)
        {
            string result = license.ToUpper();
            // The index advances only when a character is kept. After a removal, the next
            // character slides into the same position and is tested there.
            for (int c = 0; c < result.Length;)
            {
                if (validLicensePlateLetters.Contains(result[c].ToString()) || validLicensePlateDigits.Contains(result[c].ToString()))
                {
                    c++;
                }
                else
                {
                    result = result.Remove(c, 1);
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces every digit with the blind character, so "CK1234" becomes "CK9999". That form
        /// can then be compared with the normalized patterns.
        /// </summary>
        private static string blindLicenseDigits(string license, char blindChar = '9')
        {
            string result = license;
            for (int c = 0; c < result.Length; c++)
            {
                if (validLicensePlateDigits.Contains(result[c].ToString()))
                {
                    // The replacement keeps the string length, so the loop index still lines up
                    // with the original characters.
                    result = result.Remove(c, 1).Insert(c, blindChar.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces every A–Z letter with the blind character, keeping the length and leaving
        /// digits in place.
        /// </summary>
        private static string blindLicenseLetters(string license, char blindChar = 'A')
        {
            string result = license;
            for (int c = 0; c < result.Length; c++)
            {
                if (validLicensePlateLetters.Contains(result[c].ToString()))
                {
                    result = result.Remove(c, 1).Insert(c, blindChar.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Formats a plate number for the certificate. It normalizes the plate, looks for a pattern
        /// with the same letters and the same digit positions, and fills that pattern's digit slots
        /// in order. If no pattern matches, a hyphen is inserted before the first digit. A null or
        /// empty plate returns "".
        /// </summary>
        private static string partializeLicenseNumber(string licNo)
        {
            if (String.IsNullOrEmpty(licNo)) { return ""; }

            string baseLicNo = normalizeLicenseNumber(licNo);

            // A plate that normalizes to "" is returned as that empty string.
            if (baseLicNo != "")
            {
                string pattern = "";
                string blindedLicNo = blindLicenseDigits(baseLicNo, '9');

                // Patterns are tried in list order, and the first whose normalized form equals the
                // blinded plate wins. For example, "ck1234" blinds to "CK9999" and matches "CK
                // 99-99".
                foreach (string p in licensePlatePatterns)
                {
                    string p2 = normalizeLicenseNumber(p);
                    if (blindedLicNo == p2)
                    {
                        pattern = p;
                        break;
                    }
                }

                if (pattern != "")
                {
                    // Blinding every letter to 'A' and then removing all 'A's leaves only the
                    // digits in order, so "CK1234" yields "1234".
                    string letters = (blindLicenseLetters(baseLicNo, 'A')).Replace("A", "");
                    string res = "";

                    // A match means the pattern holds exactly as many '9' slots as the plate has
                    // digits, so a digit is available for every slot. For example, "CK 99-99" with
                    // the digits "1234" builds "CK 12-34".
                    foreach (char c in pattern)
                    {
                        if (c == '9')
                        {
                            res += letters[0];
                            letters = letters.Remove(0, 1);
                        }
                        else
                        {
                            res += c;
                        }
                    }
                    baseLicNo = res;
                }
                else
                {
                    // If no pattern matched, the position of the first digit is searched in the
                    // blinded plate. "ABC123" gives position 3 and becomes "ABC-123". A plate with
                    // no digits is returned unchanged.
                    int i;
                    for (i = 0; i < blindedLicNo.Length; i++)
                    {
                        if (blindedLicNo[i] == '9')
                        {
                            break;
                        }
                    }

                    if (i != blindedLicNo.Length)
                    {
                        baseLicNo = baseLicNo.Insert(i, "-");
                    }
                }
            }

            return baseLicNo;
        }

        /// <summary>
        /// Sends the viewer's current document to the viewer's own print path, so no page range or
        /// duplex setting is applied.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            dv1.Print();
        }

        // -============= PRIVÁT FÜGGVÉNYEK =============-

        private void ShowThrobber()
        {
            grdThrobber.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hidden rather than collapsed, so the throbber's space in the layout is kept.
        /// </summary>
        private void HideThrobber()
        {
            grdThrobber.Visibility = Visibility.Hidden;
        }
    }
}
