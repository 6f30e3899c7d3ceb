/*
 * Shows a modal login dialog and returns the matched User, or null if it closes without a match.
 * The static Login overloads check or default the user list, build the window with a WPF or
 * WinForms owner, and block in ShowDialog. Typing a digit first switches to a four-digit passcode
 * read off a 5x5 grid of random digits, where each user's four Points pick the cells. Typing a
 * letter first switches to user name and password entry. Timer callbacks run off the UI thread and
 * go through the captured dispatcher.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Input;
using System.Windows.Interop;
using System.Reflection;
using EldaTo.Toolbox;
using Point = EldaTo.Toolbox.Point;

namespace EldaTo.Visual
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// When true, the dialog starts in password mode, and names and passwords are compared only
        /// by their first four characters as padded by MakeItFix4.
        /// </summary>
        private bool fix4 = false;

        Random rnd = new Random();

        User[] users;
        User User;
        /// <summary>
        /// Captured in the constructor, because System.Timers.Timer raises Elapsed on a pool
        /// thread, so its handlers marshal UI work through this dispatcher.
        /// </summary>
        Dispatcher uiDisp;
        Timer closeTimer = new Timer();
        Timer popupTimer = new Timer();

        /// <summary>
        /// A first character from this list switches the user name box to passcode entry.
        /// </summary>
        List<char> numberChars = new List<char> { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

        /// <summary>
        /// Returns null when the window closes before any credential matches; PrepareLogin throws
        /// before any window is built.
        /// </summary>
        public static User Login(Window owner, User[] users, bool addDefaultUsersIfEmpty = false, bool fix4length = false, string popupText = null)
        {
            PrepareLogin(ref users, addDefaultUsersIfEmpty);
            LoginWindow loginWindow = new LoginWindow(owner, users, fix4length, popupText);
            loginWindow.ShowDialog();
            return loginWindow.User;
        }
        public static User Login(System.Windows.Forms.Form owner, User[] users, bool addDefaultUsersIfEmpty = false, bool fix4length = false, string popupText = null)
        {
            PrepareLogin(ref users, addDefaultUsersIfEmpty);
            LoginWindow loginWindow = new LoginWindow(owner, users, fix4length, popupText);
            loginWindow.ShowDialog();
            return loginWindow.User;
        }

        /// <summary>
        /// A null or empty list is replaced by two built-in users when addDefaultUsersIfEmpty is
        /// set, otherwise it throws. It then throws if any user is invalid, wording the message by
        /// whether one or several fail.
        /// </summary>
        private static void PrepareLogin(ref User[] users, bool addDefaultUsersIfEmpty)
        {
            if (users == null || users.Length == 0)
            {
                if (addDefaultUsersIfEmpty)
                {
                    users = new User[] {
                        new User { Name = "Admin EldaTo", UserName = "p", Passcode = new Point[] {
                            new Point(2, 2), new Point(0, 4), new Point(4, 2), new Point(2, 0) }, Permission = (Permission)0xFA },
                        new User { Name = "Forgalmazó", UserName = "d", Passcode = new Point[] {
                            new Point(0, 4), new Point(0, 0), new Point(4, 1), new Point(0, 2) }, Permission = (Permission)0xC8 },
                    };
                }
                else
                {
                    throw new Exception("The user list is empty.");
                }
            }

            User[] invalidUsers = InvalidUsers(users);
            if (invalidUsers.Length == 1)
            {
                throw new Exception("There is an invalid user in the login user list.");
            }
            else if (invalidUsers.Length > 1)
            {
                throw new Exception("There are invalid users in the login user list.");
            }
        }

        private static User[] InvalidUsers(User[] users)
        {
            List<User> invalidUsers = new List<User>();
            foreach (User user in users)
            {
                // A user is invalid without a Name or UserName, or when it has neither a non-blank
                // Password nor a Passcode of exactly four points; either one is enough.
                if (string.IsNullOrWhiteSpace(user.Name) || string.IsNullOrWhiteSpace(user.UserName) || (string.IsNullOrWhiteSpace(user.Password) &&
                    (user.Passcode == null || user.Passcode.Length != 4)))
                {
                    invalidUsers.Add(user);
                }
            }
            return invalidUsers.ToArray();
        }

        /// <summary>
        /// Bound by name from XAML: a 5x5 jagged array of one-digit strings, indexed as
        /// matrix[X][Y] by passcode points.
        /// </summary>
        public string[][] matrix { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        private LoginWindow(Window owner, User[] users, bool fix4length, string popupText)
        {
            InitializeComponent();
            uiDisp = Dispatcher.CurrentDispatcher;
            if (owner != null)
            {
                Owner = owner;
            }
            Initialize(users, fix4length, popupText);
        }
        private LoginWindow(System.Windows.Forms.Form owner, User[] users, bool fix4length, string popupText)
        {
            InitializeComponent();
            uiDisp = Dispatcher.CurrentDispatcher;
            if (owner != null)
            {
                new WindowInteropHelper(this).Owner = owner.Handle;
            }
            Initialize(users, fix4length, popupText);
        }

        private void Initialize(User[] users, bool fix4length, string popupText)
        {
            // Stores fix4length in fix4 and, when true, plays the same storyboards a first letter
            // would, so the password layout shows from the start.
            if (fix4 = fix4length)
            {
                BeginStoryBoardByName("stbGrowOK");
                BeginStoryBoardByName("stbShrinkMatrix");
                BeginStoryBoardByName("stbGrowPassword");
            }

            this.users = users;
            // These cells start as nulls; Reset fills them before ShowDialog runs.
            matrix = new string[][] { new string[5], new string[5], new string[5], new string[5], new string[5] };

            // Delay between a successful match and closing, while the user's name is shown.
            closeTimer.Interval = 1200;
            closeTimer.Elapsed += CloseTimer_Elapsed;

            tblPopupText.Text = popupText;
            popupTimer.Interval = 2000;
            popupTimer.Elapsed += PopupTimer_Elapsed;
            if (!string.IsNullOrWhiteSpace(popupText))
            {
                popupTimer.Start();
            }

            Reset();
        }

        private void PopupTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            uiDisp.BeginInvoke(new Action(() =>
            {
                popupTimer.Stop();
                // The first tick opens the popup and rearms the timer for 15 seconds; the next
                // tick closes the popup and leaves the timer stopped.
                popUserName.IsOpen = !popUserName.IsOpen;
                if (popUserName.IsOpen)
                {
                    popupTimer.Interval = 15000;
                    popupTimer.Start();
                }
            }));
        }

        private void Reset()
        {
            tbxUserName.Text = "";
            ResetMatrix();
            tbxUserName.Focus();
        }

        private void ResetMatrix()
        {
            for (int j = 0; j < 5; j++)
            {
                for (int i = 0; i < 5; i++)
                {
                    // rnd.Next(10) gives 0 to 9, and adding 48, the code of '0', turns it into a
                    // digit character.
                    matrix[i][j] = ((Char)(rnd.Next(10) + 48)).ToString();
                }
            }
            // The cells change in place, so the binding refreshes only through this notification
            // for the whole property.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("matrix"));
        }

        private void PrepareClosing()
        {
            tblName.Text = User.Name;
            BeginStoryBoardByName("stbGrowName");
            // Disabling OK stops another attempt while closeTimer counts down.
            btnOK.IsEnabled = false;
            closeTimer.Start();
        }

        private void PrepareShaking()
        {
            BeginStoryBoardByName("stbShakeItOff");
        }

        /// <summary>
        /// Builds the code a user must type for the current matrix by joining the four cells their
        /// points select, for example (1,3), (0,0), (4,4), (2,1) over cells "5", "0", "9", "3" give
        /// "5093". Users without a four-point Passcode get null and never match. The matrix is
        /// redrawn on each Reset, so the digits to type change between attempts.
        /// </summary>
        private string UsersValidPasscode(User user)
        {
            if (user == null || user.Passcode == null || user.Passcode.Length != 4)
            {
                return null;
            }
            return matrix[(int)user.Passcode[0].X][(int)user.Passcode[0].Y] +
                matrix[(int)user.Passcode[1].X][(int)user.Passcode[1].Y] +
                matrix[(int)user.Passcode[2].X][(int)user.Passcode[2].Y] +
                matrix[(int)user.Passcode[3].X][(int)user.Passcode[3].Y];
        }

        private void BeginStoryBoardByName(string name)
        {
            Storyboard stb = FindResource(name) as Storyboard;
            if (stb != null)
            {
                stb.Begin();
            }
        }

        private void CloseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Invoke blocks the pool thread until the UI thread has stopped the timer and closed
            // the window.
            uiDisp.Invoke(new Action(() =>
            {
                closeTimer.Stop();
                Close();
            }));
        }

        /// <summary>
        /// Any key cancels a pending popup; if the popup is open the key only closes it, and Escape
        /// is marked handled.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            popupTimer.Stop();
            if (popUserName.IsOpen)
            {
                popUserName.IsOpen = false;
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                }
                return;
            }
        }

        private void tbxUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (fix4) return;
            // Clearing the box undoes the chosen mode: it hides the passcode box if shown,
            // otherwise reverses the password layout storyboards.
            if (tbxUserName.Text.Length == 0)
            {
                tblName.Text = "";
                if (pbxPasscode.Visibility == Visibility.Visible)
                {
                    pbxPasscode.Visibility = Visibility.Hidden;
                }
                else
                {
                    BeginStoryBoardByName("stbShrinkPassword");
                    BeginStoryBoardByName("stbGrowMatrix");
                    BeginStoryBoardByName("stbShrinkOK");
                }
                tbxUserName.Focus();
                return;
            }
            // True when the whole text came from the latest change, such as the first character
            // typed into an empty box; later keystrokes keep the chosen mode.
            if (tbxUserName.Text.Length == e.Changes.Last().AddedLength)
            {
                if (numberChars.Contains(tbxUserName.Text[0]))
                {
                    pbxPasscode.Password = tbxUserName.Text;
                    pbxPasscode.Visibility = Visibility.Visible;
                    pbxPasscode.Focus();

                    // PasswordBox has no public caret API, so its non-public Select is called by
                    // reflection with start 1 and length 0, putting the caret after the
                    // carried-over digit.
                    MethodInfo select = pbxPasscode.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);
                    object[] args = { 1, 0 };
                    select.Invoke(pbxPasscode, args);
                }
                else
                {
                    pbxPassword.Password = "";
                    BeginStoryBoardByName("stbGrowOK");
                    BeginStoryBoardByName("stbShrinkMatrix");
                    BeginStoryBoardByName("stbGrowPassword");
                }
            }
        }

        private void pbxPasscode_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (pbxPasscode.Password.Length == 0)
            {
                // Clearing the user name here runs tbxUserName_TextChanged, which hides the
                // passcode box again.
                tbxUserName.Text = "";
            }
            if (pbxPasscode.Password.Length == 4)
            {
                // Every user is checked, so the last one whose code equals the four typed digits
                // wins.
                foreach (User user in users)
                {
                    if (UsersValidPasscode(user) == pbxPasscode.Password)
                    {
                        User = user;
                    }
                }
                // The shake's Completed handler then resets the box and redraws the matrix.
                if (User == null)
                {
                    PrepareShaking();
                    return;
                }
                PrepareClosing();
            }
        }

        private void pbxPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (pbxPassword.Password.Length == 0)
            {
                tblPasswordPlaceholder.Visibility = Visibility.Visible;
            }
            else
            {
                tblPasswordPlaceholder.Visibility = Visibility.Hidden;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            User authUser = null;
            if (string.IsNullOrWhiteSpace(tbxUserName.Text))
            {
                return;
            }
            foreach (User user in users)
            {
                // The last user whose name matches is taken; with fix4, "administrator" and
                // "admin" both compare as "admi".
                if ((fix4 && MakeItFix4(user.UserName) == MakeItFix4(tbxUserName.Text)) || (!fix4 && user.UserName == tbxUserName.Text))
                {
                    authUser = user;
                }
            }
            // Only users with a non-blank Password can log in here; passcode-only users are
            // skipped.
            if (authUser != null && !string.IsNullOrWhiteSpace(authUser.Password))
            {
                if ((fix4 && MakeItFix4(authUser.Password) == MakeItFix4(pbxPassword.Password)) || (!fix4 && authUser.Password == pbxPassword.Password))
                {
                    User = authUser;
                }
            }

            if (User == null)
            {
                PrepareShaking();
                return;
            }
            PrepareClosing();
        }

        private void ShakeItOff_Completed(object sender, EventArgs e)
        {
            // Only passcode attempts reset after a shake; a failed password attempt keeps what was
            // typed.
            if (pbxPasscode.Visibility == Visibility.Visible)
            {
                Reset();
            }
        }

        private void Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            popupTimer.Stop();
            if (popUserName.IsOpen)
            {
                popUserName.IsOpen = false;
            }
            // Dragging starts only while the left button is still down.
            if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Null becomes "____", longer text keeps its first four characters, and shorter text is
        /// padded with underscores, so "ab" becomes "ab__".
        /// </summary>
        private string MakeItFix4(string text)
        {
            if (text == null) text = "____";
            if (text.Length > 4)
            {
                text = text.Substring(0, 4);
            }
            else
            {
                while (text.Length < 4)
                {
                    text += "_";
                }
            }
            return text;
        }
    }
}
