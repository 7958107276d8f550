/*
 * MiscAccData lookup that returns a new empty list on every call, with no data access.
 */
namespace ICAL.Invoices.Component
{
    using ICAL.Invoices.Data;
    using System.Collections.Generic;

    public class NullMiscAccountDataLookup : IMiscAccDataLookup
    {
        public List<MiscAccData> GetMiscAccData()
        {
            return new List<MiscAccData>();
        }
    }
}
