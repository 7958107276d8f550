using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// One tax line of an invoice: code, amount, rate and the base it applies to.
	/// </summary>
	[Guid("9D4A2F18-6C0B-4E5D-A7B3-1F8E2C6D0B54")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ITaxData
	{
		string TaxCode { get; set; }
		double TaxAmount { get; set; }
		double TaxRate { get; set; }
		double TaxBase { get; set; }

		/// <summary>
		/// The extraction line the tax was read from, -1 if none.
		/// </summary>
		int ExtractLine { get; set; }
	}
}
