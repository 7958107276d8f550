namespace ICAL.Invoices.Component
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using ICAL.Framework.Database;
    using Util;

    /// <summary>
    /// Performs data existence or end correction validation <br />
    /// Reads data from database and/or use cache to do validation
    /// </summary>
    internal class CachedChecker : IValueChecker
    {
        /// <summary>
        /// Selects how Exists compares the entered value with cached values: any case, correct to
        /// the stored spelling, or exact match only.
        /// </summary>
        private readonly DbValueCoincidence coincidenceType;
        /// <summary>
        /// Lifetime of the cache in seconds; the cache is reloaded once more than this many seconds
        /// have passed since the last successful load.
        /// </summary>
        private readonly int cacheDuration;
        private readonly Func<DateTime> timeService;

        /// <summary>
        /// Starts as DateTime.MinValue, so the first call always finds the cache expired and loads
        /// it.
        /// </summary>
        protected DateTime lastCachingTime;
        /// <summary>
        /// Keyed by the upper-cased value; each list holds every stored spelling that upper-cases
        /// to that key, in database read order.
        /// </summary>
        protected readonly Dictionary<string, List<string>> cache;

        private readonly object lockObject;

        private readonly string tableName;
        private readonly string fieldName;
        private readonly string category;

        private readonly DBUtils dbUtils;
        private readonly TextMessageLookup errorTextLookup;
        private readonly string connectionGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedChecker"/> class
        /// </summary>
        /// <param name="dbUtils"></param>
        /// <param name="errorTextLookup"></param>
        /// <param name="category"></param>
        /// <param name="connectionGroup"></param>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <param name="cacheDuration"></param>
        /// <param name="coincidenceType"></param>
        /// <param name="timeService"></param>
        public CachedChecker(DBUtils dbUtils, TextMessageLookup errorTextLookup, string category,
            string connectionGroup, string tableName, string fieldName, int cacheDuration, DbValueCoincidence coincidenceType, Func<DateTime> timeService = null)
        {
            this.dbUtils = dbUtils;
            this.errorTextLookup = errorTextLookup;
            this.category = category;
            this.connectionGroup = connectionGroup;

            this.tableName = tableName;
            this.fieldName = fieldName;
            this.coincidenceType = coincidenceType;
            this.cacheDuration = cacheDuration;

            // Tests can inject a clock; without one, expiry is measured against local time.
            this.timeService = timeService ?? (() => DateTime.Now);

            cache = new Dictionary<string, List<string>>();
            lockObject = new object();
        }

        /// <summary>
        /// Return false if value not exists in repository (i.e. glaccounts.xml)
        /// Return true and correct value, if value exists (with ignore upper\lower case)
        /// </summary>
        public bool Exists(ref string value)
        {
            // Returns false when the value is not in the cached table. In WeakCaseSensitive mode a
            // found value is rewritten to the stored spelling.
            return ExistsInternal(ref value);
        }

        private bool ExistsInternal(ref string value)
        {
            // step 2 - load data in the cache (if the cache is expired)
            lock (lockObject)
            {
                // Expiry check, reload and lookup share one lock, so concurrent callers trigger a
                // single reload and no lookup reads the cache while it is refilled.
                if (CacheWasExpired())
                {
                    LoadDataInCache();
                }

                // step 3 - perform validation (or enhancing) against the cache 
                var origin = value;
                // Keys were built with the same ToUpper on load, so "abc" and "ABC" share one entry. A
                // null value throws here.
                var key = value.ToUpper();
                var result = false;

                if (cache.ContainsKey(key))
                {
                    switch (coincidenceType)
                    {
                        case DbValueCoincidence.CaseInsensitive:
                            result = cache[key].Count > 0;
                            break;

                        // Found when any spelling shares the key. An exact-case match is kept;
                        // otherwise the first stored spelling replaces the input, e.g. "acme" becomes
                        // "Acme".
                        case DbValueCoincidence.WeakCaseSensitive:
                            result = cache[key].Count > 0;
                            if (result)
                            {
                                // check for the case-sensitive value first
                                var firstStrongMatch = cache[key].FirstOrDefault(s => origin.Equals(s));
                                value = !string.IsNullOrEmpty(firstStrongMatch)
                                            ? firstStrongMatch
                                            // if there is no strict match - we have to correct the input
                                            : cache[key][0];
                            }
                            break;
                        case DbValueCoincidence.StrictCaseSensitive:
                            // Found only when one stored spelling equals the input exactly, case
                            // included.
                            result = !string.IsNullOrEmpty(cache[key].FirstOrDefault(s => origin.Equals(s)));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                return result;
            }
        }

        protected virtual void LoadDataInCache()
        {
            // The old contents are dropped before querying, so a failed load leaves the cache
            // empty rather than stale.
            cache.Clear();

            if (!string.IsNullOrEmpty(tableName) && !string.IsNullOrEmpty(fieldName))
            {
                try
                {
                    using (var connection = GetConnection())
                    {
                        // Table and field names come from configuration and are concatenated into
                        // the SQL text, not passed as parameters.
                        var query = "SELECT " + fieldName + " FROM " + tableName;

                        var parameters = new List<dynamic>();
                        var reader = connection.ExecuteQueryConnection(query, parameters, null);

                        if (reader != null && reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var ordinal = reader.GetOrdinal(fieldName);
                                var element = reader.GetString(ordinal);

                                AddToCache(element.ToUpper(), element);
                            }

                            // Stamped only when rows were read. An empty table leaves the old
                            // time, so every call reloads. This uses DateTime.Now, not the
                            // injected clock.
                            lastCachingTime = DateTime.Now;
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Database errors reach callers as RepositoryLookupException with the original
                    // exception kept as inner.
                    throw new RepositoryLookupException(ex.Message, ex);
                }

            }
            else
            {
                throw new RepositoryLookupException(errorTextLookup.GetText(Constants.MessageID.WrongRepositoryConfiguration));
            }
        }

        protected IDatabaseConnection GetConnection()
        {
            return dbUtils.GetConnectionByGroupName(category, connectionGroup);
        }

        private void AddToCache(string key, string value)
        {
            if (!cache.ContainsKey(key))
            {
                cache.Add(key, new List<string>());
            }

            cache[key].Add(value);
        }

        private bool CacheWasExpired()
        {
            // Elapsed seconds since the last load. For example, with cacheDuration 300 a load at
            // 10:00:00 stays valid until 10:05:00 and reloads after that.
            return timeService().Subtract(lastCachingTime).TotalSeconds > cacheDuration;
        }
    }
}
