/*
 * Holds country records in memory keyed by their Country value and returns the record stored for a
 * code, or null when none was added.
 */
using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Environment
{
    public class CountryDataLookup : ICAL.Invoices.Component.ICountryDataLookup
    {
        public void Add(CountryData country)
        {
            countryData[country.Country] = country;
        }

        public void ClearCache()
        {
        }

        public CountryData GetCountryData(string countryCode)
        {
            CountryData country = null;
            // countryCode must not be null, because Dictionary.TryGetValue throws on a null key. A
            // missing code leaves country null.
            countryData.TryGetValue(countryCode, out country);
            return country;
        }

        private Dictionary<string, CountryData> countryData = new Dictionary<string, CountryData>();
    }
}
