/*
 * Provider for connection strings whose provider type contains "SQLOLEDB"; the factory also falls
 * back to it when the string names no provider. It builds SqlDatabaseConnection objects.
 * CreateConnectionInfo first cleans the string through the base class, so the password is already
 * substituted and the Provider entry removed. It then reads the authentication, server and
 * database values from the cleaned string.
 */
using ICAL.Framework.Util;

namespace ICAL.Framework.Database
{
    public class SqlServerProvider : DatabaseProvider
    {
        #region Constants and Fields

        /// <summary>
        /// Matched as a substring by Supports, so a value such as "SQLOLEDB.1" is also accepted.
        /// </summary>
        public const string ProviderType = "SQLOLEDB";

        public const string SQLSERVER = "SQLSERVER";

        #endregion

        #region IDatabaseProvider Members

        public override IDatabaseConnection CreateConnection(DatabaseConnectionInfo connectionInfo)
        {
            return new SqlDatabaseConnection(connectionInfo);
        }

        public override DatabaseConnectionInfo CreateConnectionInfo(IPasswordDecrypter passwordDecrypter,
            string connectionString, string encryptedPassword)
        {
            connectionString = CleanConnectionString(passwordDecrypter, connectionString, encryptedPassword);

            var info = new DatabaseConnectionInfo
            {
                ServerType = SQLSERVER,
                ConnectionString = connectionString
            };

            string windowsAuth = GetParameterFromConnectionString("Integrated Security", connectionString);
            // Only a value equal to "TRUE", ignoring case, counts as Windows authentication.
            info.WindowsAuthentication = windowsAuth.ToUpper() == "TRUE";
            // With Windows authentication the user, password and persist flags are not read and
            // keep their defaults.
            if (!info.WindowsAuthentication)
            {
                info.UserName = GetParameterFromConnectionString("User Id", connectionString);
                info.Password = GetParameterFromConnectionString("Password", connectionString);
                string persistSecurity = GetParameterFromConnectionString("Persist Security Info", connectionString);
                info.PersistentSecurity = persistSecurity.ToUpper() == "TRUE";
            }

            info.ServerName = GetParameterFromConnectionString("Data Source", connectionString);
            info.DatabaseName = GetParameterFromConnectionString("Initial Catalog", connectionString);

            return info;
        }

        public override bool Supports(string providerType)
        {
            return providerType.Contains(ProviderType);
        }

        #endregion
    }
}
