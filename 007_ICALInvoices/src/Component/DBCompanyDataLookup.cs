/*
 * Looks up a company by code in a database table configured under the "CCO" settings category,
 * returning its country, currency, optional VAT registration numbers and the current profile ID,
 * and caches found companies in a CompanyDataCache. Exists wraps GetCompanyData as a value check
 * that also replaces the caller's code with the stored one. SettingsLoaded on the settings store
 * clears the cache through ClearCache, and Dispose removes that handler. An ErrorNumbers marker
 * set around query execution decides which message a DbException gets.
 */
using System;
using System.Collections.Generic;
using ICAL.Invoices.Util;
using ICAL.Invoices.Data;
using ICAL.Framework.Database;
using System.Data.Common;

namespace ICAL.Invoices.Component
{
    public class DBCompanyDataLookup : ICompanyDataLookup, IValueChecker, IDisposable
    {
        private IProjectSettingStore settings;
        private CompanyDataCache companyDataCache;
        private TextMessageLookup errorMessageLookup;
        /// <summary>
        /// Set to 139 just before the query runs and reset once the reader is returned, so the
        /// DbException handler can tell whether the failure happened while the query ran.
        /// </summary>
        private ErrorNumbers errorNumbers;
        private DBUtils dbUtils;
        /// <summary>
        /// Category used by GetValue; the UsePOPartition flag and the connection group name are
        /// read from "CCO" directly.
        /// </summary>
        private readonly String category;

        public DBCompanyDataLookup(IProjectSettingStore settings, DatabaseConnectionFactory dbConnectionFactory, ProjectData projectData)
        {
            this.settings = settings;
            this.settings.SettingsLoaded += new ICAL.Framework.Settings.SettingsLoadedEventHandler(ClearCache);
            this.companyDataCache = new CompanyDataCache();
            this.errorNumbers = new ErrorNumbers();
            this.errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData, true);
            this.dbUtils = new DBUtils(dbConnectionFactory, settings, projectData);
            this.category = "CCO";
        }

