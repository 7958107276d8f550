/*
 * Holds one address record from the address search as a COM-visible object. COM clients reach it
 * only through IVendorAddress, since ClassInterfaceType.None generates no class interface, and the
 * fixed Guid gives the class the same identity in every build. The ID is set once by the
 * constructor, and every other member is a plain settable property filled in after construction.
 */
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A vendor (or employee) address as the address search finds it, keyed by its index ID.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IVendorAddress))]
	[Guid("0F9B7C36-2D0E-4F6B-9C1B-7E4E2A58D3C4")]
	public class VendorAddress : IVendorAddress
	{
		/// <summary>
		/// The ID is stored as given; a null or empty ID is not refused.
		/// </summary>
		public VendorAddress(string id)
		{
			ID = id;
		}

		/// <summary>
		/// The index ID the address was found under.
		/// </summary>
		public string ID { get; private set; }

		/// <summary>
		/// Every string below starts as null until it is set, so readers must allow for unset
		/// fields.
		/// </summary>
		public string VendorIdentifier { get; set; }
		public string ExternalID { get; set; }
		public string ExternalSiteID { get; set; }
		public string SiteID { get; set; }
		public string Name { get; set; }
		public string Address1 { get; set; }
		public string Address2 { get; set; }
		public string City { get; set; }
		public string Zip { get; set; }
		public string State { get; set; }
		public string Country { get; set; }
		public string POBox { get; set; }
		public string POBoxZip { get; set; }
		public string TelNo { get; set; }
		public string PartitionID { get; set; }
		public string TaxID1 { get; set; }
		public string TaxID2 { get; set; }
		public string TaxJurCode { get; set; }
		public string VATRegNo { get; set; }
		public string SiretID { get; set; }
		public string InvoiceType { get; set; }
		public string Currency { get; set; }
		public string UtilityFlag { get; set; }
		public string BankDetails { get; set; }
		public string IBAN { get; set; }
		public string WHTaxDetails { get; set; }
		public string PORSubNo { get; set; }
		public string PaymentMethods { get; set; }
		public string AccountGroup { get; set; }
		public string AlternatePayee { get; set; }
		public string PermittedPayee { get; set; }
		public string CompanyCodes { get; set; }
		/// <summary>
		/// EUMember is the only flag and defaults to false, so an address whose membership was
		/// never set reads as not a member.
		/// </summary>
		public bool EUMember { get; set; }
		public string Custom1 { get; set; }
		public string Custom2 { get; set; }
		public string Custom3 { get; set; }
		public string Custom4 { get; set; }
		public string Custom5 { get; set; }
	}
}
