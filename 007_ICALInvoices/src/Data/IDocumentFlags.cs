using System;
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Collects document health flags.
	/// </summary>
	[Guid("6FF096E1-91D2-4B3E-9B5B-BA66FA32A2E3")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IDocumentFlags
	{
		/// <summary>
		/// <b>True</b> if the Manual Invoice Re-work Activity has been started, otherwise <b>false</b>.
		/// </summary>
		Boolean MIRA { get; set; }

		/// <summary>
		/// <b>True</b> if the invoice is incorrect, otherwise <b>false</b>.
		/// </summary>
		Boolean Invalid { get; set; }

		/// <summary>
		/// <b>True</b> if the Purchase Order has not been released (Not approved), otherwise <b>false</b>.
		/// </summary>
		Boolean PONotReleased { get; set; }

		/// <summary>
		/// <b>True</b> if the Vendor Number extracted is not in the Vendor table, otherwise <b>false</b>.
		/// </summary>
		Boolean NoVendor { get; set; }

		/// <summary>
		/// <b>True</b> if the Purchase Order Number extracted is not in the table, otherwise <b>false</b>.
		/// </summary>
		Boolean NoPO { get; set; }

		/// <summary>
		/// <b>True</b> if the document type is Type Credit (i.e. InvoiceType), otherwise <b>false</b>.
		/// </summary>
		Boolean Credit { get; set; }

		/// <summary>
		/// <b>True</b> if the Purchase Order Type contains 'SERVICE', otherwise <b>false</b>.
		/// </summary>
		Boolean Service { get; set; }

		/// <summary>
		/// <b>True</b> if the invoice type is not based on the Purchase Order. See the: enumerated values for
		/// more information. 
		/// Value is <b>false</b> otherwise.
		/// </summary>
		Boolean FI { get; set; }

		/// <summary>
		/// <b>True</b> if the document is third party renting a shipping company, otherwise <b>false</b>.
		/// </summary>
		Boolean ThirdPartyFreight { get; set; }

		/// <summary>
		/// <b>True</b> if the document was found to contain no line data, otherwise <b>false</b>.
		/// </summary>
		Boolean NoLineItems { get; set; }
	}
}
