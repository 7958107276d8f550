namespace ICAL.Framework.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Threading;

    /// <summary>
    /// Represents a connection to a SQL Server database instance.
    /// </summary>
    public class SqlDatabaseConnection
        : DatabaseConnection
    {
        /// <summary>
        /// These are the pauses in seconds before each retry, indexed by the number of retries
        /// already made. Three entries allow up to four attempts with at most 18 seconds of
        /// waiting, and a fault after the third retry is rethrown.
        /// </summary>
        private readonly int[] transientErrorDelays = { 3, 5, 10 }; // seconds
        private bool azureDB;

        /// <summary>
        /// Determines if the given connection string connects to an Azure database.
        /// </summary>
        /// <param name="connectionString">Connection string to test.</param>
        /// <returns>True if this is an Azure database or not.</returns>
        public static bool IsAzureDatabase(string connectionString)
        {
            // The match is case-insensitive and can occur anywhere in the string, not only in the
            // server name. A null connection string throws NullReferenceException.
            connectionString = connectionString.ToLower();

            return connectionString.Contains("database.windows.net");
        }

        /// <summary>
        /// Create a database connection. Does not connect until a query is executed.
        /// </summary>
        /// <param name="connectionInfo">Info about the database connection.</param>
        public SqlDatabaseConnection(IDatabaseConnectionInfo connectionInfo)
        {
            databaseConnectionInfo = connectionInfo;
            // This is evaluated once here and decides whether IsTransient examines SqlException
            // error numbers.
            azureDB = IsAzureDatabase(connectionInfo.ConnectionString);
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~SqlDatabaseConnection()
        {
            // Passing false selects the finalizer path of the dispose pattern.
            Dispose(false);
        }

        /// <summary>
        /// Execute a stored procedure that returns no results.
        /// </summary>
        /// <param name="procedureName">Name of the stored procedure.</param>
        /// <param name="parameters">List of procedure parameters to pass to the procedure.</param>
        /// <returns>Number of rows affected.</returns>
        public override int ExecuteSimpleNonQueryConnection(string procedureName, List<object> parameters)
        {
            // One numbered placeholder is added per entry: "usp" with two parameters gives
            // "EXECUTE usp @0,@1;", and with none it gives "EXECUTE usp ;". parameters must not be
            // null, as its Count is read here.
            string executeString = "EXECUTE " + procedureName + " ";
            for (int i = 0; i < parameters.Count; i++)
            {
                executeString += "@" + i.ToString() + ",";
            }

            // TrimEnd strips only the final comma, so the space after the name stays.
            executeString = executeString.TrimEnd(new char[] { ',' }) + ";";

            return this.ExecuteNonQueryConnection(executeString, parameters);
        }

        /// <summary>
        /// Execute a string in the database.
        /// </summary>
        /// <param name="commandString">Command string to execute.</param>
        /// <param name="parameters">Parameters for the command string.</param>
        /// <returns>Number of rows affected.</returns>
        public override int ExecuteNonQueryConnection(string commandString, List<object> parameters)
        {
            int tries = 0;
            bool transient;

            do
            {
                // Opening happens outside the try, so open faults are retried inside
                // OpenConnection with their own count. Once those retries run out, the fault
                // propagates without entering this method's retry.
                this.OpenConnection(ConnectionString);

                try
                {
                    transient = false;

                    using (SqlCommand dbCommand = new SqlCommand(commandString, this.Connection as SqlConnection))
                    {
                        dbCommand.Prepare();
                        int i = 0;
                        if (parameters != null)
                        {
                            foreach (object o in parameters)
                            {
                                // Names follow list position (@0, @1, ...), matching the
                                // placeholders built by the Simple methods. A null entry becomes
                                // DBNull.Value so SQL NULL is sent, because SqlClient treats a
                                // parameter whose Value is null as not supplied.
                                dbCommand.Parameters.Add(new SqlParameter("@" + i.ToString(), o == null ? DBNull.Value : o) { Value = o == null ? DBNull.Value : o });
                                i++;
                            }
                        }

                        // This is the number of rows affected, or -1 when the statement reports no
                        // count, as with SET NOCOUNT ON.
                        return dbCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception exception)
                {
                    // check for transient error
                    if (tries < transientErrorDelays.Length &&
                        IsTransient(exception))
                    {
                        // OpenConnection only opens when no connection is open, so closing here
                        // makes the next pass build a fresh connection instead of reusing the
                        // faulted one.
                        CloseConnection();
                        transient = true;

                        Thread.Sleep(transientErrorDelays[tries] * 1000);
                        tries++;
                    }
                    else
                    {
                        throw;
                    }
                }
            } while (transient);

            // The loop ends only by returning or rethrowing, because every caught fault either
            // sets transient or rethrows. This value is therefore never returned and only
            // satisfies the rule that every path returns.
            return -1;
        }

        /// <summary>
        /// Execute a transaction in the database.
        /// </summary>
        /// <param name="commandString">Command string to execute.</param>
        /// <param name="parameters">Parameters for the command string.</param>
        /// <returns>Number of rows affected.</returns>
        public override int ExecuteNonQueryTransConnection(string commandString, List<object> parameters)
        {
            // This runs once without retry, because the command must be enlisted in the
            // transaction of the current connection, and reopening would lose it.
            this.OpenConnection(ConnectionString);
            // This is null when BeginTrans has not been called. The command then runs outside a
            // transaction, and SqlClient rejects it if the connection does hold a pending
            // transaction.
            SqlTransaction sqlTransaction = this.transaction as SqlTransaction;
            using (SqlCommand dbCommand = new SqlCommand(commandString, this.Connection as SqlConnection, sqlTransaction))
            {
                dbCommand.Prepare();
                int i = 0;
                if (parameters != null)
                {
                    foreach (object o in parameters)
                    {
                        dbCommand.Parameters.Add(new SqlParameter("@" + i.ToString(), o == null ? DBNull.Value : o) { Value = o == null ? DBNull.Value : o });
                        i++;
                    }
                }

                return dbCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Execute a simple database query.
        /// </summary>
        /// <param name="procedureName">Name of the stored procedure.</param>
        /// <param name="parameters">List of procedure parameters to pass to the procedure.</param>
        /// <returns>A reader over the query results.</returns>
        public override DbDataReader ExecuteSimpleQueryConnection(string procedureName, List<object> parameters)
        {
            // This builds the same text as ExecuteSimpleNonQueryConnection, e.g. "EXECUTE usp
            // @0,@1;" for two parameters. parameters must not be null.
            string executeString = "EXECUTE " + procedureName + " ";
            for (int i = 0; i < parameters.Count; i++)
            {
                executeString += "@" + i.ToString() + ",";
            }

            executeString = executeString.TrimEnd(new char[] { ',' }) + ";";

            return ExecuteQueryConnection(executeString, parameters);
        }

        /// <summary>
        /// Execute a stored procedure.
        /// </summary>
        /// <param name="procName">Name of the stored procedure.</param>
        /// <param name="parameters">List of procedure parameters to pass to the procedure.</param>
        /// <returns>A reader over the procedure results.</returns>
        public override DbDataReader ExecuteStoredProcedure(string procName, List<DbParameter> parameters, Action<string, string> log = null)
        {
            int tries = 0;
            bool transient;

            do
            {
                try
                {
                    var logParams = new Dictionary<string, object>();

                    OpenConnection(ConnectionString);
                    using (SqlCommand dbCommand = new SqlCommand())
                    {
                        dbCommand.CommandText = procName;
                        dbCommand.CommandType = CommandType.StoredProcedure;
                        dbCommand.Connection = this.Connection as SqlConnection;

                        if (parameters != null)
                        {
                            foreach (DbParameter p in parameters)
                            {
                                SqlParameter sp = p as SqlParameter;
                                if (sp != null)
                                {
                                    // Only SqlParameter entries are sent; other DbParameter types
                                    // are skipped without error and are not logged.
                                    dbCommand.Parameters.Add(sp);
                                    // Parameter names must be unique, as Dictionary.Add throws
                                    // ArgumentException on a repeated key.
                                    logParams.Add(sp.ParameterName, sp.Value);
                                }
                            }
                        }

                        try
                        {
                            dbCommand.Prepare();

                            if (log != null)
                            {
                                var sb = string.Empty;
                                foreach (var p in logParams)
                                {
                                    // This produces e.g. "@Id: 5, @Name: null", with the trailing
                                    // separator removed below. The text is empty when there are no
                                    // parameters.
                                    sb += p.Key + ": " + (p.Value?.ToString() ?? "null") + ", ";
                                }

                                if (sb.EndsWith(", ")) sb = sb.Remove(sb.Length - 2);

                                log(dbCommand.CommandText, sb);
                            }

                            // The command is disposed when the using block ends, but the connection
                            // stays open so the returned reader can be read. The caller owns the
                            // reader.
                            return dbCommand.ExecuteReader();
                        }
                        catch
                        {
                            // Release the caller's parameters so a later attempt can add them again.
                            dbCommand.Parameters.Clear();
                            throw;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // check for transient error
                    if (tries < transientErrorDelays.Length &&
                        this.IsTransient(exception))
                    {
                        this.CloseConnection();
                        transient = true;

                        Thread.Sleep(transientErrorDelays[tries] * 1000);
                        tries++;
                    }
                    else
                    {
                        throw;
                    }
                }
            } while (transient);

            // The loop ends only by returning or rethrowing, so this line is never reached.
            return null;
        }

        /// <summary>
        /// Executes an inline database query.
        /// </summary>
        /// <param name="commandString">Command string to execute.</param>
        /// <param name="parameters">Parameters for the command string.</param>
        /// <returns>A reader over the query results.</returns>
        public override DbDataReader ExecuteQueryConnection(string commandString, List<object> parameters, Action<string> log = null)
        {
            int tries = 0;
            bool transient;

            do
            {
                try
                {
                    // logParams stays empty when parameters is null, so the command text is logged
                    // unchanged.
                    var logParams = new Dictionary<string, object>();
                    OpenConnection(ConnectionString);
                    using (SqlCommand dbCommand = new SqlCommand(commandString, this.Connection as SqlConnection))
                    {
                        if (parameters != null)
                        {
                            dbCommand.Prepare();

                            int i = 0;
                            foreach (object o in parameters)
                            {
                                SqlParameter parameter = new SqlParameter("@" + i.ToString(), o == null ? DBNull.Value : o)
                                {
                                    Value = o == null ? DBNull.Value : o
                                };

                                dbCommand.Parameters.Add(parameter);
                                logParams.Add(parameter.ParameterName, parameter.Value);
                                i++;
                            }
                        }

                        if (log != null)
                        {
                            var query = dbCommand.CommandText;
                            foreach (var p in logParams)
                            {
                                // This affects logging only. Each placeholder is replaced by its
                                // value, unquoted, with "null" for nulls: "WHERE Id = @0" with 7
                                // logs "WHERE Id = 7". The executed command stays parameterized.
                                query = query.Replace(p.Key, p.Value?.ToString() ?? "null");
                            }

                            log(query);
                        }

                        return dbCommand.ExecuteReader();
                    }
                }
                catch (Exception exception)
                {
                    // check for transient error
                    if (tries < transientErrorDelays.Length &&
                        this.IsTransient(exception))
                    {
                        this.CloseConnection();
                        transient = true;

                        Thread.Sleep(transientErrorDelays[tries] * 1000);
                        tries++;
                    }
                    else
                    {
                        throw;
                    }
                }
            } while (transient);

            // The loop ends only by returning or rethrowing, so this line is never reached.
            return null;
        }


        /// <summary>
        /// Execute a simple database function that returns a value.
        /// </summary>
        /// <param name="FunctionName">Name of the stored function.</param>
        /// <param name="parameters">List of function parameters to pass to the procedure.</param>
        /// <returns>The value returned by the function.</returns>
        public override Object ExecuteSimpleScalarFunction(string FunctionName, List<object> parameters)
        {
            // The function is always called in the dbo schema: "fn" with two parameters gives
            // "SELECT dbo.fn(@0,@1);", and with none it gives "SELECT dbo.fn();". parameters must
            // not be null.
            string executeString = "SELECT dbo." + FunctionName + "(";
            for (int i = 0; i < parameters.Count; i++)
            {
                executeString += "@" + i.ToString() + ",";
            }

            executeString = executeString.TrimEnd(new char[] { ',' }) + ");";

            return this.ExecuteScalarFunction(executeString, parameters);
        }

        /// <summary>
        /// Execute a database function that returns a value.
        /// </summary>
        /// <param name="commandString">Name of the stored function.</param>
        /// <param name="parameters">List of function parameters to pass to the procedure.</param>
        /// <returns>The value returned by the function.</returns>
        public override Object ExecuteScalarFunction(string commandString, List<object> parameters)
        {
            int tries = 0;
            bool transient;

            do
            {
                try
                {
                    OpenConnection(ConnectionString);
                    using (SqlCommand dbCommand = new SqlCommand(commandString, this.Connection as SqlConnection))
                    {
                        if (parameters != null)
                        {
                            dbCommand.Prepare();

                            int i = 0;
                            foreach (object o in parameters)
                            {
                                dbCommand.Parameters.Add(new SqlParameter("@" + i.ToString(), o == null ? DBNull.Value : o) { Value = o == null ? DBNull.Value : o });
                                i++;
                            }
                        }

                        // This returns the first column of the first row, null when there are no
                        // rows, and DBNull.Value for a SQL NULL.
                        return dbCommand.ExecuteScalar();
                    }
                }
                catch (Exception exception)
                {
                    // check for transient error
                    if (tries < transientErrorDelays.Length && this.IsTransient(exception))
                    {
                        this.CloseConnection();
                        transient = true;

                        Thread.Sleep(transientErrorDelays[tries] * 1000);
                        tries++;
                    }
                    else
                    {
                        throw;
                    }
                }
            } while (transient);

            // The loop ends only by returning or rethrowing, so this value is never returned.
            return -1;
        }

        /// <summary>
        /// Begin a transaction.
        /// </summary>
        /// <returns>True if transaction begins successfully.</returns>
        public override bool BeginTrans()
        {
            // This needs a connection already opened by an earlier call; with none, it returns
            // false and starts nothing. A closed but non-null connection makes BeginTransaction
            // throw.
            if (Connection != null)
            {
                transaction = Connection.BeginTransaction();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Roll back transaction.
        /// </summary>
        public override void RollbackTrans()
        {
            // This does nothing without a connection or a started transaction.
            if (Connection != null)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Check a column in the database.
        /// </summary>
        /// <param name="reader">The reader providing the data.</param>
        /// <param name="ColumnName">Name of the column to check for.</param>
        /// <returns>True if column contains that name.</returns>
        public static bool CheckColumnExists(SqlDataReader reader, string ColumnName)
        {
            // string.Equals is ordinal and case-sensitive, so "id" does not find a column named
            // "Id".
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (reader.GetName(i).Equals(ColumnName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Commit transaction to database.
        /// </summary>
        public override void CommitTrans()
        {
            // As with RollbackTrans, this does nothing without a connection or a started
            // transaction.
            if (Connection != null)
            {
                if (transaction != null)
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// This trims the name and wraps it in brackets, so "  Order Id " becomes "[Order Id]". A
        /// null or empty name is returned unchanged.
        /// </summary>
        public override string FormatColumnName(string columnName) => string.IsNullOrEmpty(columnName) ? columnName : "[" + columnName.Trim() + "]";

        /// <summary>
        /// Connect to a SQL database with a given connection string.
        /// </summary>
        /// <param name="ConnectionString">Connection string for the database.</param>
        public override void OpenConnection(string ConnectionString)
        {
            // An already open connection is reused as is; a new one is created only when none is
            // open.
            if (IsConnectionOpen() == false)
            {
                int tries = 0;
                bool transient;

                do
                {
                    try
                    {
                        transient = false;
                        Connection = new SqlConnection(this.ConnectionString);
                        Connection.Open();
                    }
                    catch (Exception exception)
                    {
                        // check for transient error
                        if (tries < transientErrorDelays.Length && this.IsTransient(exception))
                        {
                            // There is no CloseConnection here, because the failed connection
                            // never opened and the next pass replaces it.
                            transient = true;

                            Thread.Sleep(transientErrorDelays[tries] * 1000);
                            tries++;
                        }
                        else
                        {
                            throw;
                        }
                    }
                } while (transient);
            }
        }

        /// <summary>
        /// Determines if an exception is a transient error exception or not.
        /// </summary>
        /// <param name="ex">The exception to evaluate.</param>
        /// <returns>True if this is a transient exception, false otherwise.</returns>
        private bool IsTransient(Exception ex)
        {
            // For Azure, a SqlException counts as transient if any one error in its collection has
            // a listed number. For any other database, a SqlException is never transient.
            if (ex != null)
            {
                if (azureDB)
                {
                    SqlException sqlException;

                    if ((sqlException = ex as SqlException) != null)
                    {
                        foreach (SqlError error in sqlException.Errors)
                        {
                            switch (error.Number)
                            {
                                case 4060:      // Invalid database
                                case 10928:     // Resource ID
                                case 10929:     // Resource ID
                                case 40143:     // Service busy
                                case 40197:     // Error processing request
                                case 40501:     // Service busy
                                case 40540:     // Service busy
                                case 40613:     // Database unavailable
                                case 49919:     // Low on create/update resources
                                case 49920:     // Low on operations
                                    return true;

                                // These codes are treated as transient in the same way as the
                                // codes above.
                                case 233:
                                case 64:
                                case 20:
                                case 10054:
                                case 10060:
                                case 4221:
                                    return true;
                            }
                        }

                        return false;
                    }
                }

                // This is reached for Azure only by exceptions other than SqlException. A
                // TimeoutException counts as transient for any database.
                if (ex is TimeoutException)
                {
                    // Assume this is a timeout condition
                    return true;
                }
            }

            return false;
        }
    }
}
