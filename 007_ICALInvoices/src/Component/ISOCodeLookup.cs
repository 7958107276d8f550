/*
 * Translates an alias within a settings category into the code configured for it, using two
 * dictionary settings of that category, ALIAS and ISOCODE, whose entries are paired by key. The
 * lookup table for a category is built on first use and cached. The constructor hooks ClearCache
 * to the store's SettingsLoaded event so a reload discards every table, and Dispose removes that
 * hook. Inputs and stored aliases are trimmed and upper-cased, so matching ignores case, and an
 * alias with no entry comes back in its upper-cased form.
 */
using ICAL.Framework.Settings;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.Component
{
    public class ISOCodeLookup : IISOCodeLookup, IDisposable
    {
        /// <summary>
        /// The category (settings section) of units of measure.
        /// </summary>
        public const string UOM = "UOM";

        #region Member variables

        IProjectSettingStore settings;
        /// <summary>
        /// Category name to a table of upper-cased, trimmed alias to code; replaced as a whole by
        /// ClearCache.
        /// </summary>
        IDictionary<string, Dictionary<string, string>> cache;
        #endregion

        #region Constructor

        public ISOCodeLookup(IProjectSettingStore settings)
        {
            this.settings = settings;
            this.cache = new Dictionary<string, Dictionary<string, string>>();
            // Until Dispose runs, the store keeps a reference to this instance through this
            // handler.
            this.settings.SettingsLoaded += ClearCache;
        }
        #endregion

        ~ISOCodeLookup()
        {
            Dispose(false);
        }

        #region Public methods

        public string GetISOCode(string alias, string category)
        {
            // A null alias yields null instead of the upper-cased fallback.
            if (alias == null)
                return null; // we will let others take care of this

            string upperCasedAlias = alias.Trim().ToUpper();

            //check cache
            Dictionary<string, string> localCurIsoCodeLookup;
            string isoCode;

            // A cached table answers directly; a category lacking ALIAS or ISOCODE returns before
            // anything is cached, so each call for it asks the store again.
            if (cache.TryGetValue(category, out localCurIsoCodeLookup))
            {
                if (localCurIsoCodeLookup.TryGetValue(upperCasedAlias, out isoCode))
                    return isoCode;
                else
                    return upperCasedAlias;
            }

            //check if the settings exist, if not return
            if (!settings.Exists(category, "ALIAS") || !settings.Exists(category, "ISOCODE"))
                return upperCasedAlias;

            IDictionary<string, ISettingSimple> curncyAlias = settings.GetDictionarySetting(category, "ALIAS");
            IDictionary<string, ISettingSimple> curncyISO = settings.GetDictionarySetting(category, "ISOCODE");

            Dictionary<string, string> curCurncyISOCodeLookup = new Dictionary<string, string>();
            
            foreach (string key in curncyAlias.Keys)
            {
                if (!string.IsNullOrEmpty(curncyAlias[key].GetStringValue()))
                {
                    // Each ALIAS value is a comma list; e.g. key 1 with ALIAS "usd, dollar" and
                    // ISOCODE "USD" gives entries USD and DOLLAR, both mapping to USD.
                    foreach (string a in curncyAlias[key].GetStringValue().ToUpper().Split(new char[] { ',' }))
                    {
                        if (!string.IsNullOrEmpty(a))
                        {
                            // An alias listed under several keys keeps the code of the key
                            // enumerated last.
                            if (curCurncyISOCodeLookup.ContainsKey(a.Trim()))
                                curCurncyISOCodeLookup[a.Trim()] = curncyISO[key].GetStringValue();
                            else
                                curCurncyISOCodeLookup.Add(a.Trim(), curncyISO[key].GetStringValue());
                        }
                    }
                }
            }
            cache.Add(category, curCurncyISOCodeLookup);
            if (curCurncyISOCodeLookup.TryGetValue(upperCasedAlias, out isoCode))
                return isoCode;
            else
                return upperCasedAlias;
        }

        public void ClearCache()
        {
            cache = new Dictionary<string, Dictionary<string, string>>();
        }
        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called with false from the finalizer, where nothing is done; the event is detached only
        /// on an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                settings.SettingsLoaded -= ClearCache;
            }
        }
        #endregion
    }
}
