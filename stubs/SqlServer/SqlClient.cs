// Stand-in for System.Data.SqlClient: SQL Server can't be had here. The connection string keeps
// its SQL Server form; its Database (or Initial Catalog) names a SQLite file in the folder that its
// Server (or Data Source) names. The T-SQL forms the code sends that SQLite lacks are mapped here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using StandIn.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : StandInConnection
    {
        public SqlConnection() { }

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        protected override string DatabaseFile(DbConnectionStringBuilder builder)
        {
            string folder = Value(builder, "Server") ?? Value(builder, "Data Source") ?? ".";
            string file = Value(builder, "Database") ?? Value(builder, "Initial Catalog");
            return Path.Combine(folder, file);
        }

        private static string Value(DbConnectionStringBuilder builder, string key) =>
            builder.TryGetValue(key, out object value) ? value as string : null;

        protected override DbCommand CreateDbCommand() => new SqlCommand { Connection = this };

        protected override StandInTransaction CreateTransaction(SqliteTransaction inner) => new SqlTransaction(this, inner);
    }

    public class SqlCommand : StandInCommand
    {
        private static readonly Regex Top = new Regex(@"^(\s*SELECT\s+(DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
        private static readonly Regex DateDiff = new Regex(@"DATEDIFF\s*\(\s*(\w+)\s*,", RegexOptions.IgnoreCase);
        private static readonly Regex Execute = new Regex(@"^\s*EXEC(UTE)?\s+([\w.]+)\s*(.*?);?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex OuterAggregate = new Regex(@"(?<=\bWHERE\s+)((MIN|MAX|SUM|AVG|COUNT)\s*\(\s*\w+\.\w+\s*\))", RegexOptions.IgnoreCase);
        private static readonly Regex NumberBeforeKeyword = new Regex(@"(?<![\w.])(\d+(\.\d+)?)(?=(AND|OR|ORDER)\b)", RegexOptions.IgnoreCase);
        private static readonly Regex Identity = new Regex(@"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", RegexOptions.IgnoreCase);

        public SqlCommand() { }

        public SqlCommand(string commandText)
        {
            CommandText = commandText;
        }

        public SqlCommand(string commandText, SqlConnection connection) : this(commandText)
        {
            Connection = connection;
        }

        public SqlCommand(string commandText, SqlConnection connection, SqlTransaction transaction) : this(commandText, connection)
        {
            Transaction = transaction;
        }

        /// <summary>
        /// GETDATE() is a function of the connection; DATEDIFF's unit becomes text; TOP n becomes
        /// LIMIT n; EXECUTE proc @0,@1 reads the view proc, its arguments filtering its first
        /// columns in order. A subquery's WHERE that starts with an aggregate of the outer query,
        /// MIN(c.ProfileID), gets it as a scalar (SELECT MIN(c.ProfileID)), the form SQLite takes. A
        /// number that runs straight on into AND, OR or ORDER ("0AND") is parted from it, as T-SQL
        /// reads it. A column INT IDENTITY(1,1) becomes INTEGER PRIMARY KEY AUTOINCREMENT, which
        /// numbers the rows from 1 as SQL Server does.
        /// </summary>
        protected override string Translate(string sql)
        {
            Match execute = Execute.Match(sql);
            if (execute.Success)
            {
                var arguments = execute.Groups[3].Value.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
                var columns = Columns(execute.Groups[2].Value).Take(arguments.Count).ToList();
                string view = "SELECT * FROM " + execute.Groups[2].Value;
                return arguments.Count == 0 ? view : view + " WHERE " + string.Join(" AND ", columns.Select((c, i) => "\"" + c + "\" = " + arguments[i]));
            }
            sql = DateDiff.Replace(sql, "DATEDIFF('$1',");
            sql = OuterAggregate.Replace(sql, "(SELECT $1)");
            sql = NumberBeforeKeyword.Replace(sql, "$1 ");
            sql = Identity.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
            Match top = Top.Match(sql);
            if (top.Success)
            {
                sql = top.Groups[1].Value + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[3].Value;
            }
            return sql;
        }

        private IEnumerable<string> Columns(string view)
        {
            using (var command = ((StandInConnection)Connection).CreateCommand())
            {
                command.CommandText = "SELECT * FROM " + view + " LIMIT 0";
                using (var reader = command.ExecuteReader())
                {
                    return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                }
            }
        }

        protected override DbParameter CreateDbParameter() => new SqlParameter();

        protected override Exception Wrap(SqliteException e) => new SqlException(e);

        protected override StandInDataReader CreateReader(SqliteDataReader reader) => new SqlDataReader(reader);

        public new SqlDataReader ExecuteReader() => (SqlDataReader)base.ExecuteReader();
    }

    public class SqlParameter : StandInParameter
    {
        public SqlParameter() { }

        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }
    }

    public class SqlDataReader : StandInDataReader
    {
        internal SqlDataReader(SqliteDataReader reader) : base(reader) { }

        /// <summary>The column's type as SQL Server names it: lower case, without size ("bit", "nvarchar").</summary>
        public override string GetDataTypeName(int ordinal) => base.GetDataTypeName(ordinal).Split('(', ' ')[0].ToLowerInvariant();
    }

    public sealed class SqlTransaction : StandInTransaction
    {
        internal SqlTransaction(SqlConnection connection, SqliteTransaction inner) : base(connection, inner) { }
    }

    public sealed class SqlError
    {
        internal SqlError(int number, string message)
        {
            Number = number;
            Message = message;
        }

        public int Number { get; }

        public string Message { get; }
    }

    public sealed class SqlErrorCollection : IEnumerable
    {
        private readonly List<SqlError> errors = new List<SqlError>();

        internal SqlErrorCollection(SqlError error)
        {
            errors.Add(error);
        }

        public int Count => errors.Count;

        public SqlError this[int index] => errors[index];

        public IEnumerator GetEnumerator() => errors.GetEnumerator();
    }

    public sealed class SqlException : DbException
    {
        internal SqlException(SqliteException inner) : base(inner.Message, inner)
        {
            Errors = new SqlErrorCollection(new SqlError(inner.SqliteErrorCode, inner.Message));
        }

        public SqlErrorCollection Errors { get; }

        public int Number => Errors[0].Number;
    }
}
