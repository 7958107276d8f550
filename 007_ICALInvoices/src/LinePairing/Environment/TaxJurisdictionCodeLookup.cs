/*
 * Exposes a settable in-memory list of tax jurisdiction codes. The getter returns that same list
 * instance, so callers see its current contents and can change them.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.Component;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Environment
{
    public class TaxJurisdictionCodeLookup : ITaxJurisdictionCodeLookup
    {
        public List<TaxJurisdictionCode> TaxJurisdictionCodes { get; set; } = new List<TaxJurisdictionCode>();

        public List<TaxJurisdictionCode> GetTaxJurisdictionCodes()
        {
            return TaxJurisdictionCodes;
        }
    }
}
