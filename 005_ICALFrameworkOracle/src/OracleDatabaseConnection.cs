/*
 * Runs Oracle commands, stored-procedure readers and transactions on top of the shared
 * DatabaseConnection base, using its Connection, ConnectionString, transaction field and
 * IsConnectionOpen. The public override methods are thin wrappers that choose a command type and
 * hand off to three private helpers. Those helpers bind a List of values by position and rewrite
 * @n placeholders into Oracle :n form. ExecuteStoredProcedure is the only one that opens the
 * connection itself, and it appends an output ref cursor whose rows it reads. Transactions run as
 * BeginTrans followed by CommitTrans or RollbackTrans, all sharing the stored transaction object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Oracle.DataAccess.Client;
using Database = ICAL.Framework.Database;


namespace ICAL.Framework.Oracle
{
    public class OracleDatabaseConnection : Database.DatabaseConnection
    {
        // constructor sets database connection information as passed in
        public OracleDatabaseConnection(Database.IDatabaseConnectionInfo connectionInfo)
        {
            // The constructor creates no connection; OpenConnection builds one lazily from the
            // stored info on first use.
            this.databaseConnectionInfo = connectionInfo;
        }

        // destructor
        ~OracleDatabaseConnection()
        {
            // Passes false, the dispose-pattern flag that marks a call coming from the finalizer
            // rather than from Dispose.
            this.Dispose(false);
        }

        // execute simple database non query instance method
        public override int ExecuteSimpleNonQueryConnection(string procedureName, List<Object> parameters)
        {
            // The Simple variants run the name as a stored procedure, yet their values are still
            // bound by position in list order, as with text commands.
            return this.ExecuteNonQuery(procedureName, parameters, CommandType.StoredProcedure);
        }

        // execute a database non query instance method
        public override int ExecuteNonQueryConnection(string commandString, List<Object> parameters)
        {
            return this.ExecuteNonQuery(commandString, parameters);
        }

        // execute database non query transaction instance method
        public override int ExecuteNonQueryTransConnection(string commandString, List<Object> parameters)
        {
            // Passes Text explicitly, which matches the helper's default, so this runs the same
            // way as ExecuteNonQueryConnection.
            return this.ExecuteNonQuery(commandString, parameters, System.Data.CommandType.Text);
        }

        // execute simple database query instance method
        public override DbDataReader ExecuteSimpleQueryConnection(string procedureName, List<Object> parameters)
        {
            return this.ExecuteQuery(procedureName, parameters, CommandType.StoredProcedure);
        }

        // execute stored procedure
        public override DbDataReader ExecuteStoredProcedure(string procName, List<DbParameter> parameters, Action<string, string> log = null)
        {
            // Opens the connection, creating it if needed, before building the command; the
            // List<Object> helpers below skip this step.
            OpenConnection(this.ConnectionString);
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandText = procName;
                command.CommandType = CommandType.StoredProcedure;
                command.Connection = (Connection) as OracleConnection;
                if (parameters != null)
                {
                    foreach (DbParameter parm in parameters)
                    {
                        // Only OracleParameter instances are kept; any other DbParameter in the
                        // list is dropped without an error.
                        OracleParameter newParam = parm as OracleParameter;
                        if (newParam != null)
                            command.Parameters.Add(newParam);
                    }
                }

                // Added after the caller's parameters, so the procedure's last argument must be an
                // output ref cursor; the returned reader walks that cursor's rows.
                command.Parameters.Add(new OracleParameter("RefCursor", OracleDbType.RefCursor, ParameterDirection.Output));

                command.Prepare();

                return command.ExecuteReader();
            }
        }

        // execute query method
        public override DbDataReader ExecuteQueryConnection(string commandString, List<Object> parameters, System.Action<string> log = null)
        {
            return this.ExecuteQuery(commandString, parameters);
        }

        // execute a simple scalar function
        public override object ExecuteSimpleScalarFunction(string functionName, List<Object> parameters)
        {
            return this.ExecuteScalar(functionName, parameters);
        }

        // execute a database scalar function
        public override Object ExecuteScalarFunction(string commandString, List<Object> parameters)
        {
            return this.ExecuteScalar(commandString, parameters);
        }

        // begin database transaction instance method
        public override bool BeginTrans()
        {
            if (this.Connection != null)
            {
                // Keeps the transaction in the shared field so CommitTrans and RollbackTrans act
                // on it; a false result means no connection exists yet.
                this.transaction = this.Connection.BeginTransaction();
                return true;
            }
            return false;
        }

        // roll back transaction
        public override void RollbackTrans()
        {
            if (this.transaction != null)
            {
                // Does nothing when BeginTrans never created a transaction.
                this.transaction.Rollback();
            }
        }

        // commit transaction
        public override void CommitTrans()
        {
            if (this.Connection != null)
            {
                if (this.transaction != null)
                {
                    // Commits only when both a connection and a stored transaction exist;
                    // otherwise the call is silently skipped.
                    this.transaction.Commit();
                }
            }
        }

        public static bool CheckColumnExists(DbDataReader reader, string ColumnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // string.Equals compares ordinally and is case-sensitive, so "ID" does not match a
                // column named "id"; a reader with zero fields returns false.
                if (reader.GetName(i).Equals(ColumnName))
                {
                    return true;
                }
            }
            return false;
        }

        // formats a column name by trimming surrounding whitespace
        public override string FormatColumnName(string columnName)
        {
            // Null and empty names pass through unchanged instead of throwing; "  NAME " becomes
            // "NAME".
            if (string.IsNullOrEmpty(columnName))
            {
                return columnName;
            }
            return columnName.Trim();
        }

        // opens an ADO.NET database connection if it's not already open
        public override void OpenConnection(string ConnectionString)
        {
            if (this.Connection == null)
            {
                // Built from the ConnectionString property; the method's argument is not read
                // here.
                this.Connection = new OracleConnection(this.ConnectionString);
            }
            if (!this.IsConnectionOpen())
            {
                try
                {
                    (Connection as OracleConnection).Open();
                }
                catch (Exception ex)
                {
                    // The caller sees an InvalidOperationException whose message is the driver's
                    // message with a prefix; the original exception is not attached as an inner
                    // exception.
                    throw new InvalidOperationException("Open Oracle Connection: " + ex.Message);
                }
            }
        }

        // execute a database non query method
        private int ExecuteNonQuery(string commandString, List<Object> Parameters, CommandType Command = System.Data.CommandType.Text)
        {
            // Uses Connection as it currently stands and does not call OpenConnection, so the
            // connection must already be open.
            using (OracleCommand command = new OracleCommand(commandString, (Connection as OracleConnection)))
            {
                command.CommandType = Command;
                if (Parameters != null)
                {
                    int i = 0;
                    foreach (var param in Parameters)
                    {
                        // Each value is bound in list order, and null becomes DBNull.Value; for
                        // "update t set a=@0 where b=@1" with [5, null], the text becomes "update
                        // t set a=:0 where b=:1" and p0=5, p1=DBNull.Value.
                        command.Parameters.Add(new OracleParameter($"p{i}", param ?? DBNull.Value) { Value = param ?? DBNull.Value });
                        command.CommandText = command.CommandText.Replace($"@{i}", $":{i}");
                        i++;
                    }
                }
                // Returns the count the driver reports for affected rows.
                return command.ExecuteNonQuery();
            }
        }

        // oracle specific execute query method
        private DbDataReader ExecuteQuery(string commandString, List<Object> Parameters, CommandType Command = System.Data.CommandType.Text)
        {
            using (OracleCommand command = new OracleCommand(commandString, (Connection as OracleConnection)))
            {
                command.CommandType = Command;
                if (Parameters != null)
                {
                    int i = 0;
                    foreach (var param in Parameters)
                    {
                        command.Parameters.Add(new OracleParameter($"p{i}", param ?? DBNull.Value) { Value = param ?? DBNull.Value });
                        command.CommandText = command.CommandText.Replace($"@{i}", $":{i}");
                        i++;
                    }
                }
                // Returns the open reader to the caller, who must read it while the connection
                // stays open.
                return command.ExecuteReader();
            }
        }

        // execute a scalar method
        private object ExecuteScalar(string commandString, List<Object> Parameters, CommandType Command = System.Data.CommandType.Text)
        {
            using (OracleCommand command = new OracleCommand(commandString, (Connection as OracleConnection)))
            {
                command.CommandType = Command;
                if (Parameters != null)
                {
                    int i = 0;
                    foreach (var param in Parameters)
                    {
                        command.Parameters.Add(new OracleParameter($"p{i}", param ?? DBNull.Value) { Value = param ?? DBNull.Value });
                        command.CommandText = command.CommandText.Replace($"@{i}", $":{i}");
                        i++;
                    }
                }
                // Returns the first column of the first row, using the same placeholder rewriting
                // as the other helpers.
                return command.ExecuteScalar();
            }
        }

    }
}
