using Microsoft.Win32;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;
using System.ComponentModel; // Szükséges a BindingList miatt
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Point = EldaTo.Toolbox.Point;

namespace EldaTo.Visual
{
    public partial class UserManager : Window
    {
        private bool _isDirty = false;
        private User? _editingUser; // Ez jelöli, hogy szerkesztünk-e vagy újat veszünk fel

        #region DataDefinitions
        private List<PasswordTypes> authMethodList = new List<PasswordTypes>();
        private List<PlusUserDataKey> plusInformationList = new List<PlusUserDataKey>();
        /// <summary>
        /// This is the caller's own list, not a copy. Adds and in-place edits made here are visible
        /// to the caller whether the dialog ends with OK or not.
        /// </summary>
        private BindingList<User> Users = new BindingList<User>();
        private List<Permission> canCreateRole = new List<Permission>();

        private List<Point> _selectedMatrixPoints = new List<Point>();
        private BindingList<UserExtraInfo> _tempPlusInfos = new BindingList<UserExtraInfo>();


        // AZ EXTRA INFO SZERKESZTHETŐ MASOLATA (ezt köti a DataGrid, nem az eredetit!)
        private BindingList<UserExtraInfo> _editableExtraInfos = new BindingList<UserExtraInfo>();
        #endregion

        public UserManager(
            List<PasswordTypes> authMethodList,
            List<PlusUserDataKey> plusInformationList,
            List<Permission> roles,
            BindingList<User> users)
        {
            this.authMethodList = authMethodList ?? new List<PasswordTypes>();
            this.plusInformationList = plusInformationList ?? new List<PlusUserDataKey>();
            this.canCreateRole = roles;
            this.Users = users;
            InitializeComponent();
            InitializeMatrix();

            // Subscribed only after Users is assigned. Adding a user raises ListChanged, which
            // marks the dialog dirty and enables OK.
            Users.ListChanged += Users_ListChanged;
            // DataGrid forrásának beállítása
            dgUsers.ItemsSource = Users;
            SetupUIBasedOnParameters();

            // Kezdetben üres űrlapot mutatunk (nincs kijelölt user)
            PrepareExtraInfoGrid(null);
            UpdateOkButtonState();
        }

        private void Users_ListChanged(object? sender, ListChangedEventArgs e)
        {
            _isDirty = true;
            UpdateOkButtonState();
        }

        private void UpdateOkButtonState()
        {
            // OK stays disabled until some change has been made, so an untouched dialog can only
            // be closed.
            btnOk.IsEnabled = _isDirty;
        }

        private void SetupUIBasedOnParameters()
        {
            // 1. LOGIN MÓDOK BEÁLLÍTÁSA
            cbLoginMethods.ItemsSource = authMethodList;

            // Ha van elem, válasszuk ki az elsőt, hogy lássuk az űrlapot
            if (authMethodList.Count > 0)
            {
                // Setting the index raises cbLoginMethods_SelectionChanged. That shows the panel
                // for the first login method straight away.
                cbLoginMethods.SelectedIndex = 0;
            }

            // 2. PLUSZ INFÓK ÉS RANGOK
            if (plusInformationList.Count > 0)
            {
                PlusInfoPanel.Visibility = Visibility.Visible;
            }
            else
            {
                PlusInfoPanel.Visibility = Visibility.Collapsed;
            }

            cbUserRole.ItemsSource = canCreateRole;
            // Selecting the first role raises cbUserRole_SelectionChanged, so the username field's
            // visibility matches it from the start.
            if (cbUserRole.Items.Count > 0) cbUserRole.SelectedIndex = 0;
        }

        // Ez a funkció elkészíti a DataGrid adatforrását (_editableExtraInfos)
        // Csak a konfigban létező kulcsokhoz lehet megadni értéket
        private void PrepareExtraInfoGrid(User? user)
        {
            // Rebuilt from scratch every time. There is one row per configured key, in the order
            // of plusInformationList. Values the user holds under other keys are not shown here.
            _editableExtraInfos.Clear();

            // Végigmegyünk a GLOBÁLIS kulcsokon (amiket a MainWindow adott át)
            foreach (var key in plusInformationList)
            {
                // Keresünk hozzá érték a usernél
                var existingValue = user?.PlusInformation?.FirstOrDefault(x => x.Key == key);

                // Létrehozzuk a szerkeszthető példányt (Kulcs + Érték vagy Üres)
                // FONTOS: Új objektumot hozunk létre, nem a referenciát adjuk át,
                // így ha nem mentjük, nem változik az eredeti, csak ha OK-t nyomunk.
                _editableExtraInfos.Add(new UserExtraInfo
                {
                    Key = key,
                    Value = existingValue?.Value ?? ""
                });
            }

            // Grid beállítása
            dgExtraInfo.ItemsSource = _editableExtraInfos;
        }

