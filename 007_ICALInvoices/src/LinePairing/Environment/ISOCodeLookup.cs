/*
 * Maps aliases to ISO codes per category. Each alias is stored in a Settings instance whose
 * dictionary name is the category. Lookups are normalized by trimming and upper-casing the alias.
 */
using System;

namespace ICAL.Invoices.LinePairing.Environment
{
    /// <summary>
    /// This class provides conversions from Alias to ISO codes for a particular category. 
    /// </summary>
    public class ISOCodeLookup : Component.IISOCodeLookup
    {
        private Settings dict = new Settings();

        public void Add(string category, string ISOCode, string[] aliases)
        {
            foreach (var alias in aliases)
            {
                // Aliases are stored exactly as given, so GetISOCode can only match aliases that
                // were added trimmed and in upper case. A repeated alias overwrites the earlier
                // code.
                dict.Add(alias, ISOCode, category);
            }
        }

        public string GetISOCode(string alias, string category)
        {
            if (alias == null) { return null; }

            string aliasUpper = alias.Trim().ToUpper();
            string isoCode = dict.Get(aliasUpper, category);
            // With no mapping, the normalized alias itself is returned: " de " becomes "DE".
            if (isoCode == null) { return aliasUpper; }

            return isoCode;
        }
    }

}
