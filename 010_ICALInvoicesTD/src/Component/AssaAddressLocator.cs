/*
 * Wraps one locator field of an extraction document so vendor or employee addresses can be
 * searched in a project database and read back as VendorAddress objects. The constructor finds the
 * named locator field in the document, then walks the document's extraction class and its parent
 * classes for the first database locator definition with that name. Search writes its hits
 * straight into the field's alternatives, reusing existing alternatives and subfields by position
 * and removing any surplus, so Candidates, Count, GetAddress and SetAddress all work on the
 * results of the last search. Filters are added to the project's database object and stay in place
 * until ClearFilters is called. Subclasses supply the column layout and can extend how an address
 * is filled.
 */
using System;
using Kofax.Cascade.DBLoc;
using Kofax.Cascade.Project;
using Kofax.Cascade.XDoc;
using ICAL.Framework.Logger;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.CascadeAccess;
using ICAL.ComponentAccess;
using ICAL.Invoices.Util;
using ICAL.Framework.Util;

namespace ICAL.Invoices.TD.Component
{
    public abstract class AssaAddressLocator : IAddressSearchField
    {
        /// <summary>
        /// Subfield in each alternative that holds the record key; GetAddress(string) and
        /// SetAddress match ids against its text.
        /// </summary>
        private const string subfieldNameIndexId = "IndexID";
        protected ILogger log;
        protected IProjectSettingStore settings;
        protected CscProject project;
        protected CscDatabaseLocator dbLocator;
        protected CscXDocument doc;
        protected CscXDocField field;
        /// <summary>
        /// Set by subclass constructors from a GRL setting; while it is null the ClientFilter
        /// setter does nothing.
        /// </summary>
        protected string clientFilterColumn;
        /// <summary>
        /// Wrapper over field.Alternatives handed out by Candidates; it is rebuilt after each
        /// search.
        /// </summary>
        private ICandidateList alternativeList;

        /// <summary>
        /// Optional; when null, every GetAddress(string) call scans the alternatives again.
        /// </summary>
        public VendorAddressCache VendorAddressCache { get; set; }

        protected AssaAddressLocator(ILogger log, IProjectSettingStore settings, CscProject project, CscXDocument doc, String locatorName)
        {
            this.log = log;
            this.settings = settings;
            this.project = project;
            this.doc = doc;
            this.field = doc.Locators.get_ItemByName(locatorName);
            var xdocClass = project[doc.ExtractionClass];
            if (xdocClass == null)
            {
                throw new ArgumentException("Class " + doc.ExtractionClass + " not found in project - mismatch between project and document?");
            }
            // Stops at the first class, starting with the document's own, whose locator of this
            // name uses a database locator. If no class has one, dbLocator stays null and
            // MinThreshold reports 0.
            for (CscClass currClass = xdocClass; dbLocator == null && currClass != null; currClass = currClass.ParentClass)
            {
                // The null-conditional skips classes that lack the locator, and the cast yields
                // null for other locator methods, so the walk moves on to the parent class.
                dbLocator = currClass.Locators[locatorName]?.LocatorMethod as CscDatabaseLocator;
            }
            alternativeList = new Alternatives { CscXDocFieldAlternatives = field.Alternatives };
        }

        #region IAddressSearchField
 
        public ICandidateList Candidates
        {
            get { return alternativeList; }
        }

        /// <summary>
        /// The getter always returns null; the setter only adds a filter and never removes one.
        /// </summary>
        public string ClientFilter
        {
            get { return null; }
            set
            {
                // An empty value, or a subclass with no filter column configured, leaves the
                // database filters unchanged.
                if (!String.IsNullOrEmpty(value) && clientFilterColumn != null)
                {
                    var db = project.Databases[dbLocator.DatabaseName];
				    // Associative search databases keep their filters in AssociativeSearch; other
				    // databases use filtering items.
				    if (db.DatabaseType == CscDatabaseType.CscAssociativeSearchType)
                        db.AssociativeSearch.AddFilter(clientFilterColumn, value);
                    else
                        db.AddFilteringItem(clientFilterColumn, value);
                }
            }
        }

        /// <summary>
        /// Filters live on the project's database object, so they persist across searches until
        /// this is called.
        /// </summary>
        public void ClearFilters()
        {
            var db = project.Databases[dbLocator.DatabaseName];
            if (db.DatabaseType == CscDatabaseType.CscAssociativeSearchType)
                db.AssociativeSearch.ClearFilters();
            else
                db.ClearFilteringItems();
        }

