/*
 * Presents document data through IDocumentData by splitting its properties between two stores.
 * Most properties forward to the wrapped DocumentData. Flags and strings whose storage names start
 * with tmpValidate_ or tmpExtract_ are read and written as storage fields of the workdoc instead,
 * so they are held with the document. Booleans are stored as their ToString text and read back by
 * comparing against that text.
 */
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Data
{
	public class PersistentDocumentData : IDocumentData
	{
		/// <summary>
		/// In-memory data that most properties forward to; Reset acts only on it.
		/// </summary>
		private DocumentData data;
		/// <summary>
		/// Holds the storage fields. Every read of a workdoc-backed property calls into it, and no
		/// value is cached here.
		/// </summary>
		private IWorkdoc workdoc;

		public PersistentDocumentData(DocumentData data, IWorkdoc workdoc)
		{
			this.data = data;
			this.workdoc = workdoc;
		}

		public string AggregateSubTotal { get => data.AggregateSubTotal; set => data.AggregateSubTotal = value; }
		public bool PreviousWasUtilityVendor { get => data.PreviousWasUtilityVendor; set => data.PreviousWasUtilityVendor = value; }
		public double? AvgFontSize { get => data.AvgFontSize; set => data.AvgFontSize = value; }
		public int CandidateIdxAmountDiscount { get => data.CandidateIdxAmountDiscount; set => data.CandidateIdxAmountDiscount = value; }
		public int CandidateIdxAmountWithholdingTax { get => data.CandidateIdxAmountWithholdingTax; set => data.CandidateIdxAmountWithholdingTax = value; }
		public int CandidateIdxHST { get => data.CandidateIdxHST; set => data.CandidateIdxHST = value; }
		public int CandidateIdxISRRetention { get => data.CandidateIdxISRRetention; set => data.CandidateIdxISRRetention = value; }
		public int CandidateIdxPST { get => data.CandidateIdxPST; set => data.CandidateIdxPST = value; }
		/// <summary>
		/// Plain auto property whose value lives only in this wrapper, not in data or in the
		/// workdoc, so a new wrapper over the same objects starts at false.
		/// </summary>
		public bool CurrencyInvalid { get; set; }
		public bool CurrencyMessageShown { get => GetBoolStorageField("tmpValidate_CurrencyMessageShown"); set => SetBoolStorageField("tmpValidate_CurrencyMessageShown", value); }
		public bool DollarFound { get => GetBoolStorageField("tmpExtract_DollarFound"); set => SetBoolStorageField("tmpExtract_DollarFound", value); }
		public string ERPError { get => data.ERPError; set => data.ERPError = value; }
		public System.Collections.Generic.HashSet<string> ForbiddenCandidateContextWords { get => data.ForbiddenCandidateContextWords; set => data.ForbiddenCandidateContextWords = value; }
		public bool INOK { get => GetBoolStorageField("tmpValidate_InvoiceNumberValid"); set => SetBoolStorageField("tmpValidate_InvoiceNumberValid", value); }
		public bool IsValidOriginalDate { get => GetBoolStorageField("tmpValidate_OriginalDateValid"); set => SetBoolStorageField("tmpValidate_OriginalDateValid", value); }
		public bool NoCurrency { get => GetBoolStorageField("tmpValidate_NoCurrency"); set => SetBoolStorageField("tmpValidate_NoCurrency", value); }
		/// <summary>
		/// String storage fields pass values through unchanged, with no default applied.
		/// </summary>
		public string OriginalDate { get => workdoc.GetStorageFieldValue("tmpValidate_OriginalDate"); set => workdoc.SetStorageFieldValue("tmpValidate_OriginalDate", value); }
		public string OriginalVendorCountry { get => workdoc.GetStorageFieldValue("tmpValidate_OriginalVendorCountry"); set => workdoc.SetStorageFieldValue("tmpValidate_OriginalVendorCountry", value); }
		public string MiraMessageShownFor { get => workdoc.GetStorageFieldValue("tmpValidate_MiraShown"); set => workdoc.SetStorageFieldValue("tmpValidate_MiraShown", value); }

		/// <summary>
		/// Forwards only to data.Reset; this method does not touch the workdoc.
		/// </summary>
		public void Reset() => data.Reset();

		/// <summary>
		/// Reads true only for the exact text of true.ToString(), "True", compared ordinally. A
		/// null field or any other text, including "true", reads as false.
		/// </summary>
		private bool GetBoolStorageField(string name)
		{
			string fieldValue = workdoc.GetStorageFieldValue(name);
			if (fieldValue != null)
				return fieldValue.Equals(true.ToString());
			return false;
		}

		/// <summary>
		/// Writes "True" or "False", the forms GetBoolStorageField expects.
		/// </summary>
		private void SetBoolStorageField(string name, bool value)
		{
			workdoc.SetStorageFieldValue(name, value.ToString());
		}
	}
}
