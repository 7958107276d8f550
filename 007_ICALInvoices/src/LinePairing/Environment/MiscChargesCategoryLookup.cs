/*
 * Keeps a settable list of misc charge categories and finds a category by any of its aliases.
 */
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using MatchingUtils;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Environment
{
    public class MiscChargesCategoryLookup : IMiscChargesCategoryLookup
    {
        public List<MiscChargesCategory> MiscChargesCategories { get; set; } = new List<MiscChargesCategory>();
        
        /// <summary>
        /// Returns the live list itself, so caller changes affect later searches.
        /// </summary>
        public List<MiscChargesCategory> GetMiscChargesCategories()
        {
            return MiscChargesCategories;
        }

        public MiscChargesCategory GetMiscChargesCategoryByAlias(string alias)
        {
            // Searches in list order with case-insensitive comparison. The first category with a
            // matching alias wins, and null is returned when nothing matches.
            foreach (var misc in MiscChargesCategories)
            {
                foreach (var s in misc.Alias)
                {
                    if(s.Equals(alias, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return misc;
                    }
                }
            }
            return null;
        }
    }
}
