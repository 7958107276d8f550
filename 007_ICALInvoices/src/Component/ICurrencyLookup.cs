using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.Component
{
    /// <summary>
    /// Provides supported currency data.
    /// </summary>
    public interface ICurrencyLookup
    {
        /// <summary>
        /// Gets a collection of supported currencies.
        /// </summary>
        List<Currency> GetCurrencies();

        /// <summary>
        /// Clears the internal cache of previously retrieved currencies.
        /// </summary>
        void ClearCache();
    }
}
