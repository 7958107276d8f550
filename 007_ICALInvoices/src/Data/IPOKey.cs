using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Identifies a purchase order: its number and, where the ERP needs them, company code,
	/// extension and partition.
	/// </summary>
	[Guid("2C8D7E61-5A3F-4B0E-8D29-6F1E0B7C4A93")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IPOKey
	{
		string PONumber { get; set; }
		string CompanyCode { get; set; }
		string POExtension { get; set; }
		string POPartition { get; set; }
	}
}
