/*
 * Turns the candidates of one document field into full address records. The abstract base binds to
 * a single named field of the work document, exposes its candidate list and a minimum threshold
 * kept in document storage, and loads an address by key. Lookups check a per-instance cache first
 * and, on a miss, read from the database connection of group "GRL"/"SQLConnectionGroup".
 * Subclasses supply the SQL read and the mapping from candidate index to key. The employee
 * subclass binds to the EmployeeID field, builds its key from the candidate text, the SiteID field
 * and the InternalVendorID storage value, and writes the chosen address back into EmployeeID and
 * EmployeeName.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using ICAL.ComponentAccess;
using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Mapping;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.KTA.Component
{
    public abstract class AddressSearchField : IAddressSearchField
    {
        /// <summary>
        /// Each field creates its own cache in the constructor; the public setter lets a caller put
        /// in a cache shared across fields, as the factory does when it was given one.
        /// </summary>
        public VendorAddressCache VendorAddressCache { get; set; }

        protected IProjectSettingStore settings;
        protected DatabaseConnectionFactory dbConnectionFactory;
        protected IWorkdoc document;
        protected IField field;
        protected VendorUtils vendorUtils;
        protected ILogger logger;
        protected FieldNameMapping fieldNameMapping;
        /// <summary>
        /// Used only by GetAddress(string) to open the lookup connection; it is built with project
        /// language "EN".
        /// </summary>
        private DBUtils dbUtils;

        protected AddressSearchField(IProjectSettingStore settings, ILogger logger, FieldNameMapping fieldNameMapping, DatabaseConnectionFactory dbConnectionFactory, IWorkdoc doc, string fieldName)
        {
            this.logger = logger;
            this.settings = settings;
            this.dbConnectionFactory = dbConnectionFactory;
            this.document = doc;
            // The field is looked up once here, so Candidates, Count and MinThreshold all read
            // this same field object for the life of the instance.
            this.field = doc.GetField(fieldName);
            this.vendorUtils = new VendorUtils(settings);
            this.fieldNameMapping = fieldNameMapping;
            this.VendorAddressCache = new VendorAddressCache();
            dbUtils = new DBUtils(this.dbConnectionFactory, settings, new ProjectData { Language = "EN" });
        }

        public abstract VendorAddress GetAddress(int index);

        public abstract void SetAddress(VendorAddress address, string displayFieldName = null);

        protected abstract VendorAddress ReadAddress(IDatabaseConnection db, string id);

        public ICandidateList Candidates
        {
            get { return field.Candidates; }
        }

        public string ClientFilter { get; set; }

        /// <summary>
        /// Gets the number of candidates.
        /// </summary>
        public int Count
        {
            get
            {
                return field.Candidates.Count;
            }
        }

        /// <summary>
        /// Gets the minimum threshold for candidates (the same for each candidate)
        /// </summary>
        public double MinThreshold
        {
            get
            {
                // The threshold is stored in a value named after the field and shared by every
                // candidate, e.g. field EmployeeID reads "EmployeeID.MinThreshold".
                string storageValueName = field.Name + ".MinThreshold";
                string value = document.GetStorageFieldValue(storageValueName);
                return StringUtils.ToDouble(value);
            }
        }

        /// <summary>
        /// Loads an address from the cache or, if not cached, from the database.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public VendorAddress GetAddress(string id)
        {
            var swTiming = new Stopwatch();
            swTiming.Start();
            try
            {
                // A cache hit returns without opening a connection; the finally block still runs
                // and times it.
                var address = VendorAddressCache.Get(id);
                if (address != null)
                {
                    return address;
                }

                using (IDatabaseConnection db = dbUtils.GetConnectionByGroupName("GRL", "SQLConnectionGroup"))
                {
                    // Only addresses that were found are cached, so an unknown id queries the
                    // database again on every call.
                    address = ReadAddress(db, id);
                    if (address != null)
                    {
                        VendorAddressCache.Add(id, address);
                    }

                    return address;
                }
            }
            catch (Exception e)
            {
                // Any failure, whether from the cache, the connection or ReadAddress, is rethrown
                // as RepositoryLookupException carrying only the original message.
                throw new RepositoryLookupException(e.Message);
            }
            finally
            {
                // Logs any lookup slower than 5 ms, whether it hit the cache, read the database or
                // failed.
                if (swTiming.ElapsedMilliseconds > 5)
                {
                    logger.Debug("GetVendorAddress " + id + " took " + swTiming.ElapsedMilliseconds + " ms");
                }
            }
        }

        // Whenever we can't guarantee the value not being null, we need to do it this way
        protected string GetValueAsString(DbDataReader reader, string columnName)
        {
            // GetOrdinal fails if the column is absent; a NULL value returns null instead of
            // reaching GetString, which cannot read NULL.
            int index = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(index))
            {
                return null;
            }

            return reader.GetString(index);
        }

        protected int GetValueAsInt(DbDataReader reader, string columnName)
        {
            // NULL maps to 0, so an employee row without a PartitionID ends up with the string "0"
            // in ReadAddress.
            int index = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(index))
            {
                return 0;
            }

            return reader.GetInt32(index);
        }

        /// <summary>
        /// Searching is not supported.
        /// </summary>
        /// <param name="searchText"></param>
        /// <returns></returns>
        public int Search(string searchText)
        {
            // Callers must choose from Candidates; free-text search always throws.
            throw new NotSupportedException("Search is not supported.");
        }
    }

    public class EmployeeAddressSearchField : AddressSearchField
    {
        public bool ActivateEmployeeFiltering { get; set; }

        public EmployeeAddressSearchField(IProjectSettingStore settings, ILogger logger, FieldNameMapping fieldNameMapping, DatabaseConnectionFactory dbConnectionFactory, IWorkdoc doc, bool activateEmployeeFiltering)
            : base(settings, logger, fieldNameMapping, dbConnectionFactory, doc, "EmployeeID")
        {
            ActivateEmployeeFiltering = activateEmployeeFiltering;
            this.vendorUtils = new VendorUtils(settings);
        }

        // Id = IndexID in the database
        protected override VendorAddress ReadAddress(IDatabaseConnection db, string id)
        {
            var parameters = new List<object>();
            parameters.Add(id);
            // The id is passed as parameter @0 rather than joined into the SQL text; only the
            // first matching row is mapped, and no row gives null.
            using (var reader = db.ExecuteQueryConnection("SELECT * FROM BRWEmployeeMaster WHERE IndexID = @0 ", parameters))
            {
                parameters.Clear();
                if (reader.HasRows && reader.Read())
                {
                    var address = new VendorAddress(GetValueAsString(reader, "IndexID"))
                    {
                        Name = GetValueAsString(reader, "Name"),
                        Address1 = GetValueAsString(reader, "Address1"),
                        Address2 = GetValueAsString(reader, "Address2"),
                        City = GetValueAsString(reader, "City"),
                        Zip = GetValueAsString(reader, "Zip"),
                        State = GetValueAsString(reader, "State"),
                        Country = GetValueAsString(reader, "Country"),
                        TelNo = GetValueAsString(reader, "TelNo"),
                        PartitionID = GetValueAsInt(reader, "PartitionID").ToString(CultureInfo.InvariantCulture),
                        TaxID1 = GetValueAsString(reader, "TaxID1"),
                        TaxID2 = GetValueAsString(reader, "TaxID2")
                    };

                    return address;
                }
                return null;
            }
        }

        public override VendorAddress GetAddress(int index)
        {
            // The candidate text, the SiteID field text and the InternalVendorID storage value are
            // combined by BuildVendorKey; e.g. candidate E1 at site S1 yields one key, which
            // GetAddress(string) looks up and caches under.
            string employeecode = Candidates[index].Text;
            string location = document.GetField("SiteID").Text;
            string employeeKey = vendorUtils.BuildVendorKey(employeecode, location, document.GetStorageFieldValue("InternalVendorID"));
            return GetAddress(employeeKey);
        }

        /// <summary>
        /// EmployeeName is preloaded before it is written; the preload casts the document to
        /// ICAL.KTAAccess.Document, so it needs that concrete type. A null address clears both
        /// fields, otherwise the ID goes through AdjustEmployeeID first.
        /// </summary>
        public override void SetAddress(VendorAddress address, string displayFieldName = null)
        {
            (document as ICAL.KTAAccess.Document).PreloadFields(new List<string> { "EmployeeName" }, null);
            if (address != null)
            {
                document.GetField("EmployeeID").Text = vendorUtils.AdjustEmployeeID(address.ID, false);
                document.GetField("EmployeeName").Text = address.Name;
            }
            else
            {
                document.GetField("EmployeeID").Text = string.Empty;
                document.GetField("EmployeeName").Text = string.Empty;
            }
        }
    }
}
