using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// The address data of a vendor as user exits and vendor checks read it.
	/// </summary>
	[Guid("5B1F5B0E-8E2A-4C77-B7F4-0C4A9D3E6A21")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IVendorAddress
	{
		string VendorIdentifier { get; }
		string Name { get; }
		string Address1 { get; }
		string Address2 { get; }
		string City { get; }
		string Zip { get; }
		string Country { get; }
		string POBox { get; }
		string POBoxZip { get; }
		string VATRegNo { get; }
		string SiretID { get; }
		string InvoiceType { get; }
	}
}
