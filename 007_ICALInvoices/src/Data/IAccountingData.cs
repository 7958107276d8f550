using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Defines methods required to retrieve G/L line data.
	/// </summary>
	[Guid("730154A8-A5C3-4F27-82E2-3582B13524BD")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IAccountingData
	{
		/// <summary>
		/// Returns the invoice document number.
		/// </summary>
		int Invoice_Doc_Item { get; }

		/// <summary>
		/// Returns the purchase order number.
		/// </summary>
		string PONumber { get; }

		/// <summary>
		/// Returns the line item number.
		/// </summary>
		string POItem { get; }

		/// <summary>
		/// Returns the G/L account identifier.
		/// </summary>
		string GLAccount { get; }

		/// <summary>
		/// Returns the company code for this G/L account.
		/// </summary>
		string CompCode { get; }

		/// <summary>
		/// Returns the debit/credit indicator.
		/// </summary>
		string DB_CR_IND { get; }

		/// <summary>
		/// Returns the cost center identifier.
		/// </summary>
		string CostCenter { get; }

		/// <summary>
		/// Returns the invoice sequence number.
		/// </summary>
		string Serial_No { get; }

		/// <summary>
		/// Returns the profit center identifier.
		/// </summary>
		string Profit_Ctr { get; }

		/// <summary>
		/// Returns the internal WBS element.
		/// </summary>
		string WBSElem { get; }

		/// <summary>
		/// Returns the number of the profit segment to which data is updated.
		/// </summary>
		string ProfitSegmNo { get; }

		/// <summary>
		/// Returns the controlling area.
		/// </summary>
		string CoArea { get; }

		/// <summary>
		/// Returns the commitment item,
		/// a identication of a G/L account under which funds in the operational budget are managed.
		/// </summary>
		string CmmtItem { get; }

		/// <summary>
		/// Returns the funds center.
		/// </summary>
		string FundsCtr { get; }

		/// <summary>
		/// Returns the department responsible for the output of goods/services supplied.
		/// </summary>
		string BusArea { get; }

		/// <summary>
		/// Returns the costing object.
		/// </summary>
		string CostObject { get; }

		/// <summary>
		/// Returns the functional area.
		/// </summary>
		string FuncArea { get; }

		/// <summary>
		/// Returns the fund.
		/// </summary>
		string Fund { get; }

		/// <summary>
		/// Returns the reference date for 'cash discount days 1' and 'net payment terms' for baseline dateted fixing.
		/// </summary>
		string RefDate { get; }

		/// <summary>
		/// Returns the internal order number.
		/// </summary>
		string OrderID { get; }

		/// <summary>
		/// Returns the asset sub-number.
		/// </summary>
		string SubNumber { get; }

		/// <summary>
		/// Returns the network number.
		/// </summary>
		string Network { get; }

		/// <summary>
		/// Returns the activity number of a PS network.
		/// </summary>
		string Activity { get; }

		/// <summary>
		/// Returns the real estate key.
		/// </summary>
		string RLEstKey { get; }

		/// <summary>
		/// Returns the number of an asset in Asset Accounting.
		/// </summary>
		string AssetNo { get; }

		/// <summary>
		/// Returns the document number of a sales order.
		/// </summary>
		string SDDoc { get; }

		/// <summary>
		/// Returns the item number of the relvant sales order.
		/// </summary>
		string SDocItem { get; }

		/// <summary>
		/// Returns the tax on sales/purchases code.
		/// </summary>
		string TaxCode { get; }

		/// <summary>
		/// Returns the tax jurisdiction.
		/// </summary>
		string TaxJurCode { get; }

		/// <summary>
		/// Returns the amount indicated in document currency.
		/// </summary>
		float ItemAmount { get; }

		/// <summary>
		/// Returns the quantity.
		/// </summary>
		float Quantity { get; }

		/// <summary>
		/// Returns the order unit.
		/// </summary>
		string POUnit { get; }

		/// <summary>
		/// Returns the unit of measure according to purchase order / purchase requisition.
		/// </summary>
		string PO_PR_UOM { get; }

		/// <summary>
		/// Returns the quantity according to purchase order / purchase requisition.
		/// </summary>
		float PO_PR_QNT { get; }

		/// <summary>
		/// Returns the account assignment percentage number.
		/// </summary>
		float Percent { get; }

		/// <summary>
		/// Returns the entry sheet number.
		/// </summary>
		string SheetNo { get; }

		/// <summary>
		/// Returns the first field to customize the return data.
		/// </summary>
		string Custom1 { get; set; }

		/// <summary>
		/// Returns the second field to customize the return data.
		/// </summary>
		string Custom2 { get; set; }

		/// <summary>
		/// Returns the third field to customize the return data.
		/// </summary>
		string Custom3 { get; set; }

		/// <summary>
		/// Returns the fourth field to customize the return data.
		/// </summary>
		string Custom4 { get; set; }

		/// <summary>
		/// Returns the fifth field to customize the return data.
		/// </summary>
		string Custom5 { get; set; }
	}
}
