using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Interface providing access to a FieldSettings object.
	/// </summary>
	[Guid("C6A75243-DE48-4149-A13F-044211EC432A")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IFieldSettings
	{
		/// <summary>
		/// Gets the name of the field.
		/// </summary>
		string FieldName { get; }

		/// <summary>
		/// Gets the verifier's label of the field, i.e. the display text on the invoice form.
		/// </summary>
		string VerifierLabel { get; }

		/// <summary>
		/// Gets whether the field is active or not. Inactive fields don't do anything.
		/// </summary>
		bool Active { get; }

		/// <summary>
		/// Gets whether or not this field is required in RTS.
		/// </summary>
		bool RequiredInRTS { get; }

		/// <summary>
		/// Gets whether or not this field is required in the Verifier before allowing the document to be released.
		/// </summary>
		bool RequiredInVerifier { get; }

		/// <summary>
		/// Gets the country filter. If the field is not applicable to a particular country this field contains a non-empty
		/// value.
		/// </summary>
		string CountryFilter { get; }

		/// <summary>
		/// Gets the type of a field.
		/// </summary>
		string FieldType { get; }
		
		/// <summary>
		/// Gets whether or not the operator must verify this field.
		/// </summary>
		bool ForceVerify { get; }

		/// <summary>
		/// Gets the text value that will be set as a fallback in cases of non-successful extraction or
		/// validation.
		/// </summary>
		string DefaultValue { get; }

		/// <summary>
		/// Gets the text value the user-entered or -selected value is replaced with if no text was
		/// found ('extracted').
		/// </summary>
		string DefaultIfNothingExtr { get; }

		/// <summary>
		/// Gets the minimum length of the field in characters.
		/// </summary>
		int MinLength { get; }

		/// <summary>
		/// Gets the maximum length of the field in characters.
		/// </summary>
		int MaxLength { get; }

		/// <summary>
		/// Gets whether or not the extracted value must be right justified.
		/// </summary>
		bool RightJustify { get; }

		/// <summary>
		/// Gets the character that shall be used for left padding with spaces up to <see cref="MinLength"/>.
		/// </summary>
		string PadChar { get; }

		/// <summary>
		/// Gets whether or not the extracted value will be cleared out of alphabetical characters and specials.
		/// Leaving these might result in a bad behavior when matching entered data against system values.
		/// </summary>
		bool RemoveAllSpecials { get; }

		/// <summary>
		/// Gets whether or not the extracted value will be cleared out of spaces.
		/// </summary>
		bool RemoveBlanks { get; }

		/// <summary>
		/// Gets what special strings (if any) do not need to be removed from extracted values. This differs
		/// from the various ReformatXXX opportunities the field settings provide because these won't format your
		/// input but remove it.
		/// </summary>
		string KeepCertainSpecials { get; }

		/// <summary>
		/// Gets whether or not the extracted value requires its characters to be left and rightside trimmed.
		/// </summary>
		bool RemoveStartEnd { get; }

		/// <summary>
		/// Gets the substring at position. If any, this is the position of the first character to be extracted of
		/// the original value.
		/// </summary>
		int SubstringStartPos { get; }

		/// <summary>
		/// Gets the character length of the substring.
		/// </summary>
		int SubstringLength { get; }

		/// <summary>
		/// Gets whether or not the extracted value should have its right leading zeros removed.
		/// </summary>
		bool RemoveLeadingZeros { get; }

		/// <summary>
		/// Gets the amount of decimal places that will be used when formatting the value or reformatting
		/// its comma at configured positions.
		/// </summary>
		int DecimalPlaces { get; }

		/// <summary>
		/// Gets the status of currency characters ("-", "%", "(") when those are used to define a negative value
		/// by extraction.
		/// </summary>
		/// <remarks>See constants</remarks>
		int NegativeType { get; }

		/// <summary>
		/// Gets what is return when the value yielded by extraction is ... equal to 0? This might not be a 0 at all,
		/// or rather a '?' mark. This setting may also define that the value is returned when value is over 0.
		/// </summary>
		string OutputForZero { get; }

		/// <summary>
		/// Gets the value to be returned instead of the proper extraction result if it was over 0. Setting is
		/// in use with <see cref="OutputForZero"/>.
		/// </summary>
		string SubstituteValueIfOver0 { get; }

		/// <summary>
		/// Gets how many days ahead is the base value the upper limit for a date.
		/// </summary>
		int FutureDays { get; }

		/// <summary>
		/// Gets how many days behind is the base value the lower limit for a date.
		/// </summary>
		int NoDaysInPast { get; }

		/// <summary>
		/// Gets whether the date only has the same month as the current month.
		/// Note: This now checks against the current date and the YEAR also.
		/// </summary>
		bool DateOnlyInCurrentMonth { get; }

		/// <summary>
		/// Alternative to <see cref="OutputForZero"/>: returns the regular string but limited to
		/// a certain count of chars.
		/// </summary>
		string FieldMask { get; }
	}
}
