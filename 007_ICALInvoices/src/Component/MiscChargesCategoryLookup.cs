/*
 * Builds and caches the list of MiscChargesCategory objects described by the MSC settings section,
 * where each property is its own dictionary setting and one entry id ties the properties of a
 * category together. GetDictionary collects one dictionary per property, translating HEADERFIELD
 * values through the field name mapping. GetMiscChargesCategories then walks the ids found under
 * CODE and fills each category through typed getters that fall back to null or false when an id
 * has no entry. GetMiscChargesCategoryByAlias searches the cached list, which is dropped whenever
 * the store raises SettingsLoaded until Dispose detaches that handler.
 */
using ICAL.Framework.Settings;
using ICAL.Framework.Util.Mapping;
using ICAL.Invoices.Data;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.Component
{
    public class MiscChargesCategoryLookup : IMiscChargesCategoryLookup, IDisposable
    {
        #region Member variables

        IProjectSettingStore settings;
        /// <summary>
        /// Null means not yet built; an empty list means built while MSC had no CODE entries.
        /// </summary>
        List<MiscChargesCategory> cache;
        /// <summary>
        /// When null, header field names are kept exactly as configured.
        /// </summary>
        FieldNameMapping fieldNameMapping;
        #endregion
        
        #region Constructor

        public MiscChargesCategoryLookup(IProjectSettingStore settings, FieldNameMapping fieldNameMapping)
        {
            this.settings = settings;
            this.fieldNameMapping = fieldNameMapping;
            this.settings.SettingsLoaded += ClearCache;
        }
        #endregion

        ~MiscChargesCategoryLookup()
        {
            Dispose(false);
        }

        #region Public methods

        /// <summary>
        /// Returns the cached list instance itself, so every caller and
        /// GetMiscChargesCategoryByAlias share one list until ClearCache.
        /// </summary>
        public List<MiscChargesCategory> GetMiscChargesCategories()
        {
            //check cache
            if (cache != null)
                return cache;

            // Assigned to the cache only once built, so a missing MSC configuration is cached as an empty list
            // until the next ClearCache.
            List<MiscChargesCategory> built = new List<MiscChargesCategory>();

            // read Dictionary of properties using MSC as codeCategory
            IDictionary<string, IDictionary<string, ISettingSimple>> dict = GetDictionary();

            // Reached only when CODE is missing or empty, since GetDictionary never returns null.
            if (dict == null || dict.Count == 0)
                return cache = built;
            else
            {
                MiscChargesCategory mscCharges;

                // Only ids under CODE produce categories; entries of other properties whose ids
                // are absent from CODE are ignored. Each indexer below relies on GetDictionary
                // having added all sixteen keys.
                foreach (string id in dict["CODE"].Keys)
                {
                    mscCharges = new MiscChargesCategory(GetStringValue(dict["CODE"], id));

                    // Alias, HeaderFieldNames and ValidConditions are comma lists split without
                    // trimming, so "A, B" yields "A" and " B"; each stays null when the id has no
                    // entry.
                    mscCharges.Alias = GetListValue(dict["ALIAS"], id);
                    // Boolean flags default to false for an id with no entry; string properties
                    // default to null.
                    mscCharges.AlwaysBookToGLAccount = GetBooleanValue(dict["ALWAYSBOOKTOGLACCOUNT"], id, false);
                    mscCharges.AlwaysBookToPlanned = GetBooleanValue(dict["ALWAYSBOOKTOPLANNED"], id, false);
                    mscCharges.AlwaysBookToUnplanned = GetBooleanValue(dict["ALWAYSBOOKTOUNPLANNED"], id, false);
                    mscCharges.BookToGLAccountIfNoPlanned = GetBooleanValue(dict["BOOKTOGLACCOUNTIFNOPLANNED"], id, false);
                    mscCharges.BookToUnplannedIfNoPlanned = GetBooleanValue(dict["BOOKTOUNPLANNEDIFNOPLANNED"], id, false);
                    mscCharges.DefaultCostCenter = GetStringValue(dict["DEFAULTCOSTCENTER"], id);
                    mscCharges.DefaultProfitCenter = GetStringValue(dict["DEFAULTPROFITCENTER"], id);
                    mscCharges.DefaultTaxCode = GetStringValue(dict["DEFAULTTAXCODE"], id);
                    mscCharges.GetCostObjectFromPOLine = GetBooleanValue(dict["GETCOSTOBJECTFROMPOLINE"], id, false);
                    mscCharges.GLAccount = GetStringValue(dict["GLACCOUNT"], id);
                    // Already holds internal names, since GetDictionary passed HEADERFIELD through
                    // MapHeaderFields.
                    mscCharges.HeaderFieldNames = GetListValue(dict["HEADERFIELD"], id);
                    mscCharges.LineType = GetStringValue(dict["LINETYPE"], id);
                    mscCharges.Type = GetStringValue(dict["TYPE"], id);
                    mscCharges.ValidConditions = GetListValue(dict["VALIDCONDITIONS"], id);

                    built.Add(mscCharges);
                }

                return cache = built;
            }
        }
        
        public void ClearCache()
        {
            // Setting null makes the next GetMiscChargesCategories call rebuild from the store.
            if (cache != null)
                cache = null;
        }
        #endregion
        #region Private methods

        // reads the appropriate settings for an invoice & returns dictionary
        IDictionary<string, IDictionary<string, ISettingSimple>> GetDictionary()
        {
            IDictionary<string, IDictionary<string,ISettingSimple>> dict = new Dictionary<string,IDictionary<string,ISettingSimple>>();
            
            // all properties must be populated to prevent errors. 

            //CODE|TYPE|HEADERFIELD|ALIAS|LINETYPE|ALWAYSBOOKTOUNPLANNED|ALWAYSBOOKTOPLANNED|VALIDCONDITIONS|ALWAYSBOOKTOGLACCOUNT|BOOKTOUNPLANNEDIFNOPLANNED|BOOKTOGLACCOUNTIFNOPLANNED|GLACCOUNT|GETCOSTOBJECTFROMPOLINE|DEFAULTCOSTCENTER|DEFAULTPROFITCENTER|DEFAULTTAXCODE

            IDictionary<string, ISettingSimple> codeCategory = settings.GetDictionarySetting("MSC", "CODE");
            // if MSC doesn't exist, return empty dict
            if (codeCategory == null || codeCategory.Count == 0)
                return dict;
            // Once CODE has entries, all sixteen property keys are added, each holding whatever
            // the store returns for it.
            dict.Add("CODE", codeCategory);
            dict.Add("TYPE", settings.GetDictionarySetting("MSC", "TYPE"));
            dict.Add("HEADERFIELD", MapHeaderFields(settings.GetDictionarySetting("MSC", "HEADERFIELD")));
            dict.Add("ALIAS", settings.GetDictionarySetting("MSC", "ALIAS"));
            dict.Add("LINETYPE", settings.GetDictionarySetting("MSC", "LINETYPE"));
            dict.Add("ALWAYSBOOKTOUNPLANNED", settings.GetDictionarySetting("MSC", "ALWAYSBOOKTOUNPLANNED"));
            dict.Add("ALWAYSBOOKTOPLANNED", settings.GetDictionarySetting("MSC", "ALWAYSBOOKTOPLANNED"));
            dict.Add("VALIDCONDITIONS", settings.GetDictionarySetting("MSC", "VALIDCONDITIONS"));
            dict.Add("ALWAYSBOOKTOGLACCOUNT", settings.GetDictionarySetting("MSC", "ALWAYSBOOKTOGLACCOUNT"));
            dict.Add("BOOKTOUNPLANNEDIFNOPLANNED", settings.GetDictionarySetting("MSC", "BOOKTOUNPLANNEDIFNOPLANNED"));
            dict.Add("BOOKTOGLACCOUNTIFNOPLANNED", settings.GetDictionarySetting("MSC", "BOOKTOGLACCOUNTIFNOPLANNED"));
            dict.Add("GLACCOUNT", settings.GetDictionarySetting("MSC", "GLACCOUNT"));
            dict.Add("GETCOSTOBJECTFROMPOLINE", settings.GetDictionarySetting("MSC", "GETCOSTOBJECTFROMPOLINE"));
            dict.Add("DEFAULTCOSTCENTER", settings.GetDictionarySetting("MSC", "DEFAULTCOSTCENTER"));
            dict.Add("DEFAULTPROFITCENTER", settings.GetDictionarySetting("MSC", "DEFAULTPROFITCENTER"));
            dict.Add("DEFAULTTAXCODE", settings.GetDictionarySetting("MSC", "DEFAULTTAXCODE"));
            return dict;
        }

        /// <summary>
        /// Returns the input itself when it is null or no mapping is set; otherwise builds a new
        /// dictionary with the same ids, mapping each comma-separated name through GetInternalName
        /// and rejoining. For example "a,b" becomes the internal name of "a", a comma, then the
        /// internal name of "b".
        /// </summary>
        IDictionary<string, ISettingSimple> MapHeaderFields(IDictionary<string, ISettingSimple> headerFields)
        {
            IDictionary<string, ISettingSimple> map = new Dictionary<string, ISettingSimple>();

            if (headerFields == null || fieldNameMapping == null)
                return headerFields;

            string fieldsOut = string.Empty;

            foreach (string id in headerFields.Keys)
            {
                string[] fields = headerFields[id].GetStringValue().Split(new char[] { ',' });

                fieldsOut = string.Empty;

                foreach (string field in fields)
                {
                    // Puts a comma between names and none before the first.
                    if (!string.IsNullOrEmpty(fieldsOut))
                        fieldsOut += ",";

                    fieldsOut += fieldNameMapping.GetInternalName(field);
                }

                // Wraps the rejoined string so it is read like any other setting value.
                map[id] = new SettingSimple(fieldsOut);
            }

            return map;
        }

        List<string> GetListValue(IDictionary<string, ISettingSimple> dict, string property)
        {
            ISettingSimple sv = GetProperty(dict, property);
            if (sv == null)
                return null;
            else
                return new List<string>(sv.GetStringValue().Split(new char[] { ',' }));
        }

        bool GetBooleanValue(IDictionary<string, ISettingSimple> dict, string property, bool defaultValue)
        {
            ISettingSimple sv = GetProperty(dict, property);
            if (sv == null)
                return defaultValue;
            else
                return sv.GetBooleanValue();
        }

        string GetStringValue(IDictionary<string, ISettingSimple> dict, string property, string defaultValue = null)
        {
            ISettingSimple sv = GetProperty(dict, property);
            if (sv == null)
                return defaultValue;
            else
                return sv.GetStringValue();
        }

        /// <summary>
        /// Shared by the three typed getters: a missing id yields null, which each getter turns
        /// into its default.
        /// </summary>
        ISettingSimple GetProperty(IDictionary<string, ISettingSimple> dict, string property)
        {
            ISettingSimple sv = null;
            if (dict.TryGetValue(property, out sv))
                return sv;
            else
                return null;
           
        }

        /// <summary>
        /// Scans categories in list order and returns the first with an alias equal to the argument
        /// under invariant culture, ignoring case; categories without aliases are skipped, and null
        /// comes back when nothing matches, including for a null argument.
        /// </summary>
        public MiscChargesCategory GetMiscChargesCategoryByAlias(string alias)
        {
            List<MiscChargesCategory> categories = GetMiscChargesCategories();

            foreach(MiscChargesCategory cat in categories)
            {
                if (cat.Alias == null)
                    continue;

                foreach (string a in cat.Alias)
                {
                    if (a.Equals(alias, StringComparison.InvariantCultureIgnoreCase))
                        return cat;
                }
            }

            return null;
        }
        #endregion
        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing is done on the finalizer path; the SettingsLoaded handler is removed only by an
        /// explicit Dispose.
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
