/*
 * Login dialog. The static ShowDialog builds the window, hands it the UserManager, fills the user
 * list and blocks until the window closes. The candidate user in usr comes either from a typed
 * name, looked up when the name box loses focus, or from a list pick. For a DeveloperUser,
 * focusing the password box shows labels built from GenerateMatrix, hidden again when the box
 * loses focus. Login accepts usr only when it is valid and the password checks out.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VelteRa3.Config;
using System.Windows.Data;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinSelectUser.xaml
    /// </summary>
    public partial class WinSelectUser : Window
    {
        private List<User> Juzerek;
        private bool openingInProgress = true;
        User usr = new User(null);

        private void Init()
        {
            Juzerek = new List<User>();
            foreach (User usr in UM.Users())
            {
                Juzerek.Add(usr);
            }
            // The list is handed to the XAML data provider dpJuzerek, which the list box reads its
            // items from.
            ObjectDataProvider myObjectDataProvider = (ObjectDataProvider)this.FindResource("dpJuzerek");
            // Set the object type to be used to supply data.
            myObjectDataProvider.ObjectInstance = Juzerek;
            lbUserek.SelectedIndex = -1;
        }

        /// <summary>
        /// UM must be set before Init, because Init reads the users from it.
        /// </summary>
        public static User ShowDialog(UserManager Caller)
        {
            WinSelectUser win = new WinSelectUser();
            // This stays the result unless a login succeeds, so closing the window any other way
            // returns this empty user.
            win.NewUser = new User(null);
            win.UM = Caller;
            win.Init();
            win.ShowDialog();
            return win.NewUser;
        }

        public User NewUser;
        public UserManager UM;

        public WinSelectUser()
        {
            InitializeComponent();
            tbUserName.Focus();
        }

        private void tbUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            // FindUser may return null, which the later handlers check for.
            usr = UM.FindUser(this.tbUserName.Text);
        }

        private void tbPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbPassword.SelectAll();
            if (usr == null) return;
            if (usr is DeveloperUser) // Developer
            {
                DeveloperUser dev = new DeveloperUser(null);
                dev = (DeveloperUser)usr;
                Matrix.Children.Clear();
                // The panel is cleared first so repeated focus does not stack the labels; each
                // byte becomes one bold label.
                foreach (byte num in dev.GenerateMatrix())
                {
                    Label l = new Label();
                    l.Content = num.ToString();
                    l.Padding = new Thickness(2);
                    l.FontSize = 16;
                    l.FontWeight = FontWeights.Bold;
                    l.HorizontalContentAlignment = HorizontalAlignment.Center;
                    l.VerticalContentAlignment = VerticalAlignment.Center;
                    Matrix.Children.Add(l);
                }
                Matrix.Visibility = Visibility.Visible;
            }
        }

        private void tbPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            Matrix.Visibility = Visibility.Hidden;
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the button makes the name box lose focus first, so usr reflects the
            // typed name before the check.
            btnLogin.Focus();
            if (usr != null && usr.IsValid && usr.CheckPassword(tbPassword.Password))
            {
                NewUser = usr;
                this.Close();
            }
            else
            {
                // On failure an error box is shown and focus returns to the name box.
                MessageBox.Show("Hibás felhasználónév, vagy jelszó!", "Bejelentkezés", MessageBoxButton.OK, MessageBoxImage.Error);
                tbUserName.Focus();
            }
        }

        private void lbUserek_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first SelectionChanged the window receives is skipped, whatever raised it.
            if (openingInProgress)
            {
                openingInProgress = false;
                return;
            }

            if (lbUserek.SelectedItem == null)
                return;

            if (lbUserek.SelectedItem is User) // New / Existing user
            {
                usr = (User)lbUserek.SelectedItem;
                tbUserName.Text = usr.LoginName;
                tbPassword.Password = "";
                // Focusing the password box runs its GotFocus handler, which shows the number grid
                // for a developer.
                tbPassword.Focus();
            }
        }

        private void tbUserName_GotFocus( object sender, RoutedEventArgs e )
        {
            this.tbUserName.SelectAll();
        }

        private void gDebugLogin_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
