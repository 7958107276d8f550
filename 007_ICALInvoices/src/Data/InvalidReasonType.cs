/*
 * Lists fixed upper-case reason codes as constants and describes one reason by its rule ID,
 * display text and export code.
 */
namespace ICAL.Invoices.Data
{
	public class InvalidReasonType
	{
		public const string SetPOToValid = "SETPOTOVALID";
		public const string SetVendorToValid = "SETVENDORTOVALID";
		public const string SetVendorAndPOToValid = "SETVENDORANDPOTOVALID";
		public const string SetAmountsToValid = "SETAMOUNTSTOVALID";
		public const string ThirdPartyFreight = "THIRDPARTYFREIGHT";
		public const string NonVATCompliant = "NONVATCOMPLIANT";
		public const string AllowNonPOVendor = "ALLOWNONPOVENDOR";
		public const string StockInvoice = "STOCKINVOICE";
		public const string ZeroValueInvoice = "ZEROVALUEINVOICE";
		/// <summary>
		/// The instance properties are independent of the constants; nothing here ties RuleID to
		/// one of them.
		/// </summary>
		public string RuleID { get; set; }
		public string VerifierDisplay { get; set; }
		public string ExportCode { get; set; }
	}
}
