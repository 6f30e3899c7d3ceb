using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.ComponentModel;

namespace VelteRa3.Config
{
    /// <summary>
    /// A bejelentkezett felhasználókat kezelő singleton. Alapból egy üres felhasználót (vendég) hoz létre, azaz
    /// nem szükséges a bejelentkezés.
    /// </summary>
    public class UserManager : INotifyPropertyChanged
    {
        private List<User> _Users;
        private User _ActiveUser;

        private UserManager()
        {
            // ConfigProvider.Instance must be ready, because its handler is attached to
            // ActiveUserChangedEvent below.
            ConfigProvider configProvider = ConfigProvider.Instance;

            // Set before that handler is attached, so ConfigProvider receives no event for the
            // initial guest. Instance is still null here, so the guest does not subscribe either.
            ActiveUser = new User(null);
            _Users = new List<User>();
            ActiveUserChangedEvent += new ActiveUserChangedEventHandler(ConfigProvider.Instance.OnActiveUserChanged);
        }

        public static UserManager Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Az UsrMgr egyedi létrehozása.
        /// </summary>
        public static void Initialize()
        {
            // Calling this again replaces the instance. Users subscribed to the old instance stay
            // attached to it.
            Instance = new UserManager();
        }

        /// <summary>
        /// Mely felhasználók lehetnek bejelentkezettek.
        /// </summary>
        public User[] Users()
        {
            // Returns a copy, with the most recently used user first.
            return _Users.ToArray();
        }

        /// <summary>
        /// Az éppen bejelentkezett felhasználó. Ha nem szükséges bejelentkezés, akkor ő a vendég.
        /// </summary>
        public User ActiveUser
        {
            get
            {
                return _ActiveUser;
            }
            private set
            {
                if (_ActiveUser != value)
                {
                    _ActiveUser = value;
                    NotifyPropertyChanged("ActiveUser");

                    // Raised after the field is set, so handlers that read ActiveUser see the new
                    // user.
                    RaiseActiveUserChangedEvent(value);
                }
            }
        }

        /// <summary>
        /// A bejelentkezett felhasználó módosulását jelző esemény argumentuma.
        /// </summary>
        public class ActiveUserChangedEventArgs : EventArgs
        {
            public ActiveUserChangedEventArgs(User NewActiveUser)
            {
                this.NewActiveUser = NewActiveUser;
            }

            public User NewActiveUser { get; private set; }
        }

        /// <summary>
        /// A bejelentkezett felhasználó módosulását jelző esemény.
        /// </summary>
        public event ActiveUserChangedEventHandler ActiveUserChangedEvent;
        /// <summary>
        /// A bejelentkezett felhasználó módosulását jelző esemény kiváltásása. Nem kell hozzá parancs, ugyanis amikor
        /// a ActiveUser értéket adunk, ez meghívásra kerül.
        /// </summary>
        /// <param name="NewActiveUser">Az újonnan bejelentkezett felhasználó értéke.</param>
        protected virtual void RaiseActiveUserChangedEvent(User NewActiveUser)
        {
            if (ActiveUserChangedEvent != null)
            {
                ActiveUserChangedEvent(this, new ActiveUserChangedEventArgs(NewActiveUser));
            }
        }

        /// <summary>
        /// A bejelentkezett felhasználó módosulását jelző esemény delegatja.
        /// </summary>
        /// <param name="sender">A felhasználó manager példány.</param>
        /// <param name="e">A paraméterei.</param>
        public delegate void ActiveUserChangedEventHandler(object sender, ActiveUserChangedEventArgs e);

        /// <summary>
        /// Felhasználó bejelentkezés funkció elindítása debug üzemmodban.
        /// </summary>
        public void DebugLogin()
        {
            // Looks up login "p" with no password check. If it is missing, the result is an
            // invalid default user. It is added without removing duplicates.
            ActiveUser = FindUser("p");
            _Users.Add(ActiveUser);
        }

        public DlgShowLoginWindow ShowLoginWindow { get; set; }
        public DlgShowChangeUserWindow ShowChangeUserWindow { get; set; }

        public delegate User DlgShowLoginWindow(UserManager Caller);

