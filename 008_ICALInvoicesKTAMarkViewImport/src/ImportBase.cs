/*
 * Mirrors rows from a MarkView Oracle stored function into an IPA table inside one database
 * transaction. Synchronize reads the source through ReadMarkViewData, which lets the subclass add
 * derived columns via UpdateMarkViewData. It then reads the destination rows of the current
 * partition with ReadIpaData. Source rows are keyed by MarkViewIndex; only the first row per key
 * is written, and later ones are only logged. Destination rows whose key is absent from the source
 * are deleted, then each kept source row is updated or, if nothing matched, inserted, and any
 * failure rolls the whole transaction back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using Oracle.DataAccess.Client;

namespace ICAL.Invoices.KTA.MarkView.Import
{
    public abstract class ImportBase
    {
        /// <summary>
        /// IpaIndex and MarkViewIndex are the key columns on each side. When PartitionColumnName is
        /// non-empty, the destination read is limited to rows whose column equals PartitionValue.
        /// </summary>
        public abstract string IpaTableName { get; set; }
        public abstract string IpaIndex { get; }
        public abstract string PartitionColumnName { get; }
        public abstract object PartitionValue { get; }
        public abstract string MarkViewIndex { get; }

        /// <summary>
        /// Maps IPA destination column (key) to MarkView source column (value); UpdateRow and
        /// InsertRow write exactly these columns, in the map's enumeration order.
        /// </summary>
        protected readonly Dictionary<string, string> IpaColumnsToMvColumns = new Dictionary<string, string>();

        public abstract string MarkViewQuery { get; }

        public ILogger Logger { get; set; } = new ConsoleLogger();
        public DatabaseConnectionFactory DatabaseConnectionFactory { get; set; } = new DatabaseConnectionFactory(null);
        /// <summary>
        /// Has no default and is read by GetConnectionStringByGroupNumber, GetConnectionByGroupName
        /// and GetErrorMessage, so it must be assigned before Synchronize runs.
        /// </summary>
        public ProjectSettingStore Settings { get; set; }

        /// <summary>
        /// Called on the freshly loaded source table after the MarkView connection is closed and
        /// before keys are read, so a column derived here, such as the key, is available to
        /// Synchronize.
        /// </summary>
        protected abstract void UpdateMarkViewData(DataTable table);

        /// <summary>
        /// Keeps source tables in sync with destination tables in a specific IPA groupName/SQLConnectionGroup.
        /// Inserts missing data. Deletes extra data. Updates differences.
        /// </summary>
        protected void Synchronize(string ipaGroupName, int markViewConnectionGroup)
        {
            try
            {
                // Resolved first, so a missing MarkView configuration throws before any IPA
                // connection is opened.
                var connectionString = GetConnectionStringByGroupNumber(markViewConnectionGroup);
                // read source data
                DataTable sourceTable;
                using (var logger = new TimeLogger(Logger, "ReadMarkViewData"))
                {
                    sourceTable = ReadMarkViewData(connectionString);
                }

                using (var settingsDb = GetConnectionByGroupName(ipaGroupName))
                {
                    // read destination data
                    DataTable destTable;
                    using (var logger = new TimeLogger(Logger, "ReadIpaData"))
                    {
                        destTable = ReadIpaData(settingsDb);
                    }

                    // find sourceTable duplicates
                    var sourceKeys = new Dictionary<string, int>();
                    var sourceDuplicates = new List<string>();
                    // Maps each key to the index of its first row; later rows with the same key
                    // never reach the write loop, and their key is recorded once in
                    // sourceDuplicates. The dictionary's default comparison is case-sensitive.
                    for (var i = 0; i < sourceTable.Rows.Count; i++)
                    {
                        var sourceRow = sourceTable.Rows[i];
                        if (sourceRow.RowState != DataRowState.Deleted)
                        {
                            // The key column must hold non-null strings; the cast throws on DBNull
                            // or other types, which the outer catch logs and rethrows.
                            var sourceId = (string)sourceRow[MarkViewIndex];
                            if (!sourceKeys.ContainsKey(sourceId))
                            {
                                sourceKeys.Add(sourceId, i);
                            }
                            else
                            {
                                if (!sourceDuplicates.Contains(sourceId))
                                {
                                    sourceDuplicates.Add(sourceId);
                                }
                            }
                        }
                    }

                    // Log duplicate entries
                    if (sourceDuplicates.Any())
                    {
                        // Builds a comma-separated header of all source column names for the debug
                        // dump below.
                        var header = string.Empty;
                        foreach (DataColumn column in sourceTable.Columns)
                        {
                            if (!string.IsNullOrEmpty(header)) header += ",";
                            header += column.ColumnName;
                        }
                        foreach (var duplicateKey in sourceDuplicates)
                        {
                            var duplicates = string.Empty;
                            foreach (DataRow row in sourceTable.Rows)
                            {
                                var markViewId = (string)row[MarkViewIndex];
                                // Every row whose key equals the duplicate key, ignoring case, is
                                // dumped, including the first one that is kept.
                                if (string.Compare(duplicateKey, markViewId, StringComparison.OrdinalIgnoreCase) != 0)
                                    continue;

                                var values = string.Empty;
                                foreach (DataColumn column in sourceTable.Columns)
                                {
                                    // Null cells are left out, so in a row with nulls the values
                                    // shift left relative to the header.
                                    if (!row.IsNull(column))
                                    {
                                        var value = row[column.Ordinal];
                                        if (!string.IsNullOrEmpty(values)) values += ",";
                                        values += value.ToString();
                                    }

                                }
                                duplicates += $"\t{values}\r\n";
                            }
                            Logger.Debug($"Duplicate key found: {duplicateKey}.\r\n\t{header}\r\n{duplicates}");
                        }
                    }

                    using (var logger = new TimeLogger(Logger, "IPA transaction"))
                    {
                        // Deletes, updates and inserts share this transaction, so they are
                        // committed or rolled back together.
                        settingsDb.BeginTrans();
                        try
                        {
                            // Runs before the upsert loop; destTable was read before any change,
                            // so it reflects the state before this run.
                            DeleteExtras(settingsDb, destTable, sourceKeys);

                            // insert or update records found in source table
                            foreach (var sourceIndex in sourceKeys.Values)
                            {
                                var sourceRow = sourceTable.Rows[sourceIndex];
                                // An update touching zero rows means no destination row has this
                                // key, so the row is inserted instead.
                                if (UpdateRow(settingsDb, sourceRow) < 1)
                                {
                                    // no update attempted. insert new row
                                    InsertRow(settingsDb, sourceRow);
                                }
                            }

                            // commit changes
                            settingsDb.CommitTrans();

                            Logger.Info($"Update {IpaTableName} completed successfully");
                        }
                        catch (Exception)
                        {
                            // Rolled back on any failure, including one in DeleteExtras, then
                            // rethrown to the outer handler, which logs and rethrows again so
                            // callers see the error.
                            settingsDb.RollbackTrans();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Update {IpaTableName} failed. {ex}");
                throw;
            }
        }

        /// <summary>
        /// Builds a DBUtils with English project data and asks it for the connection named by
        /// groupName in the SQLConnectionGroup setting; the caller disposes the returned
        /// connection.
        /// </summary>
        protected IDatabaseConnection GetConnectionByGroupName(string groupName = "GRL")
        {
            var projectDatabase = new DBUtils(DatabaseConnectionFactory, Settings, new ProjectData{Language = "EN"}, null);
            return projectDatabase.GetConnectionByGroupName(groupName, "SQLConnectionGroup");
        }

        private int UpdateRow(IDatabaseConnection settingsDb, DataRow sourceRow)
        {
            var sw = new Stopwatch();
            sw.Start();
            var sqlSetParameter = string.Empty;
            var parameterCount = 0;
            var sqlParameters = new List<object>();
            foreach (var ipaColumnMvColumn in IpaColumnsToMvColumns)
            {
                var ipaColumn = ipaColumnMvColumn.Key;
                var markviewColumn = ipaColumnMvColumn.Value;
                var value = sourceRow[markviewColumn];

                if (string.Compare(ipaColumn, IpaIndex, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sqlParameters.Add(value);
                }
                else
                {
                    if (sqlSetParameter.Length > 0) sqlSetParameter += ",";
                    sqlSetParameter += $"{ipaColumn}=@{++parameterCount}";
                    sqlParameters.Add(value);
                }
            }
            // With VendorImport's map this yields UPDATE BRWVendorMaster SET
            // PartitionID=@1,ID=@2,...,ExternalVendorID=@17 WHERE IndexID = @0; column names are
            // used as given here, unlike InsertRow, which formats them.
            var sql = $"UPDATE {IpaTableName} SET {sqlSetParameter} WHERE {IpaIndex} = @0;";
            var affectedRows = settingsDb.ExecuteNonQueryTransConnection(sql, sqlParameters);
            Logger.Debug($"Updated {IpaTableName} {sqlParameters[0]}. {affectedRows} records affected. {sw.ElapsedMilliseconds} ms");
            return affectedRows;
        }

        private void InsertRow(IDatabaseConnection settingsDb, DataRow sourceRow)
        {
            var sw = new Stopwatch();
            sw.Start();
            var columnNames = string.Empty;
            var columnParams = string.Empty;
            List<object> parameters = new List<object>();
            int i = 0;
            foreach (var ipaColumnMvColumn in IpaColumnsToMvColumns)
            {
                var ipaColumn = ipaColumnMvColumn.Key;
                var markviewColumn = ipaColumnMvColumn.Value;
                if (columnNames.Length>0) columnNames+=",";
                columnNames += settingsDb.FormatColumnName(ipaColumn);
                if (columnParams.Length>0) columnParams+=",";
                columnParams+= "@"+i;

                parameters.Add(sourceRow[markviewColumn]);
                i++;
            }
            var sql = $"INSERT INTO {IpaTableName} ({columnNames}) VALUES({columnParams});";
            settingsDb.ExecuteNonQueryTransConnection(sql, parameters);
            Logger.Debug($"Inserted {IpaTableName} record {parameters[0]}. {sw.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Issues one DELETE per destination row whose key is absent from sourceKeys. Because
        /// destTable holds only the current partition, rows of other partitions are never touched.
        /// The lookup is case-sensitive, so a key that differs only in case counts as absent.
        /// </summary>
        private void DeleteExtras(IDatabaseConnection settingsDb, DataTable destTable,
            Dictionary<string, int> sourceKeys)
        {
            var sqlDelete = $"DELETE FROM {IpaTableName} WHERE {IpaIndex} = @0;";
            foreach (DataRow destRow in destTable.Rows)
            {
                // delete row that no longer exists
                if (!sourceKeys.ContainsKey((string) destRow[IpaIndex]))
                {
                    var parameters = new List<object> {destRow[IpaIndex]};
                    Logger.Debug($"Delete extra {IpaTableName} record {parameters[0]}");
                    settingsDb.ExecuteNonQueryTransConnection(sqlDelete, parameters);
                }
            }
        }

        private DataTable ReadIpaData(IDatabaseConnection ipaDb)
        {
            // Loads all columns of the destination into a DataTable, though only the IpaIndex
            // column is used afterwards, by DeleteExtras.
            var sql = $"SELECT * FROM {IpaTableName}";
            List<object> sqlParams = null;
            if (!string.IsNullOrEmpty(PartitionColumnName))
            {
                // The filter names the column given by PartitionColumnName.
                // PartitionColumnName also decides whether a filter is added at all.
                sql += $" WHERE {PartitionColumnName} = @0;";
                sqlParams = new List<object> { PartitionValue };
            }
            var destTable = new DataTable(IpaTableName);
            using (var reader = ipaDb.ExecuteQueryConnection(sql, sqlParams, null))
            {
                destTable.Load(reader);
            }
            return destTable;
        }

        /// <summary>
        /// Looks up the connection string under the group number as a text key; for example, group
        /// 3 reads entry "3" of the SQL ConnectionString dictionary setting.
        /// </summary>
        protected string GetConnectionStringByGroupNumber(int groupNumber)
        {
            var groupNumberKey = groupNumber.ToString();
            var connectionStrings = Settings.GetDictionarySetting("SQL", "ConnectionString");
            var connectionStringValue = connectionStrings.ContainsKey(groupNumberKey)
                ? connectionStrings[groupNumberKey].GetStringValue()
                : null;
            if (string.IsNullOrEmpty(connectionStringValue))
            {
                // A missing or empty entry logs error text 9 plus the group number and throws
                // RepositoryLookupException.
                var errorMessage = GetErrorMessage(9);
                errorMessage += " " + groupNumberKey;
                Logger?.Info(errorMessage);
                throw new RepositoryLookupException(errorMessage);
            }

            connectionStringValue = ConnectionStringHelper.StripProvider(connectionStringValue);
            var passwords = Settings.GetDictionarySetting("SQL", "EncryptedPassword");
            var encryptedPassword = passwords.ContainsKey(groupNumberKey)
                ? StringUtils.Trim(passwords[groupNumberKey].GetStringValue(), null)
                : null;
            // Without an encrypted password for the group, the stripped connection string is
            // returned unchanged.
            if (string.IsNullOrEmpty(encryptedPassword))
            {
                return connectionStringValue;
            }

            var passwordDecrypter = ConnectionStringHelper.GetPasswordDecrypter();
            var password = passwordDecrypter.DecryptPassword(encryptedPassword);

            // The decrypted password replaces any Password value already in the connection string.
            return new OracleConnectionStringBuilder(connectionStringValue) {Password = password}.ConnectionString;
        }

        /// <summary>
        /// Reads the English text for errorCode from the ERR message lookup in Settings.
        /// </summary>
        private string GetErrorMessage(int errorCode)
        {
            var lookup = new TextMessageLookup(Settings, "ERR", null, true);
            return lookup.GetText(errorCode, "EN");
        }

        /// <summary>
        /// Opens its own Oracle connection, calls MarkViewQuery as a stored function, and loads the
        /// returned cursor into a DataTable. The connection is closed before the subclass hook
        /// runs.
        /// </summary>
        private DataTable ReadMarkViewData(string connectionString)
        {
            var table = new DataTable();
            using (var connection = new OracleConnection())
            {
                connection.ConnectionString = connectionString;
                using (var open = new TimeLogger(Logger, $"Open MarkView connection"))
                {
                    connection.Open();
                }

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = MarkViewQuery;
                    command.BindByName = true;
                    // The ref cursor is the function's return value; ExecuteReader exposes it as
                    // the result set that Load reads.
                    command.Parameters.Add("Return_Value", OracleDbType.RefCursor, ParameterDirection.ReturnValue);

                    using (var execute = new TimeLogger(Logger, $"Execute {command.CommandText}"))
                    using (var reader = command.ExecuteReader())
                    {
                        table.Load(reader);
                    }
                }
            }
            UpdateMarkViewData(table);

            return table;
        }

    }
}
