namespace ICAL.Invoices
{
	/// <summary>
	/// Provides the column names of line item tables in invoice documents.
	/// </summary>
	/// <remarks>New in version 1.1 (September 2012).</remarks>
	public static class LineItemColumnNames
	{
		/// <summary>
		/// These names are settable so a deployment can match its own table column captions; reads
		/// made before a change keep the old name.
		/// </summary>
		public static string PO {get;set;} = "PO";
		public static string Line {get;set;} = "Line";
		public static string MaterialNo { get; set; } = "Material No";
		public static string UnitPrice { get; set; } = "Unit Price";
		public static string Quantity { get; set; } = "Quantity";
		public static string PriceUnit { get; set; } = "Price Unit";
		public static string UOM { get; set; } = "UOM";
		public static string Discount { get; set; } = "Discount";
		public static string Total { get; set; } = "Total";
		public static string VATRate { get; set; } = "VAT Rate";
		public static string Description { get; set; } = "Description";
		public static string VATAmount { get; set; } = "VAT Amount";
		public static string Category { get; set; } = "Category";
	}
}
