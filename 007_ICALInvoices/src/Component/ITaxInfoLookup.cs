using ICAL.ComponentAccess;
using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Provides tax information data.
	/// </summary>
	public interface ITaxInfoLookup
	{
		/// <summary>
		/// Returns the list tax records associated with the country value in parameter.
		/// </summary>
		/// <param name="country">Country for which the tax records have to be found.</param>
		/// <param name="workdoc">The current workdoc.</param>
		/// <param name="clientData">Client data.</param>
		/// <returns> List containing the found <see cref="TaxInfo"/> objects.</returns>
		List<TaxInfo> GetTaxTable(string country, IWorkdoc workdoc, ClientData clientData);
	}
}
