using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Defines a country data lookup class.
	/// </summary>
	public interface ICountryDataLookup
	{
		/// <summary>
		/// Returns country data for the specified value.
		/// </summary>
		/// <param name="countryCode">Country Code for which the country data must be found.</param>
		/// <returns>CountryData object containing the country information.</returns>
		CountryData GetCountryData(string countryCode);
	}
}
