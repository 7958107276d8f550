/*
 * COM-visible record of one tax entry: code, amount, rate and base as doubles, plus an ExtractLine
 * index.
 */
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(ITaxData))]
	[Guid("4CBDD68C-84ED-4947-9C2B-6AD9CDBB9F08")]
	public class TaxData : ITaxData
	{
		public string TaxCode { get; set; }
		public double TaxAmount { get; set; }
		public double TaxRate { get; set; }
		public double TaxBase { get; set; }
		/// <summary>
		/// Starts at -1 rather than 0, so an unset value can be told apart from index 0.
		/// </summary>
		public int ExtractLine { get; set; } = -1;
	}
}
