/*
 * COM-visible record of one purchase order condition line. It is identified by PO number, PO line,
 * condition type, step and count, and carries the PO, delivered, invoiced and remaining totals.
 * CopiedToLineData starts false and marks a condition that has already been carried into line
 * data.
 */
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IConditionData))]
	[Guid("68D2EC44-88CD-41F1-930C-CAA5D370EE3A")]
	public class ConditionData : IConditionData
	{
		public string PONumber { get; set; }
		public string POLine { get; set; }
		public string ConditionType { get; set; }
		public string ConditionStepNo { get; set; }
		public string ConditionCount { get; set; }
		public string Vendor { get; set; }
		public float POTotal { get; set; }
		public float TotalDeliveredLocalCurrency { get; set; }
		public float TotalDelivered { get; set; }
		public float TotalInvoicedLocalCurrency { get; set; }
		public float TotalInvoiced { get; set; }
		public string LineType { get; set; }
		public float QuantityRemaining { get; set; }
		public float TotalRemaining { get; set; }
		public bool CopiedToLineData { get; set; }
	}
}
