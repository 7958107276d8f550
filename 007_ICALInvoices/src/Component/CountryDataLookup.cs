/*
 * Resolves a country code to a CountryData record (currency, optional name and an EU-membership
 * flag) by querying a database table whose table and column names come from the "CTR" settings
 * category, and keeps the results in an in-memory dictionary. GetCountryData checks the dictionary
 * first and queries only on a miss, using GetColumnIndex to turn a column missing from the result
 * into a RepositoryLookupException. The constructor subscribes ClearCache to the settings store's
 * SettingsLoaded event so that reloaded settings empty the cache, and Dispose removes that
 * subscription again.
 */
using ICAL.Framework.Database;
using ICAL.Framework.Settings;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace ICAL.Invoices.Component
{
    public class CountryDataLookup : ICountryDataLookup, IDisposable
    {
        /// <summary>
        /// Cache keyed by the upper-cased Country value; it stays null until the first lookup with
        /// a non-empty code, and ClearCache empties it instead of dropping it.
        /// </summary>
        private IDictionary<String, CountryData> dictCountryData;
        private IProjectSettingStore settings;
        private TextMessageLookup errorMessageLookup;
        private DBUtils dbUtils;

        public CountryDataLookup(IProjectSettingStore settings, DatabaseConnectionFactory dbConnectionFactory, ProjectData projectData)
        {
            this.settings = settings;
            this.errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData, true);
            this.dbUtils = new DBUtils(dbConnectionFactory, settings, projectData);
            // The handler stays registered until Dispose(true) removes it; until then the settings
            // store holds a reference to this instance.
            this.settings.SettingsLoaded += new ICAL.Framework.Settings.SettingsLoadedEventHandler(ClearCache);
        }

        /// <summary>
        /// Dispose(false) performs no work, so finalization leaves the SettingsLoaded subscription
        /// in place; only an explicit Dispose removes it.
        /// </summary>
        ~CountryDataLookup()
        {
            Dispose(false);
        }

        /// <summary>
        /// Converts the IndexOutOfRangeException that GetOrdinal raises for an unknown column name
        /// into a RepositoryLookupException built from message 195, with %COL and %TAB in its text
        /// replaced by the column and table names.
        /// </summary>
        private int GetColumnIndex(DbDataReader dbDataReader, string tableName, string columnName)
        {
            try
            {
                return dbDataReader.GetOrdinal(columnName);
            }
            catch (IndexOutOfRangeException)
            {
                throw new RepositoryLookupException(errorMessageLookup.GetText(195).Replace("%COL", columnName).Replace("%TAB", tableName));
            }
        }

        /// <summary>
        /// Returns null for a null or empty code and when no row matches; such a miss is not
        /// cached, so the same unknown code queries the database again on every call. Configuration
        /// problems and database errors both surface as RepositoryLookupException.
        /// </summary>
        public CountryData GetCountryData(String countryCode)
        {
            CountryData countryData = null;
            string query, tableName, euMemberColumn, currencyColumn, countryColumn, nameColumn;

            bool isDataComplete = false;
            string countryCurrency = null;
            string countryName = null;

            if (!String.IsNullOrEmpty(countryCode))
            {
                dictCountryData = GetDictCountryData();
                if (!dictCountryData.TryGetValue(countryCode, out countryData))
                {
                    // Table and column names are read on every cache miss, so changed settings
                    // apply to the next uncached code even before ClearCache runs.
                    tableName = settings.GetStringSetting("CTR", "DBTableName", null);
                    countryColumn = settings.GetStringSetting("CTR", "DBCountry", null);
                    euMemberColumn = settings.GetStringSetting("CTR", "DBEUMember", null);
                    currencyColumn = settings.GetStringSetting("CTR", "DBCurrency", null);
                    nameColumn = settings.GetStringSetting("CTR", "DBName", null);

                    if (tableName != null)
                    {
                        // Double and single quotes are stripped from each name before it is
                        // concatenated into the SQL text below; a null setting stays null and then
                        // fails the completeness check.
                        tableName = tableName.Replace("\"", String.Empty); tableName = tableName.Replace("'", String.Empty);
                    }

                    if (euMemberColumn != null)
                    {
                        euMemberColumn = euMemberColumn.Replace("\"", String.Empty); euMemberColumn = euMemberColumn.Replace("'", String.Empty);
                    }

                    if (countryColumn != null)
                    {
                        countryColumn = countryColumn.Replace("\"", String.Empty); countryColumn = countryColumn.Replace("'", String.Empty);
                    }

                    if (currencyColumn != null)
                    {
                        currencyColumn = currencyColumn.Replace("\"", String.Empty); currencyColumn = currencyColumn.Replace("'", String.Empty);
                    }

                    if (nameColumn != null)
                    {
                        nameColumn = nameColumn.Replace("\"", String.Empty); nameColumn = nameColumn.Replace("'", String.Empty);
                    }

                    try
                    {
                        // Table, country, currency and EU-member columns are mandatory and the
                        // name column is optional; a missing mandatory setting throws the
                        // wrong-configuration message, which the first catch rethrows unchanged.
                        if ((!String.IsNullOrEmpty(tableName)) && (!String.IsNullOrEmpty(countryColumn)) &&
                            (!String.IsNullOrEmpty(currencyColumn)) && (!String.IsNullOrEmpty(euMemberColumn)))
                        {
                            int ordinal;

                            using (IDatabaseConnection dbConnection = dbUtils.GetConnectionByGroupName("CTR", "SQLConnectionGroup"))
                            {
                                List<Object> paramList = new List<Object>();
                                paramList.Add(countryCode);
                                // The country code goes in as parameter @0 while the names are
                                // inserted as text, so table COUNTRIES and column CODE give SELECT
                                // * FROM COUNTRIES WHERE CODE = @0.
                                query = "SELECT * FROM " + tableName + " WHERE " + countryColumn + " = @0";
                                using (DbDataReader dbReader = dbConnection.ExecuteQueryConnection(query, paramList, null))
                                {
                                    paramList.Clear();
                                    if ((dbReader != null) && (dbReader.HasRows))
                                    {
                                        // Only the first row is read; further rows with the same
                                        // code are ignored.
                                        if (dbReader.Read())
                                        {
                                            ordinal = GetColumnIndex(dbReader, tableName, currencyColumn);

                                            if (!dbReader.IsDBNull(ordinal))
                                            {
                                                countryCurrency = dbReader.GetValue(ordinal).ToString().ToUpper();
                                            }

                                            if (!String.IsNullOrEmpty(nameColumn))
                                            {
                                                ordinal = GetColumnIndex(dbReader, tableName, nameColumn);

                                                if (!dbReader.IsDBNull(ordinal))
                                                {
                                                    countryName = dbReader.GetValue(ordinal).ToString().ToUpper();
                                                }
                                            }

                                            ordinal = GetColumnIndex(dbReader, tableName, euMemberColumn);

                                            // The flag becomes true only when the column holds "X"
                                            // in either case; NULL or any other value, such as "Y"
                                            // or an empty string, leaves it false.
                                            if (dbReader.IsDBNull(ordinal))
                                            {
                                                isDataComplete = false;
                                            }
                                            else if (dbReader.GetValue(ordinal).ToString().ToUpper().Equals("X")) // column contains EU information
                                            {
                                                isDataComplete = true;
                                            }
                                        }

                                        // Built whenever the reader reports rows, even if Read
                                        // returned false, in which case currency and name stay
                                        // null and the flag is false.
                                        countryData = new CountryData(countryCode, isDataComplete, countryCurrency, countryName);

                                        // A record with an empty Country is still returned but is
                                        // not cached.
                                        if ((countryData != null) && (!String.IsNullOrEmpty(countryData.Country)))
                                        {
                                            // add to the list
                                            dictCountryData[countryData.Country.ToUpper()] = countryData;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new RepositoryLookupException(errorMessageLookup.GetText(Constants.MessageID.WrongRepositoryConfiguration));
                        }
                    }
                    catch (RepositoryLookupException)
                    {
                        throw;
                    }
                    catch (DbException dbEx)
                    {
                        // The provider's message is kept and the DbException is attached as the
                        // inner exception.
                        throw new RepositoryLookupException(dbEx.Message, dbEx);
                    }
                }
            }

            return countryData;
        }

        /// <summary>
        /// Empties the dictionary in place, so the next lookup of each code queries the database
        /// again.
        /// </summary>
        public void ClearCache()
        {
            if (dictCountryData != null)
            {
                dictCountryData.Clear();
            }
        }

        private IDictionary<String, CountryData> GetDictCountryData()
        {
            return (dictCountryData == null) ? new Dictionary<String, CountryData>() : dictCountryData;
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
                // A fresh delegate removes the handler because delegates for the same method on
                // the same instance compare equal.
                settings.SettingsLoaded -= new ICAL.Framework.Settings.SettingsLoadedEventHandler(ClearCache);
            }
        }

        #endregion
    }
}
