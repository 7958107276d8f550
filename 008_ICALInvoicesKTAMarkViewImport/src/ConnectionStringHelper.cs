using System.Text.RegularExpressions;
using ICAL.Framework.Util;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.KTA.MarkView.Import
{
    /// <summary>
    /// Turns a connection string of the SQL settings, written in OLE DB form for the connection
    /// factory ("Provider=OraOLEDB.Oracle;Data Source=..."), into one that Oracle's own client
    /// opens, and decrypts the stored passwords.
    /// </summary>
    public static class ConnectionStringHelper
    {
        private static readonly Regex Provider = new Regex(@"Provider\s*=[^;]*;?", RegexOptions.IgnoreCase);

        /// <summary>
        /// Removes the Provider entry, which only chooses the provider and which Oracle's client
        /// does not accept.
        /// </summary>
        public static string StripProvider(string connectionString)
        {
            return Provider.Replace(connectionString, string.Empty).Trim();
        }

        /// <summary>
        /// The decrypter of the passwords stored encrypted in the SQL settings. Its keys are the
        /// placeholders that 010's solution holds too, so decrypting fails until real keys are put
        /// in.
        /// </summary>
        public static IPasswordDecrypter GetPasswordDecrypter()
        {
            return new CedarCryptPasswordDecrypter("PRIVATE_RSA_KEY_PLACEHOLDER", "PUBLIC_RSA_KEY_PLACEHOLDER");
        }
    }
}
