using System.Collections.Generic;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Document data class that is attached to a document, i.e. a client package is bound to the workdoc of which
	/// it holds the data.
	/// </summary>
	public interface IDocumentData
	{
		/// <summary>
		/// Whether or not a dollar sign was found in the document.
		/// </summary>
		bool DollarFound { get; set; }

		/// <summary>
		/// Flag is true when a document contains a different currency than the one in the settings.
		/// </summary>
		bool CurrencyInvalid { get; set; }

		/// <summary>
		/// Used to determine if the currency invalid message has been shown to the operator in Verifier.
		/// </summary>
		bool CurrencyMessageShown { get; set; }

		/// <summary>
		/// Flag is true when no currency was found.
		/// </summary>
		bool NoCurrency { get; set; }

		/// <summary>
		/// The previous vendor was a Utility Vendor? Used for Gas Station vendor resetting.
		/// </summary>
		bool PreviousWasUtilityVendor { get; set; }

		/// <summary>
		/// Last vendor for which MIRA message has been shown.
		/// </summary>
		string MiraMessageShownFor { get; set; }

		/// <summary>
		/// ERP error.
		/// </summary>
		string ERPError { get; set; }

		/// <summary>
		/// Whether or not IN is ok.
		/// </summary>
		bool INOK { get; set; }

		/// <summary>
		/// GR date is in the readable format.
		/// </summary>
		string OriginalDate { get; set; }

		/// <summary>
		/// Country of vendor given at system startup.
		/// </summary>
		string OriginalVendorCountry { get; set; }

		/// <summary>
		/// Whether this.OriginalDate holds a valid date.
		/// </summary>
		bool IsValidOriginalDate { get; set; }

		/// <summary>
		/// Storage of the current subtotal for UE evaluation.
		/// </summary>
		string AggregateSubTotal { get; set; }

		/// <summary>
		/// Candidate index of PST tax rate. Shared between TaxRate and UserExit code base as the UE can't count unsuccessful multiple TaxRate runs.
		/// </summary>
		int CandidateIdxPST { get; set; }

		/// <summary>
		/// Candidate index of HST (harmonized) tax rate. Shared between TaxRate and UserExit code base as the UE can't count unsuccessful multiple TaxRate runs.
		/// </summary>
		int CandidateIdxHST { get; set; }

		/// <summary>
		/// Candidate index of discount amount (AmountMisc). Shared between TaxRate and UserExit code base as the UE can't count unsuccessful multiple TaxRate runs.
		/// </summary>
		int CandidateIdxAmountDiscount { get; set; }

		/// <summary>
		/// Candidate index of withholding tax amount (AmountMisc). Shared between TaxRate and UserExit code base as the UE can't count unsuccessful multiple AmountMisc runs.
		/// </summary>
		int CandidateIdxAmountWithholdingTax { get; set; }

		/// <summary>
		/// Candidate index of RISR retention amount (AmountMisc). Shared between AmountColumn and UserExit code base as the UE can't count unsuccessful multiple AmountMisc runs.
		/// </summary>
		int CandidateIdxISRRetention { get; set; }

		/// <summary>
		/// The average font size used in the document's text. This might be useful for every packages that need to know
		/// what a client requires.
		/// </summary>
		double? AvgFontSize { get; set; }

		/// <summary>
		/// Collection of uppercased words that the PO number won't consider. That's because the company name is often part of a possessive phrase
		/// which then influences the PO evaluator with wrong candidates.
		/// </summary>
		/// <remarks>These keywords are [VendorData].SoldToPartyAlias, [ClientData].ClientName, [ClientData].SoldToPartyAlias</remarks>
		HashSet<string> ForbiddenCandidateContextWords { get; set; }

		/// <summary>
		/// Deletes all data that is valid until a new doc is opened, so after exporting.
		/// </summary>
		void Reset();
	}
}
