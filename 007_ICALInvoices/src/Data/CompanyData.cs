/*
 * Plain record of a company code's country, currency, VAT registration numbers and profile ID.
 */
namespace ICAL.Invoices.Data
{
	public class CompanyData
	{
		public string CompanyCode { get; set; }
		public string Country { get; set; }
		public string Curr { get; set; }
		public string VATRegNumbers { get; set; }
		public int ProfileID { get; set; }
	}
}
