using System;
using ICAL.ComponentAccess;

namespace ICAL.Invoices

{
	/// <summary>
	/// Standard document names for different invoice types.
	/// </summary>
	/// <remarks>New in version 1.1 (March 2012).</remarks>
	public static class DocumentClassNames
	{
		/// <summary>
		/// Document class name for standard/PO invoices.
		/// </summary>
		public static string INVOICES { get { return Invoices; } }
		/// <summary>
		/// Document class name for Chinese invoices.
		/// </summary>
		public static string INVOICES_CN { get { return InvoicesCN; } }
		/// <summary>
		/// Document class name for generic/Non-PO invoices.
		/// </summary>
		public static string GENERIC { get { return Generic; } }
		/// <summary>
		/// Document class name for voided documents
		/// </summary>
		public static string VOID { get { return Void; } }

		/// <summary>
		/// The name of the Invoices document class as configured in Captiva. Defaults to "Invoices".
		/// </summary>
		public static string Invoices { get; set; } = "Invoices";
		/// <summary>
		/// The name of the Chinese Invoices document class as configured in Captiva. Defaults to "Invoice_CN".
		/// </summary>
		public static string InvoicesCN { get; set; } = "Invoice_CN";
		/// <summary>
		/// The name of the Generic document class as configured in Captiva. Defaults to "Generic".
		/// </summary>
		public static string Generic { get; set; } = "Generic";
		/// <summary>
		/// The name of the voided document class as configured in Captiva. Defaults to "Void".
		/// </summary>
		public static string Void { get; set; } = "Void";
	}
}
