using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Provides miscellaneous charges categories data.
	/// </summary>
	public interface IMiscChargesCategoryLookup
	{
		/// <summary>
		/// Returns the entire collection of miscellaneous charges in the DB.
		/// </summary>
		/// <returns> Collection of <see cref="MiscChargesCategory"/> objects.</returns>
		List<MiscChargesCategory> GetMiscChargesCategories();

		/// <summary>
		/// Returns the miscellaneous charges category set up with the specified alias.
		/// </summary>
		/// <param name="alias">The alias to retrieve the misc charges category setup for.</param>
		MiscChargesCategory GetMiscChargesCategoryByAlias(string alias);
	}
}
