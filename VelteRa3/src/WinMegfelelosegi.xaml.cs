/*
 * Shows a conformity declaration filled with company data and the application version from
 * configuration, and prints it. The flag constructor runs the plain one first, then appends the
 * covered measuring functions. Printing moves grdPaper onto a fixed page, writes a temporary XPS
 * file next to the executable, reopens it for printing through a DocumentViewer, then deletes it
 * and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using EldaTo.Xml;
using VelteRa3.Config;
using System.IO;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Windows.Documents;
using System.Printing;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Schema;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinMegfelelosegi.xaml
    /// </summary>
    public partial class WinMegfelelosegi : Window
    {
        /// <summary>
        /// Company data read from configuration in the constructor, used only to fill the text
        /// blocks.
        /// </summary>
        string name;
        string zip;
        string city;
        string address;

        /// <summary>
        /// Product version cut to Major.Minor.Build, dropping the revision.
        /// </summary>
        string version;

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            string tempFile = App.ExeDir + @"\megfelelosegi.xps";
            FixedDocument docTmp = new FixedDocument();
            PageContent pageContent = new PageContent();
            FixedPage page = new FixedPage();
            // WPF units are 1/96 inch, so 793 by 1122 is about 8.26 by 11.69 inches; the print
            // ticket below repeats this size.
            page.Width = 793;
            page.Height = 1122;

            

            // grdPaper must leave the Viewbox first, since an element can have only one parent and
            // Children.Add would throw otherwise; the window is hidden while its content is gone.
            vbxPaper.Child = null;
            this.Visibility = Visibility.Hidden;

            page.Children.Add(grdPaper);
            ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);

            docTmp.Pages.Add(pageContent);

            XpsDocument doc = null;

            try
            {
                // An earlier file is removed so the package is created fresh.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
                
                doc = new XpsDocument(tempFile, FileAccess.ReadWrite);
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);

                PrintTicket ticket = new PrintTicket();
                ticket.PageMediaSize = new PageMediaSize(793, 1122);
                writer.Write(docTmp.DocumentPaginator, ticket);
                // Closing flushes the package to disk, which the read-only reopen below depends
                // on.
                doc.Close();

                using (XpsDocument newdoc = new XpsDocument(tempFile, FileAccess.Read))
                {
                    DocumentViewer dv = new DocumentViewer();

                    FixedDocumentSequence fds = newdoc.GetFixedDocumentSequence();
                    dv.Document = fds;
                    // DocumentViewer.Print opens the system print dialog, so the user can still
                    // cancel here.
                    dv.Print();
                }
            }
            catch
            {
                // Errors are swallowed: the document is closed if it was opened, and the method
                // still deletes the file and closes the window.
                if (doc != null)
                {
                    doc.Close();
                }
            }


            File.Delete(tempFile);


            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The declaration names the licensed measuring functions it covers: brake, exhaust gas,
        /// opacity and CO measurement, as the station's functions say.
        /// </summary>
        public WinMegfelelosegi(bool brake, bool exhaust, bool exhaustOpacity, bool exhaustCO) : this()
        {
            // this() has already filled tbComment, including the [PAST] replacement, so the
            // sentence goes after that text; with all four flags false nothing is added.
            var funkciok = new System.Collections.Generic.List<string>();
            if (brake) funkciok.Add("fékmérés");
            if (exhaust) funkciok.Add("kipufogógáz-vizsgálat");
            if (exhaustOpacity) funkciok.Add("opacitásmérés");
            if (exhaustCO) funkciok.Add("CO-mérés");
            if (funkciok.Count > 0)
                tbComment.Text += "\r\n\r\nA nyilatkozat a következő funkciókra terjed ki: " + string.Join(", ", funkciok) + ".";
        }

        public WinMegfelelosegi()
        {
            InitializeComponent();

            Version v = new Version(System.Windows.Forms.Application.ProductVersion);
            version = v.Major + "." + v.Minor + "." + v.Build;

            XmlElement root = ConfigProvider.Instance.Converted.DocumentElement.SelectSingleNode("GLOBALIS/CEG/ADATOK") as XmlElement;
            name = root.GetValueAsString("@ROVID_NEV");
            zip = root.GetValueAsString("@IRSZ");
            city = root.GetValueAsString("@TELEPULES");
            address = root.GetValueAsString("@CIM");

            tbWsNo.Text = tbWsNo.Text.Replace("[VER]", version);
            tbSubTitle.Text = tbSubTitle.Text.Replace("[VER]", version);
            tbCompanyName.Text = name;
            tbCompanyAddress.Text = zip + " " + city + ", " + address;
            // The month is written out by the current culture.
            tbDate.Text = "Kelt: " + city + ", " + DateTime.Now.ToString("yyyy. MMMM d.");

            // Before a fixed cutoff the [PAST] marker is removed, from then on it becomes "ett";
            // the check uses the local clock.
            if (DateTime.Now < DateTime.Parse("2018-12-15"))
            {
                tbComment.Text = tbComment.Text.Replace("[PAST]", "");
            }
            else
            {
                tbComment.Text = tbComment.Text.Replace("[PAST]", "ett");
            }
            
        }
    }
}
