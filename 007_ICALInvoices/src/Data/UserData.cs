namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A verifier user of the USER table.
	/// </summary>
	public class UserData
	{
		public string UserID { get; set; }
		public string ClientGroup { get; set; }
		public bool RequiresReview { get; set; }
		public string LanguageID { get; set; }
	}
}
