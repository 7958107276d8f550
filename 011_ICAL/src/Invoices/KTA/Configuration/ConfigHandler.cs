/*
 * Reads, masks and saves the database connection string kept in a TotalAgility server variable,
 * and checks user exit settings. Stored strings are encrypted: reading decrypts them, and the
 * display form hides password entries, or the whole string on Azure. When a display form comes
 * back for saving, masked password entries are restored from the stored value before the string is
 * encrypted and written. A user can therefore change other entries without typing the password
 * again. On Azure the save also writes the string, with its password encrypted separately, into
 * the BRWSQL table.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ICAL.Framework.Database;
using ICAL.Framework.Util;
using ICAL.Invoices.KTA;
using ICAL.Invoices.Util;
using TotalAgility.Sdk;

namespace ICAL.Invoices.KTA.Configuration
{
    public class ConfigHandler
    {
        /// <summary>
        /// Both masks consist only of '*', and ConfigureClientDatabase compares characters against
        /// the first one of MaskedPassword to spot a display value that was sent back.
        /// </summary>
        private const string MaskedAzureString = "******************************";
        private const string MaskedPassword = "*****";
        private const string DatabaseConnectionStringName = "IPADATABASECONNECTIONSTRING";
        /// <summary>
        /// This variable is set to empty each time a connection string is saved.
        /// </summary>
        private const string PasswordVariableName = "IPADATABASEPASSWORD";

        /// <summary>
        /// Split and merge use the same separator, so entries keep their order and an unchanged
        /// entry comes back as it was.
        /// </summary>
        private static string[] SplitConnectionString(string connectionString)
        {
            return connectionString.Split(new char[] { ';' });
        }

        private static string MergeConnectionString(string[] connectionString)
        {
            return string.Join(";", connectionString);
        }

        /// <summary>
        /// Returns the authentication credentials and database credentials inside the connection string without sensitive information.
        /// This function only returns a version that is ready to be presented on screen, it's not suitable for passing it back the TotalAgility.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        /// <returns>Connection string without sensitive information.</returns>
        public string ToDisplayConnectionString(string connectionString)
        {
            // Null or empty input is returned unchanged; encrypted input is decrypted first so its
            // entries can be inspected.
            if (!string.IsNullOrEmpty(connectionString))
            {
                if (DBUtils.IsConnectionStringEncrypted(connectionString))
                {
                    connectionString = AesCryptoProvider.Decrypt(connectionString);
                }

                if (EnvironmentUtils.IsAzure)
                {
                    // On Azure no part of the string is shown; the fixed mask replaces all of it.
                    return MaskedAzureString;
                }
                else
                {
                    string[] cs = SplitConnectionString(connectionString);
                    for (int i = 0; i < cs.Length; i++)
                    {
                        // Matches any entry whose trimmed, lower-cased key starts with "password"
                        // or "pwd", so both "PASSWORD = x" and "Pwd..." are masked.
                        if (cs[i].ToLower().Trim().StartsWith("password") || cs[i].ToLower().Trim().StartsWith("pwd"))
                        {
                            // The key is rewritten too, e.g. "Server=s;Pwd=x" is shown as
                            // "Server=s;Password=*****", so the display form always uses the key
                            // Password.
                            cs[i] = "Password=" + MaskedPassword;
                        }
                    }

                    return MergeConnectionString(cs);
                }
            }

            return connectionString;
        }

        /// <summary>
        /// Returns the display version of the database connection string currently used.
        /// </summary>
        /// <param name="sessionId">Session identifier.</param>
        /// <returns>Connection string without sensitive information.</returns>
        public string GetDatabaseConnectionStringDisplay(string sessionId)
        {
            string connstr = KTAUtils.GetServerVariable(sessionId, DatabaseConnectionStringName);
            return ToDisplayConnectionString(connstr);
        }

        /// <summary>
        /// Unlike the display method, this returns the plain decrypted string, password included.
        /// </summary>
        public string GetDatabaseConnectionString(string sessionId)
        {
            string connstr = KTAUtils.GetServerVariable(sessionId, DatabaseConnectionStringName);

            // password is encrypted when read from db
            if (DBUtils.IsConnectionStringEncrypted(connstr))
            {
                connstr = AesCryptoProvider.Decrypt(connstr);
            }

            return connstr;
        }

        /// <summary>
        /// Encrypts the database connection string and updates the server variable.
        /// </summary>
        /// <param name="sessionId">Session identifier.</param>
        /// <param name="connectionString">Connection string.</param>
        /// <returns>Connection string without sensitive information.</returns>
        public string ConfigureClientDatabase(string sessionId, string connectionString)
        {
            bool isAllMaskingChar = true;
            bool containsMaskingChar = false;
            // Checks every character: isAllMaskingChar stays true only if all of them are '*', and
            // containsMaskingChar becomes true at the first '*'.
            for (int i = 0; i < connectionString.Length; i++)
            {
                if (connectionString[i] == MaskedPassword[0])
                {
                    containsMaskingChar = true;
                }
                else
                {
                    isAllMaskingChar = false;
                }
            }

            // if the whole connection string is MaskedAzureString then just return.
            if (isAllMaskingChar)
            {
                // An Azure mask sent back carries no data, so nothing is saved and the mask is
                // returned as it came.
                return connectionString;
            }

            if (containsMaskingChar)
            {
                string[] cs = SplitConnectionString(connectionString);
                for (int i = 0; i < cs.Length; i++)
                {
                    // Only entries keyed "password" that hold the mask are restored; since the
                    // display form always writes "Password=", a display string sent back unchanged
                    // matches here.
                    if (cs[i].ToLower().Trim().StartsWith("password") && cs[i].Contains(MaskedPassword))
                    {
                        // replace with the original password
                        string csCurrent = KTAUtils.GetServerVariable(sessionId, DatabaseConnectionStringName);
                        // If the server variable is empty, the masked entry stays as it was sent.
                        if (!string.IsNullOrEmpty(csCurrent))
                        {
                            // password is encrypted when read from db
                            if (DBUtils.IsConnectionStringEncrypted(csCurrent))
                            {
                                csCurrent = AesCryptoProvider.Decrypt(csCurrent);
                            }

                            string[] csNow = SplitConnectionString(csCurrent);
                            for (int j = 0; j < csNow.Length; j++)
                            {
                                // Takes the stored password entry, keyed Password or Pwd, and the
                                // last one wins if there are several. Example: sent
                                // "Server=s;Password=*****" with stored "Server=s;Pwd=secret"
                                // becomes "Server=s;Pwd=secret".
                                if (csNow[j].ToLower().Trim().StartsWith("password") || csNow[j].ToLower().Trim().StartsWith("pwd"))
                                {
                                    cs[i] = csNow[j];
                                }
                            }
                        }
                    }
                }

                connectionString = MergeConnectionString(cs);
            }

            // Encryption happens after the restore, so the stored value carries the real password
            // and not the mask.
            string encryptedConnectionString = AesCryptoProvider.Encrypt(connectionString);

            if (EnvironmentUtils.IsAzure)
            {
                // The plain string is passed so the Azure table can receive the real password,
                // encrypted on its own.
                UpdateBRWSQL4Azure(connectionString);
            }

            var variables = new Agility.Sdk.Model.Variables.VariableValue2Collection();
            variables.Add(new Agility.Sdk.Model.Variables.VariableValue2 { Id = DatabaseConnectionStringName, Value = encryptedConnectionString });
            // The separate password variable is emptied, which leaves the password only inside the
            // encrypted connection string.
            variables.Add(new Agility.Sdk.Model.Variables.VariableValue2 { Id = PasswordVariableName, Value = string.Empty });
            new ServerService().UpdateServerVariables(sessionId, variables);

            // The caller gets the display version of what was saved, never the encrypted form.
            return this.ToDisplayConnectionString(connectionString);
        }

        private void UpdateBRWSQL4Azure(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }

            string encryptedPassword = string.Empty;
            string[] cs = SplitConnectionString(connectionString);
            for (int i = 0; i < cs.Length; i++)
            {
                if (cs[i].ToLower().Trim().StartsWith("password"))
                {
                    // Splitting into at most two parts keeps any '=' inside the password, e.g.
                    // "Password= a=b " yields "a=b" after trimming.
                    string[] password = cs[i].Split(new char[] { '=' }, 2);
                    if (password.Length > 1)
                    {
                        // The password is encrypted with the client manager's PasswordDecrypter
                        // rather than AesCryptoProvider, and the entry is masked in the copy that
                        // gets stored.
                        encryptedPassword = InvoicesClientManager.Instance.PasswordDecrypter.Encrypt(password[1].Trim(), false);
                        cs[i] = "Password=" + MaskedPassword;
                    }
                }
            }

            string connectionStringNoPassword = MergeConnectionString(cs);

            // The connection is opened with the full string, password included, while the masked
            // copy is what gets written to the table.
            using (IDatabaseConnection connGRL = InvoicesClientManager.Instance.DatabaseConnectionFactory.GetDatabaseConnection(connectionString))
            {
                // Only the row with IndexID 1 is updated.
                string sql = "UPDATE BRWSQL SET ConnectionString = @0, EncryptedPassword = @1 WHERE IndexID = 1";
                var datas = new List<object>();
                datas.Add(connectionStringNoPassword);
                datas.Add(encryptedPassword);
                connGRL.ExecuteNonQueryConnection(sql, datas);
            }
        }

        private static bool IsStrongAssemblyName(string assemblyName)
        {
            Match match = new Regex(@"\w+.*,\s*PublicKeyToken\s*=", RegexOptions.IgnoreCase).Match(assemblyName);
            return match.Success;
        }

        public ValidationResult ValidateUserExitSettings(string sessionId, string assemblyExtraction, string classExtraction, string assemblyValidation, string classValidation)
        {
            ValidationResult validationResult = new ValidationResult();

            // Extraction
            if (!string.IsNullOrEmpty(assemblyExtraction) || !string.IsNullOrEmpty(classExtraction))
            {
                if (string.IsNullOrEmpty(assemblyExtraction))
                {
                    validationResult.SetInvalid("Please enter a value for the Extraction Assembly");
                }
                else if (!IsStrongAssemblyName(assemblyExtraction))
                {
                    validationResult.SetInvalid("Please enter a strong assembly name for the Extraction Assembly. Example: \"MyCustom.Library, Version=14.0.0.0, Culture=neutral, PublicKeyToken=b0325f7f11d50a3a, processorArchitecture=MSIL\"");
                }
                else if (string.IsNullOrEmpty(classExtraction))
                {
                    validationResult.SetInvalid("Please enter a value for the Extraction Class");
                }
            }

            // Validation
            if (validationResult.Valid && (!string.IsNullOrEmpty(assemblyValidation) || !string.IsNullOrEmpty(classValidation)))
            {
                if (string.IsNullOrEmpty(assemblyValidation))
                {
                    validationResult.SetInvalid("Please enter a value for the Validation Assembly");
                }
                else if (!IsStrongAssemblyName(assemblyValidation))
                {
                    validationResult.SetInvalid("Please enter a strong assembly name for the Validation Assembly");
                }
                else if (string.IsNullOrEmpty(classValidation))
                {
                    validationResult.SetInvalid("Please enter a value for the Validation Class");
                }
            }

            return validationResult;
        }

        public void EncryptSCMParameters(string sessionId, string loginName, string ktaUrl, out string secureSessionId, out string secureLoginName, out string secureKtaUrl)
        {
            // Each value is encrypted and then passed through Uri.EscapeDataString, so any
            // reserved characters in the encrypted text are percent-encoded.
            secureSessionId = Uri.EscapeDataString(AesCryptoProvider.Encrypt(sessionId));
            secureLoginName = Uri.EscapeDataString(AesCryptoProvider.Encrypt(loginName));
            secureKtaUrl = Uri.EscapeDataString(AesCryptoProvider.Encrypt(ktaUrl));
        }
    }

    /// <summary>
    /// A result starts valid with an empty message; SetInvalid sets both, and a later call would
    /// overwrite the message.
    /// </summary>
    public class ValidationResult
    {
        public bool Valid { get; set; } = true;
        public string ErrorMessage { get; set; } = string.Empty;

        internal void SetInvalid(string errorMessage)
        {
            this.Valid = false;
            this.ErrorMessage = errorMessage;
        }
    }
}
