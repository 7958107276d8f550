/*
 * Resolves database connections from project settings. A named group maps to a group number, which
 * selects a connection string and an optional encrypted password from the "SQL" dictionary
 * settings before the connection factory opens the connection. A missing string or a factory
 * failure surfaces as RepositoryLookupException with a text from the "ERR" message lookup, logged
 * first when a logger was given. Static helpers mask credentials in connection strings, test
 * whether a string contains plain connection-string markers and check a reader's schema for a
 * column.
 */
using System;
using System.Data;
using System.Data.Common;
using ICAL.Framework.Database;
using ICAL.Framework.Settings;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Framework.Logger;

namespace ICAL.Invoices.Util
{
    public class DBUtils
    {
        #region Data

        private readonly IDatabaseConnectionFactory databaseConnectionFactory;
        private readonly IProjectSettingStore settings;
        private readonly TextMessageLookup errorMessageLookup;
        private readonly ILogger logger;

        #endregion

        /// <summary>
        /// The logger is optional; every logging call below is guarded against null.
        /// </summary>
        public DBUtils(IDatabaseConnectionFactory databaseConnectionFactory, IProjectSettingStore settings, ProjectData projectData, ILogger log = null)
        {
            this.databaseConnectionFactory = databaseConnectionFactory;
            this.settings = settings;
            errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData);
            logger = log;
        }

        public DBUtils(ProjectContext ctx, ILogger log) : this(ctx.DatabaseConnectionFactory, ctx.Settings, ctx.ProjectData, log)
        {
        }

        #region Methods
        public IDatabaseConnection GetConnectionByGroupName(string groupName, string key = "SQLConnectionGroup")
        {
            // The group number is read from the section named after the group and defaults to "1"
            // when the key is absent.
            var connectionGroupNo = settings.GetStringSetting(groupName, key, "1");
            return GetConnectionByGroupNo(connectionGroupNo, groupName);
        }

        public string GetConnectionString(string groupName, string key = "SQLConnectionGroup")
        {
            var connectionGroupNo = settings.GetStringSetting(groupName, key, "1");
            var connectionStrings = settings.GetDictionarySetting("SQL", "ConnectionString");
            // Returns null rather than throwing when the group number has no connection string,
            // unlike GetConnectionByGroupNo.
            return !connectionStrings.ContainsKey(connectionGroupNo) ? null : connectionStrings[connectionGroupNo].GetStringValue();
        }

        public IDatabaseConnection GetConnectionByGroupNo(string groupNo, string groupName = null)
        {
            var connectionStrings = settings.GetDictionarySetting("SQL", "ConnectionString");
            var connectionString = connectionStrings.ContainsKey(groupNo) ? connectionStrings[groupNo].GetStringValue() : null;

            var encryptedPasswords = settings.GetDictionarySetting("SQL", "EncryptedPassword");
            // A missing password entry leaves null, which is passed on to the factory as is.
            var encryptedPassword = encryptedPasswords.ContainsKey(groupNo) ? encryptedPasswords[groupNo].GetStringValue() : null;

            if (string.IsNullOrEmpty(connectionString))
            {
                if (logger != null)
                {
                    logger.Info(errorMessageLookup.GetText(9) + " " + groupNo);
                }
                throw new RepositoryLookupException(errorMessageLookup.GetText(9) + " " + groupNo);
            }
            try
            {
                return databaseConnectionFactory.GetDatabaseConnection(connectionString, encryptedPassword);
            }
            catch (RepositoryLookupException)
            {
                // Lookup errors raised by the factory pass through unchanged, so they are not
                // wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                // The message names the group by name when one was given and otherwise by number;
                // the original exception is kept as the inner exception.
                var supplement = groupName != null ? ": " + groupName : ": " + groupNo;
                if (logger != null)
                {
                    logger.Info(errorMessageLookup.GetText(10) + supplement);
                }
                throw new RepositoryLookupException(errorMessageLookup.GetText(10) + " " + supplement, ex);
            }
        }

        public static string CensorConnectionString(string connectionString)
        {
            // DbConnectionStringBuilder matches keys case-insensitively, so keys written as
            // "Password" or "User ID" are masked too. The result is the builder's rebuilt string,
            // not the original text.
            var sb = new DbConnectionStringBuilder { ConnectionString = connectionString };
            if (sb.ContainsKey("password"))
                sb["password"] = "*****";
            if (sb.ContainsKey("pwd"))
                sb["pwd"] = "*****";
            if (sb.ContainsKey("user"))
                sb["user"] = "*****";
            if (sb.ContainsKey("userid"))
                sb["userid"] = "*****";
            if (sb.ContainsKey("user id"))
                sb["user id"] = "*****";
            return sb.ToString();
        }

        public static bool IsConnectionStringEncrypted(string connectionString)
        {
            connectionString = connectionString.ToLower();
            // Returns true only when none of the four lowercase markers occurs anywhere, so "Data
            // Source=db;..." gives false. A null string throws on ToLower.
            return connectionString.Contains("user") == false && connectionString.Contains("integrated") == false &&
                connectionString.Contains("source") == false && connectionString.Contains("server") == false;
        }

        public static bool HasColumn(DbDataReader reader, string columnName)
        {
            // Compares each schema row's ColumnName with the requested name, ignoring case, and
            // stops at the first match.
            foreach (DataRow row in reader.GetSchemaTable().Rows)
            {
                if (row["ColumnName"].ToString().Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        #endregion
    }
}
