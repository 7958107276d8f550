/*
 * COM-visible header record for a purchase order: document type, company, vendor, site, currency,
 * flags and status as strings, with the exchange rate as a double. Unlike PurchaseOrder, it holds
 * no lines.
 */
using System;
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IPOHeaderStructure))]
	[Guid("9FC7A20F-E34E-4508-8575-0A322B05B7AC")]
	public class POHeaderStructure : IPOHeaderStructure
	{
		public string DocType { get; set; }
		public string CompanyCode { get; set; }
		public string VendorID { get; set; }
		public string SiteID { get; set; }
		public string Curr { get; set; }
		public string ReleaseFlag { get; set; }
		public string DocCond { get; set; }
		public string DiffInv { get; set; }
		public string Status { get; set; }
		public double ExRate { get; set; }
	}
}
