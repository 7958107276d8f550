using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Defines methods required to retrieve condition line data.
	/// </summary>
	/// <remarks>
	/// In the SAP system, conditions may refer to discounts or A/P allowances.
	/// </remarks>
	[Guid("B9333FB3-EA72-40D5-9C72-A84BA1001A94")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IConditionData
	{
		/// <summary>
		/// Holds the PO Number associated with this condition
		/// </summary>
		string PONumber { get; set; }

		/// <summary>
		/// Holds the PO Line associated with this condition
		/// </summary>
		string POLine { get; set; }

		/// <summary>
		/// Holds the Condition type.
		/// </summary>
		string ConditionType { get; set; }

		/// <summary>
		/// Holds the condition step number.
		/// </summary>
		string ConditionStepNo { get; set; }

		/// <summary>
		/// Holds the condition count.
		/// </summary>
		string ConditionCount { get; set; }

		/// <summary>
		/// Holds vendor associated with this condition
		/// </summary>
		string Vendor { get; set; }

		/// <summary>
		/// Holds PO total
		/// </summary>
		float POTotal { get; set; }

		/// <summary>
		/// Holds total delivered in local currency
		/// </summary>
		float TotalDeliveredLocalCurrency { get; set; }

		/// <summary>
		/// Holds total delivered in document currency
		/// </summary>
		float TotalDelivered { get; set; }

		/// <summary>
		/// Holds total invoiced in local currency
		/// </summary>
		float TotalInvoicedLocalCurrency { get; set; }

		/// <summary>
		/// Holds total invoiced in document currency
		/// </summary>
		float TotalInvoiced { get; set; }

		/// <summary>
		/// Holds the line type (Conditions that are destined for an item level vs. conditions that have to be made on the header level for condition)
		/// </summary>
		string LineType { get; set; }

		/// <summary>
		/// Holds quantity remaining in purchase order
		/// </summary>
		float QuantityRemaining { get; set; }

		/// <summary>
		/// Holds total remaining in purchase order
		/// </summary>
		float TotalRemaining { get; set; }
	}
}
