// Stand-in for Oracle.DataAccess.Client (ODP.NET): an Oracle server can't be had here. A connection
// opens a SQLite file through the handling shared with stubs/SqlServer (StandIn.cs). The connection
// string keeps its Oracle form: its Data Source names the SQLite file, or, written as a descriptor
// (DESCRIPTION=...), its HOST names the folder and its SERVICE_NAME the file, so a setting points it
// at this machine. As in ODP.NET, binds (:name) are taken in order unless BindByName is set, and a
// command runs in its connection's open transaction. A stored procedure whose ref cursor is read
// reads the view of its name, filtered by its input parameters.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using StandIn.Sqlite;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType
    {
        RefCursor = 121
    }

    public class OracleConnection : StandInConnection
    {
        private static readonly Regex Host = new Regex(@"\(\s*HOST\s*=\s*([^)]*?)\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex Service = new Regex(@"\(\s*(SERVICE_NAME|SID)\s*=\s*([^)]*?)\s*\)", RegexOptions.IgnoreCase);

        /// <summary>The transaction begun on this connection and not yet ended.</summary>
        internal OracleTransaction Current;

        public OracleConnection() { }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        protected override string DatabaseFile(DbConnectionStringBuilder builder)
        {
            string dataSource = builder.TryGetValue("Data Source", out object value) ? (string)value : string.Empty;
            Match host = Host.Match(dataSource), service = Service.Match(dataSource);
            return host.Success && service.Success ? Path.Combine(host.Groups[1].Value, service.Groups[2].Value) : dataSource;
        }

        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };

        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override StandInTransaction CreateTransaction(SqliteTransaction inner) => Current = new OracleTransaction(this, inner);
    }

    public sealed class OracleTransaction : StandInTransaction
    {
        private readonly OracleConnection connection;

        internal OracleTransaction(OracleConnection connection, SqliteTransaction inner) : base(connection, inner)
        {
            this.connection = connection;
        }

        public override void Commit()
        {
            base.Commit();
            connection.Current = null;
        }

        public override void Rollback()
        {
            base.Rollback();
            connection.Current = null;
        }
    }

    public class OracleCommand : StandInCommand
    {
        private static readonly Regex Bind = new Regex(@"(?<![\w:]):(\w+)");
        private DbTransaction transaction;

        public OracleCommand() { }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public bool BindByName { get; set; }

        public new OracleParameterCollection Parameters => (OracleParameterCollection)DbParameterCollection;

        protected override DbParameterCollection DbParameterCollection { get; } = new OracleParameterCollection();

        /// <summary>Without a transaction of its own, a command runs in its connection's.</summary>
        protected override DbTransaction DbTransaction
        {
            get => transaction ?? (Connection as OracleConnection)?.Current;
            set => transaction = value;
        }

        /// <summary>
        /// Each bind :name becomes @name; without BindByName the binds take the parameters' names
        /// in order.
        /// </summary>
        protected override string Translate(string sql)
        {
            var parameters = Parameters.Cast<DbParameter>().ToList();
            int position = 0;
            return Bind.Replace(sql, m => "@" + (BindByName || position >= parameters.Count
                ? m.Groups[1].Value
                : parameters[position++].ParameterName.TrimStart(':')));
        }

        protected override Exception Wrap(SqliteException e) => e;

        protected override DbParameter CreateDbParameter() => new OracleParameter();

        protected override StandInDataReader CreateReader(SqliteDataReader reader) => new OracleDataReader(reader);

        public new OracleDataReader ExecuteReader() => (OracleDataReader)base.ExecuteReader();
    }

    public class OracleParameter : StandInParameter
    {
        public OracleParameter() { }

        public OracleParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction)
        {
            ParameterName = parameterName;
            OracleDbType = type;
            Direction = direction;
        }

        public OracleDbType OracleDbType { get; set; }
    }

    public class OracleParameterCollection : StandInParameterCollection
    {
        public OracleParameter Add(string parameterName, OracleDbType type, ParameterDirection direction)
        {
            var parameter = new OracleParameter(parameterName, type, direction);
            Add(parameter);
            return parameter;
        }
    }

    public class OracleDataReader : StandInDataReader
    {
        internal OracleDataReader(SqliteDataReader reader) : base(reader) { }
    }

    public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string Password
        {
            get => TryGetValue("Password", out object value) ? (string)value : string.Empty;
            set => this["Password"] = value;
        }
    }
}