        public void AddFilter(string column, string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                var db = project.Databases[dbLocator.DatabaseName];
                if (db.DatabaseType == CscDatabaseType.CscAssociativeSearchType)
                    db.AssociativeSearch.AddFilter(column, value);
                else
                {
                    // Only for non-associative databases: "0" becomes "False" and "1" becomes
                    // "True"; any other InterCompany value is passed on as given.
                    if (column == "InterCompany")
                    {
                        if (value == "0")
                            value = "False";
                        else if (value == "1")
                            value = "True";
                    }
                    db.AddFilteringItem(column, value);
                }
            }
        }

        /// <summary>
        /// Reads the field directly, so it reflects alternatives created or removed by the last
        /// search.
        /// </summary>
        public int Count
        {
            get { return field.Alternatives.Count; }
        }

        public double MinThreshold
        {
            get
            {
                return dbLocator == null ? 0.0d : dbLocator.MinConfidence;
            }
        }

        /// <summary>
        /// Returns the address associated with the given internal vendor id, or null if no such vendor exist.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public VendorAddress GetAddress(String id)
        {
            // A cache hit returns at once without looking at the field.
            var cachedVendorAddress = VendorAddressCache?[id];
            if (cachedVendorAddress != null)
                return cachedVendorAddress;

            // Returns the first alternative whose IndexID text equals id exactly. Only found
            // addresses are cached; a miss returns null and is scanned again next time.
            for (int i = 0; i < field.Alternatives.Count; ++i)
            {
                var addressSub = field.Alternatives[i].SubFields.get_ItemByName(subfieldNameIndexId);
                if (addressSub != null && addressSub.Text.Equals(id))
                {
                    var address = GetAddress(i);
                    VendorAddressCache?.Add(id, address);
                    return address;
                }
            }
            return null;
        }

        /// <summary>
        /// An index at or beyond the alternative count returns null; the address ID comes from the
        /// IndexID subfield.
        /// </summary>
        public VendorAddress GetAddress(int index)
        {
            if (index < field.Alternatives.Count)
            {
                var alt = field.Alternatives[index];
                var address = new VendorAddress(GetSubfieldValue(alt, subfieldNameIndexId));

                FillVendorAddress(address.ID, alt, address);

                return address;
            }
            return null;
        }

