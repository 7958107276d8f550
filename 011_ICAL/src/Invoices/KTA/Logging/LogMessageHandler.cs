/*
 * Pages through log rows in the [Log] table of the configuration database for a viewer.
 * GetLogMessages runs three queries on one connection: a row count, the distinct thread list and
 * one page of rows. All three are built from the same filter through BuildWhereClause, so they
 * agree on which rows are in scope. The result carries paging flags, thread options headed by an
 * Any entry, and the page of messages with the oldest first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using ICAL.Invoices.Component;
using ICAL.Framework.Database;
using ICAL.Framework.Settings;

namespace ICAL.Invoices.KTA.Logging {

    public class LogMessageHandler {

        /// <summary>
        /// Reads the connection string and encrypted password from the session's basic settings.
        /// Using blocks dispose the connection and every reader, and each reader is disposed before
        /// the next query runs.
        /// </summary>
        public LogMessageResult GetLogMessages(string sessionId, LogMessageFilter filter) {
            ProjectSettingStore settingStore = InvoicesClientManager.Instance.GetBasicSettings(sessionId);
            using (IDatabaseConnection dbConnection = InvoicesClientManager.Instance.DatabaseConnectionFactory.GetDatabaseConnection(settingStore.ConfigDBConnectionString, settingStore.ConfigDBEncryptedPassword)) {
                int count = 0;
                using (DbDataReader reader = dbConnection.ExecuteQueryConnection(BuildCountStatement(filter), new List<object>(), null)) {
                    if (reader.Read()) {
                        count = reader.GetInt32(0);
                    }
                }

                // NumPages counts the pages that hold rows, one when there are none. Example: 50
                // rows, PageSize 25 gives 2 pages, 51 rows give 3.
                int numPages = (Math.Max(count - 1, 0) / filter.PageSize) + 1;
                // Example: with 3 pages, PageNo 0 enables only Next, PageNo 1 enables both, and
                // PageNo 2 enables only Previous.
                LogMessageResult result = new LogMessageResult() {
                    NumPages = numPages,
                    Messages = new List<LogMessage>(),
                    PageNo = filter.PageNo,
                    PreviousEnabled = filter.PageNo > 0,
                    NextEnabled = filter.PageNo < numPages - 1,
                    ThreadIds = new List<Option>()
                };

                // BuildWhereClause skips the thread condition for the "*" value. Because the
                // thread query uses the same filter, choosing a thread leaves only Any and that
                // thread in the list.
                result.ThreadIds.Add(new Option { Text = "Any", Value = "*" });
                using (DbDataReader reader = dbConnection.ExecuteQueryConnection(BuildThreadIdsStatement(filter), new List<object>(), null)) {
                        while (reader.Read()) {
                        string threadId = reader.GetString(0);
                        result.ThreadIds.Add(new Option() {
                            Text = threadId,
                            Value = threadId
                        });
                    }
                }

                using (DbDataReader reader = dbConnection.ExecuteQueryConnection(BuildSelectStatement(filter), new List<object>(), null)) {
                    while (reader.Read()) {
                        LogMessage message = new LogMessage();
                        // Columns are read by name, so the column order of [Log] does not matter.
                        // The date is rendered with millisecond precision and a comma separator.
                        message.Id = reader.GetInt32(reader.GetOrdinal("Id"));
                        DateTime date = reader.GetDateTime(reader.GetOrdinal("Date"));
                        message.Date = String.Format(date.ToString("yyyy-MM-dd HH:mm:ss,fff"));
                        message.Thread = reader.GetString(reader.GetOrdinal("Thread"));
                        message.Logger = reader.GetString(reader.GetOrdinal("Logger"));
                        message.Level = reader.GetString(reader.GetOrdinal("Level"));
                        message.Message = reader.GetString(reader.GetOrdinal("Message"));
                        result.Messages.Add(message);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Shares the WHERE clause with the page query, so NumPages counts only the filtered rows.
        /// </summary>
        private string BuildCountStatement(LogMessageFilter filter) {
            StringBuilder selectStatement = new StringBuilder();
            selectStatement.Append("SELECT COUNT(*) FROM [Log] ");
            selectStatement.Append(BuildWhereClause(filter));

            return selectStatement.ToString();
        }

        private string BuildThreadIdsStatement(LogMessageFilter filter) {
            StringBuilder selectStatement = new StringBuilder();
            selectStatement.Append("SELECT DISTINCT([Thread]) FROM [Log] ");
            selectStatement.Append(BuildWhereClause(filter));

            return selectStatement.ToString();
        }

        /// <summary>
        /// ROW_NUMBER starts at 1, so with PageNo 0 and PageSize 25 the window is RowNum 1 to 25;
        /// every page returns PageSize rows.
        /// </summary>
        private string BuildSelectStatement(LogMessageFilter filter) {
            // Example: PageNo 2 with PageSize 25 gives the window after row 50 up to row 75, that
            // is rows 51 to 75.
            int rowOffset = filter.PageNo * filter.PageSize;
            int rowEnd = (filter.PageNo + 1) * filter.PageSize;

            StringBuilder selectStatement = new StringBuilder();
            selectStatement.Append("SELECT * FROM (");
            // Rows are numbered by [Date] ascending, so page 0 holds the oldest matching entries.
            selectStatement.Append("SELECT ROW_NUMBER() OVER ( ORDER BY [Date] ) AS RowNum, * ");
            selectStatement.Append("FROM [Log] ");
            selectStatement.Append(BuildWhereClause(filter));
            selectStatement.Append(") AS RowConstrainedResult ");
            selectStatement.Append("WHERE RowNum > " + rowOffset);
            selectStatement.Append("AND RowNum <= " + rowEnd);
            selectStatement.Append("ORDER BY RowNum");

            return selectStatement.ToString();
        }

        /// <summary>
        /// Builds a WHERE clause joined with AND, or an empty string when no filter is set, so the
        /// callers' statements stay valid without one. Logger and thread values go into quoted
        /// literals with each single quote doubled, so a'b becomes 'a''b'.
        /// </summary>
        private string BuildWhereClause(LogMessageFilter filter) {
            List<string> whereStatement = new List<string>();
            if (!string.IsNullOrEmpty(filter.Logger)) {
                whereStatement.Add("[Logger] = '" + filter.Logger.Replace("'", "''") + "'");
            }

            // An empty thread or "*" means any thread.
            if (!string.IsNullOrEmpty(filter.Thread) && filter.Thread != "*") {
                whereStatement.Add("[Thread] = '" + filter.Thread.Replace("'", "''") + "'");
            }

            // MinLevel is inclusive of the higher levels. Any value not recognised, including
            // "DEBUG", selects all five levels.
            if (!string.IsNullOrEmpty(filter.MinLevel)) {
                string levels = null;

                // The match is case-sensitive, so "info" falls to the default and selects every
                // level.
                switch (filter.MinLevel) {
                    case "INFO":
                        levels = "'INFO','WARN','ERROR','FATAL'";
                        break;
                    case "WARN":
                        levels = "'WARN','ERROR','FATAL'";
                        break;
                    case "ERROR":
                        levels = "'ERROR','FATAL'";
                        break;
                    default:
                        levels = "'DEBUG','INFO','WARN','ERROR','FATAL'";
                        break;
                }
                whereStatement.Add("[Level] IN ( " + levels + ")");
            }
            if (whereStatement.Count > 0) {
                StringBuilder whereClause = new StringBuilder();

                whereClause.Append("WHERE ");
                for (int i = 0; i < whereStatement.Count; i++) {
                    if (i > 0) {
                        whereClause.Append(" AND ");
                    }

                    whereClause.Append(whereStatement[i]);
                }

                return whereClause.ToString();
            }

            return string.Empty;
        }
    }
}
