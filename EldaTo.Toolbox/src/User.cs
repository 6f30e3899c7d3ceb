/*
 * Data model of a login user and of the extra key-value entries attached to it. Every property
 * stores into its own backing field through the DataModel setters SetAndNotify or, for the list,
 * SetAndNotifyList.
 */
using System.ComponentModel;

namespace EldaTo.Toolbox
{
    /// <summary>
    /// A user of the login window: a password, a PIN or a pattern of four matrix cells.
    /// </summary>
    public class User : DataModel
    {
        private string _Name;
        public string Name { get => _Name; set => SetAndNotify(ref value, ref _Name); }

        private string _UserName;
        public string UserName { get => _UserName; set => SetAndNotify(ref value, ref _UserName); }

        private string _Password;
        public string Password { get => _Password; set => SetAndNotify(ref value, ref _Password); }

        private Point[] _Passcode;
        public Point[] Passcode { get => _Passcode; set => SetAndNotify(ref value, ref _Passcode); }

        /// <summary>
        /// Permission levels compare as numbers, so Explicit (250) ranks above Distributor (200).
        /// </summary>
        private Permission _Permission;
        public Permission Permission { get => _Permission; set => SetAndNotify(ref value, ref _Permission); }

        private PasswordTypes _LoginMethod;
        public PasswordTypes LoginMethod { get => _LoginMethod; set => SetAndNotify(ref value, ref _LoginMethod); }

        private bool _Inactive;
        public bool Inactive { get => _Inactive; set => SetAndNotify(ref value, ref _Inactive); }

        /// <summary>
        /// Starts as an empty list, so a new user never has a null PlusInformation unless one is
        /// set.
        /// </summary>
        private BindingList<UserExtraInfo> _PlusInformation = new BindingList<UserExtraInfo>();
        /// <summary>
        /// The setter hands SetAndNotifyList the new list together with the property name and
        /// PlusInformationChanged by reference.
        /// </summary>
        public BindingList<UserExtraInfo> PlusInformation { get => _PlusInformation; set => SetAndNotifyList(ref value, ref _PlusInformation, nameof(PlusInformation), ref PlusInformationChanged); }
        private ListChangedEventHandler PlusInformationChanged;
    }

    /// <summary>
    /// Key of a piece of extra information the configuration allows for users.
    /// </summary>
    public enum PlusUserDataKey { }

    /// <summary>
    /// One extra entry of a user: a PlusUserDataKey and its text value, with the same setter
    /// pattern as User.
    /// </summary>
    public class UserExtraInfo : DataModel
    {
        private PlusUserDataKey _Key;
        public PlusUserDataKey Key { get => _Key; set => SetAndNotify(ref value, ref _Key); }

        private string _Value;
        public string Value { get => _Value; set => SetAndNotify(ref value, ref _Value); }
    }
}
