/*
 * Wraps one FELHASZNALO element of the XML configuration as a bindable user, plus a developer
 * variant that checks a code against a random digit matrix. The constructor loads the attributes,
 * address, picture and per-workstation forbidden functions through the protected underscore
 * setters. Those setters change the field and raise PropertyChanged without touching IsChanged.
 * The public setters honour IsReadOnly and set IsChanged. Save validates and writes every field
 * back into ConfigProvider.Config, creating and attaching the element when the user is not yet
 * valid. UserManager's active-user event keeps IsDeletable and IsActiveUser current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.IO;
using System.Collections.ObjectModel;
using System.Security.Cryptography;

namespace VelteRa3.Config
{
    public class User : INotifyPropertyChanged
    {
        /// <summary>
        /// These defaults remain whenever the element is null or lacks a required attribute, so
        /// User(null) reports them as the guest.
        /// </summary>
        private string __LoginName = "vendeg";
        private string __Password = "";
        private string __PasswordAgain = "";
        private string __Name = "Vendég";
        private byte __RightLevel;
        private BitmapImage __Picture;
        private string __Address = "";
        private string __City = "";
        private string __PostalCode = "";
        private string __GreenCardCode = "";
        private string __MOTCode = "";
        private bool _IsChanged;
        private bool _IsDeletable = true;
        /// <summary>
        /// Allow flags for the current workstation only, indexed by function number.
        /// ReadForbiddenFunctions grows the list with true entries on demand, and CheckFunction
        /// treats any number past its end as allowed.
        /// </summary>
        private List<bool> Functions;
        /// <summary>
        /// Null for a guest or new user. Save replaces it with a freshly created element when the
        /// user is not yet valid.
        /// </summary>
        private XmlElement Felhasznalo;

        /// <summary>
        /// Defaults to read-only, so the public setters of a user made this way only raise
        /// notifications and keep the old values.
        /// </summary>
        public User(XmlElement Felhasznalo)
            : this(Felhasznalo, true)
        {
        }

        public User(XmlElement Felhasznalo, bool ReadOnly)
        {
            this.Felhasznalo = Felhasznalo;
            IsReadOnly = ReadOnly;
            IsValid = false;
            // Both collections must exist before ReadConfig, because ReadForbiddenFunctions fills
            // Functions and appends to UsableFunctions.
            Functions = new List<bool>();
            UsableFunctions = new ObservableCollection<bool>();

            ReadConfig();

            // A user built while UserManager.Instance is still null, such as the guest made inside
            // UserManager's own constructor, does not subscribe and keeps its initial IsDeletable.
            if (UserManager.Instance != null)
            {
                UserManager.Instance.ActiveUserChangedEvent += UserManager_ActiveUserChangedEvent;
            }
        }

        /// <summary>
        /// UserManager stores the new active user before raising the event, so ActiveUser already
        /// holds it here. Only login names are compared, so a separate User object with the same
        /// name also counts as active.
        /// </summary>
        private void UserManager_ActiveUserChangedEvent(object sender, UserManager.ActiveUserChangedEventArgs e)
        {
            IsDeletable = UserManager.Instance.ActiveUser.LoginName != _LoginName;
        }


        /// <summary>
        /// True once the element had LOGIN, JELSZO, JOGSZINT and NEV, or after a successful Save.
        /// Save treats false as a new user that needs a new element and a free login name.
        /// </summary>
        public bool IsValid { get; private set; }

        #region Felhasznalonev

        /// <summary>
        /// A felhasználói név. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        protected string _LoginName
        {
            get
            {
                return __LoginName;
            }
            set
            {
                // Used by ReadConfig and Save to load stored values: it notifies the view but
                // leaves IsChanged alone, so loading never marks the user as modified.
                if (__LoginName != value)
                {
                    __LoginName = value;
                    NotifyPropertyChanged("LoginName");
                }
            }
        }

        /// <summary>
        /// A felhasználói név. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// Ennek során értesítést küld a módosításról.
        /// </summary>
        public string LoginName
        {
            get
            {
                return __LoginName;
            }
            set
            {
                if (__LoginName != value)
                {
                    // On a read-only user the value is dropped but PropertyChanged still fires, so
                    // a bound control rereads the unchanged name and reverts its text.
                    if (!IsReadOnly)
                    {
                        __LoginName = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("LoginName");
                }
            }
        }
        #endregion

        #region PasswordTemp

        /// <summary>
        /// A jelszó. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        protected string _Password
        {
            get
            {
                return __Password;
            }
            set
            {
                if (__Password != value)
                {
                    __Password = value;
                    NotifyPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// A jelszó. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// Ennek során értesítést küld a módosításról.
        /// </summary>
        public string Password
        {
            get
            {
                // Both password getters return a fixed mask, never the stored value. The stored
                // password is reached only through _Password, PasswordTemp and CheckPassword.
                return "¤¤¤¤¤¤¤¤¤¤¤¤¤";
            }
            set
            {
                // The comparison is against the stored value, not the mask, so assigning the mask
                // text itself replaces the stored password with it.
                if (__Password != value)
                {
                    if (!IsReadOnly)
                    {
                        __Password = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// A jelszó. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        protected string _PasswordAgain
		{
			get
			{
                return __PasswordAgain;
			}
			set
			{
 				if (__PasswordAgain != value)
                {
                    __PasswordAgain = value;
                    NotifyPropertyChanged("PasswordAgain");
                }
            }
		}

        /// <summary>
        /// A jelszó. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// Ennek során értesítést küld a módosításról.
        /// </summary>
        public string PasswordAgain
        {
            get
            {
                return "¤¤¤¤¤¤¤¤¤¤¤¤¤";
            }
            set
            {
                // Save refuses when this differs from the password. ReadConfig loads both from
                // JELSZO, so a user whose passwords were not edited passes that check.
                if (__PasswordAgain != value)
                {
                    if (!IsReadOnly)
                    {
                        __PasswordAgain = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("PasswordAgain");
                }
            }
        }
        #endregion

        #region Neve
        /// <summary>
        /// A felhasználó neve. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        protected string _Name
        {
            get
            {
                return __Name;
            }
            set
            {
                if (__Name != value)
                {
                    __Name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// A felhasználó neve. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// Ennek során értesítést küld a módosításról.
        /// </summary>
        public string Name
        {
            get
            {
                return __Name;
            }
            set
            {
                if (__Name != value)
                {
                    if (!IsReadOnly)
                    {
                        __Name = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("Name");
                }
            }
        }
        #endregion

        #region Joglevel
        /// <summary>
        /// A felhasználó joglevele. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        protected byte _RightLevel
        {
            get
            {
                return __RightLevel;
            }
            set
            {
                if (__RightLevel != value)
                {
                    __RightLevel = value;
                    NotifyPropertyChanged("RightLevel");
                }
            }
        }

        /// <summary>
        /// A felhasználó joglevele. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// Ennek során értesítést küld a módosításról.
        /// </summary>
        public byte RightLevel
        {
            get
            {
                return __RightLevel;
            }
            set
            {
                if (__RightLevel != value)
                {
                    if (!IsReadOnly)
                    {
                        __RightLevel = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("RightLevel");
                }
            }
        }
        #endregion

        /// <summary>
        /// Converts between the picture and the FENYKEP attribute text, using two uppercase hex
        /// digits per byte of the image's source stream. For example, bytes 0x89 0x50 become
        /// "8950".
        /// </summary>
        protected string _Picture
        {
            get
            {
                // Any failure yields null. This includes a user that never had a picture, whose
                // field is null, and an image without a StreamSource.
                try
                {
                    Stream s = __Picture.StreamSource;
                    // Rewinds first, because decoding or an earlier call of this getter may have
                    // left the stream at its end.
                    s.Position = 0;
                    StringBuilder szoveg = new StringBuilder();
                    int n;
                    while ((n = s.ReadByte()) > -1)
                    {
                        szoveg.Append(n.ToString("X2"));
                    }

                    return szoveg.ToString();
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                MemoryStream m = new MemoryStream();
                int i = 0;
                // False only for null, which leaves the stream empty.
                if (value is string)
                {
                    // Hex pairs are parsed left to right. With an odd length the last digit is
                    // ignored, so "ABC" writes only 0xAB. A non-hex pair throws out of the setter.
                    for (i = 0; i < value.Length - 1; i += 2)
                    {
                        m.WriteByte(byte.Parse(value.Substring(i, 2), System.Globalization.NumberStyles.HexNumber));
                    }

                    m.Seek(0, SeekOrigin.Begin);
                }

                BitmapImage bi = new BitmapImage();
                // Only a non-empty stream is attached. Otherwise the image is left without a
                // source, and the getter above then returns null when saving.
                if (m.Length > 0)
                {
                    bi.BeginInit();
                    // The MemoryStream is kept as StreamSource and never disposed here, and the
                    // getter above relies on that to read the bytes back.
                    bi.StreamSource = m;
                    bi.EndInit();
                }

                // Unlike the other protected setters, this one always replaces the image and
                // notifies, even when given the same text.
                __Picture = bi;

                NotifyPropertyChanged("Picture");
            }
        }

        /// <summary>
        /// A felhasználó fényképe. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// </summary>
        public BitmapImage Picture
        {
            get
            {
                return __Picture;
            }
            set
            {
                // Save reads the picture through its StreamSource. An image assigned here that was
                // loaded from a URI has no StreamSource, so the hex getter returns null for it.
                if (__Picture != value)
                {
                    if (!IsReadOnly)
                    {
                        __Picture = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("Picture");
                }
            }
        }

        #region Adatok
        /// <summary>
        /// A felhasználó lakhelye. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        protected string _Address
		{
			 get
			{
                return __Address;
			}
			set
			{
 				if (__Address != value)
                {
                    __Address = value;
                    NotifyPropertyChanged("Address");
                }
            }
		}

        /// <summary>
        /// A felhasználó lakhelye. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// Ennek során értesítést küld a módosításról.
        /// </summary>
        public string Address
        {
            get
            {
                return __Address;
            }
            set
            {
                if (__Address != value)
                {
                    if (!IsReadOnly)
                    {
                        __Address = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("Address");
                }
            }
		}

        /// <summary>
        /// A felhasználó lakhelye. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        protected string _City
		{
			 get
			{
                return __City;
			}
			set
			{
 				if (__City != value)
                {
                    __City = value;
                    NotifyPropertyChanged("City");
                }
            }
		}

        /// <summary>
        /// A felhasználó lakhelye. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// Ennek során értesítést küld a módosításról.
        /// </summary>
        public string City
        {
            get
            {
                return __City;
            }
            set
            {
                if (__City != value)
                {
                    if (!IsReadOnly)
                    {
                        __City = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("City");
                }
            }
		}

        /// <summary>
        /// A felhasználó lakhelye. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        protected string _PostalCode
		{
			 get
			{
                return __PostalCode;
			}
			set
			{
 				if (__PostalCode != value)
                {
                    __PostalCode = value;
                    NotifyPropertyChanged("PostalCode");
                }
            }
		}

        /// <summary>
        /// A felhasználó lakhelye. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// Ennek során értesítést küld a módosításról.
        /// </summary>
        public string PostalCode
        {
            get
            {
                return __PostalCode;
            }
            set
            {
                if (__PostalCode != value)
                {
                    if (!IsReadOnly)
                    {
                        __PostalCode = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("PostalCode");
                }
            }
		}
        #endregion

        #region Zoldkod
        /// <summary>
        /// A ZoldKártya kódja. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        protected string _GreenCardCode
		{
			 get
			{
                return __GreenCardCode;
			}
			set
			{
 				if (__GreenCardCode != value)
                {
                    __GreenCardCode = value;
                    NotifyPropertyChanged("GreenCardCode");
                }
            }
		}

        /// <summary>
        /// A ZoldKártya kódja. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// Ennek során értesítést küld a módosításról.
        /// </summary>
        public string GreenCardCode
        {
            get
            {
                return __GreenCardCode;
            }
            set
            {
                if (__GreenCardCode != value)
                {
                    if (!IsReadOnly)
                    {
                        __GreenCardCode = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("GreenCardCode");
                }
            }
        }
        #endregion

        #region Muszakikod
        /// <summary>
        /// A műszaki kódja. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        protected string _MOTCode
		{
			 get
			{
                return __MOTCode;
			}
			set
			{
 				if (__MOTCode != value)
                {
                    __MOTCode = value;
                    NotifyPropertyChanged("MOTCode");
                }
            }
		}

        /// <summary>
        /// A műszaki kódja. Csak abban az esetben módosítható, ha a user-ren IsReadOnly==false.
        /// Ennek során értesítést küld a módosításról.
        /// </summary>
        public string MOTCode
        {
            get
            {
                return __MOTCode;
            }
            set
            {
                if (__MOTCode != value)
                {
                    if (!IsReadOnly)
                    {
                        __MOTCode = value;
                        IsChanged = true;
                    }
                    NotifyPropertyChanged("MOTCode");
                }
            }
        }
        #endregion

        /// <summary>
        /// A felhasználó tárolt jelszava. Akkor is olvasható, ha a user-ren IsReadOnly==true.
        /// </summary>
        public string PasswordTemp
        {
            get
            {
                return _Password;
            }
        }

        public bool IsChanged
        {
            get
            {
                return _IsChanged;
            }
            // Only the public setters, Changed and Save alter the flag. Save clears it after
            // writing.
            private set
            {
                if (_IsChanged != value)
                {
                    _IsChanged = value;
                    NotifyPropertyChanged("IsChanged");
                }
            }
        }

        /// <summary>
        /// Módosítottnak jelöli a felhasználó adatait.
        /// </summary>
        public void Changed()
        {
            // This ignores IsReadOnly. Edits to the ListOfForbidden lists do not set IsChanged,
            // and Save returns early without it, so this call is how such edits reach the XML.
            IsChanged = true;
        }

        /// <summary>
        /// Meghatározza, hogy a felhasználó törölhető-e. Csak akkor lehet a felhasználó NEM törölhető, ha ő az
        /// éppen bejelentkezett felhasználó.
        /// </summary>
        public bool IsDeletable
        {
            get
            {
                return _IsDeletable;
            }
            private set
            {
                // Both notifications fire because IsActiveUser is derived from the same field.
                if (_IsDeletable != value)
                {
                    _IsDeletable = value;
                    NotifyPropertyChanged("IsDeletable");
                    NotifyPropertyChanged("IsActiveUser");
                }
            }
        }

        public bool IsActiveUser { get { return !_IsDeletable; } }

        /// <summary>
        /// Keyed by the function numbers listed in the resources. Each list holds one flag per
        /// workstation, in the order of Workstations().Keys. True means allowed, and false means a
        /// FUNKCIO entry forbids the function on that workstation.
        /// </summary>
        public Dictionary<byte, List<bool>> ListOfForbidden { get; private set; }

        /// <summary>
        /// Filled once during construction with CheckFunction results for ids 0 to count−1. It is
        /// not recomputed when the workstation or the lists change.
        /// </summary>
        public ObservableCollection<bool> UsableFunctions { get; private set; }

        public bool IsReadOnly { get; private set; }

        private void AddAttribute(XmlNode Node, string AttribName, string Value)
        {
            // The attribute is created only when missing, so repeated saves overwrite the values
            // in place instead of duplicating attributes.
            if (Node.Attributes[AttribName] == null)
            {
                Node.Attributes.Append(Node.OwnerDocument.CreateAttribute(AttribName));
            }

            Node.Attributes[AttribName].Value = Value;
        }

        /// <summary>
        /// Az aktuális paraméterek felsportolása a konfigurációs XML-be. Ha hiba van, akkor visszatérési értéke nem .EMPTY.
        /// </summary>
        public string Save()
        {
            // An unchanged user writes nothing. The empty string means success, and
            // UserProvider.Save checks for exactly that.
            if (!IsChanged)
            {
                return "";
            }

            // Null and one-character names are rejected before any XML is touched.
            if (__LoginName == null || __LoginName.Length < 2)
            {
                return "A felhasználónév nem lehet két karakternél rövidebb.";
            }

            if (!IsValid)
            {
                string XPath = "KONFIG/GLOBALIS/FELHASZNALOK/FELHASZNALO[@LOGIN = {0}]";
                // New users only: a LOGIN already present anywhere in the list blocks creation.
                // XPathHelper.Literal quotes the name, so quote characters inside it cannot break
                // the query.
                if (ConfigProvider.Config.SelectSingleNode(string.Format(XPath, XPathHelper.Literal(__LoginName))) != null)
                {
                    return "Ez a felhasználó név már foglalt!";
                }
            }

            if (!IsValid)
            {
                // The element is created but not yet attached. If the password check below fails,
                // it is abandoned, and the next Save creates another one.
                Felhasznalo = ConfigProvider.Config.CreateElement("FELHASZNALO");
            }

            // Compares the stored values rather than the masked getters.
            if (__Password != __PasswordAgain)
            {
                return "Nem egyezik meg a két jelszó!";
            }

            if (!IsValid)
            {
                // Attaching happens only after every validation has passed, so a rejected new user
                // leaves the document untouched.
                ConfigProvider.Config["KONFIG"]["GLOBALIS"]["FELHASZNALOK"].AppendChild(Felhasznalo);
                AddAttribute(Felhasznalo, "LOGIN", __LoginName);
            }
            else if (__LoginName != Felhasznalo.Attributes["LOGIN"].Value)
            {
                // A renamed existing user is reverted to the stored LOGIN through the silent
                // setter. That setter notifies the view but leaves IsChanged true, so the other
                // edits are still pending.
                _LoginName = Felhasznalo.Attributes["LOGIN"].Value;
                return "A felhasználói név nem módosítható!";
            }

            AddAttribute(Felhasznalo, "JELSZO", __Password);
            // Written as decimal text, the same form that ReadConfig parses back with byte.Parse.
            AddAttribute(Felhasznalo, "JOGSZINT", __RightLevel.ToString());
            AddAttribute(Felhasznalo, "NEV", __Name);

            AddAttribute(Felhasznalo, "ZOLDKOD", __GreenCardCode);
            AddAttribute(Felhasznalo, "MUSZAKIKOD", __MOTCode);

            // The hex text of the image stream, or null when no readable stream exists.
            AddAttribute(Felhasznalo, "FENYKEP", _Picture);

            // CIM is created on the first save, and all three address attributes are always
            // written, even when empty. ReadConfig reads them together inside a single try.
            if (Felhasznalo["CIM"] == null)
            {
                Felhasznalo.AppendChild(Felhasznalo.OwnerDocument.CreateElement("CIM"));
            }

            AddAttribute(Felhasznalo["CIM"], "UTCA_HSZ", __Address);
            AddAttribute(Felhasznalo["CIM"], "VAROS", __City);
            AddAttribute(Felhasznalo["CIM"], "IRSZ", __PostalCode);

            // Forbidden functions go into the same element last, before the flags switch to the
            // saved state.
            SaveForbiddens();

            IsChanged = false;
            // From now on, a further Save takes the existing-user path and compares the login name
            // with the LOGIN just written.
            IsValid = true;

            return "";
        }

        /// <summary>
        /// Makes the FUNKCIOK/GEP/FUNKCIO children match ListOfForbidden: for each workstation and
        /// each function in the dictionary, a FUNKCIO marker exists exactly when the flag is false.
        /// Markers for numbers missing from the dictionary are left untouched. GepSorszam pairs
        /// list positions with workstations by counting through Workstations().Keys, which is the
        /// order ReadForbiddenFunctions used to build the lists.
        /// </summary>
        private void SaveForbiddens()
        {
            XmlDocument Document = Felhasznalo.OwnerDocument;
            XmlAttribute Attrib;

            XmlNode FuncNode = Felhasznalo["FUNKCIOK"];

            if (FuncNode == null)
            {
                FuncNode = Document.CreateElement("FUNKCIOK");
                Felhasznalo.AppendChild(FuncNode);
            }

            int GepSorszam = 0;
            foreach (string GepAzon in ConfigProvider.Resources.Workstations().Keys)
            {
                XmlNode GepNode = FuncNode.SelectSingleNode("./GEP[@AZONOSITO = \"" + GepAzon + "\"]");

                // A GEP element is created for every workstation, even one on which nothing is
                // forbidden.
                if (GepNode == null)
                {
                    GepNode = Document.CreateElement("GEP");
                    FuncNode.AppendChild(GepNode);

                    Attrib = Document.CreateAttribute("AZONOSITO");
                    Attrib.Value = GepAzon;
                    GepNode.Attributes.Append(Attrib);
                }

                foreach (KeyValuePair<byte, List<bool>> KeyValuePair in ListOfForbidden)
                {
                    XmlNode FunkcioNode = GepNode.SelectSingleNode("./FUNKCIO[@SORSZAM = \"" + KeyValuePair.Key.ToString() + "\"]");
                    // True means allowed, so any existing marker is removed. False adds a marker
                    // whose SORSZAM is the function number, for example SORSZAM="5" under that
                    // workstation's GEP.
                    if (KeyValuePair.Value[GepSorszam])
                    {
                        if (FunkcioNode != null)
                        {
                            GepNode.RemoveChild(FunkcioNode);
                        }
                    }
                    else
                    {
                        if (FunkcioNode == null)
                        {
                            FunkcioNode = Document.CreateElement("FUNKCIO");
                            GepNode.AppendChild(FunkcioNode);

                            Attrib = Document.CreateAttribute("SORSZAM");
                            Attrib.Value = KeyValuePair.Key.ToString();
                            FunkcioNode.Attributes.Append(Attrib);
                        }
                    }
                }
                GepSorszam++;
            }
        }

        /// <summary>
        /// A XML konfigban tárolt értékek felolvasása.
        /// </summary>
        private void ReadConfig()
        {
            // Runs before the null check, so a guest gets a ListOfForbidden with every flag true.
            // Its UsableFunctions stays empty, because ReadForbiddenFunctions returns before
            // filling it when the element is null.
            ReadForbiddenFunctions();

            if (Felhasznalo == null)
            {
                return;
            }

            // An element with another name is ignored, leaving the guest defaults and IsValid
            // false. Its FUNKCIOK children have already been read by the call above.
            if (Felhasznalo.LocalName != "FELHASZNALO")
            {
                return;
            }

            // All four attributes must exist for the user to be valid. Without them the defaults
            // remain, but the optional fields below are still read.
            if (Felhasznalo.Attributes["LOGIN"] != null &&
               Felhasznalo.Attributes["JELSZO"] != null &&
               Felhasznalo.Attributes["JOGSZINT"] != null &&
               Felhasznalo.Attributes["NEV"] != null)
            {
                IsValid = true;

                _LoginName = Felhasznalo.Attributes["LOGIN"].Value;
                _Password = Felhasznalo.Attributes["JELSZO"].Value;
                _PasswordAgain = Felhasznalo.Attributes["JELSZO"].Value;
                // A non-numeric or out-of-range JOGSZINT makes byte.Parse throw, and that escapes
                // the constructor because it is outside the try.
                _RightLevel = byte.Parse(Felhasznalo.Attributes["JOGSZINT"].Value);
                _Name = Felhasznalo.Attributes["NEV"].Value;

                // With no manager, IsDeletable is false, so the user also reads as the active
                // user.
                if (UserManager.Instance != null)
                {
                    IsDeletable = UserManager.Instance.ActiveUser.LoginName != _LoginName;
                }
                else
                {
                    IsDeletable = false;
                }
            }

            // A CIM element missing one of its attributes throws, and the catch silently drops the
            // rest. For example, a missing VAROS keeps Address but leaves City and PostalCode at
            // their empty defaults.
            try
            {
                if (Felhasznalo.Attributes["ZOLDKOD"] != null)
                {
                    _GreenCardCode = Felhasznalo.Attributes["ZOLDKOD"].Value;
                }

                if (Felhasznalo.Attributes["MUSZAKIKOD"] != null)
                {
                    _MOTCode = Felhasznalo.Attributes["MUSZAKIKOD"].Value;
                }

                if (Felhasznalo["CIM"] != null)
                {
                    _Address = Felhasznalo["CIM"].Attributes["UTCA_HSZ"].Value;
                    _City = Felhasznalo["CIM"].Attributes["VAROS"].Value;
                    _PostalCode = Felhasznalo["CIM"].Attributes["IRSZ"].Value;
                }
            }
            catch { }

            // This is outside the try, so malformed hex text throws out of the constructor.
            if (Felhasznalo.Attributes["FENYKEP"] != null)
            {
                _Picture = Felhasznalo.Attributes["FENYKEP"].Value;
            }
        }

        /// <summary>
        /// A felhasználód tiltott funkciói.
        /// </summary>
        private void ReadForbiddenFunctions()
        {
            // Rebuilt from scratch with one entry per function under KONFIG/EROFORRASOK/FUNKCIOK,
            // each holding one true flag per workstation. For example, 3 functions and 2
            // workstations give three lists of [true, true]. A repeated SORSZAM makes Add throw.
            ListOfForbidden = new Dictionary<byte, List<bool>>();

            Dictionary<string, string> Gepek = ConfigProvider.Resources.Workstations();

            foreach (XmlNode FunkcioNode in ConfigProvider.Config.SelectNodes(@"KONFIG/EROFORRASOK/FUNKCIOK/FUNKCIO"))
            {
                List<bool> _list = new List<bool>();
                ListOfForbidden.Add(byte.Parse(FunkcioNode.Attributes["SORSZAM"].Value), _list);

                for (int i = 0; i < Gepek.Count; i++)
                {
                    _list.Add(true);
                }
            }

            if (Felhasznalo == null)
            {
                return;
            }

            // Each FUNKCIO under a GEP clears the flag at that GEP's position in
            // Workstations().Keys. An unknown workstation gives index −1, and an unknown number
            // has no key, so the catch skips either entry.
            foreach (XmlNode n in Felhasznalo.SelectNodes("./FUNKCIOK/GEP/FUNKCIO"))
            {
                try
                {
                    byte Sorszam = byte.Parse(n.Attributes["SORSZAM"].Value);
                    int GepSorszam = Gepek.Keys.ToList().IndexOf(n.ParentNode.Attributes["AZONOSITO"].Value);

                    ListOfForbidden[Sorszam][GepSorszam] = false;
                }
                catch { }
            }

            // Functions covers only the workstation this program runs on. It grows with true
            // entries up to the forbidden number, so SORSZAM 5 on an empty list adds six entries
            // and sets index 5 to false.
            if (ConfigProvider.Instance.workstation != null)
            {
                foreach (XmlNode n in
                    Felhasznalo.SelectNodes(string.Format("./FUNKCIOK/GEP[@AZONOSITO = \"{0}\"]/FUNKCIO", ConfigProvider.Instance.workstation.ID)))
                {
                    try
                    {
                        byte Sorszam = byte.Parse(n.Attributes["SORSZAM"].Value);

                        if (Sorszam < Functions.Count)
                        {
                            Functions[Sorszam] = false;
                        }
                        else
                        {
                            for (int i = Functions.Count; i < Sorszam + 1; i++)
                            {
                                Functions.Add(true);
                            }
                            Functions[Sorszam] = false;
                        }
                    }
                    catch { }
                }
            }

            // One entry per resource function, in id order, so index i of UsableFunctions
            // corresponds to function i.
            int MaxFuncID = ConfigProvider.Resources.Functions().Count;
            for (byte i = 0; i < MaxFuncID; i++)
            {
                UsableFunctions.Add(CheckFunction(i));
            }
        }

        /// <summary>
        /// Megvizsgálja, hogy a beadott password azonos-e a felhasználó jelszavával.
        /// </summary>
        /// <param name="Password">A vizsgált jelszó.</param>
        /// <returns>Ha azonos, akkor true.</returns>
        public virtual bool CheckPassword(string Password)
        {
            // A plain comparison with the stored value. DeveloperUser replaces it with the matrix
            // check.
            return Password == _Password;
        }

        /// <summary>
        /// Megvizsgálja, hogy a felhasználó jogosult-e egy funkcióhoz.
        /// </summary>
        /// <param name="Function">A funkció azonosítója.</param>
        /// <returns>Ha jogosult, akkor true.</returns>
        public virtual bool CheckFunction(byte Function)
        {
            // Ids below 64 need a current workstation that allows them, while higher ids skip that
            // check. After that, the user's own Functions list decides, and ids past its end are
            // allowed: with six entries, id 10 returns true once the workstation check passes.
            if (Function < 64)
            {
                if (ConfigProvider.Instance.workstation == null)
                {
                    return false;
                }

                if (!ConfigProvider.Instance.workstation.CheckFunction(Function))
                {
                    return false;
                }
            }

            if (Function >= Functions.Count)
            {
                return true;
            }

            return Functions[Function];
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// A paraméterként megadott adatmező értesítése a módosulásról.
        /// </summary>
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    /// <summary>
    /// The stored password of this user is a space-separated list of matrix positions. Logging in
    /// requires the digits found at those positions in the matrix from the last GenerateMatrix
    /// call, so no password works before that call.
    /// </summary>
    public class DeveloperUser : User
    {
        /// <summary>
        /// Null until GenerateMatrix runs, then 25 cells holding digits 0 to 9.
        /// </summary>
        private byte[] Matrix;

        public DeveloperUser(XmlElement Felhasznalo)
            : base(Felhasznalo)
        {
            Matrix = null;
        }

        /// <summary>
        /// Maps four random bytes into 0..maxValue−1 by remainder. For example, a drawn value of 53
        /// with maxValue 25 gives 3.
        /// </summary>
        private static int NextRandom(RandomNumberGenerator rng, int maxValue)
        {
            byte[] buffer = new byte[4];
            rng.GetBytes(buffer);
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
        }

        /// <summary>
        /// The first 20 distinct random cells get c/2 for c = 0..19, that is 0,0,1,1,…,9,9, so
        /// every digit appears at least twice. The five cells left over get independent random
        /// digits.
        /// </summary>
        public byte[] GenerateMatrix()
        {
            int Rand;

            using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
            {
                Matrix = new byte[25];

                for (int i = 0; i < Matrix.Length; i++)
                    Matrix[i] = 255;

                byte c = 0;
                while (c < 20)
                {
                    // Draws are repeated until a free cell is hit, so each value of c lands on a
                    // different position.
                    Rand = (byte)NextRandom(rand, Matrix.Length);
                    if (Matrix[Rand] == 255)
                    {
                        Matrix[Rand] = (byte)(c / 2);
                        c++;
                    }
                }

                for (int i = 0; i < Matrix.Length; i++)
                {
                    if (Matrix[i] == 255)
                    {
                        Matrix[i] = (byte)NextRandom(rand, 10);
                    }
                }
            }

            // Returns a copy, so changes made by the caller do not reach the stored matrix.
            return Matrix.ToArray();
        }

        /// <summary>
        /// Each number in the stored password indexes the matrix, and the digits found are
        /// concatenated and compared with the entered text. For example, stored "3 17 0" with
        /// Matrix[3]=4, Matrix[17]=9 and Matrix[0]=4 expects "494". A non-numeric entry or an index
        /// of 25 or more throws and ends in false.
        /// </summary>
        public override bool CheckPassword(string Password)
        {
            if (Matrix == null)
            {
                return false;
            }

            try
            {
                StringBuilder sb = new StringBuilder();
                string s = _Password;

                int p = _Password.IndexOf(' ');
                int v;

                while (p > 0)
                {
                    v = byte.Parse(s.Substring(0, p));
                    sb.Append(Matrix[v].ToString());
                    s = s.Substring(p + 1);

                    p = s.IndexOf(' ');
                }

                // The text after the last space, or the whole password when it has no space,
                // supplies the final index.
                v = byte.Parse(s);
                sb.Append(Matrix[v].ToString());

                if (sb.ToString() == Password)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }
    }
}
