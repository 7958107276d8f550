namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Defines services related to the identification of a value present in a SAP table or structure.
	/// </summary>
	public interface IValueChecker
	{
		/// <summary>
		/// Confirms that a particular value exists for a given set of criteria.
		/// </summary>
		/// <param name="value">The value to test.</param>
		/// <returns>true if the value exists in the SAP table or structure, false otherwise.</returns>
		bool Exists(ref string value);
	}
}
