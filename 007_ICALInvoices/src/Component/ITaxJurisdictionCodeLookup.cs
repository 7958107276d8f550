using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Defines a class that returns tax jurisdiction codes.
	/// </summary>
	public interface ITaxJurisdictionCodeLookup
	{
		/// <summary>
		/// Returns all the <see cref="TaxJurisdictionCode" /> objects.
		/// </summary>
		/// <returns>An enumerable of <see cref="TaxJurisdictionCode" /> objects.</returns>
		List<TaxJurisdictionCode> GetTaxJurisdictionCodes();
	}
}
