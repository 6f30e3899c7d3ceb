/*
 * A modal login window: the static ShowDialog builds it, hands it the UserManager, and Init copies
 * that manager's users into a list bound to the list box through the dpJuzerek data provider. The
 * user being logged in is held in usr, set either by a name lookup when the name box loses focus
 * or by picking a list entry. While the password box has focus and usr is a DeveloperUser, a grid
 * of numbers from GenerateMatrix is shown. ShowDialog returns NewUser, which login replaces with
 * usr only after its password check passes.
 */
using VelteRa3.Config;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VelteRa3 {
    /// <summary>
    /// Interaction logic for winSelectUser.xaml
    /// </summary>
    public partial class WinSelectUser : Window
    {
        /// <summary>
        /// The first SelectionChanged after opening is swallowed and clears this flag; only later
        /// selections change usr.
        /// </summary>
        private bool openingInProgress = true;
        private User usr = new User(null);

        private List<User> Juzerek;
        public User NewUser;
        public UserManager UM;

        private void Init()
        {
            Juzerek = new List<User>();
            foreach (User u in UM.Users())
            {
                Juzerek.Add(u);
            }

            (this.FindResource("dpJuzerek") as System.Windows.Data.ObjectDataProvider).ObjectInstance = Juzerek;
            // -1 leaves no entry preselected.
            lbUserek.SelectedIndex = -1;
            tblMatrix.Text += " - v " + new System.Version(System.Windows.Forms.Application.ProductVersion).Build;
        }

        public static User ShowDialog(UserManager Caller)
        {
            WinSelectUser w = new WinSelectUser();
            w.NewUser = new User(null);
            w.UM = Caller;
            // Init reads UM.Users(), so it must run after UM is assigned.
            w.Init();
            w.ShowDialog();

            return w.NewUser;
        }

        public WinSelectUser()
        {
            InitializeComponent();
            this.tbUserName.Focus();
        }

        private void tbUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            // The lookup runs only while the window is active.
            if (IsActive)
            {
                usr = UM.FindUser(this.tbUserName.Text);
            }
        }

        private void tbPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbPassword.SelectAll();
            if (usr == null) return;

            if (usr is DeveloperUser)
            {
                DeveloperUser du = new DeveloperUser(null);
                du = (DeveloperUser)usr;

                this.Matrix.Children.Clear();
                // Each byte becomes one bold label; earlier labels were cleared above, so the grid
                // never accumulates.
                foreach (byte b in du.GenerateMatrix())
                {
                    Label l = new Label();
                    l.Content = b.ToString();
                    l.Padding = new Thickness(1.5);
                    l.FontSize = 16;
                    l.FontWeight = FontWeights.Bold;
                    l.HorizontalContentAlignment = HorizontalAlignment.Center;
                    l.VerticalContentAlignment = VerticalAlignment.Center;

                    this.Matrix.Children.Add(l);

                }

                this.grdMatrix.Visibility = Visibility.Visible;
            }
        }

        private void tbPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            this.grdMatrix.Visibility = Visibility.Hidden;
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Taking focus first fires the name box's LostFocus, so usr matches the name typed
            // just before clicking.
            btnLogin.Focus();
            if (usr != null && usr.IsValid && usr.CheckPassword(tbPassword.Password))
            {
                NewUser = usr;
                this.Close();
            }
            else
            {
                MessageBox.Show("Hibás felhasználónév, vagy jelszó!", "Bejelentkezés", MessageBoxButton.OK, MessageBoxImage.Error);
                this.tbUserName.Focus();
            }
        }

        private void lbUserek_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (openingInProgress)
            {
                // ne menjen bele a selection changed ágba kétszer, ha pl a logint állítjuk --> txt UserName fkusz
                openingInProgress = false;
                return;
            }


            if (lbUserek.SelectedItem is null) return;

            if (lbUserek.SelectedItem is User)
            {
                usr = (User)lbUserek.SelectedItem;
                // Focusing the password box next runs tbPassword_GotFocus, which shows the matrix
                // for a developer.
                this.tbUserName.Text = usr.LoginName;
                this.tbPassword.Password = "";
                this.tbPassword.Focus();
            }
        }

        private void tbUserName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbUserName.SelectAll();
        }

        private void gDebugLogin_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Closing this way leaves NewUser as the placeholder created in ShowDialog.
            if (e.Key == Key.Escape)
                this.Close();
        }
    }
}
