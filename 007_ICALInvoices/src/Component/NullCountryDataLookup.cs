/*
 * Country data lookup that ignores the code and always returns null.
 */
namespace ICAL.Invoices.Component
{
    using ICAL.Invoices.Data;

    public class NullCountryDataLookup : ICountryDataLookup
    {
        public CountryData GetCountryData(string countryCode)
        {
            return null;
        }
    }
}
