/*
 * Pairs a Versions record with a Mandate in one data model, each set through SetAndNotify.
 */
using EldaTo.Toolbox;

namespace VelteRa.Common
{
	public class Hello : DataModel
	{
		public Versions Versions { get => _Versions; set=> SetAndNotify(ref value, ref _Versions, nameof(Versions)); }
		private Versions _Versions;

		public Mandate Mandate { get => _Mandate; set=> SetAndNotify(ref value, ref _Mandate, nameof(Mandate)); }
		private Mandate _Mandate;
	}
}
