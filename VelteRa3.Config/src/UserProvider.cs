/*
 * Holds an editable list of every configured user, each built with ReadOnly false so that its
 * public setters really change values. SelectedUser is the user that Save and Delete act on, and
 * after success both replace Users with a new list instance so the setter notifies bound views.
 * RightLevels offers only levels below the logged-in user's level. It is computed once in the
 * constructor, which therefore needs UserManager.Instance already set.
 */
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace VelteRa3.Config
{
    public class UserProvider : INotifyPropertyChanged
    {
        private User _SelectedUser;
        private List<User> _Users;
        private List<byte> _RightLevels;

        public UserProvider(XmlDocument Config)
        {
            Users = new List<User>();
            SelectedUser = null;
            RightLevels = new List<byte>();
            FillRightLevels();

            string XPathFormat = "KONFIG/GLOBALIS/FELHASZNALOK/FELHASZNALO[@LOGIN = {0}]";

            // LOGIN attributes are selected, then each element is looked up again by name in
            // ConfigProvider.Config. If two users share a LOGIN, both entries resolve to the first
            // element.
            foreach (XmlNode FelhasznaloAtributum in Config.SelectNodes("KONFIG/GLOBALIS/FELHASZNALOK/FELHASZNALO/@LOGIN"))
            {
                XmlNode FelhasznaloNode = ConfigProvider.Config.SelectSingleNode(string.Format(XPathFormat, XPathHelper.Literal(FelhasznaloAtributum.Value)));

                Users.Add(new User((XmlElement)FelhasznaloNode, false));
            }

            if (Users.Count > 0)
            {
                SelectedUser = Users[0];
            }
        }

        public User SelectedUser
        {
            get
            {
                return _SelectedUser;
            }
            set
            {
                if (_SelectedUser != value)
                {
                    _SelectedUser = value;
                    NotifyPropertyChanged("SelectedUser");
                }
            }
        }

        public List<User> Users
        {
            get
            {
                return _Users;
            }
            set
            {
                if (_Users != value)
                {
                    _Users = value;
                    NotifyPropertyChanged("Users");
                }
            }
        }

        public List<byte> RightLevels
        {
            get
            {
                return _RightLevels;
            }
            set
            {
                if (_RightLevels != value)
                {
                    _RightLevels = value;
                    NotifyPropertyChanged("RightLevels");
                }
            }
        }

        /// <summary>
        /// Az elérhető szintek kinyerése: csak a belépett felhasználóénál alacsonyabb szintek érhetőek el.
        /// </summary>
        private void FillRightLevels()
        {
            List<byte> TmpRightLevels = new List<byte>();

            foreach (var Level in ConfigProvider.Resources.RightLevels())
            {
                // Strictly lower, so a user at level 5 gets only keys below 5 and cannot assign
                // their own level or a higher one.
                if (Level.Key < UserManager.Instance.ActiveUser.RightLevel)
                {
                    TmpRightLevels.Add(Level.Key);
                }
            }

            RightLevels = TmpRightLevels;
        }

        /// <summary>
        /// Hozzáadiunk egy naív felhasználót a felhasználók listájához. Ő lesz a kiválasztott.
        /// </summary>
        public void NewUser()
        {
            // ReadOnly is false so the blank values take effect. With no element, IsValid stays
            // false, and Save will create a new FELHASZNALO. Clearing LoginName also sets
            // IsChanged, so an unfilled name reaches Save's length check and is rejected.
            User NewUser = new User(null, false);
            NewUser.LoginName = "";
            NewUser.Name = "";

            Users.Add(NewUser);
            // Adding to the same list does not change the Users reference, so the setter would not
            // notify; the notification is raised by hand.
            NotifyPropertyChanged("Users");
            SelectedUser = NewUser;
        }

        /// <summary>
        /// Elindítjuk a kiválasztott felhasználó mentését.
        /// </summary>
        public string Save()
        {
            // Requires a selected user, because a null SelectedUser throws here.
            string Result = SelectedUser.Save();
            if (Result == "")
            {
                // Copying into a new list gives the Users setter a different reference, so it
                // raises PropertyChanged and bindings show the saved values.
                List<User> _tmp = new List<User>();
                foreach (User user in Users)
                {
                    _tmp.Add(user);
                }

                Users = _tmp;
            }

            return Result;
        }

        /// <summary>
        /// Kiválasztott felhasználó törlése.
        /// </summary>
        public string Delete()
        {
            // Only saved users exist in the XML. An unsaved new user is simply dropped from the
            // list.
            if (SelectedUser.IsValid)
            {
                // The logged-in user is protected by login name, the same comparison that
                // User.IsDeletable uses.
                if (SelectedUser.LoginName == UserManager.Instance.ActiveUser.LoginName)
                {
                    return "Az aktív felhasználó nem törölhető!";
                }

                XmlNode UserNode = ConfigProvider.Config.SelectSingleNode(
                    string.Format("KONFIG/GLOBALIS/FELHASZNALOK/FELHASZNALO[@LOGIN = {0}]", XPathHelper.Literal(SelectedUser.LoginName)));

                if (UserNode != null)
                {
                    UserNode.ParentNode.RemoveChild(UserNode);
                }
            }

            Users.Remove(SelectedUser);

            List<User> _tmp = new List<User>();
            foreach (User user in Users)
            {
                _tmp.Add(user);
            }

            Users = _tmp;
            // After a deletion, the first remaining user is selected, or none if the list is
            // empty.
            if (Users.Count > 0)
            {
                SelectedUser = Users[0];
            }
            else
            {
                SelectedUser = null;
            }

            return "";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
