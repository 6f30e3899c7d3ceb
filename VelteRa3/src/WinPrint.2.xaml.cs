/*
 * Prepares a worksheet for printing by rendering a copy of it into files in the nyomtatas folder
 * under the program directory and then opening index.hta there. ShowDialog clones the document,
 * GenerateDiagrams and GeneratePhotos write diagramN.bmp and photoN.jpg files and replace each
 * source attribute with the file name, and ChangeKokirDictionaryField swaps code values for
 * dictionary names. The rewritten copy is saved as munkalap.xml with a stylesheet instruction
 * pointing at munkalap.xslt. All the helpers edit the shared Worksheet field, so they must run
 * after ShowDialog has assigned it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using VelteRa3.Worksheet.Chart;
using System.Drawing;
using System.IO;
using System.Drawing.Printing;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Linq.Expressions;
using EldaTo;
using EldaTo.Xml;
using EldaTo.File;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Diagnostics;
using System.Web;
using System.Windows.Controls.Primitives;
using VelteRa3.Config;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinPrint.xaml
    /// </summary>
    public partial class WinPrint : Window
    {
        /// <summary>
        /// Private clone of the caller's worksheet; every helper edits it in place, which leaves
        /// the caller's document unchanged.
        /// </summary>
        XmlDocument Worksheet;
        /// <summary>
        /// Diagram generálás
        /// </summary>
        private void GenerateDiagrams()
        {
            // Old diagram images are removed first, so numbering restarts at 1 and no files from
            // an earlier print remain. Files that cannot be deleted are ignored.
            foreach (string file in System.IO.Directory.GetFiles(App.ExeDir + "\\nyomtatas","diagram*.bmp"))
            {
                try { System.IO.File.Delete(file); }
                catch { }
            }
            // File counter: the first DIAGRAM node in document order becomes diagram1.bmp, the
            // second diagram2.bmp, and so on.
            int nr = 1;
            foreach (XmlNode DiaNode in Worksheet.SelectNodes("//DIAGRAM"))
            {
                Chart newChart = new Chart();
                newChart.Size = new System.Drawing.Size(700,400);
                newChart.HorizontalAxis.Grid = new Pen(System.Drawing.Color.LightGray);
                newChart.HorizontalAxis.Name.Margin = 5;
                newChart.VerticalAxis.Name.Margin = 5;
                newChart.VerticalAxis.Grid = new Pen(System.Drawing.Color.LightGray);
                newChart.HorizontalAxis.Pen.Width = 2;
                newChart.VerticalAxis.Pen.Width = 2;
                newChart.Legend.BackColor = new SolidBrush(System.Drawing.Color.White);
                newChart.Legend.Border = new Pen(System.Drawing.Color.Black);
                newChart.Legend.HorizontalAlign = HorizontalAlign.RIGHT;
                newChart.Legend.VerticalAlign = VerticalAlign.MIDDLE;
                newChart.Title.Font = new Font("Times New Roman", 14, System.Drawing.FontStyle.Bold);
                // A missing CIM attribute is added empty, so both the title read and the file-name
                // write below find it.
                if (DiaNode.Attributes["CIM"] == null)
                {
                    XmlAttribute attr = DiaNode.OwnerDocument.CreateAttribute("CIM");
                    DiaNode.Attributes.Append(attr);
                }
                // The title is the HTML-decoded text of CIM. CIM is then overwritten with the
                // image file name, e.g. "diagram1.bmp", for the print page to reference.
                newChart.Title.Text = System.Web.HttpUtility.HtmlDecode(DiaNode.Attributes["CIM"].Value);
                DiaNode.Attributes["CIM"].Value = "diagram" + nr + ".bmp";
                if (DiaNode.Attributes["X_TENGELY"] != null)
                    newChart.HorizontalAxis.Name.Text = DiaNode.Attributes["X_TENGELY"].Value;
                if (DiaNode.Attributes["Y_TENGELY"] != null)
                    newChart.VerticalAxis.Name.Text = DiaNode.Attributes["Y_TENGELY"].Value;

                // Each child node of a DIAGRAM is one series. The default is a line series, and a
                // TIPUS of "Háromszögek" switches it to a point series, which skips the line style
                // settings.
                foreach (XmlNode SeriesNode in DiaNode.ChildNodes)
                {
                    ChartSeriesBase newSeries = new ChartLineSeries();
                    if (SeriesNode.Attributes["TIPUS"] != null)
                        switch (SeriesNode.Attributes["TIPUS"].Value)
                        {
                            case "Háromszögek": newSeries = new ChartPointSeries();break;
                        }

                    if (newSeries is ChartLineSeries)
                    {
                        if (SeriesNode.Attributes["VONALSTILUS"] != null)
                            switch (SeriesNode.Attributes["VONALSTILUS"].Value)
                            {
                                case "Folytonos": ((ChartLineSeries)newSeries).Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;break;
                                case "Szaggatott":((ChartLineSeries)newSeries).Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot; break;
                            }
                        // VASTAGSAG must be an integer string. A parse failure here is outside the
                        // try block, so it ends the whole print in the error dialog.
                        if (SeriesNode.Attributes["VASTAGSAG"] != null)
                            ((ChartLineSeries)newSeries).Pen.Width = int.Parse(SeriesNode.Attributes["VASTAGSAG"].Value);
                    }

                    if (SeriesNode.Attributes["NEV"] != null)
                        newSeries.Name = SeriesNode.Attributes["NEV"].Value;
                    try
                    {
                        // PONTOK holds "x,y" pairs separated by semicolons, with "." as the
                        // decimal separator whatever the culture: "0.5,10;1,12.25" gives the
                        // points (0.5, 10) and (1, 12.25). A missing attribute or any bad pair
                        // throws, and the whole series is then left off the chart.
                        string[] Pont = SeriesNode.Attributes["PONTOK"].Value.Split(';');
                        foreach (string p in Pont)
                        {
                            PointF newPoint = new PointF();
                            NumberFormatInfo numInfo = CultureInfo.CurrentCulture.NumberFormat.Clone() as NumberFormatInfo;
                            numInfo.NumberDecimalSeparator = ".";
                            newPoint.X = float.Parse(p.Split(',')[0], numInfo);
                            newPoint.Y = float.Parse(p.Split(',')[1], numInfo);
                            newSeries.Points.Add(newPoint);
                        }
                        newChart.SeriesList.Add(newSeries);
                    }
                    catch { }
                }
                newChart.BackGround = new SolidBrush(System.Drawing.Color.White);
                // The post-increment saves this diagram under the current number, which matches
                // the name already written into CIM, and then advances the counter.
                newChart.GetBitmap().Save(App.ExeDir + "\\nyomtatas\\diagram" + nr++ + ".bmp",System.Drawing.Imaging.ImageFormat.Bmp);
            }
        }
        
        /// <summary>
        /// Fotó generálás
        /// </summary>
        private void GeneratePhotos()
        {
            // As with diagrams, old photos are cleared so numbering starts again at 1.
            foreach (string file in System.IO.Directory.GetFiles(App.ExeDir + "\\nyomtatas", "photo*.jpg"))
            {
                try { System.IO.File.Delete(file); }
                catch { }
            }
            int nr = 1;
            foreach (XmlNode photoNode in Worksheet.SelectNodes("//FOTO"))
            {
                // FOTO nodes without a KEP attribute are skipped and use no number.
                XmlNode at_kep = photoNode.SelectSingleNode("@KEP");
                if(at_kep != null)
                try
                {
                    // KEP holds base64 image data in any format Bitmap can read. It is re-encoded
                    // as JPEG, and the attribute then carries the file name, e.g. "photo1.jpg". If
                    // decoding or saving fails, KEP is emptied and the number is not used, so the
                    // next good photo takes it.
                    byte[] kepByte = System.Convert.FromBase64String(at_kep.Value);
                    System.IO.MemoryStream inStream = new System.IO.MemoryStream(kepByte);
                    Bitmap kepBitmap = new Bitmap(inStream);
                    kepBitmap.Save(App.ExeDir + "\\nyomtatas\\photo" + nr +".jpg",System.Drawing.Imaging.ImageFormat.Jpeg);
                    at_kep.Value = "photo" + nr++ + ".jpg";
                }
                catch { at_kep.Value = ""; }
            }
        }

        private void ChangeKokirDictionaryField()
        {
            // Each row pairs an XPath that selects code attributes in the worksheet with the
            // SZOTAR section that names those codes.
            string[,] KokirAttrib = new string[4, 2]{
                {"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/@GYARTMANY_KOD","GYARTMANY"},
                {"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/MOTOR/@KORNYEZETVEDELMI_OSZTALY_KOD","KORNYEZETVEDELMI_OSZTALY"},
                {"MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/ZOLDKARTYA/MERES/@UZEMANYAG","UZEMANYAG"},
                {"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/@JARMUKATEGORIA_KOD","JARMUKATEGORIA"}
            };

            
            for (int i = 0; i < KokirAttrib.GetLength(0); i++)
            {
                try
                {

                    foreach (XmlNode valueAttr in Worksheet.SelectNodes(KokirAttrib[i, 0]))
                    {
                        // Empty values stay as they are. Any other value is replaced with the
                        // MEGNEVEZES of the ELEM whose ID equals the code: a code "5" selected by
                        // the JARMUKATEGORIA_KOD row reads
                        // SZOTAR/JARMUKATEGORIA/ELEM[@ID='5']/@MEGNEVEZES. When no element
                        // matches, the exception ends that row's loop, so later nodes for that
                        // path keep their codes and the next row still runs.
                        if (valueAttr.Value != "")
                            valueAttr.Value =  ConfigProvider.Instance.Szotar.SelectSingleNode("SZOTAR/" +  KokirAttrib[i,1] + "/ELEM[@ID='"+ valueAttr.Value +"']/@MEGNEVEZES").Value;

                    }
                }
                catch { }
            }
            
        }

        public WinPrint()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This overload does not show the WPF window. It blocks the calling thread until the
        /// index.hta process exits, and any error along the way is reported in a message box
        /// instead of being thrown.
        /// </summary>
        public void ShowDialog(XmlDocument Worksheet)
        {
            try
            {
                string Dir = App.ExeDir + "\\nyomtatas";
                // Cloned so that the file-name and dictionary rewrites below stay out of the
                // caller's document.
                this.Worksheet = Worksheet.Clone() as XmlDocument;
                GenerateDiagrams();
                GeneratePhotos();
                ChangeKokirDictionaryField();

                // The stylesheet instruction goes before the root element and the XML declaration
                // before that, giving the order declaration, stylesheet, root in the saved file.
                XmlNode xmlstyle = this.Worksheet.CreateProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"munkalap.xslt\"");
                this.Worksheet.InsertBefore(xmlstyle, this.Worksheet.DocumentElement);
                XmlNode xml = this.Worksheet.CreateProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
                this.Worksheet.InsertBefore(xml, xmlstyle);
                this.Worksheet.Save(Dir + "\\munkalap.xml");
                // index.hta starts with the nyomtatas folder as its working directory. Relative
                // names therefore resolve against the folder where munkalap.xml and the images
                // were just written.
                System.Diagnostics.Process webBrowser = new System.Diagnostics.Process();
                webBrowser.StartInfo.FileName = Dir + "\\index.hta";
                webBrowser.StartInfo.WorkingDirectory = Dir;
                webBrowser.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;
                webBrowser.Start();
                webBrowser.WaitForExit();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("A nyomtatás ablakot nem sikerült megnyitni a következő hiba miatt: \r\n\r\n" + ex.Message, "VelteRa3 Hiba", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
