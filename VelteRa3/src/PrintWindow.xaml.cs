/*
 * Builds printable certificate pages and photo pages from a vehicle inspection worksheet in XML,
 * then previews, prints or converts them. The constructor copies the worksheet. On load,
 * dictionary codes are replaced by names and a list of MERES and FOTO entries is filled, each item
 * keeping its node in Tag. Selecting an item runs MakeCertificate, which fills UcPage frames made
 * by MakePageFrame with controls for that measurement. SaveToXPS then writes the pages to a temp
 * file that the DocumentViewer opens. CertificateToPdf uses a zero-size instance of the same
 * window to render the pages to PNG and wrap them in a PDF.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Instrumentation;
using System.Printing;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Xml;
using EldaTo.Toolbox;
using VelteRa3.Config;
using EldaTo.Log;
using System.IO.Packaging;
using System.IO;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Media;
using Ionic.Zip;
using VelteRa.Common;
using PdfSharp.Pdf;
using PdfSharp.Drawing;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for PrintWindow.xaml
    /// </summary>
    public partial class PrintWindow : Window
    {
        /// <summary>
        /// Uppercase letters that count as valid plate characters. normalizeLicenseNumber drops any
        /// character that is in neither this list nor the digit list, and blindLicenseLetters
        /// replaces the members of this list.
        /// </summary>
        private static List<string> validLicensePlateLetters = new List<string>
        {
            "A",
            "B",
            "C",
            "D",
            "E",
            "F",
            "G",
            "H",
            "I",
            "J",
            "K",
            "L",
            "M",
            "N",
            "O",
            "P",
            "Q",
            "R",
            "S",
            "T",
            "U",
            "V",
            "W",
            "X",
            "Y",
            "Z"
        };
        /// <summary>
        /// Digits that count as valid plate characters. blindLicenseDigits turns each of them into
        /// the blind character, which is how a plate is compared with licensePlatePatterns.
        /// </summary>
        private static List<string> validLicensePlateDigits = new List<string>
        {
            "0",
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9"
        };

        /// <summary>
        /// Display patterns for plates. Each '9' is a digit slot, filled from the plate in order;
        /// every other character is copied into the output as written. Matching compares the
        /// pattern after normalizeLicenseNumber (spaces and hyphens removed) with the plate after
        /// its digits have all become '9'. So "CK 99-99" matches the normalized plate "CK1234". The
        /// first match in list order wins.
        /// </summary>
        private static List<string> licensePlatePatterns = new List<string>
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
        /// Maps fuel codes to display names in MakePageFrame; a value that is not a key is printed
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> fuels = new Dictionary<string, string>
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
            {"04412", "Hybrid elektromos/benzin"},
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
            {"04402", "Ólommentes benzin"},
        };

        /// <summary>
        /// When true, Window_Loaded only runs the dictionary substitution and skips building the
        /// list and showing the empty-list message.
        /// </summary>
        private bool hidden = false;
        /// <summary>
        /// Tracks which zoom btnView_Click applies next. It starts true to match the
        /// two-pages-across fit that is set after each selection.
        /// </summary>
        private bool fitToHeight = true;
        /// <summary>
        /// Private copy of the worksheet. It is edited in place (dictionary names, empty CIM
        /// attributes), so the caller's document is not changed.
        /// </summary>
        private readonly XmlDocument ws = new XmlDocument();
        /// <summary>
        /// A single temp file is reused for every preview; it is deleted and rewritten on each
        /// selection.
        /// </summary>
        readonly string tempFile = App.TmpDir + @"\examCertificate.xps";
        /// <summary>
        /// The package currently shown in the viewer. It stays open while displayed and is closed
        /// before the temp file is deleted and when the window closes.
        /// </summary>
        private XpsDocument previewDoc;

        public PrintWindow(XmlDocument worksheet, bool hidden = false)
        {
            // A null worksheet is rejected before any control is created.
            if (worksheet == null)
            {
                throw new ArgumentNullException(nameof(worksheet));
            }

            InitializeComponent();
            // Copies only the root element through its outer XML, so later edits affect ws alone;
            // anything outside the root is not carried over. Element order is kept, so "//MERES"
            // positions match those in the source document.
            ws.LoadXml(worksheet.DocumentElement.OuterXml);
            this.hidden = hidden;
            // Releases the preview package's hold on the temp file when the window closes.
            Closed += (sender, args) => { if (previewDoc != null) previewDoc.Close(); };
        }

        /// <summary>
        /// Picks a measurement's title from the names of its parent (..) and grandparent (../..)
        /// elements and from its MERES_TIPUS. The checks run one after another, and a later match
        /// overwrites an earlier one; if none applies, the default title is returned. A MERES_TIPUS
        /// of "Hatósági" always selects the variant that starts with "Hatósági".
        /// </summary>
        public static string GetCim(XmlNode m)
        {
            string cim = "Vizsgállattípus";

            if (m.GetName("..") == "FEK")
            {
                // Diagnostic brake measurements get a fixed title whatever their mode.
                if (m.GetName("../..") == "DIAGNOSZTIKA")
                {
                    cim = "Diagnosztikai fékmérés";
                }
                else
                {
                    // For a car, the multi-stage flag under the inspection's ADATOK overrides the
                    // mode-based title. A MERESI_MOD not listed below leaves the default title.
                    if (m.Exists("GEPKOCSI"))
                    {
                        if (m.GetValue("../../../../ADATOK/MUSZAKI_VIZSGA/FEK/@TOBBLEPCSOS") == "true")
                        {
                            cim = "Többlépcsős fékmérés";
                        }
                        else
                        {
                            switch (m.GetValue("GEPKOCSI/@MERESI_MOD"))
                            {
                                case "FT":
                                    cim = m.GetValue("@MERES_TIPUS") == "Hatósági" ? "Hatósági FT fékmérés" : "FT fékmérés";
                                    break;
                                case "EFT":
                                    cim = m.GetValue("@MERES_TIPUS") == "Hatósági" ? "Hatósági EFT fékmérés" : "EFT fékmérés";
                                    break;
                                case "Munkapont":
                                    cim = m.GetValue("@MERES_TIPUS") == "Hatósági" ? "Hatósági munkapontos fékmérés" : "Munkapontos fékmérés";
                                    break;
                                case "Lassulás":
                                    cim = m.GetValue("@MERES_TIPUS") == "Hatósági" ? "Hatósági fékmérés lassulásmérővel" : "Fékmérés lassulásmérővel";
                                    break;
                                case "Egyéb":
                                    cim = m.GetValue("@MERES_TIPUS") == "Hatósági" ? "Hatósági egyéb fékmérés" : "Egyéb fékmérés";
                                    break;
                                case "Egyéb (állógörgős)":
                                    cim = m.GetValue("@MERES_TIPUS") == "Hatósági" ? "Hatósági egyéb fékmérés (állógörgős)" : "Egyéb fékmérés (állógörgős)";
                                    break;
                            }
                        }
                    }
                    // Checked after the car branch, so when both GEPKOCSI and MOTORKEREKPAR exist
                    // the motorcycle title wins. Deceleration mode appends a suffix: a
                    // non-official measurement becomes "Motorkerékpár fékmérés lassulásmérővel".
                    if (m.Exists("MOTORKEREKPAR"))
                    {
                        if (m.GetValue("@MERES_TIPUS") == "Hatósági")
                        {
                            cim = "Hatósági motorkerékpár fékmérés";
                        }
                        else
                        {
                            cim = "Motorkerékpár fékmérés";
                        }
                        if (m.GetValue("MOTORKEREKPAR/@MERESI_MOD") == "Lassulás")
                        {
                            cim += " lassulásmérővel";
                        }
                    }
                }
            }
            if (m.GetName("..") == "LENGESCSILLAPITO")
            {
                if (m.GetName("../..") == "DIAGNOSZTIKA")
                {
                    cim = "Diagnosztikai lengéscsillapítottság-mérés";
                }
                else
                {
                    cim = m.GetValue("@MERES_TIPUS") == "Hatósági" ? "Hatósági lengéscsillapítottság-mérés" : "Lengéscsillapítottság-mérés";
                }
            }
            if (m.GetName("..") == "TENGELYTERHELES")
            {
                cim = m.GetValue("@MERES_TIPUS") == "Hatósági" ? "Hatósági tengelyterhelés mérés" : "Tengelyterhelés mérés";
            }
            if (m.GetName("..") == "ZOLDKARTYA")
            {
                // The emission title carries the program code in parentheses, e.g. "Emissziómérés
                // (B4)". MakePageFrame later expands these codes, and the LESZABALYOZAS block of
                // MakeCertificate tests for "(B".
                cim = m.GetValue("@MERES_TIPUS") == "Hatósági" ? "Hatósági emissziómérés (" + m.GetValue("@MERESI_PROGRAM") + ")" : "Emissziómérés (" + m.GetValue("@MERESI_PROGRAM") + ")";
            }
            if (m.GetName("..") == "OBFCM")
            {
                cim = m.GetValue("@MERES_TIPUS") == "Hatósági" ? "Hatósági OBFCM adatok" : "OBFCM adatok";
            }

            return cim;
        }

        /// <summary>
        /// Formats the KELT attribute for display. Every "Z" is removed before parsing, so the
        /// value is taken as written rather than converted from UTC. A value containing "T" carries
        /// a time and is shown with hours and minutes; otherwise only the date is shown. Month
        /// names follow the current culture.
        /// </summary>
        public static string GetDatum(XmlNode m)
        {
            string kelt = m.Attributes["KELT"].Value;
            DateTime ido = DateTime.Parse(kelt.Replace("Z", ""));
            if (kelt.Contains("T"))
            {
                return ido.ToString("yyyy. MMMM d. HH:mm");
            }
            return ido.ToString("yyyy. MMMM d.");
        }

        /// <summary>
        /// Renders the certificate of one MERES node into a PDF and returns its bytes, or logs any
        /// exception and returns null. The window works on its own copy of the document, so the
        /// node is located by its position among all "//MERES" nodes, and MakeCertificate(int)
        /// looks up the same position in the copy.
        /// </summary>
        public static byte[] CertificateToPdf(XmlNode meres)
        {
            try
            {
                // Stays int.MinValue if the node is not found. The lookup in the copy then gives
                // no node, MakeCertificate fails on it, and the catch returns null.
                int nodeIndex = int.MinValue;
                XmlNodeList nodeList = meres.OwnerDocument.SelectNodes("//MERES");
                for (int i = 0; i < nodeList.Count; i++)
                {
                    // Reference comparison: the node must be the very instance from its owner
                    // document, not an equal copy.
                    if (ReferenceEquals(nodeList.Item(i), meres))
                    {
                        nodeIndex = i;
                        break;
                    }
                }

                // Zero size, no border and no taskbar entry: the window is used for its controls,
                // such as grdTest for layout measurement, not for display.
                var printWindow = new PrintWindow(meres.OwnerDocument)
                {
                    Width = 0,
                    Height = 0,
                    WindowStyle = WindowStyle.None,
                    ShowInTaskbar = false,
                };
                printWindow.Show();

                List<UcPage> pages = printWindow.MakeCertificate(nodeIndex);
                var pictures = new List<byte[]>();
                // Each page becomes one PNG. ControlToBitmap moves the page into a FixedPage.
                foreach (UcPage page in pages)
                {
                    pictures.Add(ControlToBitmap(page));
                }

                // The window is closed before conversion; the PNG byte arrays no longer depend on
                // it.
                printWindow.Close();
                printWindow = null;

                return BitmapsToPdf(pictures);
            }
            catch (Exception ex)
            {
                Log.Add(ex);
                return null;
            }
        }

        /// <summary>
        /// Applies the viewer template, replaces dictionary codes in ws and, for a visible window,
        /// fills the list. An empty list shows an error and closes the window. Any exception is
        /// logged and also closes the window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dv1.ApplyTemplate();
            try
            {
                // Runs before any page is built, so the page headers show names instead of codes
                // for the four dictionary-backed attributes.
                ChangeKokirDictionaryField(ws.DocumentElement);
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
            catch (Exception ex)
            {
                Log.Add(ex);
                Close();
            }
        }

        /// <summary>
        /// Draws a DIAGRAM node as a 700×400 chart image. The title and axis names come from CIM,
        /// X_TENGELY and Y_TENGELY. Each child element is one series, whose points come from
        /// PONTOK.
        /// </summary>
        private BitmapImage DiagramNodeToBitmap(XmlNode node)
        {
            var chart = new Chart()
            {
                Size = new System.Drawing.Size(700, 400),
                HorizontalAxis =
                {
                    Grid = new System.Drawing.Pen(System.Drawing.Color.LightGray),
                    Name = { Margin = 5 },
                    Pen = { Width = 2 },
                },
                VerticalAxis =
                {
                    Name = { Margin = 5 },
                    Grid = new System.Drawing.Pen(System.Drawing.Color.LightGray),
                    Pen = { Width = 2 }
                },
                Legend =
                {
                    BackColor = new System.Drawing.SolidBrush(System.Drawing.Color.White),
                    Border = new System.Drawing.Pen(System.Drawing.Color.Black),
                    HorizontalAlign = HorizontalAlign.Center,
                    VerticalAlign = VerticalAlign.Bottom
                },
            };

            chart.Title.Font = new System.Drawing.Font("Times New Roman", 14, System.Drawing.FontStyle.Bold);

            // Adds an empty CIM attribute to the node in ws when it is missing. The title lookup
            // then always finds the attribute, and the title is empty.
            if (node.Attributes["CIM"] == null)
            {
                XmlAttribute cimAttrib = node.OwnerDocument.CreateAttribute("CIM");
                node.Attributes.Append(cimAttrib);
            }
            chart.Title.Text = HttpUtility.HtmlDecode(node.Attributes["CIM"].Value);

            if (node.Attributes["X_TENGELY"] != null)
            {
                chart.HorizontalAxis.Name.Text = node.Attributes["X_TENGELY"].Value;
            }
            if (node.Attributes["Y_TENGELY"] != null)
            {
                chart.VerticalAxis.Name.Text = node.Attributes["Y_TENGELY"].Value;
            }

            foreach (XmlNode grafikon in node.ChildNodes)
            {
                // Every child is a line series unless TIPUS is "Háromszögek", which gives a point
                // series. Line style and width apply to line series only.
                ChartSeriesBase series = new ChartLineSeries();

                if (grafikon.Attributes["TIPUS"] != null)
                {
                    switch (grafikon.Attributes["TIPUS"].Value)
                    {
                        case "Háromszögek":
                            series = new ChartPointSeries();
                            break;
                    }
                }

                if (series is ChartLineSeries lineSeries)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    if (grafikon.Attributes["VONALSTILUS"] != null)
                    {
                        // Any other VONALSTILUS value keeps the pen's default dash style.
                        switch (grafikon.Attributes["VONALSTILUS"].Value)
                        {
                            case "Folytonos":
                                lineSeries.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                                break;

                            case "Szaggatott":
                                lineSeries.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                                break;
                        }
                    }
                    if (grafikon.Attributes["VASTAGSAG"] != null)
                    {
                        // Parsed outside the per-series try, so a non-integer width throws out of
                        // this method.
                        lineSeries.Pen.Width = int.Parse(grafikon.Attributes["VASTAGSAG"].Value);
                    }
                }

                // ReSharper disable once PossibleNullReferenceException
                if (grafikon.Attributes["NEV"] != null)
                {
                    series.Name = grafikon.Attributes["NEV"].Value;
                }

                try
                {
                    // PONTOK holds "x,y" pairs separated by ';', with '.' as the decimal separator
                    // whatever the culture. "0,1.5;2,3.25" gives (0, 1.5) and (2, 3.25). A missing
                    // attribute, a trailing ';' (an empty pair) or any unparsable number drops the
                    // whole series, because the catch covers both the parsing and the add.
                    string[] pointStrings = grafikon.Attributes["PONTOK"].Value.Split(new[] { ';' });
                    foreach (string p in pointStrings)
                    {
                        System.Drawing.PointF point = new System.Drawing.PointF();
                        // Cloning keeps the rest of the current culture's number format while
                        // forcing '.' as the decimal separator, which leaves ',' free to separate
                        // the coordinates.
                        NumberFormatInfo format = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
                        format.NumberDecimalSeparator = ".";
                        point.X = float.Parse(p.Split(new[] { ',' })[0], format);
                        point.Y = float.Parse(p.Split(new[] { ',' })[1], format);
                        series.Points.Add(point);
                    }

                    // Reached only when every point has parsed.
                    chart.SeriesList.Add(series);
                }
                catch
                {
                    // ignored
                }
            }

            chart.BackGround = new System.Drawing.SolidBrush(System.Drawing.Color.White);

            // The background is set last, then the chart is rendered to a bitmap and converted for
            // WPF.
            return chart.GetBitmap().ToBitmapImage();
        }

        private void ChangeKokirDictionaryField(XmlNode n)
        {
            XmlNode vgn = n;

            // Column 0 is the XPath of the attributes to rewrite; column 1 is the dictionary
            // section that holds their names.
            string[,] szotarFields =
            {
                { "//@GYARTMANY_KOD", "GYARTMANY" },
                { "//@KORNYEZETVEDELMI_OSZTALY_KOD", "KORNYEZETVEDELMI_OSZTALY" },
                { "//@UZEMANYAG_KOD", "UZEMANYAG" },
                { "//@JARMUKATEGORIA_KOD", "JARMUKATEGORIA" },
            };

            for (int i = 0; i < szotarFields.GetLength(0); i++)
            {
                try
                {
                    XmlNodeList nl = vgn.SelectNodes(szotarFields[i, 0]);

                    foreach (XmlNode n1 in nl)
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        if (n1.Value != "")
                        {
                            n1.Value = ConfigProvider.Instance.Szotar
                                .SelectSingleNode("SZOTAR/" + szotarFields[i, 1] + "/ELEM[@ID='" + n1.Value + "']/@MEGNEVEZES")
                                .Value;
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Lists certificates first, in document order, then every FOTO anywhere in the document.
        /// Only MERES elements at exactly this depth are listed.
        /// </summary>
        private void MakeLabelList()
        {
            foreach (XmlNode m in ws.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/*/*/MERES"))
            {
                lbxMeresek.Items.Add(MakeLabelForCertificate(m));
            }

            foreach (XmlNode f in ws.SelectNodes("//FOTO"))
            {
                lbxMeresek.Items.Add(MakeLabelForPhoto(f));
            }
        }

        /// <summary>
        /// Builds a list entry with title and date. Tag keeps the MERES node so
        /// lbxMeresek_SelectionChanged can build its pages.
        /// </summary>
        private TextBlock MakeLabelForCertificate(XmlNode m)
        {
            var tb = new TextBlock();
            string cim = GetCim(m);
            string datum = GetDatum(m);

            tb.Inlines.Add(new LineBreak());
            tb.Inlines.Add(new Run(cim) { FontSize = 24, FontWeight = FontWeights.Bold });
            tb.Inlines.Add(new LineBreak());
            tb.Inlines.Add(new Run(datum) { FontSize = 16 });
            tb.Inlines.Add(new LineBreak());

            tb.Tag = m;

            return tb;
        }

        /// <summary>
        /// Makes an item for the printable item list.
        /// </summary>
        /// <param name="m"><c>&lt;FOTO&gt;</c> node.</param>
        private UcPicture MakeLabelForPhoto(XmlNode m)
        {
            var ucp = new UcPicture();

            if (m.Name != "FOTO")
            {
                throw new Exception(@"Parameter must be a photo element with name ""FOTO"".");
            }

            // Same date formatting as GetDatum.
            string kelt = m.Attributes["KELT"].Value;
            string datum;
            DateTime ido = DateTime.Parse(kelt.Replace("Z", ""));

            if (kelt.Contains("T"))
            {
                datum = ido.ToString("yyyy. MMMM d. HH:mm");
            }
            else
            {
                datum = ido.ToString("yyyy. MMMM d.");
            }

            string title = m.GetValue("@SZOVEG");
            var bitmap = new BitmapImage();

            // KEP holds the image as Base64. OnLoad makes the bitmap read all the data during
            // EndInit, so the stream can be disposed when the using block ends.
            using (var output = new MemoryStream(Convert.FromBase64String(m.GetValue("@KEP"))))
            {
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = output;
                bitmap.EndInit();
            }

            ucp.imgPicture.Source = bitmap;

            ucp.tblTitle.Inlines.Add(new LineBreak());
            ucp.tblTitle.Inlines.Add(new Run(title) { FontSize = 24, FontWeight = FontWeights.Bold });
            ucp.tblTitle.Inlines.Add(new LineBreak());
            ucp.tblTitle.Inlines.Add(new Run(datum) { FontSize = 14 });
            ucp.tblTitle.Inlines.Add(new LineBreak());

            // The FOTO node in Tag makes MakeCertificate take its photo branch.
            ucp.Tag = m;

            return ucp;
        }

        /// <summary>
        /// Fills the header shared by every page: site data, vehicle data, worksheet identifier and
        /// issue date. Below that it adds either the photo captions or the measurement title,
        /// qualification, examiner and comment. The diagnostic brake layout calls it again for each
        /// overflow page, so every page repeats the full header.
        /// </summary>
        private UcPage MakePageFrame(XmlNode m)
        {
            var f = new UcPage();

            // True when the grandparent is DIAGNOSZTIKA; the qualification sentence is then
            // hidden.
            bool diagBrake = m.GetName("../..") == "DIAGNOSZTIKA";
            string datum, kelt = m.Attributes["KELT"].Value;
            DateTime ido = DateTime.Parse(kelt.Replace("Z", ""));
            if (kelt.Contains("T"))
            {
                datum = ido.ToString("yyyy. MMMM d. HH:mm");
            }
            else
            {
                datum = ido.ToString("yyyy. MMMM d.");
            }

            var MUSZAKI_VIZSGA = m.SelectSingleNode("../../../../../../FELULVIZSGALO_HELY") as XmlElement;
            f.tbCompanyName.Text = MUSZAKI_VIZSGA.GetValue("@MEGNEVEZES");
            f.tbCompanyAddress.Text = $"{MUSZAKI_VIZSGA.GetValue("@IRANYITOSZAM")} {MUSZAKI_VIZSGA.GetValue("@TELEPULES")}, {MUSZAKI_VIZSGA.GetValue("@CIM")}";

            // Four steps up is the VIZSGALAT element, whose JARMU child holds the vehicle data.
            var JARMU = m.SelectSingleNode("../../../../JARMU") as XmlElement;
            // partializeLicenseNumber reformats the plate against the known patterns.
            f.tbVehicleLicenseNumber.Text = $"Rendszám: {partializeLicenseNumber(JARMU.GetValue("@RENDSZAM"))}";
            // After ChangeKokirDictionaryField, the code attributes read here may already hold
            // names rather than codes.
            f.tbVehicleType.Text = $"Tipus: " +
                $"{JARMU.GetValue("@GYARTMANY_KOD")} " +
                $"{JARMU.GetValue("@KERESKEDELMI_MEGNEVEZES")} " +
                $"({JARMU.GetValue("@TIPUS")})";
            f.tbVehicleYear.Text = $"Évjárat: {JARMU.GetValue("@EVJARAT")}";
            f.tbVehicleKm.Text = $"Futott: {JARMU.GetValue("@FUTOTT_KM")} km";
            f.tbVehicleIdNumber.Text = $"Alvázszám: {JARMU.GetValue("@ALVAZSZAM")}";
            f.tbVehicleEngineID.Text = $"Motorszám: {JARMU.GetValue("MOTOR/@MOTORSZAM")}";
            f.tbVehicleMassWeight.Text = $"Össztömeg: {JARMU.GetValue("@OSSZTOMEG")}";
            string vehicleClass = $"{JARMU.GetValue("@JARMUKATEGORIA_KOD")}";
            f.tbVehicleCategory.Text = $"Kategória: {vehicleClass}";
            // After dictionary substitution this value may already be a name. fuels only maps
            // values that are still one of its codes; any other value is printed unchanged.
            string fuelCode = JARMU.GetValue("MOTOR/@UZEMANYAG_KOD");
            if (fuelCode != null && fuels.ContainsKey(fuelCode))
            {
                fuelCode = fuels[fuelCode];
            }
            f.tbVehicleFuel.Text = $"Üzemanyag: {fuelCode}";
            f.tbVehicleEmissionClass.Text = $"Környezetvédelmi osztály: {JARMU.GetValue("MOTOR/@KORNYEZETVEDELMI_OSZTALY_KOD")}";

            // A non-empty KULSO_AZONOSITO on MUNKALAP is shown as the worksheet number, with the
            // internal AZONOSITO in parentheses; otherwise only AZONOSITO is shown.
            var wsAzonosito = $"{m.GetValueAsString("../../../../../../@KULSO_AZONOSITO")}";
            if (string.IsNullOrEmpty(wsAzonosito))
            {
                f.tbWsNo.Text = $"Munkalap azonosító: {m.GetValue("../../../../../../@AZONOSITO")}\r\nKiállító szoftver: VelteRa 3";
            }
            else
            {
                f.tbWsNo.Text = $"Munkalap szám: {wsAzonosito} (id: {m.GetValue("../../../../../../@AZONOSITO")})\r\nKiállító szoftver: VelteRa 3";
            }
            
            f.tbDate.Text = $"Kelt: {MUSZAKI_VIZSGA.GetValue("@TELEPULES")}, {datum}";

            // Photo pages hide the qualification, comment, examiner and signatures, and use SZOVEG
            // in the subtitle.
            if (m.Name.Equals("FOTO"))
            {
                f.tbQualification.Visibility = Visibility.Collapsed;
                f.tbComment.Visibility = Visibility.Collapsed;
                f.tbTitle.Text = "Mérési fénykép";
                f.tbSubTitle.Text = $"{m.GetValue("@SZOVEG")} közben készült fénykép a járműről.";
                f.tblValuesCaption.Text = "Fénykép";
                f.tbAuthor.Visibility = Visibility.Collapsed;
                f.gSignatures.Visibility = Visibility.Collapsed;
            }
            else
            {
                // No pass/fail sentence for diagnostic or OBFCM measurements. Otherwise MINOSITES
                // is upper-cased at the end of the sentence.
                if (diagBrake || m.GetName("..") == "OBFCM")
                {
                    f.tbQualification.Visibility = Visibility.Collapsed;
                }
                else
                {
                    f.tbQualification.Text = $"A jármű a vizsgált jellemzők szempontjából a közúti közlekedésben való részvételre {m.GetValue("@MINOSITES").ToUpper()}";
                }
                // Expands the emission program code inside the title: "Emissziómérés (D2)" becomes
                // "Emissziómérés (Dízelmotoros, OBD-vel szerelt jármű vizsgálata)". Each Replace
                // works on the whole title, so these two-character codes are expanded wherever
                // they occur in it.
                f.tbSubTitle.Text = GetCim(m).Replace("B1", "Hagyományos, benzinmotoros jármű vizsgálata")
                                             .Replace("B2", "Szabályozatlan katalizátoros, benzinmotoros jármű vizsgálata")
                                             .Replace("B3", "Szabályozott katalizátoros, benzinmotoros jármű vizsgálata")
                                             .Replace("B4", "Szabályozott katalizátoros, benzinmotoros, OBD-vel szerelt jármű vizsgálata")
                                             .Replace("B5", "Benzinmotoros, OBD-vel szerelt jármű vizsgálata csak OBD kiolvasással")
                                             .Replace("D1", "Dízelmotoros jármű vizsgálata")
                                             .Replace("D2", "Dízelmotoros, OBD-vel szerelt jármű vizsgálata")
                                             .Replace("D3", "Dízelmotoros, OBD-vel szerelt jármű vizsgálata csak OBD kiolvasással")
                                             .Replace("E1", "Elektromos hajtású jármű vizsgálata csak OBD kiolvasással");

                // The code suffix appears only for a non-empty TANUSITVANYADO_KOD. Likewise, the
                // comment's label prefix appears only for a non-empty MEGJEGYZES.
                var kod = m.GetValue("@TANUSITVANYADO_KOD");
                f.tbAuthor.Text = $"Vizsgabiztos: {m.GetValue("@TANUSITVANYADO_NEV")}"
                                    + (string.IsNullOrEmpty(kod) ? "" : $" (kód: {kod})");
                f.tbSign.Text = $"{m.GetValue("@TANUSITVANYADO_NEV")} sk.";
                var comment = m.GetValue("@MEGJEGYZES");
                f.tbComment.Text = (string.IsNullOrEmpty(comment) ? "" : "Megjegyzés: ") + comment;
            }

            return f;
        }

        /// <summary>
        /// Looks up the node by position among all MERES elements of ws. CertificateToPdf computed
        /// the position on the source document with the same XPath.
        /// </summary>
        private List<UcPage> MakeCertificate(int meresNodeIndex)
        {
            return MakeCertificate(ws.SelectNodes("//MERES").Item(meresNodeIndex));
        }

        /// <summary>
        /// Builds the pages for one list entry. A FOTO node gives a photo page; any other node
        /// gives a page whose content depends on the parent element name (FEK, LENGESCSILLAPITO,
        /// TENGELYTERHELES, ZOLDKARTYA, OBFCM). Diagrams collected along the way go into a
        /// UcGraphGrid below the content. Only the diagnostic brake layout adds further pages and
        /// raises pageNoTotal. Page numbers are assigned at the end.
        /// </summary>
        private List<UcPage> MakeCertificate(XmlNode m)
        {
            int pageNoTotal = 1;
            List<UcPage> pages = new List<UcPage>();
            XmlElement JARMU = m.SelectSingleNode("../../../../JARMU") as XmlElement;

            // Formats a pressure or force. Null gives "". The unit "bar" gives two decimals and
            // any other unit none: 2.5 with "bar" is "2.50 bar", and 1234.6 with "N" is "1235 N".
            // The decimal separator follows the current culture.
            string MakeP(double? dz, string unit)
            {
                if (dz == null)
                {
                    return "";
                }
                double d = (double)dz;
                return d.ToString("F" + (unit.Trim().ToLower() == "bar" ? "2" : "0")) + " " + unit;
            }

            if (m.Name.Equals("FOTO"))
            {
                UcPage f = MakePageFrame(m);
                var bitmap = new BitmapImage();

                using (var output = new MemoryStream(Convert.FromBase64String(m.GetValue("@KEP"))))
                {
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = output;
                    bitmap.EndInit();
                }

                // The photo is shown at a fixed 600×450 size on a single page.
                f.stpContent.Children.Add(new Image() { Source = bitmap, Width = 600, Height = 450 });

                pages.Add(f);
            }
            else
            {
                UcPage page = MakePageFrame(m);
                UcGraphGrid diagramGrid = new UcGraphGrid();

                if (m.GetName("..") == "FEK")
                {
                    if (m.GetName("../..") == "DIAGNOSZTIKA")
                    {
                        // Diagnostic brake: one UcBrakeDiagAxle per axle and per brake system
                        // (FEKRENDSZER), each listing its stages.
                        var i1 = m.SelectNodes("TENGELY");
                        foreach (XmlElement tengely in i1)
                        {
                            string tengelyJelzes = tengely.GetValue("@JELZES");
                            var i2 = tengely.SelectNodes("FEKRENDSZER");
                            foreach (XmlElement feksorozat in i2)
                            {
                                // Values are shown in bar only when the vehicle's brake code for
                                // this system equals the listed value; otherwise the unit is "N".
                                // The service brake ("Üzemi") checks UZEMI_FEK_KOD; every other
                                // system checks ROGZITOFEK_KOD.
                                string soundActualValue = "N";
                                if (feksorozat.GetValueAsString("@NEV") == "Üzemi")
                                {
                                    if (m.GetValueAsString("../../../../JARMU/FEK/@UZEMI_FEK_KOD") == "01902")
                                    {
                                        soundActualValue = "bar";
                                    }
                                }
                                else if (m.GetValueAsString("../../../../JARMU/FEK/@ROGZITOFEK_KOD") == "02703")
                                {
                                    soundActualValue = "bar";
                                }
                                string type = feksorozat.GetValue("@NEV");
                                XmlElement oldalAdatok = feksorozat.SelectSingleNode("OLDAL[@NEV = 'Bal']") as XmlElement;
                                XmlElement oldalAdatokKozep = feksorozat.SelectSingleNode("OLDAL[@NEV = 'Közép']") as XmlElement;
                                XmlElement oldalAdatokJobb = feksorozat.SelectSingleNode("OLDAL[@NEV = 'Jobb']") as XmlElement;
                                // If a middle ("Közép") row exists, it is used alone and the
                                // right-hand columns are hidden. Otherwise both the left and the
                                // right row are required, and a missing one throws with a message
                                // naming the gap.
                                if (oldalAdatokKozep != null)
                                {
                                    oldalAdatok = oldalAdatokKozep;
                                    oldalAdatokKozep = null;
                                    oldalAdatokJobb = null;
                                }
                                else if (oldalAdatok == null || oldalAdatokJobb == null)
                                {
                                    throw new NullReferenceException("Hiányzik a bal vagy a jobb oldali adatsor.");
                                }
                                var fs_element = new UcBrakeDiagAxle();

                                // The title joins "fék" without a space when the system name ends
                                // in "ő". "Rögzítő" on axle 1 gives "'1' tengely rögzítőfék",
                                // while "Üzemi" gives "'1' tengely üzemi fék".
                                fs_element.uctHeader.Text = "'" + tengelyJelzes + "' tengely " + type.ToLower() + (type.EndsWith("ő") ? "" : " ") + "fék";
                                fs_element.tblFsAtl.Text = oldalAdatok.GetValue("@FS", "N");
                                fs_element.tblFsMax.Text = oldalAdatok.GetValue("@FSMAX", "N");
                                fs_element.tblFaMax.Text = oldalAdatok.GetValue("@FAMAX", "N");
                                fs_element.tblCN.Text = $"{oldalAdatok.GetValue("@CN")} jel";
                                // The single-side layout collapses every right-hand panel and
                                // narrows the header to one column's width.
                                if (oldalAdatokJobb == null)
                                {
                                    fs_element.stpSideTitles.Visibility = fs_element.stpBaseTitlesRight.Visibility = fs_element.stpBaseDataRight.Visibility = fs_element.stpStageTitlesRight.Visibility = Visibility.Collapsed;
                                    fs_element.uctHeader.Width = 290;
                                }
                                else
                                {
                                    fs_element.tbrFsAtl.Text = oldalAdatokJobb.GetValue("@FS", "N");
                                    fs_element.tbrFsMax.Text = oldalAdatokJobb.GetValue("@FSMAX", "N");
                                    fs_element.tbrFaMax.Text = oldalAdatokJobb.GetValue("@FAMAX", "N");
                                    fs_element.tbrCN.Text = $"{oldalAdatokJobb.GetValue("@CN")} jel";
                                }

                                // The left (or middle) row drives the stages. The right row must
                                // contain a MUNKAPONT with the same SORSZAM, or an exception names
                                // the missing stage.
                                var i3 = oldalAdatok.SelectNodes("MUNKAPONT");
                                foreach (XmlElement munkapont in i3)
                                {
                                    var um = new UcBrakeDiagStage();
                                    um.tblNumber.Text = munkapont.GetValue("@SORSZAM");
                                    // A positive FN on any stage switches the column heading to
                                    // "FN" for the whole axle element. Stages without FN show PN
                                    // formatted by MakeP.
                                    if (munkapont.GetValueAsInt32("@FN") > 0)
                                    {
                                        if (fs_element.tblPnOrFn.Text != "FN")
                                        {
                                            fs_element.tblPnOrFn.Text = "FN";
                                        }
                                        um.tblPNFN.Text = munkapont.GetValue("@FN", "N");
                                    }
                                    else
                                    {
                                        um.tblPNFN.Text = MakeP(munkapont.GetValueAsDoubleNullable("@PN"), soundActualValue);
                                    }
                                    um.tblFmin.Text = munkapont.GetValue("@FMIN", "N");
                                    um.tblFmax.Text = munkapont.GetValue("@FMAX", "N");
                                    um.tblO.Text = munkapont.GetValue("@O", "%");
                                    um.tblFatl.Text = munkapont.GetValue("@FATL", "N");
                                    if (oldalAdatokJobb == null)
                                    {
                                        um.stpStageDataRight.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        XmlElement munkapont2 = oldalAdatokJobb.SelectSingleNode("MUNKAPONT[@SORSZAM = '" + um.tblNumber.Text + "']") as XmlElement;
                                        if (munkapont2 == null)
                                        {
                                            throw new NullReferenceException("Hiányzik a(z) " + fs_element.uctHeader.Text + " " + um.tblNumber.Text + ". munkapont jobb oldali adatsora.");
                                        }
                                        um.tbrE.Text = munkapont2.GetValue("@E", "%");
                                        if (munkapont2.GetValueAsInt32("@FN") > 0)
                                        {
                                            um.tbrPNFN.Text = munkapont2.GetValue("@FN", "N");
                                        }
                                        else
                                        {
                                            um.tbrPNFN.Text = MakeP(munkapont.GetValueAsDoubleNullable("@PN"), soundActualValue);
                                        }
                                        um.tbrFmin.Text = munkapont2.GetValue("@FMIN", "N");
                                        um.tbrFmax.Text = munkapont2.GetValue("@FMAX", "N");
                                        um.tbrO.Text = munkapont2.GetValue("@O", "%");
                                        um.tbrFatl.Text = munkapont2.GetValue("@FATL", "N");
                                    }
                                    fs_element.stpStages.Children.Add(um);
                                }
                                page.stpContent.Children.Add(fs_element);
                                // The page is briefly placed in grdTest and laid out, so
                                // IsFullyVisible can tell whether the content fits inside
                                // dkpContent. If it does not, the element just added moves to a
                                // fresh frame and the full page is kept. An element that does not
                                // fit even on an empty page stays on its new page.
                                grdTest.Children.Add(page);
                                grdTest.UpdateLayout();
                                bool visible = page.stpContent.IsFullyVisible(page.dkpContent);
                                grdTest.Children.Remove(page);
                                if (!visible)
                                {
                                    pageNoTotal++;
                                    page.stpContent.Children.Remove(fs_element);
                                    pages.Add(page);
                                    page = MakePageFrame(m);
                                    page.stpContent.Children.Add(fs_element);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The car brake layout runs only for GEPKOCSI when the multi-stage flag is
                        // not set. Mode "FT" shows per-axle LSZ and a whole-vehicle line. Mode
                        // "Lassulás" replaces the axle rows with a deceleration summary and
                        // diagram.
                        if (m.Exists("GEPKOCSI") && m.GetValueAsBoolean("../../../../ADATOK/MUSZAKI_VIZSGA/FEK/@TOBBLEPCSOS") == false)
                        {
                            bool ftMode = false;
                            bool decelerationMode = false;
                            var brakingType = m.GetValue("GEPKOCSI/@MERESI_MOD");
                            switch (brakingType)
                            {
                                case "FT":
                                    ftMode = true;
                                    break;
                                case "Lassulás":
                                    decelerationMode = true;
                                    break;
                            }
                            if (m.Exists("GEPKOCSI/UZEMI"))
                            {
                                string mainSoundValueActual = "N";
                                if (m.GetValueAsString("../../../../JARMU/FEK/@UZEMI_FEK_KOD") == "01902")
                                {
                                    mainSoundValueActual = "bar";
                                }
                                UcBrakeVehicle vehicle = new UcBrakeVehicle();
                                vehicle.FtMode = ftMode;
                                vehicle.BrakeType = "Üzemi fék";
                                vehicle.Qualification = m.GetValue("GEPKOCSI/UZEMI/@MINOSITES");
                                vehicle.ColumnHeaderVisibility = decelerationMode ? Visibility.Collapsed : Visibility.Visible;
                                // The reference deceleration AE counts as unknown when it is
                                // missing or not positive. If unknown, the measured LSZ is passed
                                // and the required LSZE line is added below. If known, the
                                // reference is shown, e.g. 5.8 becomes "5.8 m/s²" with the current
                                // culture's separator, and LSZ is passed as null.
                                double? ref_lsz = JARMU.GetValueAsDoubleNullable("FEK/@AE");
                                bool isRefLszUnknown = !ref_lsz.HasValue || ref_lsz.Value <= 0;
                                if (decelerationMode)
                                {
                                    var deceleration = m.SelectSingleNode("GEPKOCSI/UZEMI/LASSULAS");
                                    var deceleration_element = new UcBrakeDeceleration(
                                        isRefLszUnknown ? null : ref_lsz.ToString() + " m/s²",
                                        deceleration.GetValue("@ATLAG", 2, "m/s²"),
                                        deceleration.GetValue("@SEBESSEG", 0, "km/h"),
                                        deceleration.GetValue("@TAVOLSAG", 0, "m"),
                                        isRefLszUnknown ? deceleration.GetValue("@LSZ", 0, "%") : null);
                                    vehicle.stpAxles.Children.Add(deceleration_element);

                                    var deceleration_diag = deceleration.SelectSingleNode("DIAGRAM");
                                    if (deceleration_diag != null)
                                    {
                                        diagramGrid.wrpGraphs.Children.Add(new Image
                                        {
                                            Source = DiagramNodeToBitmap(deceleration_diag),
                                            Stretch = Stretch.Uniform,
                                            Margin = new Thickness(10),
                                            MaxWidth = 340
                                        });
                                    }
                                }
                                else
                                {
                                    var tengelyNodeList = m.SelectNodes("GEPKOCSI/UZEMI/TENGELY");
                                    foreach (XmlNode tengely in tengelyNodeList)
                                    {
                                        // Argument order: axle mark; three pressures via MakeP;
                                        // left and right maximum and average braking force;
                                        // deviation and its pass flag; LSZ (FT mode) or ERTEKELES,
                                        // with its pass flag; left and right ovality with pass
                                        // flags; axle qualification. A pass flag is true only for
                                        // "Alkalmas".
                                        vehicle.stpAxles.Children.Add(new UcBrakeAxle(
                                            tengely.GetValue("@JELZES"),
                                            MakeP(tengely.GetValueAsDoubleNullable("@P0"), mainSoundValueActual),
                                            MakeP(tengely.GetValueAsDoubleNullable("@PC"), mainSoundValueActual),
                                            MakeP(tengely.GetValueAsDoubleNullable("@PN"), mainSoundValueActual),
                                            tengely.GetValue("BAL/@FEKERO_MAX", "N"),
                                            tengely.GetValue("JOBB/@FEKERO_MAX", "N"),
                                            tengely.GetValue("BAL/@FEKERO_ATLAG", "N"),
                                            tengely.GetValue("JOBB/@FEKERO_ATLAG", "N"),
                                            tengely.GetValue("@ELTERES", "%"),
                                            tengely.GetValue("@ELTERES_MINOSITES") == "Alkalmas",
                                            ftMode ?
                                                tengely.GetValue("@LSZ", "%")
                                                : tengely.GetValue("@ERTEKELES", "%"),
                                            tengely.GetValue("@ERTEKELES_MINOSITES") == "Alkalmas",
                                            tengely.GetValue("BAL/@OVALITAS", "%"),
                                            tengely.GetValue("BAL/@OVALITAS_MINOSITES") == "Alkalmas",
                                            tengely.GetValue("JOBB/@OVALITAS", "%"),
                                            tengely.GetValue("JOBB/@OVALITAS_MINOSITES") == "Alkalmas",
                                            tengely.GetValue("@MINOSITES")
                                        ));
                                    }
                                }
                                if (ftMode)
                                {
                                    vehicle.stpAxles.Children.Add(new UcText()
                                    {
                                        Text = $"Teljes jármű lefékezettség: {m.GetValue("GEPKOCSI/UZEMI/@LSZ", "%")} (előírt: {m.GetValue("GEPKOCSI/UZEMI/@LSZE", "%")})",
                                        Margin = new Thickness(0, 5, 0, 0),
                                    });
                                }

                                if (decelerationMode && isRefLszUnknown)
                                {
                                    vehicle.stpAxles.Children.Add(new UcText()
                                    {
                                        Text = $"Előírt lefékezettség: {JARMU.GetValue("FEK/@LSZE", "%")}",
                                        Margin = new Thickness(0, 5, 0, 0),
                                    });
                                }

                                page.stpContent.Children.Add(vehicle);
                            }

                            // The parking brake block mirrors the service brake block. It uses
                            // ROGZITO data, ROGZITOFEK_KOD for the unit, and AE_ROGZ and LSZE_ROGZ
                            // as reference and required values.
                            if (m.Exists("GEPKOCSI/ROGZITO"))
                            {
                                string mainSoundValueActual = "N";
                                if (m.GetValueAsString("../../../../JARMU/FEK/@ROGZITOFEK_KOD") == "02703")
                                {
                                    mainSoundValueActual = "bar";
                                }
                                UcBrakeVehicle vehicle2 = new UcBrakeVehicle();
                                vehicle2.FtMode = ftMode;
                                vehicle2.BrakeType = "Rögzítőfék";
                                vehicle2.Qualification = m.GetValue("GEPKOCSI/ROGZITO/@MINOSITES");
                                vehicle2.ColumnHeaderVisibility = decelerationMode ? Visibility.Collapsed : Visibility.Visible;
                                double? ref_lszrogz = JARMU.GetValueAsDoubleNullable("FEK/@AE_ROGZ");
                                bool isRefLszUnknown = !ref_lszrogz.HasValue || ref_lszrogz.Value <= 0;
                                if (decelerationMode)
                                {
                                    var deceleration = m.SelectSingleNode("GEPKOCSI/ROGZITO/LASSULAS");
                                    var deceleration_element = new UcBrakeDeceleration(
                                        isRefLszUnknown ? null : ref_lszrogz.ToString() + " m/s²",
                                        deceleration.GetValue("@ATLAG", 2, "m/s²"),
                                        deceleration.GetValue("@SEBESSEG", 0, "km/h"),
                                        deceleration.GetValue("@TAVOLSAG", 0, "m"),
                                        isRefLszUnknown ? deceleration.GetValue("@LSZ", 0, "%") : null
                                        );
                                    vehicle2.stpAxles.Children.Add(deceleration_element);

                                    var deceleration_diag = deceleration.SelectSingleNode("DIAGRAM");
                                    if (deceleration_diag != null)
                                    {
                                        diagramGrid.wrpGraphs.Children.Add(new Image
                                        {
                                            Source = DiagramNodeToBitmap(deceleration_diag),
                                            Stretch = Stretch.Uniform,
                                            Margin = new Thickness(10),
                                            MaxWidth = 340
                                        });
                                    }
                                }
                                else
                                {
                                    var tengelyNodeList = m.SelectNodes("GEPKOCSI/ROGZITO/TENGELY");
                                    foreach (XmlNode tengely in tengelyNodeList)
                                    {
                                        var axle = new UcBrakeAxle(
                                            tengely.GetValue("@JELZES"),
                                            MakeP(tengely.GetValueAsDoubleNullable("@P0"), mainSoundValueActual),
                                            MakeP(tengely.GetValueAsDoubleNullable("@PC"), mainSoundValueActual),
                                            MakeP(tengely.GetValueAsDoubleNullable("@PN"), mainSoundValueActual),
                                            tengely.GetValue("BAL/@FEKERO_MAX", "N"),
                                            tengely.GetValue("JOBB/@FEKERO_MAX", "N"),
                                            tengely.GetValue("BAL/@FEKERO_ATLAG", "N"),
                                            tengely.GetValue("JOBB/@FEKERO_ATLAG", "N"),
                                            tengely.GetValue("@ELTERES", "%"),
                                            tengely.GetValue("@ELTERES_MINOSITES") == "Alkalmas",
                                            ftMode
                                                ? tengely.GetValue("@LSZ", "%")
                                                : tengely.GetValue("@ERTEKELES", "%"),
                                            tengely.GetValue("@ERTEKELES_MINOSITES") == "Alkalmas",
                                            tengely.GetValue("BAL/@OVALITAS", "%"),
                                            tengely.GetValue("BAL/@OVALITAS_MINOSITES") == "Alkalmas",
                                            tengely.GetValue("JOBB/@OVALITAS", "%"),
                                            tengely.GetValue("JOBB/@OVALITAS_MINOSITES") == "Alkalmas",
                                            tengely.GetValue("@MINOSITES"));
                                        vehicle2.stpAxles.Children.Add(axle);
                                    }
                                }
                                if (ftMode)
                                {
                                    vehicle2.stpAxles.Children.Add(new UcText()
                                    {
                                        Text = $"Teljes jármű lefékezettség: {m.GetValue("GEPKOCSI/ROGZITO/@LSZ", "%")} (előírt: {m.GetValue("GEPKOCSI/ROGZITO/@LSZE", "%")})",
                                        Margin = new Thickness(0, 5, 0, 0)
                                    });
                                }

                                if (decelerationMode && isRefLszUnknown)
                                {
                                    vehicle2.stpAxles.Children.Add(new UcText()
                                    {
                                        Text = $"Előírt lefékezettség: {JARMU.GetValue("FEK/@LSZE_ROGZ", "%")}",
                                        Margin = new Thickness(0, 5, 0, 0),
                                    });
                                }

                                page.stpContent.Children.Add(vehicle2);
                            }
                        }

                        // Motorcycle block: independent of the car check, so both can appear on
                        // one page. fined is true in deceleration mode, which uses AE and LSZE
                        // like the service brake.
                        if (m.Exists("MOTORKEREKPAR"))
                        {
                            bool fined = m.GetValue("MOTORKEREKPAR/@MERESI_MOD") == "Lassulás";
                            var bike = new UcBrakeVehicleBike();
                            bike.Qualification = m.GetValue("MOTORKEREKPAR/@MINOSITES");
                            bike.ColumnHeaderVisibility = fined ? Visibility.Collapsed : Visibility.Visible;
                            if (fined)
                            {
                                double? ref_lsz = JARMU.GetValueAsDoubleNullable("FEK/@AE");
                                bool isRefLszUnknown = !ref_lsz.HasValue || ref_lsz.Value <= 0;
                                var deceleration = m.SelectSingleNode("MOTORKEREKPAR/LASSULAS");
                                var deceleration_element = new UcBrakeDeceleration(
                                    isRefLszUnknown ? null : ref_lsz.ToString() + " m/s²",
                                    deceleration.GetValue("@ATLAG", 2, "m/s²"),
                                    deceleration.GetValue("@SEBESSEG", 0, "km/h"),
                                    deceleration.GetValue("@TAVOLSAG", 0, "m"),
                                    isRefLszUnknown ? deceleration.GetValue("@LSZ", 0, "%") : null
                                );
                                bike.stpAxles.Children.Add(deceleration_element);

                                var deceleration_diag = deceleration.SelectSingleNode("DIAGRAM");
                                if (deceleration_diag != null)
                                {
                                    diagramGrid.wrpGraphs.Children.Add(new Image
                                    {
                                        Source = DiagramNodeToBitmap(deceleration_diag),
                                        Stretch = Stretch.Uniform,
                                        Margin = new Thickness(10),
                                        MaxWidth = 340
                                    });
                                }

                                if (isRefLszUnknown)
                                {
                                    bike.stpAxles.Children.Add(new UcText()
                                    {
                                        Text = $"Előírt lefékezettség: {JARMU.GetValue("FEK/@LSZE", "%")}",
                                        Margin = new Thickness(0, 5, 0, 0)
                                    });
                                }
                            }
                            else
                            {
                                var tengelyNodeList = m.SelectNodes("MOTORKEREKPAR/TENGELY");
                                foreach (XmlNode tengely in tengelyNodeList)
                                {
                                    // Only the first-side force, average and ovality columns are
                                    // filled; the others get empty strings or false. The ovality
                                    // qualification also serves as the axle qualification.
                                    var axle = new UcBrakeAxle(
                                        tengely.GetValue("@JELZES"),
                                        "",
                                        "",
                                        "",
                                        tengely.GetValue("@FEKERO_MAX", "N"),
                                        "",
                                        tengely.GetValue("@FEKERO_ATLAG", "N"),
                                        "",
                                        "",
                                        false,
                                        "",
                                        false,
                                        tengely.GetValue("@OVALITAS", "%"),
                                        tengely.GetValue("@OVALITAS_MINOSITES") == "Alkalmas",
                                        "",
                                        false,
                                        tengely.GetValue("@OVALITAS_MINOSITES")
                                        );
                                    bike.stpAxles.Children.Add(axle);
                                }
                            }
                            page.stpContent.Children.Add(bike);
                        }
                    }
                }

                // Suspension: one row per axle, with failing values ("Alkalmatlan") in bold, plus
                // an optional diagram per axle.
                if (m.GetName("..") == "LENGESCSILLAPITO")
                {
                    UcSuspensionVehicle vehicle = new UcSuspensionVehicle();
                    vehicle.uctHeader.Text = "Lengéscsillapítottság";
                    vehicle.uctQualification.Text = "Lengéscsillapítottság minősítés";

                    vehicle.uctQualification.Qualification = m.GetValue("@MINOSITES");
                    var tengelyNodeList = m.SelectNodes("TENGELY");
                    foreach (XmlNode tengely in tengelyNodeList)
                    {
                        UcSuspensionAxle axle = new UcSuspensionAxle();
                        axle.tblAxle_.Text = tengely.GetValue("@JELZES");
                        axle.tblCsb__.Text = tengely.GetValue("BAL/@CSILLAPITAS", "%");
                        if (tengely.GetValue("BAL/@CSILLAPITAS_MINOSITES") == "Alkalmatlan")
                        {
                            axle.tblCsb__.FontWeight = FontWeights.Bold;
                        }
                        axle.tblCsj__.Text = tengely.GetValue("JOBB/@CSILLAPITAS", "%");
                        if (tengely.GetValue("JOBB/@CSILLAPITAS_MINOSITES") == "Alkalmatlan")
                        {
                            axle.tblCsj__.FontWeight = FontWeights.Bold;
                        }
                        axle.tblE____.Text = tengely.GetValue("@ELTERES", "%");
                        if (tengely.GetValue("@ELTERES_MINOSITES") == "Alkalmatlan")
                        {
                            axle.tblE____.FontWeight = FontWeights.Bold;
                        }
                        // The static load shown is the sum of both sides: 420 + 430 gives "850
                        // kg".
                        int stat = tengely.GetValueAsInt32("BAL/@STATIKUS_TERHELES") + tengely.GetValueAsInt32("JOBB/@STATIKUS_TERHELES");
                        axle.tblStat_.Text = stat.ToString() + " kg";
                        axle.tblQuali.Text = tengely.GetValue("@MINOSITES");
                        vehicle.stpAxles.Children.Add(axle);

                        var suspension_diag = tengely.SelectSingleNode("DIAGRAM");
                        if (suspension_diag != null)
                        {
                            diagramGrid.wrpGraphs.Children.Add(new Image
                            {
                                Source = DiagramNodeToBitmap(suspension_diag),
                                Stretch = Stretch.Uniform,
                                Margin = new Thickness(10),
                                MaxWidth = 340
                            });
                        }
                    }
                    page.stpContent.Children.Add(vehicle);
                }

                // Axle weights go in one horizontal row. The "Szum" cell takes STATIKUS_TERHELES
                // of the MERES itself, not a sum of the axles.
                if (m.GetName("..") == "TENGELYTERHELES")
                {
                    var minusTon = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(5)};
                    XmlNodeList i1 = m.SelectNodes("TENGELY");
                    foreach (XmlNode tengely in i1)
                    {
                        var axle = new UcWeightAxle();
                        axle.tblAxleNo.Text = tengely.GetValue("@JELZES");
                        axle.tblWeight.Text = tengely.GetValue("@STATIKUS_TERHELES", "kg");
                        minusTon.Children.Add(axle);
                    }
                    var sum = new UcWeightAxle();
                    sum.tblAxleNo.Text = "Szum";
                    sum.tblWeight.Text = m.GetValue("@STATIKUS_TERHELES", "kg");
                    minusTon.Children.Add(sum);
                    page.stpContent.Children.Add(minusTon);
                }

                if (m.GetName("..") == "ZOLDKARTYA")
                {
                    string program = m.GetValue("@MERESI_PROGRAM");
                    // According to the subtitle texts in MakePageFrame, B5, D3 and E1 are the
                    // OBD-reading-only programs. For them, engine temperature, dwell angle, idle
                    // and raised-speed sections are skipped.
                    bool bdf_measure = program == "B5" || program == "D3" || program == "E1";
                    // Each visual check attribute under SZEMREVETELEZES becomes a row via
                    // GetInspection, which skips missing ones.
                    UcEmiControl controls = new UcEmiControl(m.GetValue("SZEMREVETELEZES/@MINOSITES"));
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@KIPUFOGORENDSZER_TOMITETTSEG"), " • Kipufogórendszer tömitettség");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@KATALIZATOR_SERTETLEN"), " • Katalizátor sértetlen");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@KIPUFOGOGAZ_VISSZAVEZETES"), " • Kipufogógáz visszavezetés");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@LEGSZURO"), " • Légszűrő");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@SZEKUNDER_LEVEGO"), " • Szekunder levegő");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@EGYEB_ERZEKELOK"), " • Egyéb érzékelők");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@OLAJSZIVARGAS"), " • Olajszivárgás");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@HUTOVIZSZIVARGAS"), " • Hűtővíz szivárgás");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@LEGKONDICIONALO"), " • Légkondícionáló");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@TANK_SZUKITO"), " • Tank szűkítő");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@KARTERGAZ_VISSZAVEZETES"), " • Kartergáz visszavezetés");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@LAMBDA_SZONDAK"), " • Lambda szondák");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@MIL"), " • MIL");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@TOLTESSZABALYOZO"), " • Töltésszabályozó");
                    GetInspection(controls.wrpInspections, m.GetValue("SZEMREVETELEZES/@EGYEB"), " • Egyéb");

                    if (!bdf_measure)
                    {
                        // NEM_KELL set to "true" marks the value as taken from another source.
                        if (m.Exists("MOTORHOMERSEKLET"))
                        {
                            controls.stpContent.Children.Add(new UcTextAndQualification()
                            {
                                Text = $"Motorhőmérséklet: {m.GetValue("MOTORHOMERSEKLET/@MERT")} °C" + (m.GetValue("MOTORHOMERSEKLET/@NEM_KELL") == "true" ? " (más forrásból)" : ""),
                                Qualification = m.GetValue("MOTORHOMERSEKLET/@MINOSITES"),
                                QualificationWeight = FontWeights.Bold,
                                Margin = new Thickness(0, 5, 0, 0)
                            });
                        }

                        if (m.Exists("ZARASSZOG"))
                        {
                            controls.stpContent.Children.Add(new UcTextAndQualification()
                            {
                                Text = $"Zárásszög: {m.GetValue("ZARASSZOG/@MERT")} °" + (m.GetValue("ZARASSZOG/@NEM_KELL") == "true" ? " (más forrásból)" : ""),
                                Qualification = m.GetValue("ZARASSZOG/@MINOSITES"),
                                QualificationWeight = FontWeights.Bold,
                                Margin = new Thickness(0, 5, 0, 0)
                            });
                        }
                    }

                    if (m.Exists("OBD"))
                    {
                        // Building the fault list for codes X1 and X2: the first pass gives "
                        // (hibakód: X1)". The second pass turns "d:" into "dok:", replaces ")"
                        // with ", " and appends, giving " (hibakódok: X1, X2)". Later passes find
                        // no "d:" and only extend the list. Without faults the text is just "OBD".
                        string hibak = "";
                        var i1 = m.SelectNodes("OBD/HIBATAROLO/HIBA");
                        foreach (XmlNode hiba in i1)
                        {
                            if (hibak == "")
                            {
                                hibak = $" (hibakód: {hiba.GetValue("@KOD")})";
                            }
                            else
                            {
                                hibak = hibak.Replace("d:", "dok:").Replace(")", ", ") + $"{hiba.GetValue("@KOD")})";
                            }
                        }
                        controls.stpContent.Children.Add(new UcTextAndQualification()
                        {
                            Text = $"OBD{hibak}",
                            Qualification = m.GetValue("OBD/@MINOSITES"),
                            QualificationWeight = FontWeights.Bold,
                            Margin = new Thickness(0, 5, 0, 0)
                        });
                    }

                    if (!bdf_measure)
                    {
                        if (m.Exists("ALAPJARAT"))
                        {
                            var i1 = m.SelectSingleNode("ALAPJARAT"); 
                            var emivalues = new UcEmiValues();
                            emivalues.uctHeader.Text = "Alapjárat";
                            // Each GetEmiVal fills one row, or collapses it when the element is
                            // missing. The last argument is the number of decimals, which defaults
                            // to 0.
                            GetEmiVal(i1, "FORDULATSZAM", emivalues.stpRpm, "1/min");
                            GetEmiVal(i1, "FORDULATSZAM/MERESI_IDO", emivalues.stpRpmTime, "sec", 1);
                            GetEmiVal(i1, "GYORSITASI_IDO", emivalues.stpTgy, "sec", 1);
                            GetEmiVal(i1, "TARTASI_IDO", emivalues.stpTx, "sec", 1);
                            GetEmiVal(i1, "FUSTOLES", emivalues.stpK, "1/1", 2);
                            GetEmiVal(i1, "CO", emivalues.stpCO, "%", 2);
                            GetEmiVal(i1, "CH", emivalues.stpHC, "ppm");
                            GetEmiVal(i1, "CO2", emivalues.stpCO2, "%", 2);
                            GetEmiVal(i1, "O2", emivalues.stpO2, "%", 2);
                            GetEmiVal(i1, "LAMBDA", emivalues.stpLambda, "1/1", 2);
                            emivalues.uctQualification.Text = "Alapjárat minősítés";
                            emivalues.uctQualification.Qualification = i1.GetValue("@MINOSITES");
                            controls.stpContent.Children.Add(emivalues);
                        }

                        if (m.Exists("LESZABALYOZAS"))
                        {
                            var i1 = m.SelectSingleNode("LESZABALYOZAS");
                            var emivalues = new UcEmiValues();
                            string nem_kibocsatasi = "Leszabályozás";
                            // GetCim returns the title before MakePageFrame's expansion, so the
                            // program code is still present. Petrol programs ("(B") name this
                            // section "Emelt üresjárat"; the others keep "Leszabályozás".
                            if (GetCim(m).Contains("(B"))
                            {
                                nem_kibocsatasi = "Emelt üresjárat";
                            }
                            emivalues.uctHeader.Text = nem_kibocsatasi;
                            GetEmiVal(i1, "FORDULATSZAM", emivalues.stpRpm, "1/min");
                            GetEmiVal(i1, "FORDULATSZAM/MERESI_IDO", emivalues.stpRpmTime, "sec", 1);
                            GetEmiVal(i1, "GYORSITASI_IDO", emivalues.stpTgy, "sec", 1);
                            GetEmiVal(i1, "TARTASI_IDO", emivalues.stpTx, "sec", 1);
                            GetEmiVal(i1, "FUSTOLES", emivalues.stpK, "1/1", 2);
                            GetEmiVal(i1, "CO", emivalues.stpCO, "%", 2);
                            GetEmiVal(i1, "CH", emivalues.stpHC, "ppm");
                            GetEmiVal(i1, "CO2", emivalues.stpCO2, "%", 2);
                            GetEmiVal(i1, "O2", emivalues.stpO2, "%", 2);
                            GetEmiVal(i1, "LAMBDA", emivalues.stpLambda, "1/1", 2);
                            emivalues.uctQualification.Text = $"{nem_kibocsatasi} minősítés";
                            emivalues.uctQualification.Qualification = i1.GetValue("@MINOSITES");
                            controls.stpContent.Children.Add(emivalues);
                        }
                    }
                    page.stpContent.Children.Add(controls);
                }

                if (m.GetName("..") == "OBFCM")
                {
                    // A missing SIKERES counts as successful, and a missing PLUGIN selects the
                    // plug-in hybrid dataset.
                    UcObfcmVehicle fy = new UcObfcmVehicle(
                        success: m.GetValueAsBooleanNullable("@SIKERES") ?? true,
                        dataset: (m.GetValueAsBooleanNullable("@PLUGIN") ?? true) ? ObfcmDataset.PluginHybrid : ObfcmDataset.NonHybridOrMildHybrid,
                        vin: m.GetValue("@VIN"),
                        kmSum: m.GetValueAsDouble("@KM_OSSZ"),
                        literSum: m.GetValueAsDouble("@LITER_OSSZ"),
                        kmDepEngOn: m.GetValueAsDouble("@KM_MERIT_BE"),
                        kmDepEngOff: m.GetValueAsDouble("@KM_MERIT_KI"),
                        literDepSum: m.GetValueAsDouble("@LITER_MERIT"),
                        kmChargeSum: m.GetValueAsDouble("@KM_TOLT"),
                        literChargeSum: m.GetValueAsDouble("@LITER_TOLT"),
                        kWhSum: m.GetValueAsDouble("@KWH_OSSZ"),
                        qualification: m.GetValue("@MINOSITES"));
                    page.stpContent.Children.Add(fy);
                }

                // The diagram grid is attached only when at least one diagram was drawn.
                if (diagramGrid.wrpGraphs.Children.Count > 0)
                {
                    page.grdAdditionalContent.Children.Add(diagramGrid);
                }

                pages.Add(page);
            }

            // Numbers the pages in order; every page gets the same total.
            int pageNo = 1;
            foreach (UcPage page in pages)
            {
                page.PageNum = pageNo++;
                page.PageSum = pageNoTotal;
            }

            return pages;
        }

        /// <summary>
        /// Writes the pages as a fixed document to an XPS file and returns true on success;
        /// failures are logged and return false. The list is emptied as it is read, because each
        /// UcPage becomes the child of its FixedPage. The same pages cannot be placed into a second
        /// document.
        /// </summary>
        private bool SaveToXPS(List<UcPage> pages, string fileName)
        {
            bool result = false;
            try
            {
                var doc = new FixedDocument();

                while (pages.Count > 0)
                {
                    var pageContent = new PageContent();
                    // Sizes are in WPF device-independent units of 1/96 inch; the print ticket
                    // below uses the same size.
                    var fixedPage = new FixedPage { Width = 794, Height = 1122 };
                    UcPage page = pages.First();
                    pages.RemoveAt(0);
                    page.Margin = new Thickness(0);
                    fixedPage.Children.Add(page);
                    ((IAddChild)pageContent).AddChild(fixedPage);
                    doc.Pages.Add(pageContent);
                }

                XpsDocument xpsd = null;
                try
                {
                    // xpsd is closed in finally even when writing fails, so the file is not left
                    // open.
                    xpsd = new XpsDocument(fileName, FileAccess.ReadWrite);
                    var rsm = XpsDocument.CreateXpsDocumentWriter(xpsd);
                    PrintTicket pt = new PrintTicket { PageMediaSize = new PageMediaSize(794, 1122) };
                    rsm.Write(doc.DocumentPaginator, pt);
                    result = true;
                }
                finally
                {
                    xpsd?.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the preview for the selected entry. The order matters: the viewer is detached
        /// and the previous package closed before the temp file is deleted and rewritten. Any
        /// failure shows an error and leaves the viewer empty. This includes a cleared selection,
        /// where there is no item to read a Tag from.
        /// </summary>
        private void lbxMeresek_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                dv1.Document = null;
                if (previewDoc != null) { previewDoc.Close(); previewDoc = null; }
                // Deleting a file that does not exist is not an error, so the first selection
                // works too.
                System.IO.File.Delete(tempFile);
                SaveToXPS(MakeCertificate(((FrameworkElement)lbxMeresek.SelectedItem).Tag as XmlNode), tempFile);
                // The package stays open while the viewer shows its pages.
                previewDoc = new XpsDocument(tempFile, FileAccess.Read);
                dv1.Document = previewDoc.GetFixedDocumentSequence();

                // This initial zoom matches fitToHeight's starting value.
                dv1.FitToMaxPagesAcross(2);
            }
            catch
            {
                MessageBox.Show("Nem jeleníthető meg a dokumentum.", "HIBA!");
                dv1.Document = null;
            }
        }

        /// <summary>
        /// Prints the viewer's document through a print dialog that allows page ranges. With a user
        /// range, the paginator is wrapped to cover only those pages. More than one page then
        /// requests two-sided printing along the long edge.
        /// </summary>
        private void CommandBinding_PreviewExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var pdialog = new System.Windows.Controls.PrintDialog
            {
                UserPageRangeEnabled = true
            };

            if (pdialog.ShowDialog() == true)
            {
                DocumentPaginator paginator = dv1.Document.DocumentPaginator;

                if (pdialog.PageRangeSelection == PageRangeSelection.UserPages)
                {
                    paginator = new PageRangeDocumentPaginator(paginator, pdialog.PageRange);
                }

                if (paginator.PageCount > 1)
                {
                    pdialog.PrintTicket.Duplexing = Duplexing.TwoSidedLongEdge;
                }

                pdialog.PrintDocument(paginator, "Nyomtatás");
            }
        }

        /// <summary>
        /// Toggles between two pages across and fit to width.
        /// </summary>
        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            fitToHeight = !fitToHeight;
            if (fitToHeight)
            {
                dv1.FitToMaxPagesAcross(2);
            }
            else
            {
                dv1.FitToWidth();
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Renders a UserControl to PNG bytes through an in-memory XPS package. The control must be
        /// a UserControl with explicit Width and Height, which size the FixedPage, and it is moved
        /// into that page. Only the first page of the written document is rendered.
        /// </summary>
        private static byte[] ControlToBitmap(UIElement ControlToPrint)
        {
            byte[] bitmap = null;

            var doc = new FixedDocument();
            var pageContent = new PageContent();
            var fixedPage = new FixedPage
            {
                Width = (ControlToPrint as UserControl).Width,
                Height = (ControlToPrint as UserControl).Height,
            };
            fixedPage.Children.Add(ControlToPrint);
            ((IAddChild)pageContent).AddChild(fixedPage);
            doc.Pages.Add(pageContent);

            using (var memoryStream = new MemoryStream())
            {
                using (Package package = Package.Open(memoryStream, FileMode.Create))
                {
                    // An XpsDocument over a Package needs a URI registered in PackageStore. A
                    // random number below 10,000,000 keeps it apart from other registered
                    // packages, and the URI is removed again after rendering.
                    string memoryStreamUri = "memorystream://myXps" + EldaTo.Toolbox.Util.Rnd.Next(10_000_000).ToString() + ".xps";
                    var packageUri = new Uri(memoryStreamUri);
                    PackageStore.AddPackage(packageUri, package);
                    using (XpsDocument xpsd = new XpsDocument(package, CompressionOption.Maximum, memoryStreamUri))
                    {
                        XpsDocumentWriter rsm = XpsDocument.CreateXpsDocumentWriter(xpsd);
                        rsm.Write(doc.DocumentPaginator);

                        DocumentPage docPage = xpsd.GetFixedDocumentSequence().DocumentPaginator.GetPage(0);
                        // At 96 dpi the pixel size equals the page size in device-independent
                        // units.
                        RenderTargetBitmap rtb = new RenderTargetBitmap((int)docPage.Size.Width, (int)docPage.Size.Height, 96, 96, PixelFormats.Default);
                        rtb.Render(docPage.Visual);

                        BitmapEncoder pngEncoder = new PngBitmapEncoder();
                        pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                        using (var ms = new MemoryStream())
                        {
                            pngEncoder.Save(ms);
                            bitmap = ms.ToArray();
                        }

                        PackageStore.RemovePackage(packageUri);
                        xpsd.Close();
                    }
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Makes one PDF page per PNG, in list order. An empty list gives null instead of an empty
        /// PDF.
        /// </summary>
        private static byte[] BitmapsToPdf(List<byte[]> pageBitmaps)
        {
            if (pageBitmaps.Count == 0)
            {
                return null;
            }

            using (var outputDoc = new PdfDocument())
            {
                foreach (var bitmap in pageBitmaps)
                {
                    AddBitmapPage(outputDoc, bitmap);
                }

                using (var ms = new MemoryStream())
                {
                    outputDoc.Save(ms);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds a page with default size and draws the image from the origin, stretched to 209×296
        /// in millimetre units regardless of its own aspect ratio.
        /// </summary>
        private static void AddBitmapPage(PdfDocument doc, byte[] pageBuffer)
        {
            XGraphics hWnd = XGraphics.FromPdfPage(doc.AddPage(), XGraphicsUnit.Millimeter);

            using (var pageStream = new MemoryStream(pageBuffer))
            {
                XImage xImg = XImage.FromStream(pageStream);
                hWnd.DrawImage(xImg, 0, 0, 209, 296);
            }
        }

        /// <summary>
        /// Adds one visual check row: "0" is shown as failed, "1" as passed, any other value as not
        /// inspectable. A null value adds nothing.
        /// </summary>
        private static void GetInspection(WrapPanel wp, string inspValue, string inspName)
        {
            if (inspName == null || inspValue == null)
            {
                return;
            }

            var inspElement = new UcTextAndQualification()
            {
                Text = inspName,
                Qualification = inspValue != "0"
                                    ? (inspValue == "1" ? "Alkalmas" : "Nem vizsgálh.")
                                    : "Alkalmatlan",
                Margin = new Thickness(0, 5, 0, 0)
            };
            inspElement.tblInspc.Width = 205;

            // Inserts a spacer 10 wide when the child count minus one is a multiple of three. From
            // an empty panel, (0−1)%3 is −1, so the first row goes in directly. At count 1 a
            // spacer and a row follow (count 3). At count 3 nothing is inserted; at count 4
            // another spacer comes, and so on.
            if ((wp.Children.Count - 1) % 3 == 0)
            {
                wp.Children.Add(new Grid { Width = 10 });
            }

            wp.Children.Add(inspElement);
        }

        /// <summary>
        /// Same as the next overload with no decimals.
        /// </summary>
        private static void GetEmiVal(XmlNode node, string path, StackPanel sp, string unit)
        {
            GetEmiVal(node, path, sp, unit, 0);
        }

        /// <summary>
        /// Shows MERT of the sub-element at path, with the given decimals and unit, in the row's
        /// second child. The text is bold when that sub-element's MINOSITES is "Alkalmatlan". A
        /// missing sub-element collapses the whole row. A formatting failure leaves the text empty
        /// instead of stopping the page.
        /// </summary>
        private static void GetEmiVal(XmlNode node, string path, StackPanel sp, string unit, int decimals)
        {
            if (node.Exists(path))
            {
                string value = "";
                try
                {
                    value = $"{node.GetValue($"{path}/@MERT", decimals)} {unit}";
                }
                catch
                {
                    // ignored
                }
                bool normalEmi = true;
                try
                {
                    if (node.GetValue($"{path}/@MINOSITES") == "Alkalmatlan")
                    {
                        normalEmi = false;
                    }
                }
                catch
                {
                    // ignored
                }

                // Relies on the row panel's second child being the value TextBlock.
                TextBlock tb = sp.Children[1] as TextBlock;
                // ReSharper disable once PossibleNullReferenceException
                if (!normalEmi)
                {
                    tb.FontWeight = FontWeights.Bold;
                }
                // ReSharper disable once PossibleNullReferenceException
                tb.Text = value + "";
            }
            else
            {
                sp.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Upper-cases with the current culture and removes every character outside A–Z and 0–9, so
        /// "abc-123" becomes "ABC123". Accented letters are removed too.
        /// </summary>
        private static string normalizeLicenseNumber(string license)
        {
            string normalized = license.ToUpper();
            int i = 0;
            while (i < normalized.Length)
            {
                if (validLicensePlateLetters.Contains(normalized[i].ToString())
                    || validLicensePlateDigits.Contains(normalized[i].ToString()))
                {
                    // i advances only when a character is kept, because Remove shifts the next
                    // character into the same position.
                    i++;
                    continue;
                }
                normalized = normalized.Remove(i, 1);
            }
            return normalized;
        }

        /// <summary>
        ///     Replaces every digit of a license number with the blind character. Must be normalized (uppercase and with only valid characters)!
        /// </summary>
        /// <param name="license"> License number to blind</param>
        /// <param name="blindChar">Character to use. Default is 9.</param>
        private static string blindLicenseDigits(string license, char blindChar = '9')
        {
            string blinded = license;
            for (int i = 0; i < blinded.Length; i++)
            {
                // With the default, "CK1234" becomes "CK9999", the form compared with the
                // patterns.
                if (validLicensePlateDigits.Contains(blinded[i].ToString()))
                {
                    blinded = blinded.Remove(i, 1).Insert(i, blindChar.ToString());
                }
            }
            return blinded;
        }

        /// <summary>
        ///     Replaces every letter of a license number with the blind character. Must be normalized (uppercase and with only valid characters)!
        /// </summary>
        /// <param name="license"> license number to be blinded </param>
        /// <param name="blindChar"> character to use. Default is A. </param>
        private static string blindLicenseLetters(string license, char blindChar = 'A')
        {
            string blinded = license;
            for (int i = 0; i < blinded.Length; i++)
            {
                // With the default, "CK1234" becomes "AA1234"; partializeLicenseNumber then drops
                // the 'A's to keep only the digits.
                if (validLicensePlateLetters.Contains(blinded[i].ToString()))
                {
                    blinded = blinded.Remove(i, 1).Insert(i, blindChar.ToString());
                }
            }
            return blinded;
        }

        // ReSharper disable once InconsistentNaming
        private static string partializeLicenseNumber(string licNo)
        {
            if (string.IsNullOrEmpty(licNo))
            {
                return "";
            }

            string partialized = normalizeLicenseNumber(licNo);

            if (partialized != "")
            {
                string pattern = "";
                string just9s = blindLicenseDigits(partialized, '9');
                foreach (string lp in licensePlatePatterns)
                {
                    if (just9s == normalizeLicenseNumber(lp))
                    {
                        pattern = lp;
                        break;
                    }
                }

                if (pattern != "")
                {
                    // Letters become 'A' and are then dropped, leaving the digits in order. The
                    // match guarantees as many digits as '9' slots: "CK1234" matches "CK 99-99",
                    // temp is "1234", and the walk yields "CK 12-34".
                    string temp = blindLicenseLetters(partialized).Replace("A", "");
                    string patternized = "";
                    foreach (char c in pattern)
                    {
                        if (c == '9')
                        {
                            patternized += temp[0].ToString();
                            temp = temp.Remove(0, 1);
                        }
                        else
                        {
                            patternized += c.ToString();
                        }
                    }
                    partialized = patternized;
                }
                else
                {
                    // Felismeretlen formátum miatt beszúrjuk a kötőjelet a "9..9A..A", "A..A9..9", "A..A 9..9" vagy bármilyen "A..A9..9" formátumú esetekben.
                    int i = 0;
                    while (i < just9s.Length)
                    {
                        if (just9s[i] == '9')
                        {
                            break;
                        }
                        i++;
                    }
                    // just9s has the same length as partialized, so the index of its first '9' is
                    // the position of the plate's first digit. "ABC123" with no pattern match
                    // becomes "ABC-123". A plate with no digits is left unchanged.
                    if (i != just9s.Length)
                    {
                        partialized = partialized.Insert(i, "-");
                    }
                }
            }

            return partialized;
        }

        /// <summary>
        /// Prints through the viewer's own print command, without the page-range and duplex
        /// handling of CommandBinding_PreviewExecuted.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            dv1.Print();
        }

        private void ShowThrobber()
        {
            grdThrobber.Visibility = Visibility.Visible;
        }

        private void HideThrobber()
        {
            // Hidden rather than Collapsed keeps the overlay's layout space.
            grdThrobber.Visibility = Visibility.Hidden;
        }
    }
}
