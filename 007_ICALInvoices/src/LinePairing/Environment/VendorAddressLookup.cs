/*
 * Stores vendor addresses in memory keyed by vendor ID. It returns one by exact ID, or null when
 * the ID is null, empty or unknown.
 */
using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Environment
{
    public class VendorAddressLookup : IVendorAddressLookup
    {
        private Dictionary<string, VendorAddress> vendors = new Dictionary<string, VendorAddress>();

        public VendorAddressLookup()
        {
            IsIDAlphaNumeric = true;
        }

        public void Add(VendorAddress vendor)
        {
            // A second vendor with the same ID replaces the first.
            vendors[vendor.ID] = vendor;
        }

        public VendorAddress GetVendorAddress(string vendorId)
        {
            if (string.IsNullOrEmpty(vendorId)) { return null; }

            VendorAddress vendor = null;
            vendors.TryGetValue(vendorId, out vendor);
            return vendor;
        }

        public bool IsIDAlphaNumeric { get; set; }
    }
}
