/*
 * A provider is matched by type string. CreateConnectionInfo turns a connection string and
 * encrypted password into settings with a supplied decrypter, and CreateConnection takes those
 * settings.
 */
using ICAL.Framework.Util;
namespace ICAL.Framework.Database
{
    public interface IDatabaseProvider
    {
        bool Supports(string providerType);
        DatabaseConnectionInfo CreateConnectionInfo(IPasswordDecrypter passwordDecrypter, string connectionString,
            string encryptedPassword);

        IDatabaseConnection CreateConnection(DatabaseConnectionInfo connectionInfo);
    }
}
