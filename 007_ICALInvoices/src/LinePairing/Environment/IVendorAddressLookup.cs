/*
 * Looks up the vendor address for a given vendor ID.
 */
using ICAL.Invoices.Data;
using System;

namespace ICAL.Invoices.LinePairing.Environment
{
    public interface IVendorAddressLookup
    {
        VendorAddress GetVendorAddress(string vendorId);        
    }
}
