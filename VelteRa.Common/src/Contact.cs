/*
 * Holds one contact person's name, phone, email, job and a free comment, with each setter going
 * through SetAndNotify.
 */
using EldaTo.Toolbox;


namespace VelteRa.Common
{
	public class Contact : DataModel
	{
		public string Name { get => _Name; set=> SetAndNotify(ref value, ref _Name, nameof(Name)); }
		private string _Name;

		public string Phone { get => _Phone; set=> SetAndNotify(ref value, ref _Phone, nameof(Phone)); }
		private string _Phone;

		public string Email { get => _Email; set=> SetAndNotify(ref value, ref _Email, nameof(Email)); }
		private string _Email;

		public string Job { get => _Job; set=> SetAndNotify(ref value, ref _Job, nameof(Job)); }
		private string _Job;

		public string Comment { get => _Comment; set=> SetAndNotify(ref value, ref _Comment, nameof(Comment)); }
		private string _Comment;

		/// <summary>
		/// True only when all five fields are null, empty or whitespace, so a contact with just an
		/// email counts as filled.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return string.IsNullOrWhiteSpace(this.Name) && string.IsNullOrWhiteSpace(this.Phone) && string.IsNullOrWhiteSpace(this.Email)
					&& string.IsNullOrWhiteSpace(this.Job) && string.IsNullOrWhiteSpace(this.Comment);
			}
		}
	}
}
