/*
 * Edits a configuration XmlDocument through a data-bound tree and list. The window refuses to
 * close except through OK or Cancel. On OK, the whole document is searched for a writable critical
 * setting whose ERTEK differs from ORIGI. If one is found, the change is accepted only when the
 * active user's RightLevel is below 200 or a calibrator login succeeds against users fetched from
 * the remote registration database. UserNameIfCritical then records who authorised it. Each
 * activation also expands the second top-level tree item a few levels deep after a short delay.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EldaTo.DataBase;
using EldaTo.Toolbox;
using EldaTo.Visual;
using System.Xml;
using VelteRa3.Config;
using UserManager = VelteRa3.Config.UserManager;
using User = EldaTo.Toolbox.User;


namespace VelteRa3
{
    public partial class WinConfig : Window    
    {
        /// <summary>
        /// Kritikus beállítást változtató felhasználó neve.
        /// </summary>
        public string UserNameIfCritical;
        /// <summary>
        /// A beállítási csomópont.
        /// </summary>
        XmlDocument cfg;

        /// <summary>
        /// Kritikus beállítások gyűjteménye.
        /// </summary>
        List<string> CriticalSettings = new List<string>() { 
          "INDITAS_UTANI_KIVARAS", "INVERTER_SZABAD_STOP", "CSUSZASI_IDO_MAX", "BIZTONSAGI_RELE", "CSUSZASHATAR",        
          "INVERTERES", "MAHA"
        };

        /// <summary>
        /// Alap beállítások ablak.
        /// </summary>
        /// <param name="Doc">Beállításokat tartalmazó dokumentum.</param>
        public WinConfig(XmlDocument Doc)
        {
            // InitializeComponent must run first, because the dpConfig provider and the gMain grid
            // come from the XAML.
            InitializeComponent();

            //A beállítások ablakban lévő adatbinding érték megadása.
            (FindResource("dpConfig") as System.Windows.Data.XmlDataProvider).Document = cfg = Doc;

            // Ablak méretezése
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            // The grid takes the primary screen's aspect ratio. For example, on a 1920×1080 screen
            // the ratio is 1.777…, so a grid 1280 wide becomes 720 high.
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            double screenRatio = screenWidth / screenHeight;

            gMain.Height = gMain.Width / screenRatio;
        }        

        /// <summary>
        /// While true, Window_Closing cancels every close attempt, including the title bar button.
        /// Only a passed OK check or Cancel clears it.
        /// </summary>
        bool cancelClosing = true;


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = cancelClosing;
        }

        /// <summary>
        /// OK gomb kattintás megvalósítása.
        /// </summary>
        public void PressOK()
        {
            // Null event args are passed because btnOK_Click never reads them.
            this.btnOK_Click(this, null);
        }

        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Kiemelt felhasználói beállítások beazonosítása.
            // Biztonsági rele, indítás utáni kivárás, inverter szabad stop, csuszásmérő max idő, inverter jelenléte, maha frekimódosítás.

            if (this.IsAnyCriticalSettingChanged(cfg.DocumentElement) && !IsExactUserAvailable())
            {                
                // The window stays open with UserNameIfCritical cleared, so the user can press OK
                // to try again or leave with Cancel.
                MessageBox.Show("Nem azonosítható a kiemelt felhasználó. A beállítás ablakot a 'Mégsem' gomb megnyomásával tudja elhagyni, vagy ismét megpróbálhatja magát azonosítani, ha az 'OK' gombra kattint.", "FIGYELEM!", MessageBoxButton.OK, MessageBoxImage.Warning);
                UserNameIfCritical = null;
                return;
            }

            // The flag is cleared before DialogResult is set, because setting DialogResult closes
            // the dialog and raises Closing, which would otherwise cancel it.
            cancelClosing = false;
            this.DialogResult = true;
        }

        /// <summary>
        /// Igaz a visszatérési érték ha van olyan beállítás amit kritikosnak tekintünk és módósítottak.
        /// </summary>
        /// <param name="Node">Csomóponttól végigegyenlíti a gyermekelemeket.</param>
        bool IsAnyCriticalSettingChanged(XmlElement Node)
        {
            // The search is depth-first. A node counts when its name is in CriticalSettings,
            // IRHATO is "true" in any case, and ERTEK differs from ORIGI as a string, so "5.0"
            // against "5" counts. A non-matching node, including a critical one left unchanged,
            // still has its children searched, and the search stops descending once a hit is
            // found.
            bool result = false;

            if (CriticalSettings.Contains(Node.Name) && Node.GetValueAsString("@IRHATO").ToLower() == "true"
                && (Node.GetValueAsString("@ERTEK") != Node.GetValueAsString("@ORIGI")))
            {
                result = true;
            }
            else
            {
                foreach (XmlNode child in Node.ChildNodes)
                {
                    if (!result && child is XmlElement)
                    {
                        result |= IsAnyCriticalSettingChanged(child as XmlElement);
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Kiemelt felhasználói azonosítás.
        /// </summary>
        /// <returns>Igaz a visszatérési érték, ha a felhasználó azonosítása a távoli szerverrel sikeres volt.</returns>
        bool IsExactUserAvailable()
        {
            // Users with RightLevel below 200 are accepted without a prompt, and their own name is
            // recorded.
            if (UserManager.Instance.ActiveUser.RightLevel < 200)
            {
                UserNameIfCritical = UserManager.Instance.ActiveUser.Name;
                return true; // már be van jelentkezve elegendő vagy a jogosultsága
            }
            
            
            String databaseLocation    = "<DB_USER>";
            String databasePassword    = "<DB_PASSWORD>";

            IBaseX remoteDatabase                   = new NewBaseX(App.IniFile.GetString("beallitasok", "RegistrationServer", "127.0.0.1"), 1984, "PRSDB", databaseLocation, databasePassword);
            
            // Each KALIBRALO record comes back as its own document. Its FELHASZNALONEV, JELSZO and
            // NEV attributes become the user name, password and display name of one login
            // candidate.
            XmlDocument[] allEngineersDocument      = remoteDatabase.QueryToXml("ROOT/KALIBRALO");
            
            List<User> remoteDatabaseUsers          = new List<User>();
            
            // Adatbázistól visszakapott felhasználók beolvasása.
            foreach (XmlDocument engineerDocument in allEngineersDocument)
            {
                User   engineer                     = new User() { UserName = engineerDocument.DocumentElement.GetValueAsString("@FELHASZNALONEV"), Password = engineerDocument.DocumentElement.GetValueAsString("@JELSZO"), Name = engineerDocument.DocumentElement.GetValueAsString("@NEV") };
                remoteDatabaseUsers.Add(engineer);
            }

            String caption                          = "Kritikus beállítást változtatott meg, ezért azonosítania kell magát egy olyan felhasználónévvel és jelszóval, ami a Központi Regisztrációs Szerveren nyilván van tartva (kalibráló jelszó).";

            // The login dialog checks only against the fetched calibrator list, and null means no
            // valid login was given.
            User kalibraloUser                      = LoginWindow.Login(this, remoteDatabaseUsers.ToArray(), false, true, caption);

            if (kalibraloUser == null)
            {                                   
                // Ha nem sikerült a kalibráló jelszó ellenőrzése.
                return false;
            }
            else
            {              
                // The recorded value is formatted as "display name (user name)".
                UserNameIfCritical = kalibraloUser.Name + " (" + kalibraloUser.UserName +  ")";
                return true;
            }           
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel must also clear the flag, or the close caused by DialogResult would be
            // cancelled.
            cancelClosing = false;
            this.DialogResult = false;
        }

        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The ListView's parent must be a ScrollViewer. One wheel notch with Delta 120 moves
            // the offset by 120 / 2 = 60 toward the top. Marking the event handled keeps the
            // ListView from scrolling it again.
            ScrollViewer sv = ((ListView)sender).Parent as ScrollViewer;
            sv.ScrollToVerticalOffset(sv.VerticalOffset - e.Delta / 2);
            e.Handled = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The background thread waits 500 ms without blocking the UI and does not keep the
            // process alive. The expansion is then marshalled back to the dispatcher, because
            // TreeViewItems may only be touched on the UI thread.
            new Thread(delegate() { Thread.Sleep(500);
              this.Dispatcher.BeginInvoke(new Action(delegate()
              {
                // This needs twParamFa to hold at least two items, and it expands the second one
                // (index 1) four levels deep.
                this.ExpandBelowSpecifiedLevel(twParamFa.ItemContainerGenerator.ContainerFromItem(twParamFa.Items[1]) as TreeViewItem, 4);
              }));
            }) { IsBackground = true }.Start();
        }

     /// <summary>
     /// Rekurzió, ha szükséges összes érték megjelenését biztosítja.
     /// </summary>
     /// <param name="dt">Csomópont</param>
     /// <param name="belowLevel">Szint</param>
     /// <param name="actualLevel">nulla</param>
        private void ExpandBelowSpecifiedLevel(TreeViewItem dt, int belowLevel, int actualLevel = 0)
        {
            // With belowLevel 4, nodes at depths 0–3 that have children are expanded, and depth-4
            // items are shown but left collapsed.
            if (dt.Items != null && dt.Items.Count > 0)
            {
                if (actualLevel < belowLevel)
                {
                    dt.IsExpanded = true;

                    // UpdateLayout makes the expanded node generate its child containers now, so
                    // ContainerFromItem below can return them.
                    dt.UpdateLayout();

                    foreach (var item in dt.Items)
                    {
                        TreeViewItem childitem = dt.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                        // Children with no generated container are skipped, so their branch stays
                        // collapsed.
                        if (childitem != null)
                        {
                            ExpandBelowSpecifiedLevel(childitem, belowLevel, actualLevel + 1);
                        }
                    }
                }
            }
        }
    }
}
