using ICAL.Framework.Database;
using System.Collections.Generic;

namespace ICAL.Framework.Log4net
{
    /// <summary>
    /// Clears out the Log table
    /// </summary>
    public class LogMessagePurger
    {
        /// <summary>
        /// SQL statement for purging table
        /// </summary>
        private const string purgeStatement = "DELETE FROM [Log] WHERE DATEDIFF(HOUR, [Date], GETDATE()) >= @0";

        /// <summary>
        /// Factory used to get a new database connection
        /// </summary>
        private DatabaseConnectionFactory databaseConnectionFactory;

        /// <summary>
        /// Connection string to use
        /// </summary>
        private string connectionString;

        /// <summary>
        /// Maximum age in hours for log messages
        /// </summary>
        private int logMessageMaxAge = 6;
        
        /// <summary>
        /// Builds an instance of the LogMessagePurger class
        /// </summary>
        /// <param name="databaseConnectionFactory">Mechanism for making database connnections</param>
        public LogMessagePurger(DatabaseConnectionFactory databaseConnectionFactory, string connectionString, int maxAge)
        {
            this.databaseConnectionFactory = databaseConnectionFactory;
            this.connectionString = connectionString;
            logMessageMaxAge = maxAge;
        }

        /// <summary>
        /// Purges the Log Message table
        /// </summary>
        /// <returns>
        /// Rows affected by execution
        /// </returns>
        public int Purge()
        {
            // The constructor argument sets capacity only; the list holds one value, bound to @0.
            var paramList = new List<object>(logMessageMaxAge);
            paramList.Add(logMessageMaxAge);

            // The connection is disposed after each purge, so no connection is kept between calls.
            using (var connection = this.databaseConnectionFactory.GetDatabaseConnection(this.connectionString, null))
            {
                return connection.ExecuteNonQueryConnection(purgeStatement, paramList);
            }
        }
    }
}
