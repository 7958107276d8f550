/*
 * Builds the list of configured currencies from six parallel dictionary settings in the "CUR"
 * category and caches it until the settings store raises SettingsLoaded, which calls ClearCache;
 * Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using ICAL.Invoices.Data;
using ICAL.Framework.Settings;

namespace ICAL.Invoices.Component
{
    public class CurrencyLookup : ICurrencyLookup, IDisposable
    {
        private IProjectSettingStore settings;
        /// <summary>
        /// Null means not yet built or cleared; GetCurrencies returns this same list instance to
        /// every caller until the next clear.
        /// </summary>
        private List<Currency> currencies;

        public CurrencyLookup(IProjectSettingStore settings)
        {
            this.settings = settings;
            this.settings.SettingsLoaded += new ICAL.Framework.Settings.SettingsLoadedEventHandler(ClearCache);
        }

        ~CurrencyLookup()
        {
            Dispose(false);
        }

        public void ClearCache()
        {
            currencies = null;
        }

        /// <summary>
        /// Splits a comma-separated setting and trims each part, so " EUR , € " becomes ["EUR",
        /// "€"]; empty parts are kept, and null or empty input gives an empty array.
        /// </summary>
        private string[] SplitList(string str)
        {
            if (str != null && str.Length > 0)
            {
                string[] array = str.Split(new char[] { ',' });
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = array[i].Trim();
                }
                return array;
            }
            else
            {
                return new string[0];
            }
        }

        public List<Currency> GetCurrencies()
        {
            if (currencies != null)
            {
                return currencies;
            }

            List<Currency> tempCurrencies = new List<Currency>();

            // Each key of ISOCODE is used to index the other five dictionaries, so every such key
            // must be present in all of them and none of them may be null.
            IDictionary<string, ISettingSimple> isoCode = settings.GetDictionarySetting("CUR", "ISOCODE");
            IDictionary<string, ISettingSimple> alias = settings.GetDictionarySetting("CUR", "ALIAS");
            IDictionary<string, ISettingSimple> amountPrefix = settings.GetDictionarySetting("CUR", "AMOUNTPREFIX");
            IDictionary<string, ISettingSimple> symbol = settings.GetDictionarySetting("CUR", "SYMBOL");
            IDictionary<string, ISettingSimple> country = settings.GetDictionarySetting("CUR", "COUNTRY");
            IDictionary<string, ISettingSimple> toleranceGroup = settings.GetDictionarySetting("CUR", "TOLERANCEGROUP");

            if (isoCode != null)
            {
                foreach (string index in isoCode.Keys)
                {
                    Currency curr = new Currency();
                    int id;

                    // A key that is not a whole number leaves ID at its default value.
                    if (int.TryParse(index, out id))
                    {
                        curr.ID = id;
                    }

                    curr.ISOCode = isoCode[index].GetStringValue();
                    curr.Country = country[index].GetStringValue();
                    curr.AmountPrefix = SplitList(amountPrefix[index].GetStringValue());
                    curr.Alias = SplitList(alias[index].GetStringValue());
                    curr.Symbol = SplitList(symbol[index].GetStringValue());
                    curr.ToleranceGroup = toleranceGroup[index].GetIntValue();

                    tempCurrencies.Add(curr);
                }
                // Cached only when ISOCODE exists; otherwise an empty list is returned uncached
                // and the next call reads the settings again.
                currencies = tempCurrencies;
            }

            return tempCurrencies;
        }

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                settings.SettingsLoaded -= new ICAL.Framework.Settings.SettingsLoadedEventHandler(ClearCache);
            }
        }

        #endregion
    }
}
