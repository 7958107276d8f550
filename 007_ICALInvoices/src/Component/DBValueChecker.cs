using System.Data.Common;
using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.Component {
	/// <summary>
	/// Checks db values.
	/// </summary>
	public class DBValueChecker : IValueChecker {
		/// <summary>
		/// The settings.
		/// </summary>
		private readonly IProjectSettingStore settings;

		/// <summary>
		/// The category.
		/// </summary>
		private readonly string category;

		/// <summary>
		/// The real checker.
		/// </summary>
		private readonly IValueChecker checker;

		/// <summary>
		/// The table column.
		/// </summary>
		private readonly string tableColumn = "DBTableName";

		/// <summary>
		/// The field column.
		/// </summary>
		private readonly string fieldColumn = "DBColumnName";

		/// <summary>
		/// The sql connection group.
		/// </summary>
		private readonly string connectionGroup = "SQLConnectionGroup";

		/// <summary>
		/// Initializes a new instance of the <see cref="DBValueChecker"/> class.
		/// </summary>
		/// <param name="settings">The settings.</param>
		/// <param name="category">The category.</param>
		/// <param name="connectionInfo">The connection info.</param>
		/// <param name="coincidenceType">The value coincidence type.</param>
		public DBValueChecker(IProjectSettingStore settings, IDatabaseConnectionFactory db, ProjectData projectData, string category,
			DBConnectionTableColumnInfo connectionInfo = null,
			DbValueCoincidence coincidenceType = DbValueCoincidence.CaseInsensitive, int cacheDuration = 0, Func<DateTime> timeService = null) {
			DBUtils dbUtils = new DBUtils(db, settings, projectData: projectData);
			TextMessageLookup errorTextLookup = new TextMessageLookup(settings, "ERR", projectData: projectData, generateTextForMissingKey: true);
			this.settings = settings;
			this.category = category;
			// Each connection-info field overrides the default setting key only when it is
			// non-empty, so a partly filled object keeps the defaults for the rest.
			if (connectionInfo != null) {
				if(!string.IsNullOrEmpty(connectionInfo.TableColumn))
					tableColumn =  connectionInfo.TableColumn;
				if (!string.IsNullOrEmpty(connectionInfo.FieldColumn))
					fieldColumn = connectionInfo.FieldColumn;
				if (!string.IsNullOrEmpty(connectionInfo.ConnectionGroup))
					connectionGroup = connectionInfo.ConnectionGroup;
			}
			// Table and field names are read once at construction, so later changes to the
			// settings do not reach an existing checker.
			string tableName = GetTableName();
			string fieldName = GetFieldName(fieldColumn);
			// Any positive cache duration selects the cached checker, and a null time service
			// falls back to the local clock. Zero or a negative value queries the database on
			// every call.
			if (cacheDuration > 0) {
				
				checker = new CachedChecker(dbUtils, errorTextLookup, category, connectionGroup, tableName,
					fieldName, cacheDuration, coincidenceType, timeService ?? (() => DateTime.Now));
				return;
			}
	
			checker = new NonCachedChecker(dbUtils, errorTextLookup, category, connectionGroup, tableName, fieldName, coincidenceType);
			
		}

		/// <summary>
		/// Exists in database.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>Exist flag.</returns>
		/// <exception cref="RepositoryLookupException">DB connection group,  db table name or db field name are empty</exception>
		public bool Exists(ref string value)
		{
			// Null and empty values are answered as not found without a database round trip, even
			// when the table settings are missing.
			if (string.IsNullOrEmpty(value)) {
				return false;
			}
			return checker.Exists(ref value);

		}

	

		/// <summary>
		/// Gets the name of the field.
		/// </summary>
		/// <param name="column">The column.</param>
		/// <returns>Field name.</returns>
		private string GetFieldName(string column) {
			// Quotes are removed because the name is spliced into SQL text; an empty result is
			// left for ExistsInternal to reject.
			string result = settings.GetStringSetting(category, column, null);
			if (!string.IsNullOrEmpty(result)) {
				result = result.Replace("\"", string.Empty);
				result = result.Replace("'", string.Empty);
			}
			return result;
		}

		/// <summary>
		/// Gets the name of the table.
		/// </summary>
		/// <returns>Table name.</returns>
		private string GetTableName() {
			string result = settings.GetStringSetting(category, tableColumn, null);
			if (!string.IsNullOrEmpty(result)) {
				result = result.Replace("\"", string.Empty);
				result = result.Replace("'", string.Empty);
			}
			return result;
		}

		private class NonCachedChecker : IValueChecker {
			
			/// <summary>
			/// The coincidence type.
			/// </summary>
			private readonly DbValueCoincidence coincidenceType;

			/// <summary>
			/// The table name.
			/// </summary>
			private readonly string tableName;

			/// <summary>
			/// The field name.
			/// </summary>
			private readonly string fieldName;

			private readonly string category;

			private readonly DBUtils dbUtils;

			private readonly TextMessageLookup errorTextLookup;

			private readonly string connectionGroup;

			/// <summary>
			/// Initializes a new instance of the <see cref="NonCachedChecker"/> class.
			/// </summary>
			/// <param name="dbUtils">The db utils.</param>
			/// <param name="errorTextLookup">The error text lookup.</param>
			/// <param name="category">The category.</param>
			/// <param name="connectionGroup">The connection group.</param>
			/// <param name="tableName">Name of the table.</param>
			/// <param name="fieldName">Name of the field.</param>
			/// <param name="coincidenceType">The value coincidence type.</param>
			public NonCachedChecker(DBUtils dbUtils, TextMessageLookup errorTextLookup, string category, string connectionGroup, string tableName,
				string fieldName, DbValueCoincidence coincidenceType) {
				this.dbUtils = dbUtils;
				this.errorTextLookup = errorTextLookup;
				this.category = category;
				this.connectionGroup = connectionGroup;
				this.tableName = tableName;
				this.fieldName = fieldName;
				this.coincidenceType = coincidenceType;
			}

			/// <summary>
			/// Exists in database.
			/// </summary>
			/// <param name="value">The value.</param>
			/// <returns>Exist flag.</returns>
			public bool Exists(ref string value) {
				return ExistsInternal(ref value);
			}

			private bool ExistsInternal(ref string value)
			{
				bool result = false;
				string originalValue = value;
				// A missing table or field name is reported only when a lookup runs, not when the
				// checker is built.
				if (!string.IsNullOrEmpty(tableName) && !string.IsNullOrEmpty(fieldName)) {
					try {
						using (IDatabaseConnection connection = dbUtils.GetConnectionByGroupName(category, connectionGroup)) {
							// The query compares upper-cased text on both sides, so the database
							// returns every case variant, and the case rules are applied to the
							// returned rows.
							string cmdText = "SELECT " + fieldName + " FROM " + tableName + " WHERE UPPER("+fieldName+") = @0";
							List<object> parameters = new List<object>();
							parameters.Add(value.ToUpper());
							// This reader is never disposed, so it stays open until the connection
							// is disposed.
							DbDataReader rdr = connection.ExecuteQueryConnection(cmdText, parameters, null);
							parameters.Clear();

							if ((rdr != null) && (rdr.HasRows != false)) {
								List<string> values = new List<string>();
								while (rdr.Read()) {
									// The ref value is overwritten with each stored spelling as
									// rows are read. On a match it holds the matching row;
									// otherwise it holds the last row read.
									result = CheckIsExists(out value, rdr, values, originalValue);
									if (result) {
										break;
									}
								}
								// Weak case sensitivity accepts a case-only variant when no exact
								// match exists. Example: "abc" against stored "ABC" gives true and
								// returns "ABC".
								if (!result && coincidenceType == DbValueCoincidence.WeakCaseSensitive) { //Weak case sensitive	
									result = values.Count > 0;
								}
							}
						}
					} catch (DbException exception) {
						throw new RepositoryLookupException(exception.Message, exception);
					}
				} else {
					throw new RepositoryLookupException(errorTextLookup.GetText(Constants.MessageID.WrongRepositoryConfiguration));
				}
				return result;
			}

			private bool CheckIsExists(out string value, DbDataReader dbDataReader, List<string> values, string original)
			{
				bool result;
				int fieldOrdinal = dbDataReader.GetOrdinal(fieldName);
				value = dbDataReader.GetString(fieldOrdinal);
				values.Add(value);

				switch (coincidenceType) {
					case DbValueCoincidence.CaseInsensitive:
						// Case-insensitive mode accepts the first row returned, whatever its case.
						result = true;
						break;
					case DbValueCoincidence.WeakCaseSensitive:
					case DbValueCoincidence.StrictCaseSensitive:
						// Equals is an ordinal, case-sensitive comparison against the caller's
						// original text, not the upper-cased query parameter.
						result = original.Equals(value);
						break;
					default:
						// Any coincidence value other than the three handled here fails on the
						// first row read, not at construction.
						throw new ArgumentOutOfRangeException();
				}
				return result;
			}

			
		}
	}
}