        #region Events UI
        private void cbUserRole_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbUserRole.SelectedItem is Permission p)
            {
                // Privileged roles are recognised by their ToString text. The save logic at the
                // username step uses the same two names, so both places must change together.
                bool isPrivileged = p.ToString() == "Admin" || p.ToString() == "Distrib";

                if (isPrivileged)
                {
                    // HA ADMIN/DISTRIB: Elrejtjük a mezőt!
                    UsernamePanel.Visibility = Visibility.Collapsed;
                    // Clearing the field means a privileged user's username is never taken from
                    // the text box on save.
                    txtUsername.Clear(); // Töröljük, hogy ne maradjon bent
                }
                else
                {
                    // HA SIMA USER: Megjelenítjük!
                    UsernamePanel.Visibility = Visibility.Visible;
                }
            }
        }

        private void cbLoginMethods_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbLoginMethods.SelectedItem is PasswordTypes selectedType)
            {
                // Ez lefut akkor is, amikor az ablak betöltődik és beállítjuk az elsőt!
                PasswordPanel.Visibility = (selectedType == PasswordTypes.Password) ? Visibility.Visible : Visibility.Collapsed;
                MatrixPanel.Visibility = (selectedType == PasswordTypes.Pattern) ? Visibility.Visible : Visibility.Collapsed;
                PinPanel.Visibility = (selectedType == PasswordTypes.PinCode) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void InitializeMatrix()
        {
            for (int i = 0; i < 25; i++)
            {
                // Búra-szerű gomb (kerek vagy formázott)
                var btn = new Button
                {
                    Content = "•",
                    Tag = i,
                    FontSize = 18,
                    FontWeight = FontWeights.Bold,
                    Background = System.Windows.Media.Brushes.Transparent,
                    BorderBrush = System.Windows.Media.Brushes.LightGray,
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                btn.Click += MatrixButton_Click;
                MatrixGrid.Children.Add(btn);
            }
        }

        private void MatrixButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            // Tag holds the button's creation index, 0 to 24, set in InitializeMatrix.
            int index = (int)btn.Tag!;
            // The index maps to a 5x5 grid in row-major order. For example, index 13 gives x = 3,
            // y = 2.
            int x = index % 5;
            int y = index / 5;
            var p = new Point(x, y);

            // Clicking an already chosen point, or clicking after four points are chosen, is
            // ignored. A pattern therefore never contains duplicates and never has more than four
            // points.
            if (_selectedMatrixPoints.Contains(p) || _selectedMatrixPoints.Count >= 4)
                return;

            _selectedMatrixPoints.Add(p);
            // The label shows the click order, because the pattern is compared in order.
            btn.Content = _selectedMatrixPoints.Count.ToString();
            btn.Foreground = System.Windows.Media.Brushes.White;
            btn.Background = System.Windows.Media.Brushes.DodgerBlue;
        }

        private void btnClearMatrix_Click(object sender, RoutedEventArgs e)
        {
            _selectedMatrixPoints.Clear();
            // Every child of MatrixGrid is one of the 25 buttons added in InitializeMatrix. The
            // cast in this loop relies on that.
            foreach (Button btn in MatrixGrid.Children)
            {
                btn.Content = "•";
                btn.Foreground = System.Windows.Media.Brushes.Black;
                btn.Background = System.Windows.Media.Brushes.Transparent;
            }
        }
        #endregion

        #region Logic
        private bool IsUserNameUnique(string username)
        {
            // Üres név nem számít egyedinek
            if (string.IsNullOrWhiteSpace(username)) return false;

            // Megnézzük, hogy van-e bárki más (kivéve azt, akit épp szerkesztünk)
            var existing = Users.FirstOrDefault(x => x.UserName?.Equals(username, StringComparison.OrdinalIgnoreCase) == true);

            // Ha nincs ilyen user -> OK
            if (existing == null) return true;

            // Ha van, de ez ugyanaz, akit épp szerkesztünk (nevet nem változtunk) -> OK
            if (_editingUser != null && existing == _editingUser) return true;

            // Egyébként foglalt.
            return false;
        }

        private bool IsPinUnique(string pin)
        {
            // Üres PIN nem számít egyedinek
            if (string.IsNullOrWhiteSpace(pin)) return false;

            // The argument is expected to be the already hashed PIN, since it is compared with the
            // stored Password hash. The case-insensitive comparison lets upper- and lowercase hex
            // match. Only users whose login method is Pin are considered.
            var existing = Users.FirstOrDefault(x => x.LoginMethod == PasswordTypes.PinCode && x.Password?.Equals(pin, StringComparison.OrdinalIgnoreCase) == true);


            if (existing == null) return true;

            if (_editingUser != null && existing == _editingUser) return true;

            return false;
        }

        private bool IsPatternUnique(Point[] newPattern)
        {
            // An empty or null pattern is reported as unique. Saving still requires exactly four
            // points, which is checked earlier.
            if (newPattern == null || newPattern.Length == 0) return true;

            // Végigmegyünk az összes usernél, aki Mátrix típusú
            var existing = Users.FirstOrDefault(u =>
            {
                // This check does not filter on LoginMethod. Any user with a stored Passcode of
                // the same length takes part in the comparison.
                if (u.Passcode == null || u.Passcode.Length != newPattern.Length)
                    return false;

                // Pontról pontra egyeztetés
                for (int i = 0; i < newPattern.Length; i++)
                {
                    // The comparison depends on order. The same four points clicked in a different
                    // sequence count as a different pattern.
                    if (u.Passcode[i].X != newPattern[i].X ||
                        u.Passcode[i].Y != newPattern[i].Y)
                    {
                        return false; // Ez a pont nem egyezett, nem ez a minta
                    }
                }
                return true; // Ha végigértünk és egyezett, akkor ez a minta
            });

            if (existing == null) return true; // Szabad a minta

            // Ha megtaláltuk, de éppen ezt szerkesztjük, akkor simán elmentheti ugyanazt
            if (_editingUser != null && existing == _editingUser)
                return true;

            return false; // Foglalt, más használja
        }
        #endregion

        #region Save / Load
        private void btnSaveGlobalUser_Click(object sender, RoutedEventArgs e)
        {
            string name = txtName.Text;
            string username = txtUsername.Text;
            // The checkbox is not three-state here, so IsChecked always has a value.
            bool inactive = chbInactive.IsChecked.Value;
            var userRole = (Permission)cbUserRole.SelectedItem;

            // 1. Alap validációk
            if (cbLoginMethods.SelectedItem == null)
            {
                MessageBox.Show("Kérlek, válassz bejelentkezési típust!", "Figyelmeztetés", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var login = (PasswordTypes)cbLoginMethods.SelectedItem;

            // Exactly four points are required. The click handler already caps the pattern at
            // four, so this rejects patterns with fewer.
            if (login == PasswordTypes.Pattern && _selectedMatrixPoints.Count != 4)
            {
                MessageBox.Show("Kérlek, adj meg pontosan 4 pontot a mátrixban!", "Figyelmeztetés", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A new user with password or PIN login needs one; an edit may leave the box empty to
            // keep the stored one.
            if (_editingUser == null && ((login == PasswordTypes.Password && string.IsNullOrEmpty(txtPassword.Password)) || (login == PasswordTypes.PinCode && string.IsNullOrEmpty(txtPin.Password))))
            {
                MessageBox.Show("Kérlek, add meg a jelszót vagy a PIN kódot!", "Figyelmeztetés", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // --- 2. FELHASZNÁLÓNÉV LOGIKA ---
            // Csak akkor validálunk Unique-ra, ha látjuk a mezőt (tehát NEM admin/distrib)
            bool isVisibleUsernameField = !((userRole.ToString() == "Admin" || userRole.ToString() == "Distrib"));

            // When editing, this is the very object held in Users, so the assignments below change
            // the list entry directly.
            var update = _editingUser ?? new User();

            if (!isVisibleUsernameField)
            {
                // A generated name is only assigned when the user has none yet. An existing
                // privileged user keeps its name across edits.
                if (update.UserName == null || update.UserName == "")
                {
                    // Admin vagy distrib esetén a nevet generáljuk
                    do
                    {
                        // The "N" format gives 32 hex digits with no dashes. The loop keeps
                        // generating names until IsUserNameUnique accepts one.
                        update.UserName = Guid.NewGuid().ToString("N");
                    }
                    // Ha a generált név már létezik, újat gyártunk
                    while (!IsUserNameUnique(update.UserName));
                }
            }
            else
            {
                // HA LÁTJUK A MEZŐT:
                // Kötelező unique-nak lennie
                if (!IsUserNameUnique(txtUsername.Text))
                {
                    MessageBox.Show("Ez a felhasználónév már foglalt!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }


            if (login == PasswordTypes.Password)
            {
                string newPass = txtPassword.Password;
                // An empty password box keeps the stored hash. This lets a user be edited without
                // retyping the password.
                if (!string.IsNullOrEmpty(newPass))
                {
                    // The hash bytes become uppercase hex without separators. For example, bytes
                    // 0A 1B become "0A1B".
                    var newHashedPass = BitConverter.ToString(Security.Hash(newPass)).Replace("-", "");
                    // override only if changed
                    if (newHashedPass != update.Password)
                        update.Password = newHashedPass;
                }
            }
            else if (login == PasswordTypes.Pattern)
            {
                // --- MÁTRIX VALIDÁCIÓ ---
                Point[] newPasscode = _selectedMatrixPoints.ToArray();

                if (!IsPatternUnique(newPasscode))
                {
                    MessageBox.Show("Ez a mátrix már foglalt!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The stored passcode is a new array, so clearing the selection afterwards leaves
                // it untouched.
                update.Passcode = newPasscode;
            }

            else if (login == PasswordTypes.PinCode)
            {
                // --- PIN VALIDÁCIÓ ELŐTTE ---
                string newPin = txtPin.Password;
                // An empty PIN box keeps the stored PIN hash. Password and PIN hashes are both
                // kept in the Password field.
                if (!string.IsNullOrEmpty(newPin))
                {
                    var newHashedPin = BitConverter.ToString(Security.Hash(newPin)).Replace("-", "");
                    if (!IsPinUnique(newHashedPin))
                    {
                        MessageBox.Show("Ez a PIN már foglalt!", "Hiba", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    if (newHashedPin != update.Password) update.Password = newHashedPin;
                }
            }

            // 3. Adatok összegyűjtése: only now, so a save rejected above leaves the edited user as
            // it was.
            update.Name = name;
            update.Permission = userRole;
            update.Inactive = inactive;
            update.LoginMethod = (PasswordTypes)cbLoginMethods.SelectedItem;
            // Ha unique és látszott, akkor elmentjük amit beírtak
            if (isVisibleUsernameField) update.UserName = username;

            // Plusz Infók mentése
            update.PlusInformation.Clear();
            foreach (var item in _editableExtraInfos)
            {
                // Itt direkt a _editableExtraInfos gyűjteményt nézzük.
                // Csak azok mennek bele, ahol írtak is valamit.
                if (!string.IsNullOrWhiteSpace(item.Value))
                {
                    // Hozzáadjuk a listához (Key és Value alapján)
                    update.PlusInformation.Add(new UserExtraInfo
                    {
                        Key = item.Key,
                        Value = item.Value.Trim()
                    });
                }
            }

            //  MENTÉS A LISTÁBA 
            if (_editingUser == null)
            {
                Users.Add(update);
            }
            // Ha szerkeztünk, a "update" objektumot már a listából szedtük ki (reference type), 
            // így módosítottuk is. Nem kell hozzáadni, csak frissíteni a gridet (ha szükséges) vagy elég ha automatikusan frissül.
            MessageBox.Show("Sikeres mentés!");
            // The handler ignores sender and args, so passing null is fine. It also resets
            // _editingUser, which puts the next save back into add mode.
            btnCancelSave_Click(null, null); // Űrlap törlése
            // Set explicitly because an in-place edit of an existing user is not an Add and may
            // not raise ListChanged.
            _isDirty = true;
            UpdateOkButtonState();

            // DataGrid frissítés, mert a Status oszlop változhatott
            dgUsers.Items.Refresh();
        }

        private void btnCancelSave_Click(object sender, RoutedEventArgs e)
        {
            // With no edited user, the next save creates and adds a new User.
            _editingUser = null;
            txtName.Clear();
            txtUsername.Clear();
            txtPassword.Clear();
            txtPin.Clear();
            chbInactive.IsChecked = false;
            // This clears both the stored point list and the button visuals.
            btnClearMatrix_Click(null, null);

            _tempPlusInfos.Clear();

            // PLUSZ INFÓK TÖRLÉSE ÉS ÚJRATÖLTÉSE NULL-RAL (ÜRESRE)
            PrepareExtraInfoGrid(null);

            // Alapból térjünk vissza az elsőre
            if (cbLoginMethods.Items.Count > 0) cbLoginMethods.SelectedIndex = 0;
        }
        #endregion

        #region Global Grid Interactions
        // Szerkesztés gomb (ami a DataGrid soraiban van)
        private void EditUser_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is User selectedUser)
            {
                _editingUser = selectedUser; // Jelöljük, hogy ezt szerkesztjük

                // Űrlap feltöltése
                txtName.Text = selectedUser.Name;
                // The username is filled in before the role is selected. If the role is
                // privileged, the role handler then clears and hides the field again.
                txtUsername.Text = selectedUser.UserName;
                chbInactive.IsChecked = selectedUser.Inactive;
                cbUserRole.SelectedItem = selectedUser.Permission;
                txtPassword.Clear();
                // Setting the method switches the visible login panel through its SelectionChanged
                // handler.
                cbLoginMethods.SelectedItem = selectedUser.LoginMethod;

                // Loading a pattern resets the grid first. For other methods the grid is only
                // cleared, and existing secrets are never shown.
                if (selectedUser.LoginMethod == PasswordTypes.Pattern)
                    LoadMatrix(selectedUser.Passcode);
                else
                    btnClearMatrix_Click(null, null);

                // Plusz infók betöltése a táblába
                PrepareExtraInfoGrid(selectedUser);
            }
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            // When nothing has changed, the dialog closes with a false result and no prompt.
            if (_isDirty)
            {
                var result = MessageBox.Show("Módosítások történtek, amiket nem mentettél el. " +
                                             "Szeretnéd menteni őket kilépés előtt?",
                                             "Mentetlen módosítások",
                                             MessageBoxButton.YesNoCancel,
                                             MessageBoxImage.Question);

                // Yes closes through Ok with a true result. No falls through to a false result.
                // Cancel leaves the window open.
                if (result == MessageBoxResult.Yes)
                {
                    // "Ok" gomb "kattintásának" megjelenítése
                    Ok(sender, e);
                    return;
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    // Bezárást megszakítjuk mégis
                    return;
                }
            }

            // Setting DialogResult closes a window that was opened with ShowDialog.
            DialogResult = false;
        }

        private void Ok(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        #endregion

        private void LoadMatrix(EldaTo.Toolbox.Point[] points)
        {
            // Először mindent törlünk
            btnClearMatrix_Click(null, null);

            if (points == null) return;

            foreach (var p in points)
            {
                // Koordinátából ID: x + (y * 5)
                int index = p.Y * 5 + p.X;

                // Biztonsági ellenőrzés a tartományra
                if (index >= 0 && index < MatrixGrid.Children.Count)
                {
                    var btn = MatrixGrid.Children[index] as Button;
                    if (btn != null)
                    {
                        // Numbering follows the stored array order, so the labels match the
                        // sequence the pattern is compared in.
                        _selectedMatrixPoints.Add(p);
                        btn.Content = _selectedMatrixPoints.Count.ToString();
                        btn.Foreground = System.Windows.Media.Brushes.White;
                        btn.Background = System.Windows.Media.Brushes.DodgerBlue;
                    }
                }
            }
        }
    }

    public class InactiveToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-bool value, including null, is shown as "Ismeretlen".
            if (value is bool b)
            {
                return b ? "Inaktív" : "Aktív";
            }
            return "Ismeretlen";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The status column is read-only, so converting back is never needed.
            throw new NotSupportedException();
        }
    }
}
