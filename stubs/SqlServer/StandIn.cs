// Stand-in shared by stubs/SqlServer and stubs/OracleClient: the database servers that the code
// talks to can't be had here, so a connection opens a SQLite file on this machine through
// Microsoft.Data.Sqlite. Each client maps its own connection string to that file and its own SQL
// dialect to SQLite; the rest (commands, parameters, readers, transactions) is written once here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace StandIn.Sqlite
{
    public abstract class StandInConnection : DbConnection
    {
        private string connectionString = string.Empty;

        internal SqliteConnection Inner { get; private set; }

        /// <summary>The SQLite file that this client's connection string points at.</summary>
        protected abstract string DatabaseFile(DbConnectionStringBuilder builder);

        public override string ConnectionString
        {
            get { return connectionString; }
            // The string is stored without any check, unlike SqlConnection, which throws
            // ArgumentException for an unknown keyword and InvalidOperationException when the
            // string is set on an open connection.
            set { connectionString = value ?? string.Empty; }
        }

        /// <summary>
        /// Database and DataSource both give the SQLite file path, whereas SqlConnection gives the
        /// catalog name and the server name.
        /// </summary>
        public override string Database => DatabaseFile(new DbConnectionStringBuilder { ConnectionString = connectionString });
        public override string DataSource => Database;
        /// <summary>
        /// Before Open this gives null, unlike SqlConnection, which throws
        /// InvalidOperationException while the connection is closed.
        /// </summary>
        public override string ServerVersion => Inner?.ServerVersion;
        public override ConnectionState State => Inner?.State ?? ConnectionState.Closed;

        /// <summary>
        /// Opening an already open connection replaces Inner with a new SQLite connection without
        /// closing the old one, unlike SqlConnection, which throws InvalidOperationException.
        /// </summary>
        public override void Open()
        {
            Inner = new SqliteConnection("Data Source=" + Database);
            Inner.Open();
            // Write-ahead logging lets one connection commit while another still reads, as the
            // servers allow (SQLite's default journal locks the whole file for the reader).
            using (var wal = Inner.CreateCommand())
            {
                wal.CommandText = "PRAGMA journal_mode=WAL";
                wal.ExecuteNonQuery();
            }
            Inner.CreateFunction("GETDATE", () => DateTime.Now);
            Inner.CreateFunction("SYSDATE", () => DateTime.Now);
            Inner.CreateFunction<string, object, object, long>("DATEDIFF", DateDiff);
        }

        public override void Close() => Inner?.Close();

        /// <summary>
        /// Every call throws, whereas SqlConnection switches to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            CreateTransaction(Inner.BeginTransaction());

        protected virtual StandInTransaction CreateTransaction(SqliteTransaction inner) => new StandInTransaction(this, inner);

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>Counts the unit boundaries crossed between two dates, as T-SQL's DATEDIFF does.</summary>
        private static long DateDiff(string unit, object start, object end)
        {
            DateTime a = Convert.ToDateTime(start, CultureInfo.InvariantCulture), b = Convert.ToDateTime(end, CultureInfo.InvariantCulture);
            switch (unit.ToUpperInvariant())
            {
                case "YEAR": case "YY": case "YYYY": return b.Year - a.Year;
                case "MONTH": case "MM": case "M": return (b.Year - a.Year) * 12 + b.Month - a.Month;
                case "DAY": case "DD": case "D": return (long)(b.Date - a.Date).TotalDays;
                case "HOUR": case "HH": return (long)(Truncate(b, TimeSpan.TicksPerHour) - Truncate(a, TimeSpan.TicksPerHour)).TotalHours;
                case "MINUTE": case "MI": case "N": return (long)(Truncate(b, TimeSpan.TicksPerMinute) - Truncate(a, TimeSpan.TicksPerMinute)).TotalMinutes;
                case "SECOND": case "SS": case "S": return (long)(Truncate(b, TimeSpan.TicksPerSecond) - Truncate(a, TimeSpan.TicksPerSecond)).TotalSeconds;
                // Units that T-SQL's DATEDIFF accepts, such as WEEK, QUARTER or MILLISECOND, throw
                // here.
                default: throw new ArgumentException("DATEDIFF unit not supported: " + unit);
            }
        }

        private static DateTime Truncate(DateTime d, long ticks) => new DateTime(d.Ticks - d.Ticks % ticks);
    }

    public class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection connection;

        internal SqliteTransaction Inner { get; }

        protected internal StandInTransaction(StandInConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
    }

    public class StandInParameter : DbParameter
    {
        private string parameterName = string.Empty;
        private string sourceColumn = string.Empty;

        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get => parameterName; set => parameterName = value ?? string.Empty; }
        public override string SourceColumn { get => sourceColumn; set => sourceColumn = value ?? string.Empty; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override int Size { get; set; }
        public override void ResetDbType() => DbType = DbType.String;
    }

    public class StandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count => items.Count;
        public override object SyncRoot => items;
        public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        public override int IndexOf(object value) => items.IndexOf((DbParameter)value);
        public override int IndexOf(string parameterName) => items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => items.Remove((DbParameter)value);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = value;
    }

    public abstract class StandInCommand : DbCommand
    {
        private string commandText = string.Empty;

        public override string CommandText { get => commandText; set => commandText = value ?? string.Empty; }
        /// <summary>
        /// The timeout is kept but never passed to the SQLite command that runs, unlike SqlCommand,
        /// which ends a query that runs past it.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get; } = new StandInParameterCollection();

        /// <summary>Maps this client's SQL dialect to SQLite's.</summary>
        protected abstract string Translate(string sql);

        /// <summary>Wraps an error of SQLite in this client's exception type.</summary>
        protected abstract Exception Wrap(SqliteException e);

        /// <summary>
        /// Cancel does nothing, so a running command is not stopped as SqlCommand.Cancel attempts;
        /// Prepare is likewise a no-op.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        public override int ExecuteNonQuery() => Run(c => c.ExecuteNonQuery());

        public override object ExecuteScalar() => Run(c => c.ExecuteScalar());

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Run(c => CreateReader(c.ExecuteReader(behavior)));

        protected virtual StandInDataReader CreateReader(SqliteDataReader reader) => new StandInDataReader(reader);

        private T Run<T>(Func<SqliteCommand, T> execute)
        {
            var connection = (StandInConnection)Connection;
            if (connection == null || connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            var command = connection.Inner.CreateCommand();
            command.Transaction = (Transaction as StandInTransaction)?.Inner;
            // Output and ReturnValue parameters are left out and get no value after execution,
            // unlike SqlClient, which fills them in.
            var input = Parameters.Cast<DbParameter>()
                .Where(p => p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput).ToList();
            command.CommandText = CommandType == CommandType.StoredProcedure
                ? ReadView(CommandText, input.Select(p => Name(p)).ToList())
                : Translate(CommandText);
            foreach (DbParameter p in input)
            {
                object value = ToSqlite(p.Value);
                // A parameter's Size cuts a longer text, as the servers' clients do.
                if (p.Size > 0 && value is string text && text.Length > p.Size)
                {
                    value = text.Substring(0, p.Size);
                }
                command.Parameters.AddWithValue("@" + Name(p), value);
            }
            try
            {
                return execute(command);
            }
            catch (SqliteException e)
            {
                throw Wrap(e);
            }
        }

        private static string Name(DbParameter p) => p.ParameterName.TrimStart('@', ':');

        /// <summary>
        /// A stored procedure is read from the view of its name, quoted, so that a package's
        /// procedure (PACKAGE.PROCEDURE) is one name; each input parameter filters the column of
        /// its own name.
        /// </summary>
        protected static string ReadView(string name, IList<string> columns)
        {
            string sql = "SELECT * FROM \"" + name + "\"";
            if (columns.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", columns.Select(c => "\"" + c + "\" = @" + c));
            }
            return sql;
        }

        private static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                // A decimal is sent as a double, so digits beyond double precision are lost,
                // whereas SqlClient sends the exact decimal.
                case decimal d: return (double)d;
                case Guid g: return g.ToString();
                case bool b: return b ? 1 : 0;
                default: return value;
            }
        }
    }

    /// <summary>
    /// Reads rows as the servers' clients type them: a column declared INT reads as int, BIT as
    /// bool, DATETIME as DateTime, DECIMAL as decimal, FLOAT as double.
    /// </summary>
    public class StandInDataReader : DbDataReader
    {
        private readonly SqliteDataReader inner;

        protected internal StandInDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        private Type DeclaredType(int ordinal)
        {
            string name = (inner.GetDataTypeName(ordinal) ?? string.Empty).ToUpperInvariant();
            int paren = name.IndexOf('(');
            switch (paren >= 0 ? name.Substring(0, paren).Trim() : name)
            {
                case "INT": case "INTEGER": return typeof(int);
                case "BIGINT": return typeof(long);
                case "SMALLINT": return typeof(short);
                case "BIT": return typeof(bool);
                case "DATE": case "DATETIME": case "DATETIME2": return typeof(DateTime);
                case "DECIMAL": case "NUMERIC": case "MONEY": case "NUMBER": return typeof(decimal);
                case "FLOAT": case "REAL": return typeof(double);
                default: return null;
            }
        }

        public override object GetValue(int ordinal)
        {
            object value = inner.GetValue(ordinal);
            Type type = DeclaredType(ordinal);
            if (value is DBNull || type == null)
            {
                return value;
            }
            if (type == typeof(DateTime))
            {
                return inner.GetDateTime(ordinal);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override Type GetFieldType(int ordinal) => DeclaredType(ordinal) ?? inner.GetFieldType(ordinal);
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(inner.GetValue(ordinal), CultureInfo.InvariantCulture);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override bool NextResult() => inner.NextResult();
        public override bool Read() => inner.Read();
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override DataTable GetSchemaTable() => inner.GetSchemaTable();
        public override void Close() => inner.Close();
    }
}
