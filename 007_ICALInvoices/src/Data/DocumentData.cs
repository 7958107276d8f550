/*
 * Per-document scratch state held as settable properties that handlers share. Reset restores all
 * 19 members to their default values, so no flag, text or index carries over to the next document.
 */
using System.Collections.Generic;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Data that the handlers of one document share while it is open; Reset clears it once the
	/// document is done.
	/// </summary>
	public class DocumentData : IDocumentData
	{
		public bool DollarFound { get; set; }
		public bool CurrencyInvalid { get; set; }
		public bool CurrencyMessageShown { get; set; }
		public bool NoCurrency { get; set; }
		public bool PreviousWasUtilityVendor { get; set; }
		public string MiraMessageShownFor { get; set; }
		public string ERPError { get; set; }
		public bool INOK { get; set; }
		public string OriginalDate { get; set; }
		public string OriginalVendorCountry { get; set; }
		public bool IsValidOriginalDate { get; set; }
		public string AggregateSubTotal { get; set; }
		/// <summary>
		/// Candidate indexes start at 0 and Reset sets them back to 0, so the value alone cannot
		/// tell index 0 apart from an unassigned one.
		/// </summary>
		public int CandidateIdxPST { get; set; }
		public int CandidateIdxHST { get; set; }
		public int CandidateIdxAmountDiscount { get; set; }
		public int CandidateIdxAmountWithholdingTax { get; set; }
		public int CandidateIdxISRRetention { get; set; }
		/// <summary>
		/// Nullable, so null can mean that no average has been stored, as distinct from any real
		/// size; Reset returns it to null.
		/// </summary>
		public double? AvgFontSize { get; set; }
		/// <summary>
		/// Null rather than an empty set after construction and after Reset; any call on it throws
		/// NullReferenceException until a set is assigned.
		/// </summary>
		public HashSet<string> ForbiddenCandidateContextWords { get; set; }

		/// <summary>
		/// Every member goes back to its initial value.
		/// </summary>
		public void Reset()
		{
			DollarFound = false;
			PreviousWasUtilityVendor = false;
			CurrencyInvalid = false;
			CurrencyMessageShown = false;
			NoCurrency = false;
			MiraMessageShownFor = null;
			ERPError = null;
			INOK = false;
			OriginalDate = null;
			OriginalVendorCountry = null;
			IsValidOriginalDate = false;
			AggregateSubTotal = null;
			CandidateIdxPST = 0;
			CandidateIdxHST = 0;
			CandidateIdxAmountDiscount = 0;
			CandidateIdxAmountWithholdingTax = 0;
			CandidateIdxISRRetention = 0;
			AvgFontSize = null;
			ForbiddenCandidateContextWords = null;
		}
	}
}
