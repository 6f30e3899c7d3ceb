/*
 * Lets the user view and save licence settings, but only after the company data in the
 * configuration passes validation; if it fails, only the company data panel is shown. Loading and
 * saving run from one-shot 200 ms Windows Forms timers, so the busy panel can be shown and laid
 * out before the blocking work starts on the UI thread. The first tick creates the
 * LicenceProvider, binds its Tabla document to the dpLicenceProvider resource and builds the grid
 * columns. The purchase tick calls Save on that same Provider, so it needs the first tick to have
 * run.
 */
using VelteRa3.Config;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using wf= System.Windows.Forms;

namespace VelteRa3
{
    using EldaTo.Xml;

    /// <summary>
    /// Interaction logic for UILicenceShop.xaml
    /// </summary>
    public partial class UILicenceShop : UserControl
    {
        /// <summary>
        /// Created in the synchronisation tick; every later step reads its Tabla or calls its Save.
        /// </summary>
        VelteRa3.Config.LicenceProvider Provider;
        System.Windows.Forms.Timer tSzinkronizalasStart = null;
        System.Windows.Forms.Timer tVasarlasStart = null;
               

        public UILicenceShop()
        {
            InitializeComponent();
       }

         #region Startup
       private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            gMain.Visibility = Visibility.Hidden;
            // Invalid company data stops here, before either timer is created, so neither loading
            // nor purchasing can start.
            if (!CompanyDataOK(ConfigProvider.Instance.Converted.SelectSingleNode("KONFIG/GLOBALIS/CEG")))
            {
                gCegadatok.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                gSzinkronizalas.Visibility = Visibility.Visible;
            }
            tSzinkronizalasStart = new wf.Timer() { Interval = 200 };
            tSzinkronizalasStart.Tick += new EventHandler(tSzinkronizalasStart_Tick);
            tSzinkronizalasStart.Start();

            // Created but not started; btnVasarlas_Click starts it.
            tVasarlasStart = new wf.Timer() { Interval = 200 };
            tVasarlasStart.Tick += new EventHandler(tVasarlasStart_Tick);
        }


        /// <summary>
        /// Returns true, if all company data is OK
        /// </summary>
        /// <param name="cegNode"></param>
        /// <returns></returns>
        public static bool CompanyDataOK(XmlNode cegNode)
        {
            // Each check returns false on its own failure, so result is only returned when all
            // four checks pass.
            bool result = true;
            string rovidNev = cegNode.GetValueAsString("ADATOK/@ROVID_NEV");
            string iranyitoszam = cegNode.GetValueAsString("ADATOK/@IRSZ");
            string telepules = cegNode.GetValueAsString("ADATOK/@TELEPULES");
            string cim = cegNode.GetValueAsString("ADATOK/@CIM");

            int tempInt;
            // name error check
            if (rovidNev.Length < 6 || rovidNev.Split(' ').Length < 2)
            {
                return false;
            }
            // postal code error check
            if (iranyitoszam.Length != 4 || !int.TryParse(iranyitoszam, out tempInt) )
            {
                return false;
            }

            // city error check
            if (telepules.Length < 3)
            {
                return false;
            }

            // address error check
            if(cim.Length < 8 || cim.Split(' ').Length < 2 )
            {
                return false;
            }
            
            return result;
        }

        /// <summary>
        /// Gives the same four rules as CompanyDataOK, in Hungarian, for display to the user.
        /// </summary>
        public static string CompanyDataHelp()
        {
            string helpErrorMessage =
                " - A rövid cégnév legalább két szó, melyek a szóközzel együtt legalább 6 karaktert tesznek ki.\r\n" +
                " - Az irányítószám pontosan négy karakter, melyek csak számjegyek lehetnek.\r\n" +
                " - A település neve legalább három karakter.\r\n" +
                " - A cím legalább két szó, melyek a szóközzel együtt legalább 8 karaktert tesznek ki.";

            return helpErrorMessage;
        }




        GridViewColumn addColumn(GridView grid, string header, string path)
        {
            GridViewColumn col = new GridViewColumn();
            Binding binding = new Binding();
            binding.XPath = path;
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            col.Header = header;
            col.DisplayMemberBinding = binding;
            grid.Columns.Add(col);
            return col;
        }

