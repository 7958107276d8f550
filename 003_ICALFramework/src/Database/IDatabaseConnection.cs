/*
 * A disposable database session contract, also exposed to COM as a dual interface. Callers open
 * and close the connection, group work in transactions, and run commands, queries, scalar calls
 * and stored procedures with positional object lists or DbParameter values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace ICAL.Framework.Database
{
    [ComVisible(true)]
    [Guid("B1559106-8DC9-43C3-85FF-0B4DE740402B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDatabaseConnection : IDisposable
    {
        void OpenConnection();
        void CloseConnection();
        bool BeginTrans();
        void RollbackTrans();
        void CommitTrans();

        int ExecuteSimpleNonQueryConnection(string procedureName, List<Object> parameters);
        int ExecuteNonQueryConnection(string commandString, List<Object> parameters);
        int ExecuteNonQueryTransConnection(string commandString, List<object> parameters);

        DbDataReader ExecuteSimpleQueryConnection(string procedureName, List<Object> parameters);
        DbDataReader ExecuteQueryConnection(string commandString, List<Object> parameters = null, Action<string> log = null);

        object ExecuteSimpleScalarFunction(string functionName, List<Object> parameters);
        object ExecuteScalarFunction(string commandString, List<Object> parameters);

        /// <summary>
        /// Only this method takes DbParameter objects, which BuildDbParameter can create from name,
        /// DbType, size, direction and value. Its optional log delegate receives two strings.
        /// </summary>
        DbDataReader ExecuteStoredProcedure(string procName, List<DbParameter> parameters,
            Action<string, string> log = null);

        DbParameter BuildDbParameter(string name, DbType type, int size, ParameterDirection direction, object value);

        string FormatColumnName(string columnName);
    }
}
