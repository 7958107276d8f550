using System.Collections.Generic;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A category of miscellaneous charges (freight, handling, ...) and how line pairing books it
	/// (MSC settings).
	/// </summary>
	public class MiscChargesCategory
	{
		public MiscChargesCategory(string code)
		{
			Code = code;
		}

		public string Code { get; private set; }
		public string Type { get; set; }

		/// <summary>
		/// Texts on an invoice that name this category.
		/// </summary>
		public List<string> Alias { get; set; }

		/// <summary>
		/// Internal names of the header fields whose amounts belong to this category.
		/// </summary>
		public List<string> HeaderFieldNames { get; set; }

		public string LineType { get; set; }
		public bool AlwaysBookToUnplanned { get; set; }
		public bool AlwaysBookToPlanned { get; set; }
		public List<string> ValidConditions { get; set; }
		public bool AlwaysBookToGLAccount { get; set; }
		public bool BookToUnplannedIfNoPlanned { get; set; }
		public bool BookToGLAccountIfNoPlanned { get; set; }
		public string GLAccount { get; set; }
		public bool GetCostObjectFromPOLine { get; set; }
		public string DefaultCostCenter { get; set; }
		public string DefaultProfitCenter { get; set; }
		public string DefaultTaxCode { get; set; }
	}
}
