using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Defines methods to get UOM conversion rules.
	/// </summary>
	public interface IUOMConversionRulesSet
	{
		/// <summary>
		/// Retrieves the conversion rules for the specified material and UOM.
		/// </summary>
		/// <param name="material">Material ID.</param>
		/// <param name="UOM">Unit of Measurement ID.</param>
		/// <returns>The appropriate conversion rule structure.</returns>
		UOMConversionRule GetUOMConversionRule(string material, string UOM);
	}
}
