namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Features of a document's language and layout, read from the text of its first page.
	/// </summary>
	public class DocumentConditions
	{
		/// <summary>
		/// A Brazilian nota fiscal.
		/// </summary>
		public bool NotaFiscal { get; set; }
		public bool Bulgarian { get; set; }
		public bool Russian { get; set; }

		/// <summary>
		/// Japanese or Korean text, whose amounts have no decimals.
		/// </summary>
		public bool Yen { get; set; }
	}
}
