/*
 * Prepares a copy of a worksheet XML document for printing and hands it to an HTML application.
 * ShowDialog clones the document, then GenerateDiagrams renders each DIAGRAM element to a bitmap,
 * GeneratePhotos writes each FOTO element's base64 image to a JPEG, and ChangeKokirDictionaryField
 * replaces some code attributes with names looked up in a dictionary document. Each step rewrites
 * attributes in the clone so they point at the new files or hold readable text. The clone then
 * gets a stylesheet processing instruction, is saved as munkalap.xml in the nyomtatas folder
 * beside the executable, and index.hta is started there and waited on. The three generators read
 * the Worksheet field, so ShowDialog must set it before they run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinPrint.xaml
    /// </summary>
    public partial class WinPrint : Window
    {
        /// <summary>
        /// Working copy set by ShowDialog; the generators change it in place, so the caller's
        /// document is not altered.
        /// </summary>
        private System.Xml.XmlDocument Worksheet;

        public WinPrint()
        {
            InitializeComponent();
        }

        private void GenerateDiagrams()
        {
            // Old diagram bitmaps are removed first so a worksheet with fewer diagrams leaves no
            // stale files; a failed delete is ignored.
            foreach (string s in System.IO.Directory.GetFiles(App.ExeDir + "\\nyomtatas", "diagram*.bmp"))
            {
                try { System.IO.File.Delete(s); }
                catch { }
            }

            // Gives 1-based file numbers in document order, e.g. the third DIAGRAM becomes
            // diagram3.bmp.
            int Counter = 1;
            foreach (System.Xml.XmlNode node in Worksheet.SelectNodes("//DIAGRAM"))
            {
                VelteRa3.Worksheet.Chart.Chart Diagram = new VelteRa3.Worksheet.Chart.Chart();

                Diagram.Size = new System.Drawing.Size(700, 400);
                Diagram.HorizontalAxis.Grid = new System.Drawing.Pen(System.Drawing.Color.LightGray);
                Diagram.HorizontalAxis.Name.Margin = 5;
                Diagram.VerticalAxis.Name.Margin = 5;
                Diagram.VerticalAxis.Grid = new System.Drawing.Pen(System.Drawing.Color.LightGray);
                Diagram.HorizontalAxis.Pen.Width = 2f;
                Diagram.VerticalAxis.Pen.Width = 2f;
                Diagram.Legend.BackColor = new System.Drawing.SolidBrush(System.Drawing.Color.White);
                Diagram.Legend.Border = new System.Drawing.Pen(System.Drawing.Color.Black);
                Diagram.Legend.HorizontalAlign = VelteRa3.Worksheet.Chart.HorizontalAlign.Right;
                Diagram.Legend.VerticalAlign = VelteRa3.Worksheet.Chart.VerticalAlign.Bottom;
                Diagram.Title.Font = new System.Drawing.Font("Times New Roman", 14, System.Drawing.FontStyle.Bold);

                // Makes sure CIM exists so the next two lines can read and overwrite it; a missing
                // title becomes an empty one.
                if (node.Attributes["CIM"] == null)
                {
                    System.Xml.XmlAttribute att = node.OwnerDocument.CreateAttribute("CIM");
                    node.Attributes.Append(att);
                }
                Diagram.Title.Text = System.Web.HttpUtility.HtmlDecode(node.Attributes["CIM"].Value);
                // CIM is overwritten with the bitmap's file name, so the saved XML refers to the
                // image instead of the title.
                node.Attributes["CIM"].Value = "diagram" + (Counter).ToString() + ".bmp";

                if (node.Attributes["X_TENGELY"] != null)
                {
                    Diagram.HorizontalAxis.Name.Text = node.Attributes["X_TENGELY"].Value;
                }

                if (node.Attributes["Y_TENGELY"] != null)
                {
                    Diagram.VerticalAxis.Name.Text = node.Attributes["Y_TENGELY"].Value;
                }

                foreach (System.Xml.XmlNode dotNode in node.ChildNodes)
                {
                    // Each child is a line series unless its TIPUS is exactly "Háromszögek", which
                    // makes it a point series.
                    VelteRa3.Worksheet.Chart.ChartSeriesBase Series = new VelteRa3.Worksheet.Chart.ChartLineSeries();

                    if (dotNode.Attributes["TIPUS"] != null)
                    {
                        if (dotNode.Attributes["TIPUS"].Value == "Háromszögek")
                        {
                            Series = new VelteRa3.Worksheet.Chart.ChartPointSeries();
                        }
                    }

                    if (Series is VelteRa3.Worksheet.Chart.ChartLineSeries)
                    {
                        if (dotNode.Attributes["VONALSTILUS"] != null)
                        {
                            // Any VONALSTILUS value other than the two cases leaves the pen's dash
                            // style unchanged.
                            switch (dotNode.Attributes["VONALSTILUS"].Value)
                            {
                                case "Folytonos":
                                    {
                                        ((VelteRa3.Worksheet.Chart.ChartLineSeries)Series).Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                                        break;
                                    }
                                case "Szaggatott":
                                    {
                                        ((VelteRa3.Worksheet.Chart.ChartLineSeries)Series).Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                                        break;
                                    }
                            }
                        }
                        // VASTAGSAG must be an integer string; this parse sits outside the try
                        // below, so a bad value throws out of GenerateDiagrams and ShowDialog ends
                        // in its error message.
                        if (dotNode.Attributes["VASTAGSAG"] != null)
                        {
                            ((VelteRa3.Worksheet.Chart.ChartLineSeries)Series).Pen.Width = (float)int.Parse(dotNode.Attributes["VASTAGSAG"].Value);
                        }
                    }

                    if (dotNode.Attributes["NEV"] != null)
                    {
                        Series.Name = dotNode.Attributes["NEV"].Value;
                    }

                    // If PONTOK is missing or any point fails to parse, the whole series is left
                    // out of the chart, even if some points were already added.
                    try
                    {
                        // PONTOK holds semicolon-separated "x,y" pairs with '.' decimals:
                        // "1.5,2;3,4" gives (1.5, 2) and (3, 4). A trailing ';' yields an empty
                        // pair whose [1] index throws, dropping the series.
                        foreach (string point in dotNode.Attributes["PONTOK"].Value.Split(';'))
                        {
                            System.Drawing.PointF p = new System.Drawing.PointF();
                            // The current culture's format is cloned and its decimal separator
                            // forced to '.', so parsing also works under cultures that use a
                            // comma, which here only separates X from Y.
                            System.Globalization.NumberFormatInfo NfInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone() as System.Globalization.NumberFormatInfo;
                            NfInfo.NumberDecimalSeparator = ".";
                            p.X = float.Parse(point.Split(',')[0], NfInfo);
                            p.Y = float.Parse(point.Split(',')[1], NfInfo);
                            Series.Points.Add(p);
                        }

                        Diagram.SeriesList.Add(Series);
                    }
                    catch
                    { }
                }

                Diagram.BackGround = new System.Drawing.SolidBrush(System.Drawing.Color.White);
                System.Drawing.Bitmap bitmap = Diagram.GetBitmap();
                // Counter advances only here, after saving, so the file name matches the one
                // already written into CIM.
                bitmap.Save(App.ExeDir + "\\nyomtatas\\diagram" + (Counter++).ToString() + ".bmp", System.Drawing.Imaging.ImageFormat.Bmp);
            }
        }

        private void GeneratePhotos()
        {
            // Same cleanup as for diagrams, for earlier photo files.
            foreach (string s in System.IO.Directory.GetFiles(App.ExeDir + "\\nyomtatas", "photo*.jpg"))
            {
                try { System.IO.File.Delete(s); }
                catch { }
            }

            int Counter = 1;
            foreach (System.Xml.XmlNode node in Worksheet.SelectNodes("//FOTO"))
            {
                // KEP holds the base64 image data; it is replaced by the JPEG's file name.
                System.Xml.XmlNode read = node.SelectSingleNode("@KEP");
                if (read != null)
                {
                    try
                    {
                        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(Convert.FromBase64String(read.Value));
                        System.Drawing.Bitmap YuvImage = new System.Drawing.Bitmap(memoryStream);
                        YuvImage.Save(App.ExeDir + "\\nyomtatas\\photo" + (Counter).ToString() + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                        // Counter advances only on success, so saved photos are numbered without
                        // gaps; on any failure KEP is set to empty instead.
                        read.Value = "photo" + (Counter++).ToString() + ".jpg";
                        
                    }
                    catch
                    {
                        read.Value = "";
                    }
                }
            }
        }

        private void ChangeKokirDictionaryField()
        {
            // Each row pairs an XPath selecting code attributes with the SZOTAR section used to
            // look those codes up.
            string[,] FieldConversion = new string[,] { 
            {"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/@GYARTMANY_KOD", "GYARTMANY"}, 
            {"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/MOTOR/@KORNYEZETVEDELMI_OSZTALY_KOD", "KORNYEZETVEDELMI_OSZTALY"},
            {"MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/ZOLDKARTYA/MERES/@UZEMANYAG", "UZEMANYAG"},
            {"MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU/@JARMUKATEGORIA_KOD", "JARMUKATEGORIA"}};

            for (int i = 0; i < FieldConversion.GetLength(0); i++)
            {
                try
                {
                    foreach (System.Xml.XmlNode node in Worksheet.SelectNodes(FieldConversion[i, 0]))
                    {
                        // Empty codes are left as they are.
                        if (node.Value != "")
                        {
                            // E.g. GYARTMANY_KOD "12" becomes the MEGNEVEZES of ELEM ID='12' under
                            // SZOTAR/GYARTMANY. With no match the lookup returns null and .Value
                            // throws, so the catch skips the rest of that row's nodes and moves on
                            // to the next row.
                            node.Value = Config.ConfigProvider.Instance.Szotar.SelectSingleNode("SZOTAR/" + FieldConversion[i, 1] + "/ELEM[@ID='" + node.Value + "']/@MEGNEVEZES").Value;
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Blocks until the HTA process exits; any failure is reported in a message box and not
        /// rethrown.
        /// </summary>
        public void ShowDialog(System.Xml.XmlDocument Worksheet)
        {
            try
            {
                string app_dir = App.ExeDir + "\\nyomtatas";

                this.Worksheet = Worksheet.Clone() as System.Xml.XmlDocument;

                // All rewriting of the clone happens before the processing instructions are added
                // and the file is saved.
                GenerateDiagrams();
                GeneratePhotos();
                ChangeKokirDictionaryField();

                System.Xml.XmlNode xslNode = this.Worksheet.CreateProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"munkalap.xslt\"");
                this.Worksheet.InsertBefore(xslNode, this.Worksheet.DocumentElement);

                System.Xml.XmlNode xmlHeaderNode = this.Worksheet.CreateProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
                // Inserted before the stylesheet instruction so the header comes first in the
                // saved file.
                this.Worksheet.InsertBefore(xmlHeaderNode, xslNode);

                this.Worksheet.Save(app_dir + "\\munkalap.xml");

                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.WorkingDirectory = app_dir;
                process.StartInfo.FileName = app_dir + "\\index.hta";
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;

                process.Start();
                // Waits on the calling thread until the print application is closed.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                MessageBox.Show("A nyomtatás ablakot nem sikerült megnyitni a következő hiba miatt: \r\n\r\n" + ex.Message, "VelteRa3 Hiba", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
