using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Defines methods required to retrieve I/M line data.
	/// </summary>
	[Guid("A7A6F0A6-60FD-49B5-8D3A-492314101E2C")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILineData
	{
		/// <summary>
		/// Returns the miro document item.
		/// </summary>
		int InvoiceDocItem { get; }

		/// <summary>
		/// Returns the PONumber associated with this line item.
		/// </summary>
		string PONumber { get; }

		/// <summary>
		/// Returns the PO line associated with this line item
		/// </summary>
		string POItem { get; }

		/// <summary>
		/// Returns whether or not this item has been deducted from its PO.
		/// </summary>
		string DE_CRE_IND { get; }

		/// <summary>
		/// Returns the quantity
		/// </summary>
		float Quantity { get; }

		/// <summary>
		/// Returns the item amount.
		/// </summary>
		float Item_Amount { get; }

		/// <summary>
		/// Returns the order unit.
		/// </summary>
		string POUnit { get; }

		/// <summary>
		/// Returns the order unit ISO.
		/// </summary>
		string PO_PR_UOM { get; }

		/// <summary>
		/// Returns the order quantity.
		/// </summary>
		float PO_PR_QNT { get; }

		/// <summary>
		/// Returns the tax code.
		/// </summary>
		string TaxCode { get; }

		/// <summary>
		/// Returns the tax jurisdiciton code.
		/// </summary>
		string TaxJurCode { get; }

		/// <summary>
		/// Returns the condition type.
		/// </summary>
		string CondType { get; }

		/// <summary>
		/// Returns the condition step number.
		/// </summary>
		string CondStNo { get; }

		/// <summary>
		/// Returns the condition count.
		/// </summary>
		string CondCount { get; }

		/// <summary>
		/// Returns the vendor for with the item is delivered.
		/// </summary>
		string FreightVen { get; }

		/// <summary>
		/// Returns the reference number of the valuated G/R.
		/// </summary>
		string RefDoc { get; }

		/// <summary>
		/// Returns the year of the valuated G/R.
		/// </summary>
		string RefDocYear { get; }

		/// <summary>
		/// Returns the items of the valuated G/R.
		/// </summary>
		string RefDocIt { get; }

		/// <summary>
		/// Returns the service entry sheet number for service entry sheet.
		/// </summary>
		string SheetNo { get; }

		/// <summary>
		/// Returns the service entry sheet item number.
		/// </summary>
		string SheetItem { get; }

		/// <summary>
		/// Returns the unit price.
		/// </summary>
		float UnitPrice { get; }

		/// <summary>
		/// Returns the description.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Returns the material number.
		/// </summary>
		string MaterialNo { get; }

		/// <summary>
		/// Returns the material group.
		/// </summary>
		string MaterialGroup { get; }

		/// <summary>
		/// Returns the tax rate.
		/// </summary>
		string TaxRate { get; }

		/// <summary>
		/// Returns the line type.
		/// </summary>
		string LineType { get; }

		/// <summary>
		/// Returns the charge code reference.
		/// </summary>
		string ChargeCode { get; }

		/// <summary>
		/// Returns the charge code ID.
		/// </summary>
		string ChargeCodeID { get; }

		/// <summary>
		/// Returns the distiller line count.
		/// </summary>
		string DistillerLine { get; }

		/// <summary>
		/// Returns the plant.
		/// </summary>
		string Plant { get; }

		/// <summary>
		/// Returns the company code.
		/// </summary>
		string CompanyCode { get; }

		/// <summary>
		/// Returns the PO type.
		/// </summary>
		string POType { get; }

		/// <summary>
		/// Returns the business unit.
		/// </summary>
		string BusinessUnit { get; }

		/// <summary>
		/// Returns the misc charge.
		/// </summary>
		string MiscCharge { get; }

		/// <summary>
		/// <para>Initializes and returns accounting data.</para>
		/// </summary>
		AccountingData[] GetAccountingData();

		/// <summary>
		/// <para>PO pairing result code (from PO_PAIRING_RESULT_TYPE parameter).</para>
		/// </summary>
		string PairingResultType { get; }

		/// <summary>
		/// <para>Delivery Note Number (from JavaScript/MarkView)</para>
		/// </summary>
		string DeliveryNote { get; }
	}
}
