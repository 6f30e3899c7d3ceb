/*
 * Lets the user search stored worksheets by the filters listed in ResultColumns, show up to 50
 * hits, print one, or copy one into the shared worksheet list. The ResultColumns table drives
 * every step. MakeSearchBoxes builds one search line per row. RefreshGridView builds one grid
 * column per non-date row, plus two button columns. MakeWhere turns the filled search lines into
 * an XQuery where clause. RunSearch first counts the matches with that clause, then fetches the
 * matching MUNKALAP elements without FOTOK and flattens each into a LISTA/MUNKALAP row whose
 * @COLUMNn attributes feed the grid. Add_Click and btnUjMunkalap_Click save a new worksheet, add
 * it to the dpWorksheetCollection resource and close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using EldaTo.Toolbox;
using VelteRa3.Worksheet;
using VelteRa3.Utility;
using EldaTo.DataBase;
using System.Text;
using VelteRa3.Config;

namespace VelteRa3
{
    using EldaTo.Xml;

    public partial class WinKartonozo : Window
    {
        #region members

        /// <summary>
        /// Source of the result grid; RunSearch replaces its Document with a new LISTA document
        /// after each search.
        /// </summary>
        System.Windows.Data.XmlDataProvider ResultWorksheet;
        System.Windows.Data.XmlDataProvider dpSearchBox;
        string[,] ResultColumns = new string[,]{
            { "Munkalap #", "#", "@AZONOSITO", "string" },
            { "Rendszám", "Rendszám", "VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM", "string" },
            { "Alvázszám", "Alvázszám", "VIZSGALATOK/VIZSGALAT[last()]/JARMU/@ALVAZSZAM", "string" },
            { "Tulajdonos", "Tulajdonos", "VIZSGALATOK/VIZSGALAT[last()]/TULAJDONOS/@NEV", "string" },
            { "Dátum -tól", "tól", "VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/*/MERES/@KELT", "date" },
            { "Dátum -ig", "ig", "VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/*/MERES/@KELT", "date" }
        };

        #endregion

        public WinKartonozo()
        {
            InitializeComponent();
            // Resources can only be found after InitializeComponent. The grid columns are built
            // once here; later searches only swap the provider's document.
            ResultWorksheet = (System.Windows.Data.XmlDataProvider)FindResource("dpResultWorksheet");
            dpSearchBox = (System.Windows.Data.XmlDataProvider)FindResource("dpSearchBox");
            dpSearchBox.Document = MakeSearchBoxes();
            RefreshGridView();
        }

        #region private methods

        /// <summary>
        /// Keresőmezők összeállítása
        /// </summary>
        /// <returns></returns>
        private XmlDocument MakeSearchBoxes()
        {
            // Produces one SEARCH/LINE per ResultColumns row with its label, its row index and an
            // empty TEXT for the user to fill in. For example, row 4 gives the NAME "Dátum -tól"
            // with INDEX 4, which MakeWhere uses to find the row again.
            XmlExtendedDocument xDoc = new XmlExtendedDocument();
            for (int i = 0; i < ResultColumns.GetLength(0); i++)
            {
                xDoc.AddNodeWithPath("SEARCH/LINE[new()]/@NAME", ResultColumns[i, 0]);
                xDoc.AddNodeWithPath("SEARCH/LINE[last()]/@INDEX", i);
                xDoc.AddNodeWithPath("SEARCH/LINE[last()]/@TEXT", "");
            }
            return xDoc;
        }

        /// <summary>
        /// Appends a one-way, XPath-bound column to grid and returns it, so callers can replace the
        /// binding with a cell template.
        /// </summary>
        GridViewColumn addColumn(GridView grid, string header, string Xpath)
        {
            GridViewColumn gc = new GridViewColumn();
            Binding bind = new Binding();
            bind.XPath = Xpath;
            bind.Mode = BindingMode.OneWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            gc.Header = header;
            gc.DisplayMemberBinding = bind;
            grid.Columns.Add(gc);
            return gc;
        }

        void RefreshGridView()
        {
            // Clearing first keeps repeated calls from adding duplicate columns.
            gvResult.Columns.Clear();
            XmlExtendedDocument xdoc = (XmlExtendedDocument)ResultWorksheet.Document;
            for (int i = 0; i < ResultColumns.GetLength(0); i++)
            {
                // Date rows are skipped, but the binding keeps the row index i, so the six rows
                // bind @COLUMN0 through @COLUMN3, the same attributes RunSearch writes.
                if (ResultColumns[i, 3] != "date")
                    addColumn(gvResult, ResultColumns[i, 1], "@COLUMN" + i);
            }

            // For the button columns the header stays blank and DisplayMemberBinding is set to
            // null, because WPF uses CellTemplate only when no DisplayMemberBinding is set.
            GridViewColumn gc1 = addColumn(gvResult, "", "");
            gc1.DisplayMemberBinding = null;
            gc1.CellTemplate = (System.Windows.DataTemplate)FindResource("dtPrintButton");

            GridViewColumn gc2 = addColumn(gvResult, "", "");
            gc2.DisplayMemberBinding = null;
            gc2.CellTemplate = (System.Windows.DataTemplate)FindResource("dtAddButton");
        }

        /// <summary>
        /// XQuery függvény a megadott nevű elemek eltávolításához
        /// </summary>
        /// <returns></returns>
        string MakeRemoveFunction()
        {
            // Defines an XQuery function that rebuilds an element with all its attributes and
            // recursively drops any child element whose name is in $remove-names. RunSearch puts
            // it in front of the fetch query so that MakeWhat can call it.
            return "declare function local:remove-elements($input as element(), $remove-names as xs:string*) as element()\r\n"
                    + "                    {\r\n"
                    + "                        element {node-name($input) }\r\n"
                    + "                            {$input/@*,\r\n"
                    + "                            for $child in $input/node()[not(name(.)=$remove-names)]\r\n"
                    + "                                return\r\n"
                    + "                                    if ($child instance of element())\r\n"
                    + "                                    then local:remove-elements($child, $remove-names)\r\n"
                    + "                                    else $child\r\n"
                    + "                            }\r\n"
                    + "                    }; ";
        }
        /// <summary>
        /// XQuery kérdés (return rész)
        /// </summary>
        /// <returns></returns>
        string MakeWhat()
        {
            // Each matching MUNKALAP is returned with its FOTOK subtrees removed.
            return "return local:remove-elements($m, 'FOTOK')";
        }

        /// <summary>
        /// XQuery kérdés (return rész a darabszám lekérdezéshez)
        /// </summary>
        /// <returns></returns>
        string MakeWhatForCount()
        {
            // The count query returns one attribute per match, which is all QueryResultCount
            // needs.
            return "return $m/@AZONOSITO";
        }

        /// <summary>
        ///  XQuery kérdés (where rész)
        /// </summary>
        /// <returns></returns>
        string MakeWhere()
        {
            // Adds one condition for each search line that has a non-empty TEXT and a valid INDEX.
            // The first condition starts with "where", the rest with "and", and each ends with a
            // space so the return clause can follow directly. With no filled line the result is an
            // empty string, which RunSearch treats as "no search". For example, plate text abc
            // alone gives: where (starts-with($m/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM,
            // upper-case('ABC'))).
            StringBuilder where = new StringBuilder();
            bool whereEmpty = true;
            foreach (XmlExtendedElement Elem in dpSearchBox.Document.SelectNodes("SEARCH/LINE"))
            {
                if (Elem.GetAttributeValue("@TEXT").Length > 0)
                {
                    // An INDEX that does not parse, or that falls outside the table, skips the
                    // line without failing.
                    int index = -1;
                    try
                    { index = int.Parse(Elem.GetAttributeValue("@INDEX")); }
                    catch { index = -1; }
                    if ((index > -1) && (index < ResultColumns.GetLength(0)))
                    {
                        if (whereEmpty) where.Append("where ");
                        else where.Append("and ");
                        // Date bounds are compared as "s" strings (yyyy-MM-ddTHH:mm:ss). Because
                        // the path returns every @KELT, one matching measurement is enough. Text
                        // conditions are prefix matches: the input is upper-cased, & becomes &amp;
                        // and ' is doubled so it stays inside the XQuery string literal.
                        // DateTime.Parse throws on unreadable text.
                        if (ResultColumns[index, 3] == "date")
                        {
                            // The upper bound is moved to the last millisecond of the given day,
                            // which formats as 23:59:59, so the whole day is included. The lower
                            // bound is midnight at the start of the day.
                            if (ResultColumns[index, 0].Contains("ig"))
                                where.AppendFormat("($m/{0} <= '{1}') ", ResultColumns[index, 2], DateTime.Parse(Elem.GetAttributeValue("@TEXT")).Date.AddDays(1).AddMilliseconds(-1).ToString("s"));
                            else
                                where.AppendFormat("($m/{0} >= '{1}') ", ResultColumns[index, 2], DateTime.Parse(Elem.GetAttributeValue("@TEXT")).Date.ToString("s"));
                        }
                        else
                            where.AppendFormat("(starts-with($m/{0}, upper-case('{1}'))) ", ResultColumns[index, 2], Elem.GetAttributeValue("@TEXT").ToUpper().Replace("&", "&amp;").Replace("'", "''"));
                        whereEmpty = false;
                    }
                }
            }
            return where.ToString();
        }


        /// <summary>
        /// Keresés elindítása
        /// </summary>
        void RunSearch()
        {
            ProgressWheel pw = null;
            // A connection is opened for each search. The finally block closes it and disposes the
            // progress wheel on every path, early returns included.
            IBaseX baseX = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                // With no filter filled in, an empty LISTA is shown and the database is not
                // queried.
                if (MakeWhere() == "")
                {
                    XmlExtendedDocument Res = new XmlExtendedDocument();
                    Res.AddRootElement("LISTA");
                    ResultWorksheet.Document = Res;
                    return;
                }

                using (pw = new ProgressWheel("Keresés..."))
                {
                    // MakeWhere is called again for each query, so both queries read the current
                    // search boxes.
                    int count = baseX.QueryResultCount("for $m in ROOT/MUNKALAP " + MakeWhere() + MakeWhatForCount());
                    // Zero hits and more than 50 hits both stop before the heavier fetch. The
                    // wheel is disposed before each message is shown.
                    if (count == 0)
                    {
                        pw.Dispose();
                        MessageBox.Show("Nincs találat!");
                        return;
                    }
                    if (count > 50)
                    {
                        pw.Dispose();
                        MessageBox.Show("Túl sok találat van, szűkítse a keresést!");
                        return;
                    }
                    // The function declaration must come before the FLWOR expression that uses it
                    // in MakeWhat.
                    XmlDocument[] arrXml = baseX.QueryToXml(MakeRemoveFunction() + "for $m in ROOT/MUNKALAP " + MakeWhere() + MakeWhat());
                    XmlExtendedDocument Res = new XmlExtendedDocument();
                    foreach (XmlDocument wsTemp in arrXml)
                    {
                        XmlExtendedDocument ws1 = new XmlExtendedDocument();
                        ws1.LoadXml(wsTemp.DocumentElement.OuterXml);

                        // Each hit becomes one LISTA/MUNKALAP row with its @AZONOSITO and one
                        // @COLUMNi per non-date row, each value read from the hit's root element
                        // with that row's XPath.
                        Res.AddNodeWithPath("LISTA/MUNKALAP[new()]/@AZONOSITO", wsTemp.DocumentElement.Attributes["AZONOSITO"].Value);
                        for (int i = 0; i < ResultColumns.GetLength(0); i++)
                        {
                            if (ResultColumns[i, 3] != "date")
                                Res.AddNodeWithPath("LISTA/MUNKALAP[last()]/@COLUMN" + i, wsTemp.DocumentElement.GetValueAsString(ResultColumns[i, 2]));
                        }
                    }
                    // Setting Document on the provider updates the grid bound to it.
                    ResultWorksheet.Document = Res;
                }
            }
            catch
            {
            }
            finally
            {
                if (baseX != null)
                    baseX.Close();
                if (pw != null)
                    pw.Dispose();
            }
        }

        #endregion

        #region Click Methods

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag is expected to be the row's AZONOSITO attribute; an empty Tag does
            // nothing.
            Button btn = sender as Button;
            if (btn == null) return;
            if (btn.Tag.ToString().Length == 0) return;
            XmlDocument doc = null;
            IBaseX baseX = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                // The id is escaped the same way as the text filters and passed to QueryToXml
                // separately from the query. Any failure, including an empty result where [0]
                // throws, leaves doc null, and then nothing is printed.
                doc = baseX.QueryToXml("ROOT/MUNKALAP[@AZONOSITO = '{0}']", (btn.Tag as XmlAttribute).Value.ToString().Replace("&", "&amp;").Replace("'", "''"))[0];
            }
            catch
            {
                doc = null;
            }
            finally
            {
                if (baseX != null)
                    baseX.Close();
            }
            if (doc == null) return;
            // The print window opens as a dialog owned by this one.
            PrintWindow pw = new PrintWindow(doc, false);
            pw.Owner = this;
            pw.ShowDialog();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // The shared worksheet list comes from the application resources and holds at most 100
            // entries.
            WorksheetCollection<Worksheetclass> worksheetCollection = (WorksheetCollection<Worksheetclass>)((System.Windows.Data.ObjectDataProvider)FindResource("dpWorksheetCollection")).ObjectInstance;
            if (worksheetCollection.Count >= 100)
            {
                MessageBox.Show("Egyszerre maximum 100 munkalap vehető fel a sorra.", "Hiba");
                return;
            }
            Button btn = sender as Button;
            if (btn == null) return;
            if (btn.Tag.ToString().Length == 0) return;
            IBaseX baseX = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);

            try
            {
                Worksheetclass testWork = new Worksheetclass();
                Worksheetclass printWork = new Worksheetclass();
                // printWork is the stored worksheet that is copied from; testWork is the new
                // worksheet built from it.
                if (printWork.LoadFromDatabase((btn.Tag as XmlAttribute).Value.ToString()))
                {
                    bool reg = false;
                    // reg is set when any queued worksheet has the same plate as the last exam of
                    // the source.
                    foreach (Worksheetclass wsc in worksheetCollection)
                    {
                        if (wsc.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM") ==
                            printWork.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM"))
                            reg = true;
                    }
                    // Choosing OK clears reg so the copy goes ahead; Cancel leaves it set and
                    // nothing is added.
                    if ((reg) && (MessageBox.Show("Ezzel a rendszámmal már fel van véve egy jármű a sorra.\r\n\r\nBiztosan folytatja?",
                        "FIGYELEM!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK))
                        reg = false;
                    if (!reg)
                    {
                        // The new worksheet gets its own id, then a deep copy of the source's last
                        // VIZSGALAT under its own VIZSGALATOK.
                        testWork.GenerateWorksheetID();

                        XmlNode newVizsg = testWork.AddNodeWithPath("MUNKALAP/VIZSGALATOK");
                        XmlNode newNode = testWork.ImportNode(printWork.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]"), true);
                        newVizsg.AppendChild(newNode);

                        // The copied MERESEK element is removed, so the new worksheet starts
                        // without measurements.
                        XmlNode selMeres = testWork.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK");
                        if (selMeres != null)
                            selMeres.ParentNode.RemoveChild(selMeres);

                        // Defaults fill in the missing parts first; LSZE_ROGZ is set to 16 only if
                        // it is still empty after that.
                        testWork.FillWithNonExistingDefaults();
                        if (testWork.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@LSZE_ROGZ") == "")
                            testWork.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@LSZE_ROGZ", "16");
                        // The worksheet is added and the window closed only after a successful
                        // save.
                        if (testWork.SaveToDatabase())
                        {
                            worksheetCollection.Add(testWork);
                            Close();
                        }
                    }
                }

            }
            catch
            {
            }
            finally
            {
                if (baseX != null)
                    baseX.Close();
            }
        }

        private void btnUjMunkalap_Click(object sender, RoutedEventArgs e)
        {
            IBaseX baseX = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                WorksheetCollection<Worksheetclass> worksheetCollection = (WorksheetCollection<Worksheetclass>)((System.Windows.Data.ObjectDataProvider)FindResource("dpWorksheetCollection")).ObjectInstance;
                // Builds a blank worksheet with a new id and defaults. It follows the same save,
                // add and close order as Add_Click, but without the 100-entry check.
                Worksheetclass testWork = new Worksheetclass();
                testWork.GenerateWorksheetID();
                testWork.FillWithNonExistingDefaults();
                if (testWork.SaveToDatabase())
                {
                    worksheetCollection.Add(testWork);
                    Close();
                }
            }
            catch
            {
            }
            finally
            {
                if (baseX != null)
                       baseX.Close();
            }      
        }
        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in a search box runs the same search as the search button.
            if (e.Key == Key.Return)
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
        #endregion


    }
}