        /// <summary>
        /// A felhasználóváltó ablak megjelenítésének delegata.
        /// </summary>
        public delegate User DlgShowChangeUserWindow(UserManager Caller);

        public void Login()
        {
            if (ShowLoginWindow == null)
            {
                return;
            }

            User user = ShowLoginWindow(this);

            if (user == null)
            {
                return;
            }

            // An invalid user, such as an unknown login or a wrong password, changes nothing.
            if (user.IsValid)
            {
                // Drops every earlier entry with the same login before inserting at the front. i--
                // keeps the index on the element that shifted down.
                for (int i = 0; i < _Users.Count; i++)
                {
                    if (_Users[i].LoginName == user.LoginName)
                    {
                        _Users.RemoveAt(i);
                        i--;
                    }
                }

                _Users.Insert(0, user);
                ActiveUser = user;
            }
        }

        /// <summary>
        /// A felhasználók közötti váltás megvalósítása.
        /// </summary>
        public void ChangeUser()
        {
            if (ShowChangeUserWindow == null)
            {
                return;
            }

            User user = ShowChangeUserWindow(this);

            if (user == null)
            {
                return;
            }

            // The user becomes active even if invalid, but only valid users enter the list.
            ActiveUser = user;
            if (!user.IsValid)
            {
                return;
            }
                        
            // The same instance is just moved to the front.
            if (_Users.IndexOf(user) >= 0)
            {
                _Users.Remove(user);
                _Users.Insert(0, user);
                return;
            }

            for (int i = 0; i < _Users.Count; i++)
            {
                if (_Users[i].LoginName == user.LoginName)
                {
                    _Users.RemoveAt(i);
                    i--;
                }
            }

            _Users.Insert(0, user);
        }
        /// <summary>
        /// Felhasználó létrehozása a konfigból (vagy null esetén vendégeét)
        /// </summary>
        private User CreateUser(string LoginName, string Password)
        {
            string XPathFormat, XPath;

            // A null password looks up by login only.
            if (Password == null)
            {
                XPathFormat = "KONFIG/GLOBALIS/FELHASZNALOK/FELHASZNALO[@LOGIN = {0}]";

                XPath = string.Format(XPathFormat, XPathHelper.Literal(LoginName));
            }
            else
            {
                XPathFormat = "KONFIG/GLOBALIS/FELHASZNALOK/FELHASZNALO[@LOGIN = {0} and @JELSZO = {1}]";

                XPath = string.Format(XPathFormat, XPathHelper.Literal(LoginName), XPathHelper.Literal(Password));
            }
            
            XmlElement element = null;
            try
            {
                // No match leaves element null and throws on the next line, and the catch then
                // yields an invalid user without an element. Only the exact text "250" gives a
                // DeveloperUser.
                element = ConfigProvider.Config.SelectSingleNode(XPath) as XmlElement;
                XmlAttribute Joglevel = element.Attributes["JOGSZINT"];
                if (Joglevel != null && Joglevel.Value == "250")
                {
                    return new DeveloperUser(element);
                }
            }
            catch { }

            return new User(element);
        }

        /// <summary>
        /// Felhasználó létrehozása a felhasználóneve alapján. Nem teljes felhasználót hoz létre.
        /// </summary>
        /// <param name="LoginName">A felhasználó belépési neve.</param>
        public User FindUser(string LoginName)
        {
            return CreateUser(LoginName, null);
        }

        /// <summary>
        /// Felhasználó létrehozása felhasználónév és jelszó alapján. Ha a felhasználó nem létezik, akkor üres
        /// felhasználót hoz létre.
        /// </summary>
        /// <param name="LoginName">A felhasználó belépési neve.</param>
        /// <param name="Password">A felhasználó jelszava.</param>
        /// <returns>A felhasználó.</returns>
        public User FindUser(string LoginName, string Password)
        {
            return CreateUser(LoginName, Password);
        }

        /// <summary>
        /// A bejelentkezés viszavonása.
        /// </summary>
        public void Logout()
        {
            // Removes the current user, then falls back to a fresh guest.
            _Users.Remove(ActiveUser);
            ActiveUser = new User(null);
        }

        #region INotifyPropertyChanged Members
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
