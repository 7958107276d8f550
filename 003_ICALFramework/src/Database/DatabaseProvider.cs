/*
 * Base class for database providers: derived classes say which provider types they accept, parse
 * connection strings into DatabaseConnectionInfo and build connections. Two static helpers prepare
 * the string. CleanConnectionString substitutes a decrypted password and strips the Provider
 * entry. GetParameterFromConnectionString then reads single values out of the cleaned string.
 */
using System;
using System.Text.RegularExpressions;
using ICAL.Framework.Util;

namespace ICAL.Framework.Database
{
    public abstract class DatabaseProvider : IDatabaseProvider
    {
        #region IDatabaseProvider Members

        public abstract IDatabaseConnection CreateConnection(DatabaseConnectionInfo connectionInfo);
        public abstract DatabaseConnectionInfo CreateConnectionInfo(IPasswordDecrypter passwordDecrypter, string connectionString, string encryptedPassword);
        public abstract bool Supports(String providerType);

        /// <summary>
        /// When encryptedPassword is non-empty, it is decrypted (falling back to the raw value if
        /// there is no decrypter or decryption throws). A trailing ';' is added so the last entry
        /// also matches, and every "Password=...;" value is replaced with the result. Every
        /// Provider entry is then removed. For example, "Provider=SQLOLEDB;Data
        /// Source=s;Password=x" with a password that decrypts to "p" becomes "Data
        /// Source=s;Password=p;". A string that has no Password entry gets none added.
        /// </summary>
        protected static string CleanConnectionString(IPasswordDecrypter passwordDecrypter, string connectionString,
            string encryptedPassword)
        {
            if (!string.IsNullOrEmpty(encryptedPassword))
            {
                string unencryptedPassword;
                try
                {
                    unencryptedPassword = passwordDecrypter != null
                        ? passwordDecrypter.DecryptPassword(encryptedPassword)
                        : encryptedPassword;
                }
                catch (Exception)
                {
                    unencryptedPassword = encryptedPassword;
                }

                var rPassword = new Regex(@"Password\s*=(.*?);", RegexOptions.IgnoreCase);

                if (!string.IsNullOrEmpty(connectionString) && !connectionString.EndsWith(";"))
                {
                    connectionString += ";";
                }

                connectionString = rPassword.Replace(connectionString, "Password=" + unencryptedPassword + ";");
            }

            var rProvider = new Regex(@"Provider\s*=(.*?)(;|$)", RegexOptions.IgnoreCase);
            // Also runs when there is no password; a null connectionString then throws here on
            // Trim.
            connectionString = rProvider.Replace(connectionString.Trim(), "");

            return connectionString;
        }

        /// <summary>
        ///     Gets the parameter from the connection string
        /// </summary>
        /// <param name="parameterName"> Name of the parameter. </param>
        /// <returns> The parameter value </returns>
        protected static string GetParameterFromConnectionString(string parameterName, string connectionString,
            char endIdentifier = ';')
        {
            // The name match ignores case but allows no spaces before '='. The value runs up to
            // the next endIdentifier or to the end of the string, and it is not trimmed. A missing
            // name gives an empty string. For example, "Data Source" in "Data Source=srv;Initial
            // Catalog=db" gives startIndex 12 and endIndex 15, so the value is "srv".
            int startIndex = connectionString.ToUpper().IndexOf((parameterName.ToUpper() + "="));
            if (startIndex < 0)
            {
                return string.Empty;
            }

            startIndex = startIndex + parameterName.Length + 1;
            int endIndex = connectionString.IndexOf(endIdentifier, startIndex);
            int length = 0;
            if (endIndex > -1)
            {
                length = endIndex - startIndex;
            }
            else
            {
                length = connectionString.Length - startIndex;
            }

            return connectionString.Substring(startIndex, length);
        }

        #endregion
    }
}