        void tSzinkronizalasStart_Tick(object sender, EventArgs e)
        {
            // Stopped first so the load runs only once.
            tSzinkronizalasStart.Stop();
            gMain.Visibility = Visibility.Hidden;
            gSzinkronizalas.Visibility = Visibility.Visible;
            // Forces the busy panel to lay out before the LicenceProvider constructor blocks the
            // UI thread.
            this.UpdateLayout();
            Provider = new LicenceProvider();

            gMain.Visibility = Visibility.Visible;
            gSzinkronizalas.Visibility = Visibility.Hidden;

            ((XmlDataProvider)FindResource("dpLicenceProvider")).Document = Provider.Tabla;

            #region refresh columns of licence table
            // Cleared first so that the fixed columns and the client columns are built from
            // scratch.
            gvLicenceTable.Columns.Clear();

            addColumn(gvLicenceTable, "Funkció", "@NEV");
            addColumn(gvLicenceTable, "Felh.db.", "@FELHASZNALHATO_DARABSZAM");
            #endregion

            #region refresh columns of workstation - function table
            // One checkbox column is added per KLIENS_NEVEK node, headed by its NEV attribute.
            XmlNodeList kliensNodes = Provider.Tabla.SelectNodes("TABLA/KLIENS_NEVEK");
            if (kliensNodes.Count > 0)
            {
                int kliensNum = 1;
                foreach (XmlNode kliensNode in kliensNodes)
                {
                    GridViewColumn colKliens = new GridViewColumn();
                    colKliens.Header = kliensNode.Attributes["NEV"].Value;
                    // HELP for creating this template: http://forums.wincustomize.com/39014/tutorials-and-articles/wpf-power-of-databindings-datatemplate-with-calc-100-beginner-level/3507
                    FrameworkElementFactory cb = new FrameworkElementFactory(typeof(UILicenceChecker));
                    Binding binding = new Binding();
                    // kliensNum is 1-based, so for the second client the path reads position()=2
                    // and picks the row's second child element; a child named GLOBALIS matches
                    // this predicate in every column.
                    binding.XPath = "*[name()='GLOBALIS' or position()=" + kliensNum.ToString() + "]/@ERTEK";
                    binding.Mode = BindingMode.TwoWay;
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    binding.Converter = new XmlBooleanConverter();
                    cb.SetBinding(UILicenceChecker.IsCheckedProperty, binding);
                    binding = new Binding();
                    // Read-only binding: VALTOZTATHATO sets whether the cell's checker can be
                    // changed.
                    binding.XPath = "*[name()='GLOBALIS' or position()=" + kliensNum.ToString() + "]/@VALTOZTATHATO";
                    binding.Converter = new XmlBooleanConverter();
                    cb.SetBinding(UILicenceChecker.IsChangeableProperty, binding);
                    cb.SetValue(CheckBox.MarginProperty, new Thickness(2));

                    DataTemplate kliensTemplate = new DataTemplate();
                    kliensTemplate.VisualTree = cb;
                    colKliens.CellTemplate = kliensTemplate;
                    gvLicenceTable.Columns.Add(colKliens);
                    ++kliensNum;
                }
            }
            #endregion
        }
        #endregion

        #region Vasarlas, szinkronizacio
        private void btnVasarlas_Click(object sender, RoutedEventArgs e)
        {
            gMain.Visibility = Visibility.Hidden;
            gSzinkronizalas.Visibility = Visibility.Visible;
            // Shows the busy panel before the timer fires the save.
            this.UpdateLayout();
            tVasarlasStart.Start();
        }


        void tVasarlasStart_Tick(object sender, EventArgs e)
        {
            tVasarlasStart.Stop();
            // Both the username and the password are cut or padded to exactly four characters
            // before they are saved.
            string errorMessage = Provider.Save(NormalizeStringToLength4(tbUsername.Text), NormalizeStringToLength4(pbPassword.Password));
            // An empty string from Save means success; any other text is shown as the reason for
            // the failure.
            if (errorMessage != "")
                MessageBox.Show("Hiba lépett fel az adatok tárolása közben!\r\n\r\nA hiba oka:" + errorMessage, "VelteRa3 hiba", MessageBoxButton.OK, MessageBoxImage.Error);
            ((XmlDataProvider)FindResource("dpLicenceProvider")).Document = null;
            ((XmlDataProvider)FindResource("dpLicenceProvider")).Document = Provider.Tabla;

            gSzinkronizalas.Visibility = Visibility.Hidden;
            gMain.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Cuts longer input to its first four characters and pads shorter input with underscores:
        /// "abcdef" gives "abcd", "ab" gives "ab__" and an empty string gives "____".
        /// </summary>
        string NormalizeStringToLength4(string input)
        {
            string output = input;
            if (output.Length > 4)
            {
                output = output.Remove(4);
            }
            while (output.Length < 4)
            {
               output += "_";
            }
            return output;
        }
        #endregion
        #region MouseWheel interception
        //BUGFIX:
        //http://stackoverflow.com/questions/3136178/wpf-mousewheel-problem-if-scrollviewer-is-in-listview
        private void lvTablazat_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Expects the ListView to sit directly in a ScrollViewer; a wheel delta of 120 moves
            // the offset up by 60.
            ScrollViewer sv = ((ListView)sender).Parent as ScrollViewer;
            sv.ScrollToVerticalOffset(sv.VerticalOffset - e.Delta / 2);
            // Marked handled so the ListView does not consume the wheel itself and the outer
            // viewer does the scrolling.
            e.Handled = true;
        }
        #endregion
    }
}
