using System.Collections.Generic;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Invoice number history table.
	/// </summary>
	public interface IInvoiceNumberHistory
	{
		/// <summary>
		/// Gets list of vendor's document numbers.
		/// </summary>
		/// <param name="vendorId">Vendor ID.</param>
		/// <param name="documentType">Document type the target variable should be assigned to (eg. UD_InvNo).</param>
		/// <param name="maxHits">How many items should we read at max.</param>
		List<string> GetInvoiceNumbers(string vendorId, string documentType, int maxHits);

		/// <summary>
		/// Add a new element or update its timestamp.
		/// </summary>
		/// <param name="invoiceNumber">Actual value. Max 64 chars long.</param>
		/// <param name="vendorId">The vendor to which this is assigned. 'ALL' is used when not set. Max 32 chars long.</param>
		/// <param name="documentType">The document part to which this value is assigned (e.g. UD_InvoiceNo). Max 32 chars long.</param>
		void Add(string invoiceNumber, string vendorId, string documentType);
	}
}
