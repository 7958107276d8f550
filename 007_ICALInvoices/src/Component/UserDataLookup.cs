/*
 * Looks up per-user data by user name in the BRWUSER table and keeps found users in an in-memory
 * dictionary. GetUserData upper-cases the name, serves it from the dictionary if present, and
 * otherwise queries through a connection DBUtils opens for the GRL group, mapping CLIENTGROUP,
 * REQUIRESREVIEW and LANGUAGEID into a UserData that is then cached. Names with no matching row
 * are not cached, so each request for them queries again. SettingsLoaded empties the dictionary
 * until Dispose removes that handler.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Framework.Settings;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Component
{
    public class UserDataLookup : IUserDataLookup, IDisposable
    {
        /// <summary>
        /// Created on the first GetUserData call with a non-empty name and kept afterwards; keys
        /// are upper-cased user IDs.
        /// </summary>
        private IDictionary<string, UserData> dictUserData;
        private IProjectSettingStore settings;
        private DBUtils dbUtils;

        public UserDataLookup(IProjectSettingStore settings, DatabaseConnectionFactory dbConnectionFactory, ProjectData projectData)
        {
            this.settings = settings;
            // The null logger is cast to ILogger so the call binds to the overload taking a
            // logger.
            this.dbUtils = new DBUtils(dbConnectionFactory, settings, projectData, (ILogger)null);
            this.settings.SettingsLoaded += ClearCache;
        }

        ~UserDataLookup()
        {
            Dispose(false);
        }

        public void ClearCache()
        {
            // Clears entries in place, so GetDictUserData keeps returning this same instance.
            if (dictUserData != null)
            {
                dictUserData.Clear();
            }
        }

        public UserData GetUserData(string userName)
        {
            UserData userData = null;
            string query = null;

            // A null or empty name skips the cache and database and returns null.
            if (!String.IsNullOrEmpty(userName))
            {
                // Upper-casing makes lookups case-insensitive: "jsmith" and "JSmith" share one
                // cache key and both query as "JSMITH".
                userName = userName.ToUpper();
                // Assigning back stores the dictionary on the first call so later results land in
                // the field.
                dictUserData = GetDictUserData();
                if (!dictUserData.TryGetValue(userName, out userData))
                {
                    try
                    {
                        using (var connection = dbUtils.GetConnectionByGroupName("GRL", "SQLConnectionGroup"))
                        {
                            var queryParams = new List<object>();
                            queryParams.Add(userName);
                            // The user name is bound as parameter @0 from queryParams, not
                            // concatenated into the SQL text.
                            query = "SELECT * FROM BRWUSER WHERE USERID = @0 ";

                            using (DbDataReader rdr = connection.ExecuteQueryConnection(query, queryParams, null))
                            {
                                queryParams.Clear();
                                // With no matching row userData stays null and nothing is cached.
                                if (rdr != null && rdr.HasRows)
                                {
                                    userData = new UserData();
                                    // Only the first row is read; further rows with the same
                                    // USERID are ignored.
                                    if (rdr.Read())
                                    {
                                        userData.UserID = userName;
                                        int columnIndex = rdr.GetOrdinal("CLIENTGROUP");
                                        if (!rdr.IsDBNull(columnIndex))
                                        {
                                            userData.ClientGroup = rdr.GetValue(columnIndex).ToString().ToUpper();
                                        }

                                        columnIndex = rdr.GetOrdinal("REQUIRESREVIEW");
                                        if (!rdr.IsDBNull(columnIndex))
                                        {
                                            userData.RequiresReview = Convert.ToBoolean(rdr.GetValue(columnIndex));
                                        }

                                        columnIndex = rdr.GetOrdinal("LANGUAGEID");
                                        if (rdr.IsDBNull(columnIndex))
                                        {
                                            // A NULL LANGUAGEID defaults to "EN", whereas a NULL
                                            // CLIENTGROUP or REQUIRESREVIEW leaves that property
                                            // unset.
                                            userData.LanguageID = "EN";
                                        }
                                        else
                                        {
                                            userData.LanguageID = rdr.GetValue(columnIndex).ToString();
                                        }

                                        // Add is safe here because TryGetValue just confirmed the
                                        // key is absent.
                                        dictUserData.Add(userName, userData);
                                    }
                                }
                            }
                        }
                    }
                    catch (RepositoryLookupException)
                    {
                        throw;
                    }
                    catch (DbException dbex)
                    {
                        // Database errors are wrapped with the same message and the DbException
                        // kept as inner exception; other exception types propagate unchanged.
                        throw new RepositoryLookupException(dbex.Message, dbex);
                    }
                }
            }

            return userData;
        }

        private IDictionary<string, UserData> GetDictUserData()
        {
            if (dictUserData == null)
            {
                // The new dictionary is returned, not stored; the assignment in GetUserData is
                // what keeps it.
                return new Dictionary<string, UserData>();
            }
            return dictUserData;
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
                settings.SettingsLoaded -= ClearCache;
            }
        }
    }
}
