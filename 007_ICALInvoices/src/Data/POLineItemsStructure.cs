/*
 * COM-visible record of one purchase order line as exposed through IPOLineItemsStructure. It holds
 * identity, material, quantities, prices, delivered and invoiced totals, and the category, plant,
 * charge and account-assignment fields. Numeric values are doubles, unlike the float fields of
 * ERPLine, and the multiple account assignment is a plain string here.
 */
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IPOLineItemsStructure))]
	[Guid("62CDB4BA-17E0-4C9D-A800-5E404DF21F80")]
	public class POLineItemsStructure : IPOLineItemsStructure
	{
		public string LineNo { get; set; }
		public string MaterialNo { get; set; }
		public string MaterialGroup { get; set; }
		public string Description { get; set; }
		public double POQuantity { get; set; }
		public string UOM { get; set; }
		public double UnitPrice { get; set; }
		public string PUOM { get; set; }
		public double PriceUnit { get; set; }
		public double Total { get; set; }
		public string TaxCode { get; set; }
		public string TaxJurCode { get; set; }
		public double TotalQuantityDelivered { get; set; }
		public double TotalValueDelivered { get; set; }
		public double TotalQuantityInvoiced { get; set; }
		public double TotalValueInvoiced { get; set; }
		public string ItemCategory { get; set; }
		public string Plant { get; set; }
		public string ChargeCode { get; set; }
		public string ChargeCodeID { get; set; }
		/// <summary>
		/// ERS, GRIV and SRIV are booleans here, while ERPLine keeps ERSIndicator as a string.
		/// </summary>
		public bool ERS { get; set; }
		public bool GRIV { get; set; }
		public bool SRIV { get; set; }
		public string MultipleAccountAssignment { get; set; }
		public string AccountAssignmentCategory { get; set; }
	}
}
