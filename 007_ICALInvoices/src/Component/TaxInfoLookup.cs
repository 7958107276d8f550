/*
 * Loads tax rules for a country from a configured database table into a list of TaxInfo records.
 * GetTaxTable only queries when the country is non-empty and both the TAX ValidateFromDB and
 * ActivateTaxDetermination settings are on, and a registered user exit may first replace the
 * country. Each row's columns are read by name; NULLs stay null and most text is upper-cased and
 * trimmed before building a TaxInfo. Database errors surface as RepositoryLookupException, and an
 * empty result is returned as null rather than as an empty list.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Database;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace ICAL.Invoices.Component
{
    public class TaxInfoLookup : ITaxInfoLookup
    {
        /// <summary>
        /// Replaced with a fresh list at the start of every GetTaxTable call and returned from it.
        /// </summary>
        private List<TaxInfo> taxInfoList;
        private IProjectSettingStore settings;
        private UserExitRegistry userExitRegistry;
        private TextMessageLookup errorMessageLookup;
        private DBUtils dbUtils;

        public TaxInfoLookup(IProjectSettingStore settings, DatabaseConnectionFactory dbConnectionFactory, ProjectData projectData, UserExitRegistry userExitRegistry)
        {
            this.settings = settings;
            this.userExitRegistry = userExitRegistry;

            // Error texts come from the ERR message group; text 50 is raised both for an empty and
            // for a rejected table name.
            errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData, true);
            dbUtils = new DBUtils(dbConnectionFactory, settings, projectData, null);
        }

        public List<TaxInfo> GetTaxTable(string country, IWorkdoc workdoc, ClientData clientData)
        {
            TaxInfo taxInfo;

            string vendorId = null;
            string taxCountry = null;
            string shipTo = null;
            string shipFrom = null;
            float percentage = 0;
            bool service = false;
            string materialNo = null;
            string materialGroup = null;
            string taxCode = null;

            taxInfoList = new List<TaxInfo>();

            // If any condition fails, no query runs, the list stays empty and the method returns
            // null.
            if (!string.IsNullOrEmpty(country) && settings.GetBooleanSetting("TAX", "ValidateFromDB", false) &&
                    settings.GetBooleanSetting("TAX", "ActivateTaxDetermination", false))
            {
                // Call user exit to allow changing the country code before TAX reporting
                if (userExitRegistry.ChangeReportingCountry != null)
                {
                    // The country is passed by ref, so whatever value the user exit leaves is the
                    // one bound into the query.
                    userExitRegistry.ChangeReportingCountry(workdoc, ref country);
                }

                // Upper-casing happens before validation, so a setting of tax_rates is checked and
                // used as TAX_RATES.
                string taxTable = settings.GetStringSetting("TAX", "DBTableName", string.Empty).ToUpper();
                if (string.IsNullOrEmpty(taxTable))
                {
                    throw new RepositoryLookupException(errorMessageLookup.GetText(50));
                }
                // The name is concatenated into the SQL text, so only letters, digits, underscore,
                // dot, dollar, hash and square brackets are accepted; dbo.[TAXES] passes, while
                // TAX RATES fails on its space.
                if (!Regex.IsMatch(taxTable, @"^[A-Z0-9_.$#\[\]]+$"))
                {
                    throw new RepositoryLookupException(errorMessageLookup.GetText(50));
                }
                try
                {
                    // The connection is picked through the TAX SQLConnectionGroup setting and
                    // disposed when the block ends.
                    using (var conn = dbUtils.GetConnectionByGroupName("TAX", "SQLConnectionGroup"))
                    {
                        // Values are added in the order of the @0 and @1 placeholders: country
                        // first, then the partition when partitioning is on.
                        List<object> ls = new List<object>();               
                        ls.Add(country);

                        string strQuery = "SELECT * FROM " + taxTable + " WHERE COUNTRY = @0 ";
                        if (settings.GetBooleanSetting("TAX", "UseTaxPartition", false))
                        {
                            ls.Add(clientData.TaxPartition);
                            strQuery += " AND PARTITIONID = @1 ";
                        }

                        using (var dr = conn.ExecuteQueryConnection(strQuery, ls))
                        {
                            ls.Clear();
                            // A null reader or one without rows leaves the list empty, which leads
                            // to a null result.
                            if (dr != null && dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // Every field is reset per row so a NULL column never inherits
                                    // the previous row's value; service is assigned below in every
                                    // case.
                                    vendorId = taxCountry = shipTo = shipFrom = materialNo = materialGroup = taxCode = null;
                                    percentage = 0;
                                    // Columns are looked up by name, so their order in the table
                                    // does not matter, but each of these names must exist or
                                    // GetOrdinal throws.
                                    int ordinal = dr.GetOrdinal("VENDORID");
                                    if (!dr.IsDBNull(ordinal))
                                    {
                                        // Vendor IDs go through VendorUtils.ConvertVendor instead
                                        // of the upper-case and trim applied to the other text
                                        // columns.
                                        vendorId = VendorUtils.ConvertVendor(dr.GetValue(ordinal).ToString());
                                    }

                                    ordinal = dr.GetOrdinal("COUNTRY");
                                    if (!dr.IsDBNull(ordinal))
                                    {
                                        taxCountry = dr.GetValue(ordinal).ToString().ToUpper().Trim();
                                    }

                                    ordinal = dr.GetOrdinal("SHIPTO");
                                    if (!dr.IsDBNull(ordinal))
                                    {
                                        shipTo = dr.GetValue(ordinal).ToString().ToUpper().Trim();
                                    }

                                    ordinal = dr.GetOrdinal("SHIPFROM");
                                    if (!dr.IsDBNull(ordinal))
                                    {
                                        shipFrom = dr.GetValue(ordinal).ToString().ToUpper().Trim();
                                    }

                                    ordinal = dr.GetOrdinal("PERCENTAGE");
                                    if (!dr.IsDBNull(ordinal))
                                    {
                                        // The value is parsed from its string form with
                                        // current-culture rules; text that does not parse, such as
                                        // n/a, gives 0.
                                        if (!float.TryParse(dr.GetValue(ordinal).ToString(), out percentage))
                                        {
                                            percentage = 0;
                                        }
                                    }

                                    ordinal = dr.GetOrdinal("SERVICE");
                                    // Only X in either case marks a service row; NULL or any other
                                    // text, including X with a trailing space, gives false.
                                    service = !dr.IsDBNull(ordinal) && dr.GetValue(ordinal).ToString().ToUpper().Equals("X");

                                    ordinal = dr.GetOrdinal("MATERIALNO");
                                    if (!dr.IsDBNull(ordinal))
                                    {
                                        materialNo = dr.GetValue(ordinal).ToString().ToUpper().Trim();
                                    }


                                    ordinal = dr.GetOrdinal("MATERIALGROUP");
                                    if (!dr.IsDBNull(ordinal))
                                    {
                                        materialGroup = dr.GetValue(ordinal).ToString().ToUpper().Trim();
                                    }

                                    ordinal = dr.GetOrdinal("TAXCODE");
                                    if (!dr.IsDBNull(ordinal))
                                    {
                                        taxCode = dr.GetValue(ordinal).ToString().ToUpper().Trim();
                                    }

                                    taxInfo = new TaxInfo(taxCode, taxCountry, shipTo, shipFrom, vendorId, service, percentage, materialNo, materialGroup);

                                    if (taxInfo != null)
                                    {
                                        taxInfoList.Add(taxInfo);
                                    }
                                }
                            }
                        }
                    }
                }
                // Just re-throw
                catch (RepositoryLookupException)
                {
                    throw;
                }
                catch (DbException e)
                {
                    // Database errors are wrapped with their message and the original kept as
                    // inner exception; other exception types pass through unwrapped.
                    throw new RepositoryLookupException(e.Message, e);
                }
            }

            // Callers get null both when the lookup was skipped and when no rows matched.
            if (GetTaxInfoListCount(taxInfoList) == 0)
            {
                return null;
            }

            return taxInfoList;
        }

        /// <summary>
        /// Counts the list, treating null as zero.
        /// </summary>
        private int GetTaxInfoListCount(List<TaxInfo> taxInfoList)
        {
            if (taxInfoList != null)
            {
                return taxInfoList.Count;
            }
            return 0;
        }
    }
}
