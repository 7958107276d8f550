using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Provides purchase order data.
	/// </summary>
	public interface IPurchaseOrderLookup
	{
		/// <summary>
		/// Returns the corresponding purchase data.
		/// </summary>
		/// <param name="doc">Invoice doc.</param>
		/// <param name="key">Contains the PO document number and, in case of no other existing value, the client ID.</param>
		/// <param name="loadAdditionalInfo">Whether to fill the metadata fields and business plan tables in addition to the necessary line item information.</param>
		/// <returns>Purchase order object containing the purchase order data.</returns>
		PurchaseOrder GetPurchaseOrder(InvoiceDocument doc, POKey key, bool loadAdditionalInfo = true);
	}
}
