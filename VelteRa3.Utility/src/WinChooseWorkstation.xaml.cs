/*
 * Runs a dialog that looks for hosts on a background thread, reads the client list from the
 * database of the first host found, and hands back the license part of the entry the user picks
 * through SelectedProductLicense. The tab pages act as states (searching, not found, select,
 * error), and only code switches between them. SearchClients runs off the UI thread, so every
 * control change it makes goes through Application.Current.Dispatcher.Invoke. Closing the window
 * any other way leaves SelectedProductLicense empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using EldaTo.DataBase;
using EldaTo.Hardware;
using EldaTo.Toolbox;
using System.Xml;

namespace VelteRa3.Utility
{
    /// <summary>
    /// Interaction logic for WinChooseWorkstation.xaml
    /// </summary>
    public partial class WinChooseWorkstation : Window
    {
        /// <summary>
        /// Stays "" unless btnSelect_Click accepts a list entry, so callers can test for "" to tell
        /// a cancel from a choice.
        /// </summary>
        public string SelectedProductLicense = "";
        SynchronizationContext Context;
        /// <summary>
        /// Passed to FindHosts as its third argument.
        /// </summary>
        int FindHostTime = 5000;
        FingerPrintOfPC fingerprint;
        string ProductLicense = "";
        SearchHost Hosts;
        string[] Kliensek;
        string Host = "";
        Thread SearchHostThread;


        public WinChooseWorkstation(SynchronizationContext context)
        {
            InitializeComponent();
            Context = context;
            //A fülek fejléceinek elrejtése, a lapokat a kód váltja
            Style TabContainerStye = new Style();
            TabContainerStye.Setters.Add(new Setter(TabItem.VisibilityProperty, Visibility.Collapsed));
            tclTabs.ItemContainerStyle = TabContainerStye;
            // An owned window stays above the main window and is minimized together with it.
            Owner = Application.Current.MainWindow;
        }

        private void btnCancelSearch_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnTryAgain_Click(object sender, RoutedEventArgs e)
        {
            // The searching page is shown first, and SearchClients later replaces it with the
            // result page; a background thread does not keep the process alive once the app exits.
            this.tclTabs.SelectedItem = tabSearching;
            SearchHostThread = new Thread(SearchClients);
            SearchHostThread.IsBackground = true;
            SearchHostThread.Start();
        }

        private void btnCancelNotFound_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            if (this.lsbClients.SelectedItem == null)
            {
                MessageBox.Show("Először klienst kell választani a listából!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The license is whatever follows the last comma, e.g. "GEP1, ABC123" gives "ABC123",
            // so a comma inside the name does not shift it.
            string[] lines = this.lsbClients.SelectedItem.ToString().Split(',');
            SelectedProductLicense = lines.Last().Trim();
            Close();
        }

        private void btnCancelSelect_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCancelError_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.tclTabs.SelectedItem = tabSearching;
            SearchHostThread = new Thread(SearchClients);
            SearchHostThread.IsBackground = true;
            SearchHostThread.Start();
        }

        private void SearchClients()
        {
            try
            {
                // This runs on the worker thread, so the UI is touched only inside
                // Dispatcher.Invoke.
                FingerPrintOfPC fp;
                fingerprint = fp = new FingerPrintOfPC();
                string WorkstationProductLicense = "";
                try
                {
                    IniFile ini = new IniFile(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\VelteRa3.ini");
                    WorkstationProductLicense = ini.GetString("beallitasok", "ProductLicense", "");
                }
                catch
                { }
                // A missing or unreadable ini file leaves the license empty, and this check keeps
                // it a non-null string whatever GetString returns.
                if (WorkstationProductLicense == null)
                    WorkstationProductLicense = "";
                ProductLicense = WorkstationProductLicense;

                SearchHost Hosts = new SearchHost(Context);
                Hosts.FindHosts(fp.Hashstring, WorkstationProductLicense, FindHostTime);
                this.Hosts = Hosts;
                // With no host, the not-found page lets the user retry through btnTryAgain_Click.
                if (Hosts.AllHost.Count == 0)
                {
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        tclTabs.SelectedItem = tabNotFound;
                    });
                    return;
                }
                // Only the first host found is used, and HostIP is assigned before
                // wcfDatabase.GetNewInstance is called.
                this.Host = Hosts.AllHost[0];
                wcfBase.HostIP = this.Host;
                IBaseX db = AT3DB_Access.OpenAT3DB(wcfDatabase.GetNewInstance(null).DatabaseAddress.DataSource);
                Kliensek = MakeCliensList(db);
                Application.Current.Dispatcher.Invoke(delegate
                {
                    // Clearing the list first means a retry replaces the earlier results instead
                    // of adding to them.
                    lsbClients.SelectedItem = null;
                    lsbClients.Items.Clear();
                    foreach (string s in Kliensek)
                        lsbClients.Items.Add(s);
                    tclTabs.SelectedItem = tabSelect;
                });
            }
            catch (Exception e)
            {
                // Any exception from fingerprinting, the host search or the database lands on the
                // error page with its message.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    tblError.Text = "Hiba: " + e.Message;
                    tclTabs.SelectedItem = tabError;
                });
            }
        }

        private string NodeValue(XmlNode node, string Xpath)
        {
            try
            {
                // SelectSingleNode returns null when nothing matches, and reading .Value then
                // throws, so any missing node or attribute gives "".
                return node.SelectSingleNode(Xpath).Value;
            }
            catch
            { }
            return "";
        }

        private string[] MakeCliensList(EldaTo.DataBase.IBaseX bdb)
        {
            List<string> Liensek = new List<string>();
            try
            {
                // Only the first KONFIG whose AZONOSITO is not 'default' is read. Any exception
                // ends the scan, and the entries collected so far are returned, possibly none.
                XmlNode konfig = bdb.QueryToXml(@"ROOT/KONFIG[@AZONOSITO != 'default']")[0];
                foreach (XmlNode gep in konfig.SelectNodes(@"KONFIG/LOKALIS/GEP"))
                {
                    string s = NodeValue(gep, "NEV/@ERTEK");
                    s += ", " + NodeValue(gep, "TERMEKKOD/@ERTEK");
                    Liensek.Add(s);
                }
            }
            catch
            { }
            return Liensek.ToArray();
        }
    }
}
