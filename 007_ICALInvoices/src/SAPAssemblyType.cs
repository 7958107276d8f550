using ICAL.Invoices.Data;

namespace ICAL.Invoices
{
    /// <summary>
    /// Enum determines which version of the SAP SAPComp[assembly should be loaded.
    /// </summary>
    public enum SAPAssemblyType
    {
        /// <summary>
        /// Just in case.
        /// </summary>
        None = 0,

        /// <summary>
        /// .NET framework 4.0
        /// </summary>
        Net40 = 1,    
    }
}
