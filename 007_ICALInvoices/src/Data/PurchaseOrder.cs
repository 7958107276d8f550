/*
 * COM-visible purchase order header with its lines, exposed through IPOHeader. Header values,
 * including the exchange rate, are strings. POLines has no initial list, so it stays null until it
 * is assigned. POTooLarge, LineDeleted and CurrenciesDiffer are plain flags with no logic here.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IPOHeader))]
	[Guid("DB11BBB5-B47E-4F0B-85FF-26F5F77D4288")]
	public class PurchaseOrder : IPOHeader
	{
		public string CompanyCode { get; set; }
		public string VendorID { get; set; }
		public string SiteID { get; set; }
		public string Curr { get; set; }
		public string ReleaseFlag { get; set; }
		public string DocCond { get; set; }
		public string DiffInv { get; set; }
		public string Status { get; set; }
		/// <summary>
		/// A string here, unlike the double ExRate of POHeaderStructure.
		/// </summary>
		public string ExRate { get; set; }
		public string FreightVendors { get; set; }
		public string BusinessUnit { get; set; }
		public string ProfileID { get; set; }
		public string POPartition { get; set; }
		public bool MultiLineLimits { get; set; }
		public string DocKey { get; set; }
		public string Zterm { get; set; }
		public string OrderVendor { get; set; }
		public string PONumber { get; set; }
		public string DocType { get; set; }
		public List<POLine> POLines { get; set; }
		public bool POTooLarge { get; set; }
		public bool LineDeleted { get; set; }
		public bool CurrenciesDiffer { get; set; }
	}
}
