/*
 * Searches stored worksheets in a BaseX database by ID, plate number, chassis number or owner
 * name. It can add a copy of a found worksheet's latest inspection, or a new empty worksheet, to
 * the shared worksheet collection. The ResultColumns table drives the search lines, the grid
 * columns, the XQuery filter and return clause, and the mapping of result attributes back into
 * COLUMNi attributes. Each database action opens its own connection and closes it in a finally
 * block. Printing writes a time value to a data file, shows the print window for the chosen
 * worksheet, then deletes the file.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using EldaTo.Xml;
using System.Xml;
using VelteRa3.Config;
using VelteRa3.Worksheet;
using VelteRa3.Utility;

namespace VelteRa3
{
    public partial class WinKartonozo : Window
    {
        /// <summary>
        /// Source of the result grid; RunSearch replaces its document on each search.
        /// </summary>
        XmlDataProvider ResultWorksheet;
        /// <summary>
        /// Holds the SEARCH/LINE elements whose TEXT attributes MakeWhere reads as search terms.
        /// </summary>
        XmlDataProvider dpSearchBox;

        // Columns: search field name, header, XPath on the worksheet, attribute name in the search result
        string[,] ResultColumns = {   { "Munkalap",      "Azon.",     "@AZONOSITO",                      "AZONOSITO" }, 
                                      { "Rendszám",      "Rendszám",  "VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM",        "RENDSZAM" }, 
                                      { "Alvázszám",     "Alvázszám", "VIZSGALATOK/VIZSGALAT[last()]/JARMU/@ALVAZSZAM",       "ALVAZSZAM" },
                                      { "Tulajdonos",    "Tulajdonos","VIZSGALATOK/VIZSGALAT[last()]/TULAJDONOS/@NEV",        "NEV" },
                                     };

        public WinKartonozo()
        {
            InitializeComponent();

            ResultWorksheet = this.FindResource("dpResultWorksheet") as XmlDataProvider;
            dpSearchBox = this.FindResource("dpSearchBox") as XmlDataProvider;

            // Must be filled before any search, since MakeWhere reads this document.
            dpSearchBox.Document = MakeSearchBoxes();


            RefreshGridView();
        }

        /// <summary>
        /// For each ResultColumns row, a new LINE is started with new() and completed through
        /// last(), e.g. row 1 gives NAME "Rendszám", INDEX 1 and an empty TEXT. INDEX ties the line
        /// back to its table row.
        /// </summary>
        XmlDocument MakeSearchBoxes()
        {
            XmlExtendedDocument d = new XmlExtendedDocument();

            for (int i = 0; i < ResultColumns.GetLength(0); i++)
            {
                d.AddNodeWithPath("SEARCH/LINE[new()]/@NAME", ResultColumns[i, 0]);
                d.AddNodeWithPath("SEARCH/LINE[last()]/@INDEX", i);

                d.AddNodeWithPath("SEARCH/LINE[last()]/@TEXT", "");
            }

            return d;
        }

        /// <summary>
        /// One-way XPath binding on the grid row item; the returned column lets callers swap in a
        /// cell template.
        /// </summary>
        private GridViewColumn addColumn(GridView grid, string header, string Xpath)
        {
            GridViewColumn Col = new GridViewColumn();
            Binding bind = new Binding();
            bind.XPath = Xpath;
            bind.Mode = BindingMode.OneWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            Col.Header = header;
            Col.DisplayMemberBinding = bind;
            grid.Columns.Add(Col);

            return Col;
        }

        private void RefreshGridView()
        {
            gvResult.Columns.Clear();

            for (int i = 0; i < ResultColumns.GetLength(0); i++)
            {
                // Column i binds to @COLUMNi, the attribute RunSearch writes for row i, so both
                // depend on the same row order.
                addColumn(gvResult, ResultColumns[i, 1], "@COLUMN" + i);
            }

            GridViewColumn col;
            col = addColumn(gvResult, "", "");
            // WPF ignores CellTemplate while DisplayMemberBinding is set, so the binding is
            // cleared before the print button template is applied.
            col.DisplayMemberBinding = null;
            col.CellTemplate = this.FindResource("dtPrintButton") as DataTemplate;

            // The second header-less column holds the add button.
            col = addColumn(gvResult, "", "");
            col.DisplayMemberBinding = null;
            col.CellTemplate = this.FindResource("dtAddButton") as DataTemplate;
        }
        string MakeWhat()
        {
            string what = "";
            for (int i = 0; i < ResultColumns.GetLength(0); i++)
            {
                what += "$m/" + ResultColumns[i, 2];
                if (i < ResultColumns.GetLength(0) - 1)
                {
                    what += ", ";
                }
            }
            return " return <RESULT>{" + what + "}</RESULT>";
        }

        /// <summary>
        /// Prepares text for a single-quoted XQuery string literal, where an apostrophe is doubled
        /// and &amp; starts an entity reference, e.g. O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeQueryString(string text)
        {
            return text.Replace("&", "&amp;").Replace("'", "''");
        }

        string MakeWhere()
        {
            StringBuilder where = new StringBuilder();

            bool first = true;
            int index;
            foreach (XmlExtendedElement n in dpSearchBox.Document.SelectNodes("SEARCH/LINE"))
            {
                if (n.GetAttributeValue("@TEXT").Length > 0)
                {
                    index = -1;
                    try
                    {
                        // An unparsable INDEX becomes -1, and the range check below then skips the
                        // line.
                        index = int.Parse(n.GetAttributeValue("@INDEX"));
                    }
                    catch
                    {
                        index = -1;
                    }
                    if (index > -1 && index < ResultColumns.GetLength(0))
                    {
                        if (first)
                        {
                            where.Append(" where");
                        }
                        else
                        {
                            where.Append(" and");
                        }

                        where.AppendFormat(" (starts-with($m/{0}, upper-case('{1}')))", ResultColumns[index, 2], EscapeQueryString(n.GetAttributeValue("@TEXT").ToUpper()));
                        first = false;
                    }
                }
            }

            return where.ToString();
        }

        /// <summary>
        /// An empty filter clears the results without querying. The query is "for $m in
        /// ROOT/MUNKALAP" followed by the where clause and the return clause, and it runs behind a
        /// progress wheel.
        /// </summary>
        private void RunSearch()
        {
            EldaTo.DataBase.BaseX DB = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                string reString = MakeWhere();
                if (reString == "")
                {
                    XmlExtendedDocument d = new XmlExtendedDocument();
                    ResultWorksheet.Document = d;
                    return;
                }
                XmlDocument[] docs;
                using (new ProgressWheel("Keresés..."))
                {
                    docs = DB.QueryToXml("for $m in ROOT/MUNKALAP" + MakeWhere() + MakeWhat());
                }
                XmlExtendedDocument finalDoc = new XmlExtendedDocument();


                if (docs == null || docs.Count() == 0)
                {
                    // After the message the loop finds nothing, so finalDoc stays empty and the
                    // grid is cleared.
                    MessageBox.Show("Nincs találat.");
                }

                foreach (XmlDocument r in docs)
                {
                    XmlExtendedDocument d = new XmlExtendedDocument();
                    d.LoadXml(r.DocumentElement.OuterXml);

                    // Print_Click and Add_Click later read a worksheet ID from the button's Tag as
                    // an XmlAttribute.
                    finalDoc.AddNodeWithPath("LISTA/MUNKALAP[new()]/@AZONOSITO", r.DocumentElement.Attributes["AZONOSITO"].Value);
                    for (int i = 0; i < ResultColumns.GetLength(0); i++)
                    {
                        // A result without one of the attributes leaves that COLUMNi out, so its
                        // cell shows empty.
                        if (r.DocumentElement.Attributes[ResultColumns[i, 3]] != null)
                        {
                            finalDoc.AddNodeWithPath("LISTA/MUNKALAP[last()]/@COLUMN" + i, r.DocumentElement.Attributes[ResultColumns[i, 3]].Value);
                        }
                    }
                }

                ResultWorksheet.Document = finalDoc;
            }
            catch
            {
            }
            finally
            {
                // Runs on success, on an early return and after a swallowed exception; in the
                // failure case the grid keeps its previous results.
                if (DB != null)
                {
                    DB.Close();
                }
            }
        }

        /// <summary>
        /// The Tag must be an XmlAttribute holding the worksheet ID. The first query result is
        /// used, and a failed or empty query leaves d null, which ends the handler quietly.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            Button c = sender as Button;

            if (c == null)
            {
                return;
            }

            if (c.Tag.ToString().Length == 0)
            {
                return;
            }

            XmlDocument d = null;

            EldaTo.DataBase.BaseX DB = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                d = DB.QueryToXml("ROOT/MUNKALAP[@AZONOSITO = '{0}']", EscapeQueryString((c.Tag as XmlAttribute).Value.ToString()))[0];
            }
            catch
            {
                d = null;
            }
            finally
            {
                if (DB != null)
                {
                    DB.Close();
                }
            }

            if (d == null)
            {
                return;
            }

            string dataPath = App.ExeDir + "\\nyomtatas\\data.txt";
            try
            {
                // Takes the first 10 characters of a config attribute; a shorter or missing value
                // throws and lands in the write-error message.
                string ora = FullConfigProvider.GetFullConfig().SelectSingleNode("KONFIG/GLOBALIS/KOKIR/ORAPERC_BEKAPCSOL/@ERTEK").Value.Substring(0, 10);
                // The file sits in the nyomtatas folder under the exe directory and exists only
                // while the print window is open.
                File.WriteAllText(dataPath, "<root>" + ora + "</root>");
            }
            catch
            {
                MessageBox.Show("Időadat írási hiba.");
                return;
            }

            WinPrint p = new WinPrint();
            // Modal, so the deletion below waits until the print window closes.
            p.ShowDialog(d);

            try
            {
                File.Delete(dataPath);
            }
            catch
            {
                MessageBox.Show("Időadat törlési hiba.");
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            WorksheetCollection<Worksheetclass> wsc = (WorksheetCollection<Worksheetclass>)((ObjectDataProvider)this.FindResource("dpWorksheetCollection")).ObjectInstance;
            // The 100-worksheet limit is checked before anything is loaded.
            if (wsc.Count >= 100)
            {
                MessageBox.Show("Egyszerre maximum 100 munkalap vehető fel a sorra.", "Hiba");
                return;
            }


            Button c = sender as Button;
            if (c == null)
            {
                return;
            }

            if (c.Tag.ToString().Length == 0)
            {
                return;
            }

            EldaTo.DataBase.BaseX DB = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                Worksheetclass n = new Worksheetclass();

                Worksheetclass original = new Worksheetclass();
                // Loads the chosen worksheet by the ID in the button's Tag; if loading fails,
                // nothing happens.
                if (original.LoadFromDatabase((c.Tag as XmlAttribute).Value.ToString()))
                {
                    //Van-e már ilyen rendszámú a ws-ben
                    bool exists = false;
                    // Compares the plate number of the latest inspection against every queued
                    // worksheet.
                    foreach (Worksheet.Worksheetclass w in wsc)
                    {
                        if (w.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM") == original.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM"))
                        {
                            exists = true;
                        }
                    }

                    // A duplicate proceeds only if the user answers OK; Cancel leaves the
                    // collection unchanged.
                    if (exists && MessageBox.Show("Ezzel a rendszámmal már fel van véve egy jármű a sorra.\r\n\r\nBiztosan folytatja?","FIGYELEM!",MessageBoxButton.OKCancel,MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                    {
                        exists = false;
                    }

                    if (!exists)
                    {
                        // The copy gets its own new ID and only the latest VIZSGALAT, imported
                        // deeply from the loaded worksheet.
                        n.GenerateWorksheetID();
                        XmlNode vizs = n.AddNodeWithPath("MUNKALAP/VIZSGALATOK");
                        XmlNode ch = n.ImportNode(original.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]"), true);
                        vizs.AppendChild(ch);

                        XmlNode m = n.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK");
                        if (m != null)
                        {
                            // Drops the copied inspection's MERESEK so the new worksheet starts
                            // without measurement results.
                            m.ParentNode.RemoveChild(m);
                        }
                        n.FillWithNonExistingDefaults();

                        // The worksheet is queued and the window closed only after a successful
                        // save; any exception leaves the window open.
                        if (n.SaveToDatabase())
                        {
                            wsc.Add(n);
                            this.Close();
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (DB != null)
                {
                    DB.Close();
                }
            }
        }

        /// <summary>
        /// Creates an empty worksheet with a new ID and defaults, then queues it and closes the
        /// window only after a successful save.
        /// </summary>
        private void btnUjMunkalap_Click(object sender, RoutedEventArgs e)
        {

            EldaTo.DataBase.BaseX DB = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {

                WorksheetCollection<Worksheetclass> wsc = (WorksheetCollection<Worksheetclass>)((ObjectDataProvider)this.FindResource("dpWorksheetCollection")).ObjectInstance;
                Worksheetclass n = new Worksheetclass();

                n.GenerateWorksheetID();
                n.FillWithNonExistingDefaults();

                if (n.SaveToDatabase())
                {
                    wsc.Add(n);
                    this.Close();
                }
            }
            catch
            {
            }
            finally
            {
                if (DB != null)
                {
                    DB.Close();
                }
            }
        }

        private void SearchBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in a search box runs the same search as the search button.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                RunSearch();
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            RunSearch();
        }

        private void btnBezaras_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
