using System;
using System.Collections.Generic;
using System.Data.Common;

using ICAL.Invoices.Data;
using ICAL.Framework.Settings;
using ICAL.Invoices.Util;
using ICAL.Framework.Database;

namespace ICAL.Invoices.Component
{
    /// <summary>
    /// This class is used to access the Plant table which is specified in the Settings data.
    /// This is helpful in lookup out plant data values which are used for Tax calculations.
    /// This holds a list of all the look up values, so that we don't need to re-read the values again from DB.
    /// </summary>
	public class DBPlantDataLookup : IPlantDataLookup, IDisposable
    {
        private IProjectSettingStore settings;
        private PlantDataCacheUtils plantDataCache;
        private TextMessageLookup errorMessageLookup;
        private DBUtils dbUtils;

        /// <summary>
        /// Constructor
        /// </summary>
        public DBPlantDataLookup(IProjectSettingStore settings, DatabaseConnectionFactory dbConnectionFactory, ProjectData projectData)
        {
            this.settings = settings;
            this.plantDataCache = new PlantDataCacheUtils();
            this.errorMessageLookup = new TextMessageLookup(this.settings, "ERR", projectData, true);
            
            // Re-reading settings can change the table or column names, so cached rows are dropped
            // on every reload. This handler keeps the settings store referring to this instance
            // until Dispose removes it.
            this.settings.SettingsLoaded += ClearCache;
            this.dbUtils = new DBUtils(dbConnectionFactory, this.settings, projectData, null);
        }

        #region Class Finalizer
        /// <summary>
        /// Usually implements a finalizer in anticipation that Dispose may be forgotten.
        /// </summary>
        ~DBPlantDataLookup()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }
        #endregion 

