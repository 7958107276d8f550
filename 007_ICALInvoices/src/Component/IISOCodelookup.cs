namespace ICAL.Invoices.Component
{
    /// <summary>
    /// For retrieving ISO codes, e.g. for measurement units or currencies.
    /// </summary>
    public interface IISOCodeLookup
    {
        /// <summary>
        /// Returns the corresponding ISO code.
        /// </summary>
        /// <param name="alias">Alias for which the iso code is to be found.</param>
        /// <param name="category">'Qty' or 'Currency'</param>
        /// <returns>ISO Code.</returns>
        string GetISOCode(string alias, string category);
    }
}