        ~DBCompanyDataLookup()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns null for an empty code or when no row matches, and neither case is cached, so a
        /// later call queries again. A missing mandatory setting throws before any connection is
        /// opened.
        /// </summary>
        public CompanyData GetCompanyData(String companyCode)
        {
            CompanyData companyData = null;
            string query;
            int ordinal = -1;

            if (!string.IsNullOrEmpty(companyCode))
            {
                // check cache first
                companyData = companyDataCache.GetCompanyData(companyCode);
                if (companyData == null)
                {
                    string tableName = GetValue("DBTableName");
                    string columnName = GetValue("DBColumnName");
                    string companyCountry = GetValue("DBCountry");
                    string companyCurrency = GetValue("DBCurrency");
                    string vatRegNumbers = GetValue("DBVatRegNos");

                    // The partition filter is applied only when this flag is true and
                    // DBPartitionID is set; either one alone leaves the query unfiltered.
                    bool usePOPartition = settings.GetBooleanSetting("CCO", "UsePOPartition", false);
                    string companyPartitionId = GetValue("DBPartitionID");

                    if ((!string.IsNullOrEmpty(tableName)) && (!string.IsNullOrEmpty(columnName)) &&
                        (!string.IsNullOrEmpty(companyCurrency)) && (!string.IsNullOrEmpty(companyCountry)))
                    {
                        try
                        {
                            using (IDatabaseConnection dbConnection = dbUtils.GetConnectionByGroupName("CCO", "SQLConnectionGroup"))
                            {
                                List<Object> paramList = new List<object>();
                                paramList.Add(companyCode);
                                // Only the configured columns are selected, so a configured column
                                // that the table lacks makes the query itself fail, which arrives
                                // as a DbException with message 139.
                                string queryCols = columnName + ", " + companyCurrency + ", " + companyCountry;

                                if (!String.IsNullOrEmpty(vatRegNumbers))
                                {
                                    queryCols += ", " + vatRegNumbers;
                                }

                                // For example table COMPANIES with columns CODE, CURR and CTRY
                                // gives SELECT CODE, CURR, CTRY FROM COMPANIES WHERE CODE = @0.
                                query = "SELECT " + queryCols + " FROM " + tableName + " WHERE " + columnName + " = @0";

                                if (usePOPartition && !String.IsNullOrEmpty(companyPartitionId))
                                {
                                    // The client's partition value becomes parameter @1, after the
                                    // company code at @0.
                                    query += " AND " + companyPartitionId + " = @1";
                                    paramList.Add(settings.ClientData.POPartition);
                                }

                                errorNumbers.SetErrorNumber(139);
                                using (DbDataReader dbReader = dbConnection.ExecuteQueryConnection(query, paramList, null))
                                {
                                    errorNumbers.ResetErrorNumber();
                                    paramList.Clear();
                                    if ((dbReader != null) && (dbReader.HasRows) && (dbReader.Read()))
                                    {
                                        companyData = new CompanyData();

                                        ordinal = dbReader.GetOrdinal(columnName);
                                        // Read without a NULL check since the row matched this
                                        // column by equality; it is trimmed but keeps its case,
                                        // unlike the upper-cased fields below.
                                        companyData.CompanyCode = dbReader.GetValue(ordinal).ToString().Trim();

                                        ordinal = dbReader.GetOrdinal(companyCountry);
                                        if (!dbReader.IsDBNull(ordinal))
                                        {
                                            companyData.Country = dbReader.GetValue(ordinal).ToString().ToUpper().Trim();
                                        }

                                        ordinal = dbReader.GetOrdinal(companyCurrency);
                                        if (!dbReader.IsDBNull(ordinal))
                                        {
                                            companyData.Curr = dbReader.GetValue(ordinal).ToString().ToUpper().Trim();
                                        }

                                        // optional column
                                        if (!String.IsNullOrEmpty(vatRegNumbers))
                                        {
                                            ordinal = dbReader.GetOrdinal(vatRegNumbers);
                                            if (!dbReader.IsDBNull(ordinal))
                                            {
                                                companyData.VATRegNumbers = dbReader.GetValue(ordinal).ToString().ToUpper().Trim();
                                            }
                                        }

                                        // The profile comes from the current client settings
                                        // rather than the table, so a cached entry keeps the
                                        // profile in effect when it was first read.
                                        companyData.ProfileID = settings.ClientData.ProfileID;

                                        if (companyData != null)
                                        {
                                            companyDataCache.AddCompanyData(companyData);
                                        }
                                    }
                                }
                            }
                        }
                        catch (RepositoryLookupException)
                        {
                            throw;
                        }
                        catch (DbException dbEx)
                        {
                            // Message 139 is prepended when the exception came from running the
                            // query; any other stored number keeps only the database message. The
                            // original DbException is always the inner exception.
                            int errorNr = errorNumbers.ErrorNumber;
                            switch (errorNr)
                            {
                                case 139:
                                    throw new RepositoryLookupException(errorMessageLookup.GetText(139) + ": " + dbEx.Message, dbEx);
                                default:
                                    throw new RepositoryLookupException(dbEx.Message, dbEx);
                            }
                        }
                    }
                    else
                    {
                        // Thrown outside the try block, with " CCO" appended to name the settings
                        // category.
                        throw new RepositoryLookupException(errorMessageLookup.GetText(Constants.MessageID.WrongRepositoryConfiguration) + " CCO");
                    }
                }
            }

            return companyData;
        }

        /// <summary>
        /// Empties the company cache so the next lookup of each code reads the table with the
        /// current settings.
        /// </summary>
        public void ClearCache()
        {
            companyDataCache.Clear();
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

        #region IValueChecker members

        /// <summary>
        /// Checker if the company exists
        /// </summary>
        /// <param name="value">company code</param>
        /// <returns>true if exist otherwise false</returns>
        public bool Exists(ref string value)
        {
            // Null or empty input returns false without a lookup; on a hit the ref argument is
            // replaced with the trimmed code read from the table, so the caller gets the stored
            // form of the code.
            if (!String.IsNullOrEmpty(value))
            {
                CompanyData companyData = GetCompanyData(value);
                if (companyData != null)
                {
                    value = companyData.CompanyCode;
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Reads a setting from the "CCO" category and strips double and single quotes before the
        /// value is concatenated into SQL text; a null setting stays null.
        /// </summary>
        private string GetValue(string column)
        {
            string value = settings.GetStringSetting(category, column, null);
            if (value != null)
            {
                value = value.Replace("\"", String.Empty); value = value.Replace("'", String.Empty);
            }

            return value;
        }

    }
}
