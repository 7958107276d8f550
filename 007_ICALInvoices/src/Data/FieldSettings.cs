using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// The settings of one field as the FLD table of the configuration database gives them.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IFieldSettings))]
	[Guid("7A1D5C92-3E4F-4B68-9A0C-5D2E8F1B6C37")]
	public class FieldSettings : IFieldSettings
	{
		public string FieldName { get; set; }

		/// <summary>
		/// The field's name in the internal naming scheme.
		/// </summary>
		public string FieldNameInternal { get; set; }

		public string VerifierLabel { get; set; }
		public bool Active { get; set; }
		public bool RequiredInRTS { get; set; }
		public bool RequiredInVerifier { get; set; }
		public string CountryFilter { get; set; }
		public string FieldType { get; set; }
		public bool ForceVerify { get; set; }
		public string DefaultValue { get; set; }
		public string DefaultIfNothingExtr { get; set; }
		public int MinLength { get; set; }
		public int MaxLength { get; set; }
		public bool RightJustify { get; set; }
		public string PadChar { get; set; }
		public bool RemoveAllSpecials { get; set; }
		public bool RemoveBlanks { get; set; }
		public string KeepCertainSpecials { get; set; }
		public bool RemoveStartEnd { get; set; }
		public int SubstringStartPos { get; set; }
		public int SubstringLength { get; set; }
		public bool RemoveLeadingZeros { get; set; }
		public int DecimalPlaces { get; set; }
		public int NegativeType { get; set; }
		public string OutputForZero { get; set; }
		public string SubstituteValueIfOver0 { get; set; }
		public int FutureDays { get; set; }
		public int NoDaysInPast { get; set; }
		public bool DateOnlyInCurrentMonth { get; set; }
		public string FieldMask { get; set; }

		/// <summary>
		/// The substitution the field's value undergoes on export, or null.
		/// </summary>
		public SubstitutionRule SubstitutionRule { get; set; }

		/// <summary>
		/// The profile that tunes the field's extraction, or null.
		/// </summary>
		public ExtractionProfile ExtractionProfile { get; set; }
	}
}
