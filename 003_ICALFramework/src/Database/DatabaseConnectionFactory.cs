/*
 * Turns a connection string into an opened database connection by choosing a provider that can
 * handle it. The constructor registers the SQL Server provider and, when an Oracle provider
 * instance can be created from its assembly, adds it after SQL Server. GetDatabaseConnection reads
 * the "Provider=" part of the string to pick a provider, then has that provider parse the string
 * into a DatabaseConnectionInfo, build a connection and open it. The chosen provider and the
 * parsed info are both cached under the exact connection string, so later calls with the same
 * string skip parsing. Because the info is cached, the encrypted password given on the first call
 * for a string is the one used from then on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ICAL.Framework.Logger;
using ICAL.Framework.Util;

namespace ICAL.Framework.Database
{
    public class DatabaseConnectionFactory : IDatabaseConnectionFactory
    {
        #region Constants and Fields

        /// <summary>
        /// Cache from the raw connection string to the provider chosen for it; entries are never
        /// removed.
        /// </summary>
        private readonly Dictionary<string, IDatabaseProvider> connectionProviders =
            new Dictionary<string, IDatabaseProvider>();

        /// <summary>
        /// Parsed connection info per raw connection string, filled on the first call for that
        /// string and reused unchanged afterwards.
        /// </summary>
        private readonly Dictionary<string, DatabaseConnectionInfo> connectionInfos =
            new Dictionary<string, DatabaseConnectionInfo>();

        /// <summary>
        /// Checked in insertion order, so the first provider whose Supports accepts the type wins;
        /// SQL Server is always first.
        /// </summary>
        private readonly List<IDatabaseProvider> providers = new List<IDatabaseProvider>();

        #endregion

        #region IDatabaseConnectionFactory Members

        /// <summary>
        /// Handed to the provider only when a connection string's info is first built; when it is
        /// null the provider uses the password as given.
        /// </summary>
        public IPasswordDecrypter PasswordDecrypter { get; set; }

        public ILogger Logger { get; set; }

        public DatabaseConnectionFactory(ILogger logger = null)
        {
            Logger = logger;
            // Runs after Logger is assigned so the Oracle registration message can be logged.
            InitProviders();
        }

        protected void InitProviders()
        {
            providers.Add(new SqlServerProvider());

            var utils = new AssemblyUtils(null);
            //Check for Oracle
            var providerType = utils.CreateInstance<IDatabaseProvider>("ICAL.Framework.Oracle, Version=1.1.0.1, Culture=neutral, PublicKeyToken=0a00a7449ea4c480", "ICAL.Framework.Oracle.OracleProvider", true);

            // When no Oracle instance is returned, only the SQL Server provider is available.
            if (providerType != null)
            {

                providers.Add(providerType);
                if (Logger != null)
                {
                    Logger.Info("Added Oracle database provider");
                }

            }
        }



        /// <summary>
        /// Synchronized lets only one thread at a time run this method on a given factory, which
        /// keeps the two cache dictionaries consistent.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IDatabaseConnection GetDatabaseConnection(String connectionString, String encryptedPassword = null)
        {
            IDatabaseProvider provider = GetProvider(connectionString);
            if (provider == null)
            {
                throw new NotSupportedException("Database provider not supported: " + connectionString);
            }

            DatabaseConnectionInfo connectionInfo;
            // On a cache hit the encryptedPassword argument is ignored.
            if (!connectionInfos.TryGetValue(connectionString, out connectionInfo))
            {
                connectionInfo = provider.CreateConnectionInfo(PasswordDecrypter, connectionString, encryptedPassword);
                connectionInfos[connectionString] = connectionInfo;
            }

            IDatabaseConnection connection = provider.CreateConnection(connectionInfo);
            // Callers receive a connection that is already open.
            connection.OpenConnection();
            return connection;
        }

        #endregion

        private IDatabaseProvider GetProvider(String connectionString)
        {
            // Returns the cached provider if there is one, otherwise parses the provider type and
            // scans the registered providers; returns null when none matches, and a null result is
            // not cached.
            IDatabaseProvider storedProvider;

            // Was the provider already created in a previous call?
            if (connectionProviders.TryGetValue(connectionString, out storedProvider))
            {
                return storedProvider;
            }

            string providerType = GetProviderType(connectionString);
            // No provider specified, assume SQLServer for legacy purpose
            if (String.IsNullOrEmpty(providerType))
            {
                // A string without a usable "Provider=" value falls back to SQLOLEDB, which the
                // SQL Server provider accepts.
                providerType = SqlServerProvider.ProviderType;
            }

            // Go through all providers, check if one supports the required provider type
            foreach (IDatabaseProvider provider in providers)
            {
                if (provider.Supports(providerType))
                {
                    connectionProviders[connectionString] = provider;
                    return provider;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the uppercased text after '=' in the first ';'-separated segment that contains
        /// "Provider" (case-sensitive), or an empty string. For example, "Provider=sqloledb;Data
        /// Source=s" gives "SQLOLEDB". If that segment does not split into exactly two parts on
        /// '=', the search stops and the result is empty. Spaces around the value are kept, which
        /// still matches because Supports tests by substring.
        /// </summary>
        private static String GetProviderType(String connectionString)
        {
            string providerType = String.Empty;
            foreach (string parameterValues in connectionString.Split(";".ToCharArray()))
            {
                if (parameterValues.Contains("Provider"))
                {
                    var providers = parameterValues.Split("=".ToCharArray());
                    if (providers.Count() != 2)
                    {
                        //There was no value specified in the connection string, so return empty
                        break;
                    }

                    providerType = providers[1].ToString().ToUpper();
                    break;
                }
            }

            return providerType;
        }
    }
}
