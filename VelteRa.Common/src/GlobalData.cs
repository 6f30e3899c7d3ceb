using EldaTo.Devices;
using EldaTo.Log;
using EldaTo.Toolbox;
using System.ComponentModel;

namespace VelteRa.Common
{
    /// <summary>
    /// Globális adatok a központi programoknak
    /// </summary>
    public class GlobalData : DataModel
    {
        #region Private

        /// <summary>
        /// Az ellenőrzőösszeg frissítésének újrahívás elleni zárja
        /// </summary>
        private bool notifyLock;

        /// <summary>
        /// <see cref="Checksum"/>
        /// </summary>
        private uint _Checksum;

        /// <summary>
        /// <see cref="Users"/>
        /// </summary>
        private BindingList<User> _Users;

        /// <summary>
        /// <see cref="Users"/> változáskezelője
        /// </summary>
        private ListChangedEventHandler UsersChanged;
        #endregion

        #region Public

        /// <summary>
        /// Globális ellenőrzőösszeg, a felhasználók változásakor újraszámolódik.
        /// </summary>
        public uint Checksum { get => _Checksum; set => SetAndNotify(ref value, ref _Checksum); }

        /// <summary>
        /// Felhasználók
        /// </summary>
        public BindingList<User> Users { get => _Users; set => SetAndNotifyList(ref value, ref _Users, "Users", ref UsersChanged); }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public GlobalData() : base()
        {
            // Subscribed before Users is set so the first list assignment already triggers a
            // checksum.
            PropertyChanged += GlobalData_PropertyChanged;

            Users = new BindingList<User>();
        }

        /// <summary>
        /// Eseménykezelő, ha valamelyik adat megváltozott
        /// </summary>
        /// <param name="sender">Küldő</param>
        /// <param name="e">Esemény infó</param>
        private void GlobalData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Checksum changes are ignored to avoid recalculating in response to its own update.
            if (e.PropertyName == nameof(Checksum)) return;

            switch (e.PropertyName)
            {
                case nameof(Users):
                    ExecuteUpdateChecksum();
                    break;
            }
        }
        #endregion

        #region Checksum

        /// <summary>
        /// Eseménykezelő, ha változás van a <see cref="Users"/>-ben
        /// </summary>
        /// <param name="sender">Küldő</param>
        /// <param name="e">Esemény infó</param>
        private void Users_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Item-level changes in the user list also refresh the checksum, not just replacing
            // the whole list.
            ExecuteUpdateChecksum();
        }

        /// <summary>
        /// Checksum frissítése
        /// </summary>
        private void ExecuteUpdateChecksum()
        {
            // Setting Checksum raises PropertyChanged; the lock stops that notification from
            // re-entering this method.
            if (notifyLock) return;

            try
            {
                notifyLock = true;

                // A null user list gives a checksum of zero.
                var eChecksum = (uint)(_Users?.Checksum() ?? 0);

                // The property is only set on an actual change, so listeners are not notified with
                // the same value.
                if (_Checksum != eChecksum)
                    Checksum = eChecksum;
            }
            finally
            {
                // Released in finally so an exception in the checksum calculation does not block
                // later updates forever.
                notifyLock = false;
            }
        }
        #endregion
    }
}