        /// <summary>
        /// Subfield names come from the SRC settings group, so a missing key gives a null name and
        /// a null value. State and Country are upper-cased.
        /// </summary>
        protected virtual void FillVendorAddress(string id, CscXDocFieldAlternative alternative, VendorAddress address)
        {
            address.Name = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "NAME", null));
            address.Address1 = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "ADDRESS1", null));
            address.Address2 = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "ADDRESS2", null));
            address.City = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "CITY", null));
            address.Zip = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "ZIP", null));
            address.State = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "STATE", null), true);
            address.Country = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "COUNTRY", null), true);
            address.TelNo = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "TELNO", null));
            address.PartitionID = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "PARTITIONID", null));
            address.TaxID1 = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "TAXID1", null));
            address.TaxID2 = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "TAXID2", null));
        }

        /// <summary>
        /// Convenience method that returns the value of the subfield with the given name in the given field alternative.
        /// </summary>
        /// <param name="alternative"></param>
        /// <param name="fieldName"></param>
        /// <param name="upperCase">Iff true, the value is converted to upper case.</param>
        /// <returns>The subfield value, or null if the subfield does not exist.</returns>
        protected string GetSubfieldValue(CscXDocFieldAlternative alternative, string fieldName, bool upperCase = false)
        {
            // A null or empty mapping returns null without logging, which is how unmapped SRC keys
            // are skipped.
            if (string.IsNullOrEmpty(fieldName)) return null;
            try
            {
                // Any exception while looking up the subfield or reading its text is logged as an
                // invalid SRC mapping and yields null.
                var subfield = alternative.SubFields.get_ItemByName(fieldName);
                string text = StringUtils.Trim(subfield.Text);
                // Upper-casing happens only when requested and the trimmed text is not null.
                return upperCase && text != null ? text.ToUpper() : text;
            }
            catch (Exception)
            {
                log.Error("Invalid mapping in SRC section: " + fieldName + " is not a valid vendor subfield.");
                return null;
            }
        }

        /// <summary>
        /// Chooses the search path from the type of the database that the locator definition names.
        /// </summary>
        public int Search(String queryText)
        {
            var db = project.Databases[dbLocator.DatabaseName];
            if (db.DatabaseType == CscDatabaseType.CscAssociativeSearchType)
                return SearchASE(db, queryText);
            
            return SearchDatabase(db, queryText, true);
        }

        /// <summary>
        /// Copies each result record into the alternative at the same index, creating alternatives
        /// as needed, then removes alternatives past the result count.
        /// </summary>
        private int SearchDatabase(CscDatabase db, String queryText, bool matchQuery)
        {
            // The database search doesn't seem to like line feeds in the query text...
            queryText = queryText.Replace("\n", " ");

            String[] queryTexts = { queryText };
            int[] dum = new int[1];
            CscDatabaseResItems res = db.Search(ref queryTexts, ref dum, matchQuery ? CscQueryEvalMode.CscQueryEvalBestMatch : CscQueryEvalMode.CscQueryEvalNoAlt, 10);

            for (int i = 0; i < res.Count; ++i)
            {
                // Record values are positional: values[j] goes into subfield j, which takes its
                // name from ColumnNames[j].
                String[] values = db.GetRecordData64(res[i].RecID64);
                // Existing alternatives are reused by index rather than cleared, so the surplus
                // must be removed after the loop.
                CscXDocFieldAlternative newAlt = i < field.Alternatives.Count ? field.Alternatives[i] : field.Alternatives.Create();
                newAlt.Confidence = res[i].Score;
                log.Info("Result " + i + " = " + newAlt.Confidence);
                for (int j = 0; j < ColumnNames.Length; ++j)
                {
                    // Reused subfields are matched by position, not by name; only newly created
                    // ones are named from ColumnNames.
                    var newSub = j < newAlt.SubFields.Count ? newAlt.SubFields[j] : newAlt.SubFields.Create(ColumnNames[j]);
                    newSub.Confidence = res[i].Score;
                    // Results come from the database rather than from a page, so the page index is
                    // set to -1.
                    newSub.PageIndex = -1;
                    if (j < values.Length)
                        newSub.Text = values[j];
                }

                // Trims subfields past the column count, so a reused alternative with 40 subfields
                // ends with 35 under the vendor layout.
                for (int k = newAlt.SubFields.Count - 1; k >= ColumnNames.Length; --k)
                    newAlt.SubFields.Remove(k);
            }

            // Remove any remaining stale alternatives
            for (int i = field.Alternatives.Count - 1; i >= res.Count; --i)
                field.Alternatives.Remove(i);

            // Refresh the alternative list.
            alternativeList = new Alternatives { CscXDocFieldAlternatives = field.Alternatives };

            // After trimming this equals the number of database results.
            return field.Alternatives.Count;
        }

        /// <summary>
        /// The order must match the record layout the database returns, since subfield names are
        /// assigned by position.
        /// </summary>
        protected abstract String[] ColumnNames { get; }

        /// <summary>
        /// Same reuse-and-trim scheme as SearchDatabase, but the alternatives, subfields and their
        /// names come from the associative search result field.
        /// </summary>
        private int SearchASE(CscDatabase db, String searchText)
        {
            CscXDocField results = (CscXDocField)db.AssociativeSearch.SearchText(searchText, 0);

            // Refresh the alternative list
            alternativeList = new Alternatives { CscXDocFieldAlternatives = field.Alternatives };

            for (int i = 0; i < results.Alternatives.Count; ++i)
            {
                var newAlt = results.Alternatives[i];
                var alt = i < field.Alternatives.Count ? field.Alternatives[i] : field.Alternatives.Create();
                alt.Confidence = newAlt.Confidence;
                alt.Text = newAlt.Text;
                for (int j = 0; j < newAlt.SubFields.Count; ++j)
                {
                    var newSub = newAlt.SubFields[j];
                    // A reused subfield keeps its old name; only created subfields take the name
                    // from the result.
                    var sub = j < alt.SubFields.Count ? alt.SubFields[j] : alt.SubFields.Create(newSub.Name);
                    sub.Confidence = newSub.Confidence;
                    sub.Text = newSub.Text;
                }

                // Trims subfields beyond the count in the matching result alternative.
                for (int k = alt.SubFields.Count - 1; k >= newAlt.SubFields.Count; --k)
                    alt.SubFields.Remove(k);
            }

            // Remove any remaining stale alternatives
            for (int i = field.Alternatives.Count - 1; i >= results.Alternatives.Count; --i)
                field.Alternatives.Remove(i);

            return field.Alternatives.Count;
        }

        /// <summary>
        /// Marks every alternative whose IndexID equals address.ID with confidence 1.0, and lowers
        /// any other alternative at exactly 1.0 to 0.99, so only the matching alternatives end at
        /// full confidence.
        /// </summary>
        public void SetAddress(VendorAddress address, string displayFieldName = null)
        {
            for (int i = 0; i < field.Alternatives.Count; ++i)
            {
                var ID = field.Alternatives[i].SubFields.get_ItemByName(subfieldNameIndexId);
                if (ID != null && ID.Text.Equals(address.ID))
                {
                    field.Alternatives[i].Confidence = 1.0d;
                }
                else if (field.Alternatives[i].Confidence == 1.0d)
                {
                    field.Alternatives[i].Confidence -= 0.01;
                }
            }
        }

        #endregion
    }
}
