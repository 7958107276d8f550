namespace ICAL.Invoices.Data
{
    /// <summary>
    /// Defines the decimal notation of a currency.
    /// </summary>
    public enum DecimalNotation
    {
        /// <summary>
        /// Unknown (e. g. in case of coding error).
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// e. g. 1.000.000,00
        /// </summary>
        German = 1,

        /// <summary>
        /// e. g. 1,000,000.00
        /// </summary>
        English = 2
    }
}
