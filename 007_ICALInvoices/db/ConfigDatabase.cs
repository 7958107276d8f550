// Creates a configuration database from config.sql for the tests and examples: each statement of
// the script runs through the program's own database connection, so on this machine it lands in
// the SQLite file of the SQL Server stand-in (stubs/SqlServer). Compiled into the tests and
// examples, with config.sql copied beside them; not part of ICAL.Invoices.
using System;
using System.IO;
using System.Linq;
using ICAL.Framework.Database;

namespace ICAL.Invoices.Db
{
    public static class ConfigDatabase
    {
        /// <summary>
        /// Runs the schema script against the database of the connection string, e.g.
        /// "Data Source=/tmp/ical;Initial Catalog=config.db" (an existing folder) on the stand-in.
        /// </summary>
        public static void Create(string connectionString, string script = null)
        {
            var lines = File.ReadAllLines(script ?? Path.Combine(AppContext.BaseDirectory, "config.sql"));
            string sql = string.Join("\n", lines.Where(line => !line.TrimStart().StartsWith("--")));
            var factory = new DatabaseConnectionFactory();
            using (IDatabaseConnection db = factory.GetDatabaseConnection(connectionString))
            {
                foreach (string statement in sql.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0))
                {
                    db.ExecuteNonQueryConnection(statement, null);
                }
            }
        }
    }
}
