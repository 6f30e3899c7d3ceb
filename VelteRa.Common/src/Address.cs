/*
 * Holds an address's addressee, postal code, city, street and tax number as a data model. Each
 * setter hands the new value, the backing field and the property's name to SetAndNotify, and
 * IsEmpty reports whether nothing was filled in.
 */
using EldaTo.Toolbox;


namespace VelteRa.Common
{
	public class Address : DataModel
	{
		public string Addressee { get => _Addressee; set=> SetAndNotify(ref value, ref _Addressee, nameof(Addressee)); }
		private string _Addressee;

		public string PostalCode { get => _PostalCode; set=> SetAndNotify(ref value, ref _PostalCode, nameof(PostalCode)); }
		private string _PostalCode;

		public string City { get => _City; set=> SetAndNotify(ref value, ref _City, nameof(City)); }
		private string _City;

		public string StreetNo { get => _StreetNo; set=> SetAndNotify(ref value, ref _StreetNo, nameof(StreetNo)); }
		private string _StreetNo;

		public string TaxNo { get => _TaxNo; set=> SetAndNotify(ref value, ref _TaxNo, nameof(TaxNo)); }
		private string _TaxNo;

		/// <summary>
		/// True only when all five fields are null, empty or whitespace. A single non-blank field,
		/// such as a postal code alone, makes it false.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return string.IsNullOrWhiteSpace(this.Addressee) && string.IsNullOrWhiteSpace(this.PostalCode) && string.IsNullOrWhiteSpace(this.City) 
					&& string.IsNullOrWhiteSpace(this.StreetNo) && string.IsNullOrWhiteSpace(this.TaxNo);
			}
		}
	}
}
