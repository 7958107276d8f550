/*
 * Plain record of one withholding tax entry: split key, type, code, base and amount.
 */
namespace ICAL.Invoices.Data
{
	public class WithholdingTax
	{
		public string SplitKey { get; set; }
		public string TaxType { get; set; }
		public double TaxBase { get; set; }
		public string TaxCode { get; set; }
		public double TaxAmount { get; set; }
	}
}
