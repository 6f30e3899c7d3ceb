/*
 * Holds one user account: login, password, an integer permission value, a display name and a
 * MotCode string, with each setter going through SetAndNotify.
 */
using MongoDB.Bson;

using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class User : DataModel
    {
        public string Login { get => _Login; set => SetAndNotify(ref value, ref _Login, nameof(Login)); }
        private string _Login;

        public string Password { get => _Password; set => SetAndNotify(ref value, ref _Password, nameof(Password)); }
        private string _Password;

        public int Permission { get => _Permission; set => SetAndNotify(ref value, ref _Permission, nameof(Permission)); }
        private int _Permission;

        public string Name { get => _Name; set => SetAndNotify(ref value, ref _Name, nameof(Name)); }
        private string _Name;

        public string MotCode { get => _MotCode; set => SetAndNotify(ref value, ref _MotCode, nameof(MotCode)); }
        private string _MotCode;
    }
}
