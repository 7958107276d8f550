using System.Collections.Generic;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A tax jurisdiction rule (TXJCodes settings): which tax code applies by the vendor's and
	/// ship-to states, and whether tax is paid as billed.
	/// </summary>
	public class TaxJurisdictionCode
	{
		public TaxJurisdictionCode(string taxCode)
		{
			TaxCode = taxCode;
		}

		public string TaxCode { get; private set; }
		public string Country { get; set; }
		public string IfTax { get; set; }
		public string IfNoTax { get; set; }
		public List<string> VendorStates { get; set; }
		public List<string> ShipToStates { get; set; }
		public string IfTaxState { get; set; }
		public string IfNoTaxState { get; set; }
		public bool PayTaxAsBilled { get; set; }
		public bool ShortPayIfTax { get; set; }
		public List<string> AccountAssignmentCategories { get; set; }
	}
}
