/*
 * Produces a database connection from a connection string, with an optional encrypted password.
 */
namespace ICAL.Framework.Database
{
    public interface IDatabaseConnectionFactory
    {
        IDatabaseConnection GetDatabaseConnection(string connectionString, string encryptedPassword = null);
    }
}
