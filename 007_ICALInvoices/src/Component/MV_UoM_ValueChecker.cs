/*
 * Checks whether a unit of measure exists by looking it up in a cache filled from a fixed units
 * table, keeping only rows whose base flag is Y. MV_UoM_ValueChecker rejects empty input itself
 * and hands the rest to a nested CachedChecker subclass. That subclass overrides LoadDataInCache
 * to fill the cache. When loading runs and how lookups match are left to the base class, which is
 * set up here with strict case-sensitive matching and a cache duration of 600.
 */
namespace ICAL.Invoices.Component
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using ICAL.Invoices.Util;
    using ICAL.Framework.Logger;
    using ICAL.Framework.Database;
    using ICAL.Invoices.Data;

    public class MV_UoM_ValueChecker : IValueChecker
    {
        private readonly IValueChecker checker;

        private readonly string connectionGroup = "UOM_MVSqlConnectionGroup";

        private readonly int cacheDuration = 600;

        /// <summary>
        /// timeService defaults to DateTime.Now; DBUtils gets no logger, and the base class gets no
        /// error text lookup.
        /// </summary>
        public MV_UoM_ValueChecker(IProjectSettingStore settings, IDatabaseConnectionFactory db, ProjectData projectData,
                                    string category, Func<DateTime> timeService = null)
        {
            // Empty table and field names are passed because the nested class builds its query
            // from its own constant fields.
            checker = new MVCachedChecker(new DBUtils(db, settings, projectData, null), null,
                                          category, connectionGroup, "", "",
                                          cacheDuration, DbValueCoincidence.StrictCaseSensitive,
                                          timeService ?? (() => DateTime.Now));
        }

        /// <summary>
        /// Null or empty values count as missing without a cache lookup; any other value is passed
        /// by reference, so the inner checker can change the caller's string.
        /// </summary>
        public bool Exists(ref string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            return checker.Exists(ref value);
        }

        private class MVCachedChecker : CachedChecker
        {
            private readonly string tableName = "MTL_UNITS_OF_MEASURE";

            private readonly string mainColumn = "UNIT_OF_MEASURE";

            private readonly string additionalColumn = "UOM_CODE";

            private readonly string conditionColumn = "BASE_UOM_FLAG";

            private readonly string checkValidMark = "Y";

            public MVCachedChecker(DBUtils dbUtils, TextMessageLookup errorTextLookup,
                string category, string connectionGroup, string tableName, string fieldName,
                int cacheDuration, DbValueCoincidence coincidenceType, Func<DateTime> timeService = null)
                : base(dbUtils, errorTextLookup, category, connectionGroup,
                tableName, fieldName, cacheDuration, coincidenceType, timeService) { }

            protected override void LoadDataInCache()
            {
                // Rebuilds the whole cache. Each kept row adds two keys, the unit name and the
                // unit code, both upper-cased, and each maps to the unit name. Example: the row
                // Each, EA, y gives EACH to [Each] and EA to [Each].
                cache.Clear();
                try
                {
                    using (IDatabaseConnection dbConn = GetConnection())
                    {
                        var columnNames = mainColumn + ", " +
                                          additionalColumn + ", " +
                                          conditionColumn;
                        var sqlCmdStr = "SELECT " + columnNames + " FROM " + tableName;
                        var cmdParams = new List<object>();
                        var reader = dbConn.ExecuteQueryConnection(sqlCmdStr, cmdParams);
                        if ((reader != null) && reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                if (CheckIsValidValue(reader, conditionColumn, checkValidMark))
                                {
                                    int ordinal = reader.GetOrdinal(mainColumn);
                                    string value = reader.GetString(ordinal);
                                    AddToCache(value.ToUpper(), value);
                                    ordinal = reader.GetOrdinal(additionalColumn);
                                    string key = reader.GetString(ordinal);
                                    AddToCache(key.ToUpper(), value);
                                }
                            }
                            // lastCachingTime is set only when the query returned rows.
                            lastCachingTime = DateTime.Now;
                        }
                    }
                }
                catch (System.Data.Common.DbException e)
                {
                    // Database errors are rewrapped with the same message, keeping the original as
                    // the inner exception.
                    throw new RepositoryLookupException(e.Message, e);
                }
            }

            /// <summary>
            /// Keys map to lists, so a name or code shared by several kept rows collects every
            /// matching unit name, duplicates included.
            /// </summary>
            private void AddToCache(string key, string value)
            {
                if (!cache.ContainsKey(key))
                {
                    cache.Add(key, new List<string>());
                }
                cache[key].Add(value);
            }

            /// <summary>
            /// With no condition column every row is valid. With a mark, the column value must
            /// equal it, ignoring case. With an empty mark, only a null value is valid.
            /// </summary>
            private static bool CheckIsValidValue(System.Data.Common.DbDataReader dbDataReader, string conditionName, string checkValidMark)
            {
                var isValid = true;
                if (!string.IsNullOrEmpty(conditionName))
                {
                    var ordinal = dbDataReader.GetOrdinal(conditionName);
                    var value = dbDataReader.GetValue(ordinal);
                    if (!string.IsNullOrEmpty(checkValidMark))
                    {
                        isValid = (value != null) && (checkValidMark.ToUpper().Equals(value.ToString().ToUpper()));
                    }
                    else
                    {
                        isValid = value == null;
                    }
                }
                return isValid;
            }
        }
    }
}
