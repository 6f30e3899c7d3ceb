using System;

using EldaTo.Toolbox;


namespace VelteRa.Common
{
	/// <summary>
	/// A batch of users with its upload time; uses the Toolbox User type, not
	/// VelteRa.Common.User.
	/// </summary>
	public class UserList : DataModel
	{
		public DateTime Uploaded { get => _Uploaded; set=> SetAndNotify(ref value, ref _Uploaded, nameof(Uploaded)); }
        private DateTime _Uploaded;

        public System.ComponentModel.BindingList<EldaTo.Toolbox.User> Users { get => _Users; set=> SetAndNotifyList(ref value, ref _Users, nameof(Users), ref UsersChanged); }
        private System.ComponentModel.BindingList<EldaTo.Toolbox.User> _Users;
				private System.ComponentModel.ListChangedEventHandler UsersChanged = null;
	}
}
