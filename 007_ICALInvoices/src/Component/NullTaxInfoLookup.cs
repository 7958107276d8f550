/*
 * Tax table lookup that ignores country, workdoc and client data and returns a new empty list on
 * each call.
 */
namespace ICAL.Invoices.Component
{
    using ICAL.ComponentAccess;
    using ICAL.Invoices.Data;
    using System.Collections.Generic;

    public class NullTaxInfoLookup : ITaxInfoLookup
    {
        public List<TaxInfo> GetTaxTable(string country, IWorkdoc workdoc, ClientData clientData)
        {
            return new List<TaxInfo>();
        }
    }
}
