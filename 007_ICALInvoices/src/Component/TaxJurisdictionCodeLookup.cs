/*
 * Builds and caches a list of TaxJurisdictionCode objects from settings in the TAX group, where
 * each property lives in its own dictionary setting keyed by tax code. GetTaxJurisdictionCodes
 * asks GetDictionary for the TAXCODE dictionary plus ten property dictionaries, then walks the
 * TAXCODE keys and reads each property through GetStringValue, GetBooleanValue or GetListValue,
 * all of which go through GetProperty. The result is held in a field until the setting store
 * raises SettingsLoaded, whose handler ClearCache drops it so the next call rebuilds from current
 * settings. Dispose unhooks that handler, while the finalizer's Dispose(false) leaves it attached.
 */
using System;
using System.Collections.Generic;
using ICAL.Framework.Settings;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
    public class TaxJurisdictionCodeLookup : ITaxJurisdictionCodeLookup, IDisposable
    {
        private IProjectSettingStore settings;
        /// <summary>
        /// Null until the first build and after ClearCache; otherwise the same list instance is
        /// returned to every caller, so a change one caller makes to it is seen by later callers.
        /// </summary>
        private List<TaxJurisdictionCode> cache;

        public TaxJurisdictionCodeLookup(IProjectSettingStore settings)
        {
            this.settings = settings;
            // The store holds a reference to this handler, and so to this object, until Dispose
            // removes it.
            this.settings.SettingsLoaded += ClearCache;
        }

        ~TaxJurisdictionCodeLookup()
        {
            Dispose(false);
        }

        public List<TaxJurisdictionCode> GetTaxJurisdictionCodes()
        {
            if (cache != null)
            {
                return cache;
            }

            // Cached only once filled, so when no TAXCODE entries exist an empty list is cached
            // and returned.
            List<TaxJurisdictionCode> result = new List<TaxJurisdictionCode>();
            IDictionary<string, IDictionary<string, ISettingSimple>> dict = GetDictionary();

            // GetDictionary returns an empty dictionary, not null, when TAX/TAXCODE is missing or
            // empty, which is the case this branch catches.
            if (dict == null || dict.Count == 0)
            {
                cache = result;
                return cache;
            }

            TaxJurisdictionCode taxJurCode;
            // Every property key is indexed here without a check because GetDictionary adds all
            // ten whenever TAXCODE has entries; a property's dictionary may still be null, which
            // GetProperty treats as a missing entry.
            foreach (string taxCode in dict["TAXCODE"].Keys)
            {
                // The constructor receives the string stored under this key in TAXCODE, not the
                // key itself.
                taxJurCode = new TaxJurisdictionCode(GetStringValue(dict["TAXCODE"], taxCode));
                taxJurCode.AccountAssignmentCategories = GetListValue(dict["ACCOUNTASSIGNMENTCATEGORIES"], taxCode);
                taxJurCode.Country = GetStringValue(dict["COUNTRY"], taxCode);
                taxJurCode.IfNoTax = GetStringValue(dict["IFNOTAX"], taxCode);
                taxJurCode.IfNoTaxState = GetStringValue(dict["IFNOTAXSTATE"], taxCode);
                taxJurCode.IfTax = GetStringValue(dict["IFTAX"], taxCode);
                taxJurCode.IfTaxState = GetStringValue(dict["IFTAXSTATE"], taxCode);
                taxJurCode.PayTaxAsBilled = GetBooleanValue(dict["PAYTAXASBILLED"], taxCode);
                taxJurCode.ShipToStates = GetListValue(dict["SHIPTOSTATE"], taxCode);
                taxJurCode.ShortPayIfTax = GetBooleanValue(dict["SHORTPAYIFTAX"], taxCode);
                taxJurCode.VendorStates = GetListValue(dict["VENDORSTATE"], taxCode);
                result.Add(taxJurCode);
            }

            cache = result;
            return cache;
        }

        public void ClearCache()
        {
            // Setting the field to null instead of clearing the list leaves lists already handed
            // out intact and makes the next GetTaxJurisdictionCodes call re-read the settings.
            if (cache != null)
            {
                cache = null;
            }
        }

        private IDictionary<string, IDictionary<string, ISettingSimple>> GetDictionary()
        {
            IDictionary<string, IDictionary<string, ISettingSimple>> dictRet = new Dictionary<string, IDictionary<string, ISettingSimple>>();
            IDictionary<string, ISettingSimple> taxCodeDict = settings.GetDictionarySetting("TAX", "TAXCODE");

            if (taxCodeDict == null || taxCodeDict.Count == 0)
            {
                return dictRet;
            }

            dictRet.Add("TAXCODE", taxCodeDict);
            dictRet.Add("COUNTRY", settings.GetDictionarySetting("TAX", "COUNTRY"));
            dictRet.Add("IFTAX", settings.GetDictionarySetting("TAX", "IFTAX"));
            dictRet.Add("IFNOTAX", settings.GetDictionarySetting("TAX", "IFNOTAX"));
            dictRet.Add("VENDORSTATE", settings.GetDictionarySetting("TAX", "VENDORSTATE"));
            dictRet.Add("SHIPTOSTATE", settings.GetDictionarySetting("TAX", "SHIPTOSTATE"));
            dictRet.Add("IFTAXSTATE", settings.GetDictionarySetting("TAX", "IFTAXSTATE"));
            dictRet.Add("IFNOTAXSTATE", settings.GetDictionarySetting("TAX", "IFNOTAXSTATE"));
            dictRet.Add("PAYTAXASBILLED", settings.GetDictionarySetting("TAX", "PAYTAXASBILLED"));
            dictRet.Add("SHORTPAYIFTAX", settings.GetDictionarySetting("TAX", "SHORTPAYIFTAX"));
            dictRet.Add("ACCOUNTASSIGNMENTCATEGORIES", settings.GetDictionarySetting("TAX", "ACCOUNTASSIGNMENTCATEGORIES"));
            return dictRet;
        }

        private List<string> GetListValue(IDictionary<string, ISettingSimple> dict, string property)
        {
            ISettingSimple setting = GetProperty(dict, property);
            if (setting == null)
            {
                return null;
            }

            // Splits on commas without trimming, so a stored "NY, NJ" yields "NY" and " NJ"; an
            // absent entry gives null rather than an empty list.
            return new List<string>(setting.GetStringValue().Split(','));
        }

        /// <summary>
        /// An absent property falls back to defaultValue, false unless a caller passes another;
        /// PAYTAXASBILLED and SHORTPAYIFTAX both use that default.
        /// </summary>
        private bool GetBooleanValue(IDictionary<string, ISettingSimple> dict, string property, bool defaultValue = false)
        {
            ISettingSimple setting = GetProperty(dict, property);
            if (setting == null)
            {
                return defaultValue;
            }

            return setting.GetBooleanValue();
        }

        private string GetStringValue(IDictionary<string, ISettingSimple> dict, string property, string defaultValue = null)
        {
            ISettingSimple setting = GetProperty(dict, property);
            if (setting == null)
            {
                return defaultValue;
            }

            return setting.GetStringValue();
        }

        private ISettingSimple GetProperty(IDictionary<string, ISettingSimple> dict, string property)
        {
            ISettingSimple setting = null;
            // A null dictionary comes from GetDictionarySetting returning null for that property
            // and is treated the same as a missing key.
            if (dict != null && dict.TryGetValue(property, out setting))
            {
                return setting;
            }

            return null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs only on an explicit Dispose; from the finalizer the handler stays attached.
                settings.SettingsLoaded -= ClearCache;
            }
        }
    }
}
