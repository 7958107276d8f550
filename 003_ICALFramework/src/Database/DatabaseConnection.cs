using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace ICAL.Framework.Database
{
    /// <summary>
    /// Concrete providers supply opening, execution and transactions; this base only handles
    /// closing, state checks and parameter creation.
    /// </summary>
    public abstract class DatabaseConnection : IDatabaseConnection, IDisposable
    {
        /// <summary>
        /// gets or sets the Current database connection.
        /// </summary>
        public DbConnection Connection { get; set; }

        /// <summary>
        /// Gets the connection string; used in db operations to determine how and where to attempt a db connection.
        /// </summary>
        public string ConnectionString
        {
            // Requires databaseConnectionInfo to be set before this is read.
            get { return this.databaseConnectionInfo.ConnectionString; }
        }

        protected IDatabaseConnectionInfo databaseConnectionInfo;
        protected DbTransaction transaction;

        public abstract int ExecuteSimpleNonQueryConnection(string procedureName, List<object> parameters);
        public abstract int ExecuteNonQueryConnection(string commandString, List<object> parameters);
        public abstract int ExecuteNonQueryTransConnection(string commandString, List<object> parameters);
        public abstract DbDataReader ExecuteSimpleQueryConnection(string procedureName, List<object> parameters);
        public abstract DbDataReader ExecuteQueryConnection(string commandString, List<object> parameters, Action<string> log = null);
        public abstract object ExecuteSimpleScalarFunction(string functionName, List<object> parameters);
        public abstract object ExecuteScalarFunction(string commandString, List<object> parameters);
        public abstract string FormatColumnName(string columnName);
        public abstract bool BeginTrans();
        public abstract void RollbackTrans();
        public abstract void CommitTrans();

        /// <summary>
        /// Open a connection to the database
        /// </summary>
        public void OpenConnection()
        {
            OpenConnection(this.ConnectionString);
        }

        /// <summary>
        /// Open a connection to connectionString
        /// </summary>
        /// <param name="ConnectionString">connectionString to be used</param>
        public abstract void OpenConnection(string ConnectionString);

        /// <summary>
        /// Close the existing connection
        /// </summary>
        public virtual void CloseConnection()
        {
            try
            {
                // Errors while disposing are ignored, and Connection is always reset to null
                // afterwards, so calling this again is harmless.
                if (this.Connection != null) { this.Connection.Dispose(); }
            }
            catch (Exception)
            {
                // do nothing as long as the connection is closed
            }
            this.Connection = null;
        }

        /// <summary>
        /// Execute a stored procedure and return a reader over its results.
        /// </summary>
        /// <param name="procName">Name of the stored procedure</param>
        /// <param name="parameters">Parameters of the procedure in proper orders</param>
        public abstract DbDataReader ExecuteStoredProcedure(string procName, List<DbParameter> parameters, Action<string, string> log = null);

        #region Dispose Stuff

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The connection is closed only through Dispose(), never from a finalizer.
            if (disposing)
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Checks if connection is open.
        /// </summary>
        public bool IsConnectionOpen()
        {
            try
            {
                if (this.Connection != null)
                {
                    // Connecting, Open, Executing and Fetching all count as open; only Closed and
                    // Broken do not.
                    return this.Connection.State != ConnectionState.Broken && this.Connection.State != ConnectionState.Closed;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Any error while reading the state is reported as not open instead of being
                // thrown.
                return false;
            }
        }

        /// <summary>
        /// Builds a parameter for the Database.
        /// </summary>
        public DbParameter BuildDbParameter(string name, DbType type, int size, ParameterDirection direction, object value)
        {
            // Requires an existing Connection. The command is used only as a factory, so the
            // parameter gets the provider's own parameter type.
            DbParameter p = this.Connection.CreateCommand().CreateParameter();
            p.DbType = type;
            p.Direction = direction;
            p.ParameterName = name;
            p.Size = size;
            p.Value = value;
            return p;
        }
        #endregion
    }
}