        /// <summary>
        /// This method queries the database to retrieve a plant data with specified name.
        /// Also containing values for tax calculation
        /// </summary>
        public PlantData GetPlantData(string plantName)
        {
            PlantData plantData = null;

            // A null or empty name returns null without touching the cache or settings.
            if (string.IsNullOrEmpty(plantName) == false)
            {
                // Check if we have it already in our cache of items, then return it from there
                plantData = this.plantDataCache.GetPlantData(plantName);

                // Only rows that were found get cached. A name with no matching row is queried
                // again on every call.
                if (plantData == null)
                {
                    // Else read from database
                    // Once read from the DB, cache it for future access.

                    const int errorMessageKeyRequired = 8;

                    string tableName = this.settings.GetStringSetting("TAX", "DBPlantTable", null);
                    string fieldPlant = this.settings.GetStringSetting("TAX", "DBPlant", null);
                    string fieldPlantCountry = this.settings.GetStringSetting("TAX", "DBPlantCountry", null);
                    string fieldPlantState = this.settings.GetStringSetting("TAX", "DBPlantState", null);
                    string fieldPlantTaxJurCode = this.settings.GetStringSetting("TAX", "DBPlantTaxJurCode", null);
                    
                    bool usePartitioning = this.settings.GetBooleanSetting("TAX", "UseTaxPartitionPlant", false);
                    string fieldPlantPartition = this.settings.GetStringSetting("TAX", "DBPlantPartitionID", null);

                    // The table, plant column and country column are required; state and
                    // jurisdiction columns are optional. If a required setting is missing, the
                    // call throws with configured message 8 followed by " TAX PLANT ".
                    if (string.IsNullOrEmpty(tableName) == false &&
                        string.IsNullOrEmpty(fieldPlant) == false &&
                        string.IsNullOrEmpty(fieldPlantCountry) == false)
                    {
                        try
                        {
                            using (IDatabaseConnection plantConnection = dbUtils.GetConnectionByGroupName(
                                "TAX", "PlantSQLConnectionGroup"))
                            {
                                List<object> executeParams = new List<object>();

                                // Placeholder numbers follow the order of executeParams: @0 is the
                                // plant name and @1 is the tax partition. Add parameters in the
                                // same order as the placeholders.
                                string sqlStatement = "SELECT * FROM " + tableName + 
                                    " WHERE " + fieldPlant + " = @0";
                                executeParams.Add(plantName);
                                
                                // The partition filter applies only when it is switched on and its
                                // column is named. Otherwise any partition's row can match.
                                if (usePartitioning && string.IsNullOrEmpty(fieldPlantPartition) == false)
                                {
                                    sqlStatement += " AND " + fieldPlantPartition + " = @1";
                                    executeParams.Add(this.settings.ClientData.TaxPartition);  
                                }

                                using (DbDataReader results = plantConnection.ExecuteQueryConnection(sqlStatement, 
                                    executeParams, null))
                                {
                                    executeParams.Clear();

                                    // Only the first matching row is read. If there is none,
                                    // plantData stays null, nothing is cached and null is
                                    // returned.
                                    string taxPlantCountryValue = null;
                                    string taxPlantStateValue = null;
                                    string taxPlantJurCodeValue = null;

                                    // Read the value for the fieldPlantCountry
                                    if (results.Read())
                                    {
                                        // use the plantName as the primary Key
                                        string taxPlantNameValue = plantName;

                                        int index = results.GetOrdinal(fieldPlantCountry);
                                        if (!results.IsDBNull(index))
                                        {
                                            // Values are stored upper-cased and trimmed, so " de "
                                            // becomes "DE". A database null stays null.
                                            taxPlantCountryValue = results.GetValue(index).ToString().ToUpper().Trim();
                                        }

                                        // Read the value for the fieldPlantState
                                        if (fieldPlantState != null)
                                        {
                                            // An optional column is read only when its setting is
                                            // present. Otherwise the value stays null.
                                            index = results.GetOrdinal(fieldPlantState);
                                            if (!results.IsDBNull(index))
                                            {
                                                taxPlantStateValue = results.GetValue(index).ToString().ToUpper().Trim();
                                            }
                                        }

                                        // Read the value for the fieldPlantTaxJurCode
                                        if (fieldPlantTaxJurCode != null)
                                        {
                                            index = results.GetOrdinal(fieldPlantTaxJurCode);
                                            if (!results.IsDBNull(index))
                                            {
                                                taxPlantJurCodeValue = results.GetValue(index).ToString().ToUpper().Trim();
                                            }
                                        }

                                        // The name stored is the caller's argument, not the
                                        // table's value, so cache hits depend on the caller's
                                        // spelling.
                                        plantData = new PlantData(taxPlantNameValue, taxPlantCountryValue, 
                                            taxPlantStateValue, taxPlantJurCodeValue);

                                        // Cache it for faster access later
                                        if (plantData != null)
                                        {
                                            this.plantDataCache.AddPlantData(plantData);
                                        }
                                    }
                                }
                            }
                        }
                        catch (RepositoryLookupException)
                        {
                            // Lookup errors pass through unchanged, while DbException is wrapped
                            // below. Callers then see only RepositoryLookupException from this
                            // method.
                            throw;   // just throw it up
                        }
                        catch (DbException ex)
                        {
                            throw new RepositoryLookupException(ex.Message, ex);
                        }
                    }
                    else
                    {
                        throw new RepositoryLookupException(
                            this.errorMessageLookup.GetText(errorMessageKeyRequired, null) + " TAX PLANT ");
                    }
                }
            }

            return plantData;
        }

        /// <summary>
        /// Clears the Cached Plant data values
        /// </summary>
        public void ClearCache()
        {
            this.plantDataCache.Clear();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);//we are alright with managed cleanup
            // Cleanup is done, so the finalizer does not need to run Dispose(false) again.
            GC.SuppressFinalize(this);//avoid calling class Finalizer twice...
        }
        #endregion

        #region IDisposable implementaion
        /// <summary>
        /// Dispose method
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing happens only on explicit Dispose, not from the finalizer.
                this.settings.SettingsLoaded -= ClearCache;
            }
        }
        #endregion 
    }
}
