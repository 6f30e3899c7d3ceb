/*
 * Holds four integer values, named Settings, Customer, Admins and Users, that travel together
 * inside Hello. Each is set through SetAndNotify.
 */
using EldaTo.Toolbox;


namespace VelteRa.Common
{
	public class Versions : DataModel
	{
		public int Settings { get => _Settings; set=> SetAndNotify(ref value, ref _Settings, nameof(Settings)); }
		private int _Settings;

		public int Customer { get => _Customer; set=> SetAndNotify(ref value, ref _Customer, nameof(Customer)); }
		private int _Customer;

		public int Admins { get => _Admins; set=> SetAndNotify(ref value, ref _Admins, nameof(Admins)); }
		private int _Admins;

		public int Users { get => _Users; set=> SetAndNotify(ref value, ref _Users, nameof(Users)); }
		private int _Users;
	}
}
