/*
 * Loads project and per-client settings from relational configuration tables into the inherited
 * settings dictionary, and copies them to and from a workdoc storage table. A load first refreshes
 * the basic sections (GRL, IMP, SQL, REP, ASA, CUS) when the store is empty or a periodic reload
 * is due. It then resolves the client from a storage field or the file name plus its CLIENT row,
 * and finally reloads the processing sections, which filter on ClientData.ProfileID and
 * ExportProfileID. previousClientID and previousClassName persist between calls: when the GRL
 * table enables client buffering, processing sections reload only on a client change and field
 * sections only on a document class change. Every query uses a fresh connection from the factory,
 * with DBSettingsTablePrefix prepended to each table name, and most table loaders catch errors
 * raised while reading rows, log them at Info level and carry on.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using ICAL.Framework.Database;
using ICAL.Framework.Settings;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Framework.Logger;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
    /// <summary>
    /// Settings live in the inherited settingsDictionary keyed by section name. Some sections hold
    /// single values per key, while others (FLD, ExtractionProfile and the per-column dictionaries
    /// of indexed tables) hold dictionaries, which is why writing and reading the store takes two
    /// paths.
    /// </summary>
    public class ProjectSettingStore : SettingStore, IProjectSettingStore
    {
        /// <summary>
        /// Source of every database connection; each loader asks for a new one through
        /// GetDatabaseConnection and disposes it when its step ends.
        /// </summary>
        private DatabaseConnectionFactory databaseConnectionFactory;
        private ILogger           log;
        /// <summary>
        /// Client whose processing sections are currently loaded; -1 means none, so the next
        /// buffered workdoc load sees any other client ID as a change and reloads.
        /// </summary>
        private int                     previousClientID;
        /// <summary>
        /// Prepended verbatim to every table name in the query text, so with the default the GRL
        /// table is queried as BRWGRL.
        /// </summary>
        private string dbSettingsTablePrefix = "BRW";
        /// <summary>
        /// Document class whose FLD rows were last loaded; RefreshFieldSettings compares it with
        /// the current class ignoring case.
        /// </summary>
        private string previousClassName = "";
        /// <summary>
        /// Client resolved by the latest load. The profile-based loaders read its ProfileID and
        /// ExportProfileID, so it must be set before LoadProcessingSettings runs.
        /// </summary>
        public ClientData ClientData { get; set; }

       /// <summary>
       /// Changing the prefix affects every later query, including those in GetClients and
       /// GetClientBufferSettingsFromDB; settings already loaded are not re-read by the setter.
       /// </summary>
       public string DBSettingsTablePrefix
        {
            get { return dbSettingsTablePrefix; }
            set { dbSettingsTablePrefix = value; }
        }

        /// <summary>
        /// Passed together with ConfigDBEncryptedPassword to the factory for each connection. A
        /// null value makes CheckConfigDBConnectionstring fail; when it is empty,
        /// PopulateExistingSettings tries to derive it from the SQL section.
        /// </summary>
        public string ConfigDBConnectionString { get; set; }
        public string ConfigDBEncryptedPassword { get; set; }
        /// <summary>
        /// When true, GetClientData first tries the workdoc's ClientID storage field and only then
        /// falls back to the file name.
        /// </summary>
        public bool ReadClientIDFromStorageField { get; set; }
        public bool ReloadBasicSettingsPeriodically { get; set; }
        /// <summary>
        /// Stamped when LoadBasicSettings clears and refills the store; IsReloadDue compares it
        /// with the current clock.
        /// </summary>
        public DateTime BasicSettingsTimestamp { get; private set; }

        /// <summary>
        /// Logs through a new ConsoleLogger.
        /// </summary>
        public ProjectSettingStore(DatabaseConnectionFactory theDBConnectionFactory)
            : this(theDBConnectionFactory, new ConsoleLogger())
        {
        }

        /// <summary>
        /// ClientData starts as a new instance, so WriteStoreToStorageTable and
        /// ImportFromStorageTable have an object to work on before any load.
        /// </summary>
        public ProjectSettingStore(DatabaseConnectionFactory theDBConnectionFactory, ILogger log)
        {
            this.log = log;
            databaseConnectionFactory = theDBConnectionFactory;
            ClientData = new ClientData();
            // -1 marks that no client's processing sections have been loaded yet.
            previousClientID = -1;
        }

        /// <summary>
        /// Returns a new connection on every call; callers wrap it in using so it is disposed as
        /// soon as their step finishes.
        /// </summary>
        private IDatabaseConnection GetDatabaseConnection()
        {
            return databaseConnectionFactory.GetDatabaseConnection(ConfigDBConnectionString, ConfigDBEncryptedPassword);
        }

        /// <summary>
        /// Only the minute-of-hour of the stamp and of the current time are compared. For example,
        /// stamp 10:15:50 and now 10:16:05 differ in minute, so a reload is due after 15 seconds.
        /// When the minutes match, the result is taken from the Seconds component of the
        /// difference. With periodic reload switched off the result is always false.
        /// </summary>
        public bool IsReloadDue() {
            if (ReloadBasicSettingsPeriodically) {
                DateTime now = DateTime.Now;
                if (BasicSettingsTimestamp.Minute == now.Minute) {
                    return (BasicSettingsTimestamp - now).Seconds > 60;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Full load for one document. The connection check comes first and throws
        /// RepositoryLookupException, so nothing is cleared when the database is unreachable. With
        /// a null workdoc only the basic sections plus the ERR and SYSERR message tables are
        /// loaded. Otherwise processing sections load only when the GRL ReadSettingsFromDB flag is
        /// true. OnSettingsLoaded runs at the end of every path that does not throw.
        /// </summary>
        public virtual void LoadSettings(IWorkdoc workdoc = null)
        {
            log.Debug( "Project Settings: Load Settings(workdoc)");
            if (!CheckConfigDBConnectionstring())
            {
                log.Error("Project Settings: Error: Configuration Database could not be connected. Check the connectionstring: '" 
                    + Util.DBUtils.CensorConnectionString(ConfigDBConnectionString) + "'");
                throw new RepositoryLookupException("Configuration Database could not be connected. Check the connectionstring: '" + Util.DBUtils.CensorConnectionString(ConfigDBConnectionString));
            }
            // Kept in the inherited field. The workdoc's tmpSettings table is emptied next;
            // WriteStoreToStorageTable is what writes it again.
            theSettingsWorkdoc = workdoc;
            if (workdoc != null)
            {
                // The storage table is cleared on every load, even when the basic and processing
                // sections stay buffered.
                var storageTable = workdoc.GetStorageTable("tmpSettings");
                if (storageTable != null)
                {
                    storageTable.Clear();
                }
            }
            // isInitialLoad records that LoadBasicSettings has just cleared the whole dictionary,
            // processing sections included, so buffering must not skip the processing reload
            // below.
            bool isInitialLoad = false;
            if (settingsDictionary.Count == 0 || IsReloadDue())
            {
                isInitialLoad = true;
                if (settingsDictionary.Count > 0) log.Debug("Reload of basic settings is due");
                LoadBasicSettings();
            }
            // Resolved before the processing load because the profile-based loaders filter on
            // ClientData.ProfileID and ExportProfileID.
            ClientData = GetClientData(workdoc);
            if (workdoc != null)
            {
                // Without the GRL ReadSettingsFromDB flag neither processing nor field sections
                // are touched, so whatever the store already holds for them stays.
                if (GetSetting("GRL", "ReadSettingsFromDB").GetBooleanValue()) {
                    // On an initial load buffering is forced off; otherwise the GRL
                    // BufferClientSettings column decides. Example: previousClientID 5, resolved
                    // client 5, buffering on: processing sections are kept. Resolved client 7:
                    // they are reloaded, and 7 and the class name are remembered.
                    bool bufferingEnabled = !isInitialLoad && GetClientBufferSettingsFromDB();
                    log.Debug("Project Settings: Buffering Enabled = " + bufferingEnabled.ToString());
                    log.Debug("Project Settings: previous Client ID = " + previousClientID.ToString());
                    log.Debug("Project Settings: Client ID = " + ClientData.ClientID.ToString());
                    // Reduces to reloading unless buffering is on and the client is unchanged.
                    if (!bufferingEnabled || (bufferingEnabled && (previousClientID != ClientData.ClientID))) {
                        LoadProcessingSettings(workdoc);
                        previousClientID = ClientData.ClientID;
                        // Remembering the class here makes the RefreshFieldSettings call below
                        // skip a second FLD load for the same document.
                        previousClassName = workdoc.DocClassName;
                    }
                    // Also runs after a full processing reload; with buffering on and the same
                    // client it reloads FLD only when the document class changed.
                    RefreshFieldSettings(workdoc);
                }
            }
            else
            {
                // Without a workdoc no processing sections are reloaded; only the ERR and SYSERR
                // message tables are read on top of the basic sections.
                using ( IDatabaseConnection db = GetDatabaseConnection()) {
                    log.Debug("Project Settings: Load Error tables only");
                    LoadTable_ERR(db);
                    LoadTable_SysERR(db);
                }
            }
            OnSettingsLoaded();

        }

        /// <summary>
        /// Loads the settings of a client chosen by ID rather than by document. The buffering check
        /// is bypassed, so processing sections are always reloaded. Because LoadProcessingSettings
        /// receives no workdoc, the FLD, extraction, analysis and evaluation sections are not
        /// loaded.
        /// </summary>
        public virtual void LoadSettings(int clientId)
        {
            log.Debug("Project Settings: Load Settings(clientID='" + clientId.ToString() + "')");
            if (!CheckConfigDBConnectionstring())
            {
                string censoredConnectionstring = Util.DBUtils.CensorConnectionString(ConfigDBConnectionString);
                log.Error("Project Settings: Error: Configuration Database could not be connected. Check the connectionstring: '"
                      + censoredConnectionstring + "'");
                throw new RepositoryLookupException("Configuration Database could not be connected. Check the connectionstring: '" + censoredConnectionstring + "'");
            }
            if (settingsDictionary.Count == 0 || IsReloadDue())
            {
                if (settingsDictionary.Count > 0) log.Debug("Reload of basic settings is due");
                LoadBasicSettings();
            }
            // The client name starts from the GRL ClientName setting; a non-blank CLIENTNAME in
            // the CLIENT row replaces it.
            ClientData clientData = new ClientData();
            clientData.ClientID = clientId;
            clientData.ClientName = GetStringSetting("GRL", "ClientName");
            using (IDatabaseConnection db = GetDatabaseConnection())
            {
                // An unknown client ID falls back to the row for client 0. If that row is missing
                // too, ClientID stays 0 and the other fields keep the values they already had.
                if (!LoadClientTable(db, clientData))
                {
                    clientData.ClientID = 0;
                    LoadClientTable(db, clientData);
                }
            }
            ClientData = clientData;
            LoadProcessingSettings(null);
            // Reset so that the next buffered workdoc load treats its client as changed and
            // reloads the processing sections, including the FLD ones this overload skipped.
            previousClientID = -1;
			OnSettingsLoaded();
        }

        /// <summary>
        /// Builds a fresh ClientData for a document without assigning the ClientData property. With
        /// a null doc no ID is read and no CLIENT row is loaded, so only the client name is filled.
        /// </summary>
        public ClientData GetClientData(IWorkdoc doc)
        {
            ClientData clientData = new ClientData();
            // -1 means no ID came from the storage field. Int32.TryParse writes 0 when it fails,
            // so a non-numeric field value leaves 0 here and the file-name fallback below is also
            // skipped; a field value of -1 does reach it.
            int retrivedID = -1;

            if (ReadClientIDFromStorageField && doc != null)
            {
                var clientIDValue = doc.GetStorageFieldValue("ClientID");
                if (!string.IsNullOrEmpty(clientIDValue))
                {
                    if (Int32.TryParse(clientIDValue, out retrivedID))
                    {
                        clientData.ClientID = retrivedID;
                    }
                }
            }
            // Example: with the storage field empty, file scan_1234_0001.tif and IMP ClientID set
            // to Component2, GetClientID returns 1234.
            if (retrivedID == -1) {
                //Read from file name.
                string fileName = doc != null ? doc.FileName : "";
                if (!String.IsNullOrEmpty(fileName))
                {
                    clientData.ClientID = GetClientID(fileName);
                }
            }
            // Set whether or not a CLIENT row is found, so even a null doc yields the GRL client
            // name.
            clientData.ClientName = GetStringSetting("GRL", "ClientName");

            if (doc != null)
            {
                using (IDatabaseConnection db = GetDatabaseConnection())
                {
                    // Same fallback to the row of client 0 as in LoadSettings(int).
                    if (!LoadClientTable(db, clientData))
                    {
                        clientData.ClientID = 0;
                        LoadClientTable(db, clientData);
                    }
                }
            }
            return clientData;
        }

        /// <summary>
        /// Reloads the FLD section and the profiles loaded with it only when the GRL table enables
        /// client buffering and the document class differs from previousClassName ignoring case;
        /// for example Invoices after INVOICES counts as no change.
        /// </summary>
        private void RefreshFieldSettings(IWorkdoc workdoc) {
            if (GetClientBufferSettingsFromDB() && workdoc != null) {
                string className = workdoc.DocClassName;
                var isSameClasName = className.ToUpper() == previousClassName.ToUpper(); 
                if (!isSameClasName) {
                    RefreshTableFld(workdoc);
                    previousClassName = className;
                }
            }
        }

        /// <summary>
        /// Treats the IMP ClientID setting, lowercased and with the word component removed, as a
        /// 1-based position in the underscore-separated file name. Example: setting Component2 and
        /// file scan_1234_0001.tif give parts scan, 1234 and 0001.tif, and part 2 parses to 1234.
        /// Any failure returns 0: an empty or non-numeric setting, fewer than two parts, a position
        /// out of range, or a part that is not an integer, such as a last part that still carries
        /// an extension.
        /// </summary>
        private int GetClientID(string fileName)
        {
            string parts = GetSetting("IMP", "ClientID").GetStringValue();
            if (string.IsNullOrEmpty(parts))
                return 0;
            int clientidIndex = -1;
            parts = parts.ToLower().Replace("component", "");
            if (Int32.TryParse(parts, out clientidIndex))
            {
                string[] fileParts = fileName.Split("_".ToCharArray());
                if (fileParts.Length <= 1)
                    return 0;

                int clientid = -1;
                if (clientidIndex >= 1 && fileParts.Length >= clientidIndex)
                {
                    if (Int32.TryParse(fileParts[clientidIndex - 1], out clientid))
                        return clientid;
                }
            }
            return 0;
        }

        /// <summary>
        /// Replaces the workdoc's tmpSettings table with a flat copy of the store. It writes every
        /// section in sorted name order, then ten CLIENT rows taken from ClientData, then commits.
        /// Each row holds group, key, value, row type and index, and ImportFromStorageTable reads
        /// the CLIENT rows back.
        /// </summary>
        public virtual void WriteStoreToStorageTable(IWorkdoc workdoc)
        {
            var storageTable = workdoc.GetStorageTable("tmpSettings");
            storageTable.Clear();
            // Sorting makes the row order independent of the dictionary's enumeration order.
            List<string> sortedkeys = new List<string>(settingsDictionary.Keys);
            sortedkeys.Sort(); 
            foreach (string groupName in sortedkeys)
            {
                WriteSectionToStorageTable(groupName, storageTable);
            }
            // ClientID and ClientName are not among the CLIENT rows, so ImportFromStorageTable
            // cannot restore them.
            WriteToStorageTable(storageTable, "CLIENT", "BypassValidationEnabled", ClientData.BypassValidationEnabled.ToString());
            WriteToStorageTable(storageTable, "CLIENT", "ClientGroup", ClientData.ClientGroup.ToString());
            WriteToStorageTable(storageTable, "CLIENT", "EmployeePartition", ClientData.EmployeePartition.ToString());
            WriteToStorageTable(storageTable, "CLIENT", "ExportProfileID", ClientData.ExportProfileID.ToString());
            WriteToStorageTable(storageTable, "CLIENT", "ForceVerify", ClientData.ForceVerify.ToString());
            WriteToStorageTable(storageTable, "CLIENT", "InstructionsProfileID", ClientData.InstructionsProfileID.ToString());
            WriteToStorageTable(storageTable, "CLIENT", "ProfileID", ClientData.ProfileID.ToString());
            WriteToStorageTable(storageTable, "CLIENT", "POPartition", ClientData.POPartition.ToString());
            WriteToStorageTable(storageTable, "CLIENT", "TaxPartition", ClientData.TaxPartition.ToString());
            WriteToStorageTable(storageTable, "CLIENT", "VendorPartition", ClientData.VendorPartition.ToString());
            storageTable.Commit();
        }

        /// <summary>
        /// Appends one row at index RowCount, so rows keep the order of the calls. Group and key
        /// are uppercased here, whereas WriteSettingToStorageTable receives its group already
        /// uppercased and writes the key as given.
        /// </summary>
        private static void WriteToStorageTable(IStorageTable storageTable, string groupName, string key, string value,
            string rowType = "Setting", string indexIdentifier = "")
        {
            int rowIndex = storageTable.RowCount;
            storageTable[rowIndex] = new string[] { 
                    groupName.ToUpper(), 
                    key.ToUpper(),
                    value,
                    rowType,
                    indexIdentifier
            };
        }

        /// <summary>
        /// Writes each key of one section. GetSetting is tried first, and any exception from it is
        /// taken to mean the key holds a dictionary, which is then written entry by entry.
        /// </summary>
        private void WriteSectionToStorageTable(string SectionName, IStorageTable theStoreTable)
        {
            string localSectionName = SectionName.ToUpper();
            IList<string> keys = GetKeys(localSectionName);
            foreach (string key in keys)
            {
                try
                {
                    ISettingSimple simpleSetting = GetSetting(localSectionName, key);
                    WriteSettingToStorageTable(simpleSetting, theStoreTable, localSectionName, key);
                }
                catch
                {
                    IDictionary<string, ISettingSimple> dictionarySetting = GetDictionarySetting(localSectionName, key);
                    WriteDictionaryToStorageTable(dictionarySetting, theStoreTable, localSectionName, key);
                }
            }
        }

        /// <summary>
        /// Each entry becomes a Dictionary row with the group, the dictionary name as key, the
        /// entry's value and the entry key as index.
        /// </summary>
        private void WriteDictionaryToStorageTable(IDictionary<string, ISettingSimple> theDictionary, IStorageTable theStoreTable, string theGroupName, string theDictionaryName)
        {
            foreach (KeyValuePair<string, ISettingSimple> pair in theDictionary)
            {
                WriteSettingToStorageTable(pair.Value, theStoreTable, theGroupName, theDictionaryName, pair.Key);
            }
        }

        /// <summary>
        /// An empty IndexIdentifier marks a plain Setting row; any other value marks one entry of a
        /// dictionary setting.
        /// </summary>
        private void WriteSettingToStorageTable(ISettingSimple theSimpleSetting, IStorageTable theStoreTable, string theGroupName, string KeyName, string IndexIdentifier = "")
        {
            int rowIndex = theStoreTable.RowCount;
            string rowType;
            if (IndexIdentifier == "")
                rowType = "Setting";
            else
                rowType = "Dictionary";
            theStoreTable[rowIndex] = new string[] { 
                    theGroupName, 
                    KeyName,
                    theSimpleSetting.GetStringValue(),
                    rowType,
                    IndexIdentifier
            };
        }

        /// <summary>
        /// After the base import, fills ClientData from the CLIENT group that
        /// WriteStoreToStorageTable writes. Each getter receives the property's current value as
        /// its default argument.
        /// </summary>
        protected override void ImportFromStorageTable(IStorageTable storageTable)
        {
            base.ImportFromStorageTable(storageTable);
            ClientData.BypassValidationEnabled = GetBooleanSetting("CLIENT", "BypassValidationEnabled", ClientData.BypassValidationEnabled);
            ClientData.ForceVerify = GetBooleanSetting("CLIENT", "ForceVerify", ClientData.ForceVerify);
            ClientData.ClientGroup = GetIntSetting("CLIENT", "ClientGroup", ClientData.ClientGroup);
            ClientData.EmployeePartition = GetIntSetting("CLIENT", "EmployeePartition", ClientData.EmployeePartition);
            ClientData.ExportProfileID = GetIntSetting("CLIENT", "ExportProfileID", ClientData.ExportProfileID);
            ClientData.InstructionsProfileID = GetIntSetting("CLIENT", "InstructionsProfileID", ClientData.InstructionsProfileID);
            ClientData.POPartition = GetIntSetting("CLIENT", "POPartition", ClientData.POPartition);
            ClientData.ProfileID = GetIntSetting("CLIENT", "ProfileID", ClientData.ProfileID);
            ClientData.TaxPartition = GetIntSetting("CLIENT", "TaxPartition", ClientData.TaxPartition);
            ClientData.VendorPartition = GetIntSetting("CLIENT", "VendorPartition", ClientData.VendorPartition);
        }

        /// <summary>
        /// Reads BufferClientSettings from the first row of the GRL table on its own connection,
        /// and returns false when there is no row or the value does not parse. Boolean.Parse needs
        /// True or False text: a boolean value prints that way and passes, while an integer 1
        /// throws, is logged at Info and gives false. LoadSettings may call this twice per load,
        /// once directly and once through RefreshFieldSettings.
        /// </summary>
        protected virtual bool GetClientBufferSettingsFromDB()
        { 
            bool isClientBufferingEnabled = false;
            using (IDatabaseConnection db = GetDatabaseConnection())
            {
                using (DbDataReader results = db.ExecuteQueryConnection("Select BufferClientSettings From " + dbSettingsTablePrefix + "GRL", null))
                {
                    try
                    {
                        if (results.HasRows)
                        {
                            if (results.Read())
                            {
                                isClientBufferingEnabled = Boolean.Parse(results.GetValue(0).ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Log("Unable to load " + dbSettingsTablePrefix + "GRL table.  Message: " + e.Message, LoggingLevel.Info);
                    }
                }
            }
            return isClientBufferingEnabled;
        }

        /// <summary>
        /// Clears the entire dictionary, not only the basic sections, so processing sections are
        /// gone until LoadProcessingSettings runs again. The timestamp is taken before the tables
        /// are read.
        /// </summary>
        protected virtual void LoadBasicSettings()
        {
            using (IDatabaseConnection db = GetDatabaseConnection())
            {
                log.Debug("Project Settings: Load Basic Settings");
                settingsDictionary.Clear();
                BasicSettingsTimestamp = DateTime.Now;
                LoadTable_GRL(db);
                LoadTable_IMP(db);
                LoadTable_SQL(db);
                LoadTable_REP(db);
                LoadTable_ASE(db);
                LoadTable_CUS(db);
            }
        }

        /// <summary>
        /// Single-row table: every column of its first row becomes a key of the GRL section.
        /// </summary>
        private void LoadTable_GRL(IDatabaseConnection db)
        {
            LoadSimpleOneRecordTable(db, "GRL", "GRL");
        }

        private void LoadTable_IMP(IDatabaseConnection db)
        {
            LoadSimpleOneRecordTable(db, "IMP", "IMP");
        }

        /// <summary>
        /// Indexed table: each column after the first becomes a SQL dictionary keyed by the row
        /// number. PopulateExistingSettings reads the SQL section's CONNECTIONSTRING and
        /// ENCRYPTEDPASSWORD dictionaries by that number.
        /// </summary>
        private void LoadTable_SQL(IDatabaseConnection db)
        {
            LoadSimpleIndexedTable(db, "SQL", "SQL");
        }

        private void LoadTable_REP(IDatabaseConnection db)
        {
            LoadSimpleOneRecordTable(db, "REP", "REP");
        }

        /// <summary>
        /// Table ASE is stored under section ASA, so lookups must use ASA.
        /// </summary>
        private void LoadTable_ASE(IDatabaseConnection db)
        {
            LoadSimpleIndexedTable(db, "ASE", "ASA");
        }

        /// <summary>
        /// Rows carry their own type column, so CUS values arrive as typed bool, int or text
        /// settings.
        /// </summary>
        private void LoadTable_CUS(IDatabaseConnection db)
        {
            LoadTypeCastedTable(db, "CUS", "CUS");
        }

        /// <summary>
        /// Removes the listed processing sections, then loads the global tables followed by the
        /// client tables, which filter on ClientData's profile IDs. Finally it sets PCO
        /// UsePIFIntegration to false on every processing load.
        /// </summary>
        protected virtual void LoadProcessingSettings(IWorkdoc theWorkdoc)
        {
            using (IDatabaseConnection db = GetDatabaseConnection())
            {
                log.Debug("Project Settings: clear all processing Dictionaries");
                // Sections are removed before loading, so these sections keep none of the values
                // loaded for the previous client.
                clearAllProcessingDictionaries();
                LoadGlobalTables(db);
                LoadClientTables(db, theWorkdoc);
                Set("PCO", "UsePIFIntegration", new SettingSimpleBool(false));
            }
        }

        /// <summary>
        /// Looks up the CLIENT row by ID through a parameter and returns whether one exists. Each
        /// column is applied only when it parses, so a missing column, a NULL or unparsable text
        /// keeps the value already in clientData. If several rows match, later rows overwrite
        /// earlier ones.
        /// </summary>
        private bool LoadClientTable(IDatabaseConnection db, ClientData clientData)
        {
            bool returnValue = false;
            List<Object> parms = new List<object>();
            parms.Add(clientData.ClientID.ToString());
            String queryString = "Select * From " + dbSettingsTablePrefix + "CLIENT WHERE CLIENTID = @0 ";
            using (DbDataReader results = db.ExecuteQueryConnection(queryString, parms))
            {
                returnValue = results.HasRows;
                if (results.HasRows)
                {
                    while (results.Read())
                    {
                        int intValue = -1;
                        bool boolValue = false;
                        string stringValue = "";

                        if (int.TryParse(GetSettingFromDataReader(results, "PROFILEID"), out intValue))
                        {
                            clientData.ProfileID = intValue;
                        };

                        if (int.TryParse(GetSettingFromDataReader(results, "EXPORTPROFILEID"), out intValue))
                        {
                            clientData.ExportProfileID = intValue;
                        };

                        stringValue = GetSettingFromDataReader(results, "CLIENTNAME");
                        // A blank CLIENTNAME keeps the name taken from the GRL ClientName setting.
                        if(stringValue.Trim() != "") clientData.ClientName = stringValue;

                        if (int.TryParse(GetSettingFromDataReader(results, "INSTRUCTIONSPROFILEID"), out intValue)) {
                            clientData.InstructionsProfileID = intValue;
                        };

                        // bool.TryParse accepts only True or False text, so a stored 1 or 0 leaves
                        // ForceVerify, and BypassValidationEnabled below, at their prior values.
                        if (bool.TryParse(GetSettingFromDataReader(results, "FORCEVERIFY"), out boolValue)) {
                            clientData.ForceVerify = boolValue;
                        };

                        if (bool.TryParse(GetSettingFromDataReader(results, "BYPASSVALIDATION"), out boolValue)) {
                            clientData.BypassValidationEnabled = boolValue;
                        };
                        
                        if (int.TryParse(GetSettingFromDataReader(results, "CLIENTGROUP"), out intValue)) {
                            clientData.ClientGroup = intValue;
                        };

                        if (int.TryParse(GetSettingFromDataReader(results, "VENDORPARTITION"), out intValue)) {
                            clientData.VendorPartition = intValue;
                        };

                        if (int.TryParse(GetSettingFromDataReader(results, "EMPLOYEEPARTITION"), out intValue)) {
                            clientData.EmployeePartition = intValue;
                        };

                        if (int.TryParse(GetSettingFromDataReader(results, "POPARTITION"), out intValue)) {
                            clientData.POPartition = intValue;
                        };

                        if (int.TryParse(GetSettingFromDataReader(results, "TAXPARTITION"), out intValue)) {
                            clientData.TaxPartition = intValue;
                        }
                    }
                }
                else 
                {
                    log.Log("Client ID " + clientData.ClientID + " not found in the DB.", LoggingLevel.Info);
                }
            }
            parms.Clear();
            return returnValue;
        }

        /// <summary>
        /// Lists every CLIENT row ordered by ClientID on its own connection. Unlike LoadClientTable
        /// it uses typed getters, so a NULL or a column of another type makes the reader throw, and
        /// this method does not catch it.
        /// </summary>
        public List<ClientData> GetClients()
        {
            List<ClientData> returnValue = new List<ClientData>();
            using (IDatabaseConnection db = GetDatabaseConnection())
            {
                using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + "CLIENT ORDER BY ClientID"))
                {
                    while (results.Read())
                    {
                        ClientData clientData = new ClientData();
                        clientData.ClientID = results.GetInt32(results.GetOrdinal("ClientID"));
                        clientData.ExportProfileID = results.GetInt32(results.GetOrdinal("ExportProfileID"));
                        clientData.ClientName = results.GetString(results.GetOrdinal("ClientName"));
                        clientData.InstructionsProfileID = results.GetInt32(results.GetOrdinal("InstructionsProfileID"));
                        clientData.ForceVerify = results.GetBoolean(results.GetOrdinal("ForceVerify"));
                        clientData.BypassValidationEnabled = results.GetBoolean(results.GetOrdinal("BypassValidation"));
                        clientData.ClientGroup = results.GetInt32(results.GetOrdinal("ClientGroup"));
                        clientData.VendorPartition = results.GetInt32(results.GetOrdinal("VendorPartition"));
                        clientData.EmployeePartition = results.GetInt32(results.GetOrdinal("EmployeePartition"));
                        clientData.POPartition = results.GetInt32(results.GetOrdinal("POPartition"));
                        clientData.TaxPartition = results.GetInt32(results.GetOrdinal("TaxPartition"));
                        returnValue.Add(clientData);
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Drops the FLD section before reloading it, because LoadTable_FLD skips any field for
        /// which GetDictionarySetting already returns an entry.
        /// </summary>
        private void RefreshTableFld(IWorkdoc workdoc)
        {
            using (IDatabaseConnection db = GetDatabaseConnection())
            {
                clearExistingDictionary("FLD");
                if (workdoc != null) LoadTable_FLD(db, workdoc);
            }
        }

        /// <summary>
        /// Tables read without a profile filter; the order matters only where two tables feed one
        /// section.
        /// </summary>
        private void LoadGlobalTables(IDatabaseConnection db)
        {
            LoadTable_CTR(db);
            LoadTable_Currency(db);
            LoadTable_DTYFormats(db);
            LoadTable_ERR(db);
            LoadTable_SysERR(db);
            LoadTable_INF(db);
            LoadTable_INFType(db);
            LoadTable_IVR(db);
            LoadTable_IVRTexts(db);
            LoadTable_IVRType(db);
            LoadTable_SPC(db);
            LoadTable_SRC(db);
            LoadTable_Substitution(db);
            LoadTable_TOL(db);
            LoadTable_USER(db);
        }

        /// <summary>
        /// Tables filtered by the client's profile: most use ClientData.ProfileID, while CSV and
        /// the EXP tables use ExportProfileID. FLD and the profiles derived from it load only with
        /// a workdoc, since the document class selects its rows.
        /// </summary>
        private void LoadClientTables(IDatabaseConnection db, IWorkdoc workdoc)
        {
            LoadTable_AMT(db);
            LoadTable_BTO(db);
            LoadTable_BTOFormats(db);
            LoadTable_CCO(db);
            LoadTable_CSV(db);
            LoadTable_CUR(db);
            LoadTable_DAT(db);
            LoadTable_DTY(db);
            LoadTable_EMPPartition(db);
            LoadTable_EXP(db);
            LoadTable_EXPGL(db);
            LoadTable_EXPHeader(db);
            LoadTable_EXPLines(db);
            LoadTable_EXPTax(db);
            if (workdoc != null) {
                LoadTable_FLD(db, workdoc);
            }
            LoadTable_INSTR(db);
            LoadTable_ITY(db);
            LoadTable_LPR(db);
            LoadTable_MAT(db);
            LoadTable_MSC(db);
            LoadTable_MSCCategory(db);
            LoadTable_NUM(db);
            LoadTable_PMT(db);
            LoadTable_PON(db);
            LoadTable_PONFormats(db);
            LoadTable_Profile(db);
            LoadTable_SAP(db);
            LoadTable_TAB(db);
            LoadTable_TAXCONFIG(db);
            LoadTable_TXJCodes(db);
            LoadTable_UOM(db);
            LoadTable_UOMType(db);
            LoadTable_VND(db);
        }

        /// <summary>
        /// Removes processing sections by name before a reload; the basic sections GRL, IMP, SQL,
        /// REP, ASA and CUS are left in place.
        /// </summary>
        private void clearAllProcessingDictionaries()
        {
            clearExistingDictionary("AMT");
            clearExistingDictionary("ANALYSISPROFILE");
            clearExistingDictionary("BTO");
            clearExistingDictionary("CCO");
            clearExistingDictionary("CSV");
            clearExistingDictionary("DAT");
            clearExistingDictionary("CTR");
            clearExistingDictionary("CUR");
            clearExistingDictionary("DTY");
            clearExistingDictionary("ERR");
            clearExistingDictionary("SYSERR");
            clearExistingDictionary("EXP");
            clearExistingDictionary("EXPGL");
            clearExistingDictionary("EXPHEADER");
            clearExistingDictionary("EXPLINES");
            clearExistingDictionary("EXPTAX");
            clearExistingDictionary("EVALUATIONPROFILE");
            clearExistingDictionary("EXTRACTIONPROFILE");
            clearExistingDictionary("FLD");
            clearExistingDictionary("INF");
            clearExistingDictionary("INS");
            clearExistingDictionary("ITY");
            clearExistingDictionary("IVR");
            clearExistingDictionary("LPR");
            clearExistingDictionary("MAT");
            clearExistingDictionary("MSC");
            clearExistingDictionary("NUM");
            clearExistingDictionary("PMT");
            clearExistingDictionary("PON");
            clearExistingDictionary("PRF");
            clearExistingDictionary("PTY");
            clearExistingDictionary("SAP");
            clearExistingDictionary("SBR");
            clearExistingDictionary("SPC");
            clearExistingDictionary("SRC");
            clearExistingDictionary("TAB");
            clearExistingDictionary("TAX");
            clearExistingDictionary("TOL");
            clearExistingDictionary("UOM");
            clearExistingDictionary("USR");
            clearExistingDictionary("VND");
        }

        /// <summary>
        /// A name without a section is ignored, so the list may name sections that were never
        /// loaded.
        /// </summary>
        private void clearExistingDictionary(String settingsname)
        {
            if (settingsDictionary.ContainsKey(settingsname))
            {
                settingsDictionary.Remove(settingsname);
            }
        }

        private void LoadTable_CTR(IDatabaseConnection db)
        {
            LoadSimpleOneRecordTable(db, "CTR", "CTR");
        }

        /// <summary>
        /// The global Currency table shares section CUR with the profile-filtered CUR table that
        /// LoadClientTables reads later; DTYFormats and DTY share section DTY the same way.
        /// </summary>
        private void LoadTable_Currency(IDatabaseConnection db)
        {
            LoadSimpleIndexedTable(db, "Currency", "CUR");
        }

        private void LoadTable_DTYFormats(IDatabaseConnection db)
        {
            LoadSimpleIndexedTable(db, "DTYFormats", "DTY");
        }

        /// <summary>
        /// Error messages get their key appended to the text by LoadErrorMessagesTable; SYSERR
        /// below keeps the bare text.
        /// </summary>
        private void LoadTable_ERR(IDatabaseConnection db)
        {
            LoadErrorMessagesTable(db, "ERR", "ERR", "Message");
        }

        private void LoadTable_SysERR(IDatabaseConnection db)
        {
            LoadSimpleMessagesTable(db, "SYSERR", "SYSERR", "Message");
        }

        private void LoadTable_INF(IDatabaseConnection db)
        {
            LoadSimpleOneRecordTable(db, "INF", "INF");
        }

        /// <summary>
        /// Message texts keyed by language and number go into the INF section, next to the
        /// single-row INF values loaded just before.
        /// </summary>
        private void LoadTable_INFType(IDatabaseConnection db)
        {
            LoadSimpleMessagesTable(db, "INFType", "INF", "Message");
        }

        private void LoadTable_IVR(IDatabaseConnection db)
        {
            LoadSimpleOneRecordTable(db, "IVR", "IVR");
        }

        /// <summary>
        /// IVRTexts takes its text from column DisplayText instead of Message and, like IVRType,
        /// writes into section IVR.
        /// </summary>
        private void LoadTable_IVRTexts(IDatabaseConnection db)
        {
            LoadSimpleMessagesTable(db, "IVRTexts", "IVR", "DisplayText");
        }

        private void LoadTable_IVRType(IDatabaseConnection db)
        {
            LoadSimpleIndexedTable(db, "IVRType", "IVR");
        }

        private void LoadTable_SPC(IDatabaseConnection db)
        {
            LoadSimpleIndexedTable(db, "SPC", "SPC");
        }

        private void LoadTable_SRC(IDatabaseConnection db)
        {
            LoadSimpleOneRecordTable(db, "SRC", "SRC");
        }

        /// <summary>
        /// Table Substitution is stored as section SBR.
        /// </summary>
        private void LoadTable_Substitution(IDatabaseConnection db)
        {
            LoadSimpleIndexedTable(db, "Substitution", "SBR");
        }

        private void LoadTable_TOL(IDatabaseConnection db)
        {
            LoadSimpleIndexedTable(db, "TOL", "TOL");
        }

        /// <summary>
        /// Numbers the rows 1, 2, 3 in read order and turns each of the four columns into a USR
        /// dictionary keyed by that number. Example: two rows with UserID a and b give the USR
        /// UserID dictionary 1 to a and 2 to b, and likewise for ClientGroup, RequiresReview and
        /// LanguageID. The number comes from read order, not from a key column, and the query sets
        /// no order.
        /// </summary>
        private void LoadTable_USER(IDatabaseConnection db)
        {
            string sectionIdentifier = "USR";
            int otherSettingIndex = 0;
            Dictionary<string, List<ParsedIni>> parsedItems = new Dictionary<string, List<ParsedIni>>();
            using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + "USER", null))
            {
                try
                {
                    if (results.HasRows)
                    {
                        while (results.Read())
                        {
                            otherSettingIndex++;
                            AddItemToDictionary(ref parsedItems, sectionIdentifier, "UserID", otherSettingIndex, results);
                            AddItemToDictionary(ref parsedItems, sectionIdentifier, "ClientGroup", otherSettingIndex, results);
                            AddItemToDictionary(ref parsedItems, sectionIdentifier, "RequiresReview", otherSettingIndex, results);
                            AddItemToDictionary(ref parsedItems, sectionIdentifier, "LanguageID", otherSettingIndex, results);
                        }
                    }
                    // Runs even when the table is empty, in which case no USR dictionaries are
                    // stored.
                    foreach (KeyValuePair<string, List<ParsedIni>> pair in parsedItems)
                    {
                        IDictionary<string, ISettingSimple> tempDictionary = new Dictionary<string, ISettingSimple>();
                        foreach (ParsedIni store in pair.Value)
                        {
                            tempDictionary.Add(store.index, new SettingSimple(store.values[0]));
                        }
                        AddDictionarySettingToStore(pair.Value[0].groupName, pair.Value[0].keyName, tempDictionary);
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load USER table.  Message: " + e.Message, LoggingLevel.Info);
                }
            }
        }

        /// <summary>
        /// Groups entries by group name plus key name, e.g. USRUserID, so each column collects one
        /// entry per row; a missing column gives an empty value rather than an error.
        /// </summary>
        private void AddItemToDictionary(ref Dictionary<string, List<ParsedIni>> theDictionary, string SectionIdentifier, string KeyName, int SettingIndex, DbDataReader results)
        {
            List<string> values = new List<string>();
            values.Add(GetSettingFromDataReader(results, KeyName));
            ParsedIni iniSetting = new ParsedIni(SectionIdentifier, KeyName, SettingIndex.ToString(), values);
            string key = iniSetting.groupName + iniSetting.keyName;
            if (theDictionary.ContainsKey(key))
            {
                theDictionary[key].Add(iniSetting);
            }
            else
            {
                theDictionary.Add(key, new List<ParsedIni>() { iniSetting });
            }
        }

        private void LoadTable_AMT(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "AMT", "AMT", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_BTO(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "BTO", "BTO", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_BTOFormats(IDatabaseConnection db)
        {
            LoadProfileIndexedTable(db, "BTOFormats", "BTO", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_CCO(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "CCO", "CCO", "ProfileID", ClientData.ProfileID);
        }

        /// <summary>
        /// CSV is filtered by the export profile, not the main profile.
        /// </summary>
        private void LoadTable_CSV(IDatabaseConnection db)
        {
            LoadProfileIndexedTable(db, "CSV", "CSV", "EXPProfileID", ClientData.ExportProfileID);
        }

        private void LoadTable_CUR(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "CUR", "CUR", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_DAT(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "DAT", "DAT", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_DTY(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "DTY", "DTY", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_EMPPartition(IDatabaseConnection db)
        {
        }

        private void LoadTable_EXP(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "EXP", "EXP", "EXPProfileID", ClientData.ExportProfileID);
        }

        private void LoadTable_EXPGL(IDatabaseConnection db)
        {
            LoadProfileNamedEXPTable(db, "EXPGL", "EXP", "EXPProfileID", ClientData.ExportProfileID);
        }

        private void LoadTable_EXPHeader(IDatabaseConnection db)
        {
            LoadProfileNamedEXPTable(db, "EXPHeader", "EXP", "EXPProfileID", ClientData.ExportProfileID);
        }

        private void LoadTable_EXPLines(IDatabaseConnection db)
        {
            LoadProfileNamedEXPTable(db, "EXPLines", "EXP", "EXPProfileID", ClientData.ExportProfileID);
        }

        private void LoadTable_EXPTax(IDatabaseConnection db)
        {
            LoadProfileNamedEXPTable(db, "EXPTax", "EXP", "EXPProfileID", ClientData.ExportProfileID);
        }

        /// <summary>
        /// Loads field settings for the workdoc's document class, with INVOICES as the default
        /// class. For another class its rows are read first, then the INVOICES rows, and a field
        /// already present is skipped. With class CREDITNOTES and a field TOTAL in both, the
        /// CREDITNOTES row wins, while fields only in INVOICES still load. Each field becomes an
        /// FLD dictionary named after the uppercased third column. The extraction profiles load
        /// next, and the analysis and evaluation loaders then read the ExtractionProfile section.
        /// </summary>
        private void LoadTable_FLD(IDatabaseConnection db, IWorkdoc theWorkdoc)
        {
            string tableIdentifier = "FLD";
            string docSectionIdentifier = "";
            string keyName = "";
            IDictionary<string, ISettingSimple> tempDictionary;
            ISettingSimple simpleValue;
            List<object> parms = new List<object>();
            string defaultClassName = "INVOICES"; //default to INVOICES
            string workingDocSectionIdentifier = defaultClassName;
            if (theWorkdoc != null) {
                if (theWorkdoc.DocClassName != null)
                {
                    // Uppercased so that both the comparison with INVOICES and the ClassName
                    // parameter below use upper case.
                    workingDocSectionIdentifier = theWorkdoc.DocClassName.ToUpper();
                }
            }
            if (workingDocSectionIdentifier != defaultClassName)
            {
                parms.Clear();
                parms.Add(ClientData.ProfileID.ToString());
                parms.Add(workingDocSectionIdentifier);
                // Profile ID and class name are passed as parameters; only the prefixed table name
                // is built into the query text.
                using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + tableIdentifier + " Where ProfileID= @0 AND ClassName = @1", parms))
                {
                    try
                    {
                        if (results.HasRows)
                        {
                            while (results.Read())
                            {
                                // Column index 2 holds the field name; rows with an empty name are
                                // skipped.
                                if (!String.IsNullOrEmpty(results.GetString(2))){
                                    docSectionIdentifier = results.GetString(2).ToUpper();
                                    // Only the first row for a field is kept; later rows,
                                    // including the INVOICES default read next, are ignored for
                                    // it.
                                    if (this.GetDictionarySetting(tableIdentifier, docSectionIdentifier) == null)
                                    {
                                        tempDictionary = new Dictionary<string, ISettingSimple>();
                                        // The dictionary starts at column 2, so it also holds the
                                        // field name column itself.
                                        for (int i = 2; i < results.FieldCount; i++)
                                        {
                                            keyName = results.GetName(i);
                                            simpleValue = GetSimpleSettingFromDBReturn(results.GetValue(i));
                                            tempDictionary.Add(keyName, simpleValue);
                                        }
                                        AddDictionarySettingToStore(tableIdentifier, docSectionIdentifier, tempDictionary);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Log("Unable to load " + tableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                    }
                }
                parms.Clear();
            }
            // The INVOICES rows are always read, filling in every field the class did not define.
            parms.Clear();
            parms.Add(ClientData.ProfileID.ToString());
            parms.Add(defaultClassName);
            using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + tableIdentifier + " Where ProfileID = @0 AND ClassName = @1 ", parms))
            {
                try
                {
                    if (results.HasRows)
                    {
                        while (results.Read())
                        {
                            if (!String.IsNullOrEmpty(results.GetString(2)))
                            {
                                docSectionIdentifier = results.GetString(2).ToUpper();
                                if (this.GetDictionarySetting(tableIdentifier, docSectionIdentifier) == null)
                                {
                                    tempDictionary = new Dictionary<string, ISettingSimple>();
                                    for (int i = 2; i < results.FieldCount; i++)
                                    {
                                        keyName = results.GetName(i);
                                        simpleValue = GetSimpleSettingFromDBReturn(results.GetValue(i));
                                        tempDictionary.Add(keyName, simpleValue);
                                    }
                                    AddDictionarySettingToStore(tableIdentifier, docSectionIdentifier, tempDictionary);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + tableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
            }
            parms.Clear();
            LoadTable_ExtractionProfile(db, theWorkdoc);
            LoadTable_AnalysisProfile(db);
            LoadTable_EvaluationProfile(db);
        }

        /// <summary>
        /// Collects the distinct ExtractionProfileID values of the client's FLD rows, class rows
        /// first and then INVOICES rows. Each referenced ExtractionProfile row is then loaded as a
        /// dictionary keyed by the profile ID as text, holding every column after the first. Unlike
        /// LoadTable_FLD, the class name is compared with INVOICES ignoring case but passed to the
        /// query as given.
        /// </summary>
        private void LoadTable_ExtractionProfile(IDatabaseConnection db, IWorkdoc theWorkdoc)
        {
            string tableIdentifier = "FLD";
            string extractionTableIdentifier = "ExtractionProfile";
            string defaultClassName = "INVOICES"; //default to INVOICES
            string workingDocSectionIdentifier = defaultClassName;
            int extractionProfileID;
            List<int> extractionProfileIDs = new List<int>();
            List<object> parms = new List<object>();
            if (theWorkdoc != null)
            {
                workingDocSectionIdentifier = theWorkdoc.DocClassName;
            }
            if(workingDocSectionIdentifier.ToUpper() != defaultClassName){
                parms.Clear();
                parms.Add(ClientData.ProfileID.ToString());
                parms.Add(workingDocSectionIdentifier);
                using (DbDataReader results = db.ExecuteQueryConnection("Select ExtractionProfileID From " + dbSettingsTablePrefix + tableIdentifier +" Where ProfileID = @0 AND ClassName = @1 ", parms))
                {
                    try
                    {
                        if (results.HasRows)
                        {
                            while (results.Read())
                            {
                                extractionProfileID = results.GetInt32(0);
                                // The Contains check keeps each ID once even when many fields
                                // share a profile.
                                if (!extractionProfileIDs.Contains(extractionProfileID))
                                {
                                    extractionProfileIDs.Add(extractionProfileID);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Log("Unable to load " + tableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                    }
                }
                parms.Clear();
            }
            parms.Clear();
            parms.Add(ClientData.ProfileID.ToString());
            parms.Add(defaultClassName);
            using (DbDataReader results = db.ExecuteQueryConnection("Select ExtractionProfileID From " + dbSettingsTablePrefix + tableIdentifier + " Where ProfileID = @0 AND ClassName = @1 ", parms))
            {
                try
                {
                    if (results.HasRows)
                    {
                        while (results.Read())
                        {
                            extractionProfileID = results.GetInt32(0);
                            if (!extractionProfileIDs.Contains(extractionProfileID))
                            {
                                extractionProfileIDs.Add(extractionProfileID);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + tableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
            }
            parms.Clear();
            string keyName = "";
            IDictionary<string, ISettingSimple> tempDictionary;
            ISettingSimple simpleValue;
            foreach (int extractionProfileId in extractionProfileIDs)
            {
                parms.Clear();
                parms.Add(extractionProfileId.ToString());
                // Every column after the first becomes a key; the next two loaders read
                // AnalysisProfileID and EvaluationProfileID from these dictionaries.
                using (DbDataReader results2 = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + extractionTableIdentifier + " Where ExtractionProfileID = @0 ", parms))
                {
                    try
                    {
                        if (results2.HasRows)
                        {
                            while (results2.Read())
                            {
                                tempDictionary = new Dictionary<string, ISettingSimple>();
                                for (int i = 1; i < results2.FieldCount; i++)
                                {
                                    keyName = results2.GetName(i);
                                    simpleValue = GetSimpleSettingFromDBReturn(results2.GetValue(i));
                                    tempDictionary.Add(keyName, simpleValue);
                                }
                                AddDictionarySettingToStore(extractionTableIdentifier, extractionProfileId.ToString(), tempDictionary);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Log("Unable to load " + tableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                    }
                }                
            }
        }

        /// <summary>
        /// For each extraction profile, reads its AnalysisProfileID and loads the matching rows
        /// into one AnalysisProfile dictionary keyed by that ID. Column 1 numbers each row, and
        /// columns 2 to 4 become CompareType, Format and IgnoreCharacters with that number
        /// appended, so a row numbered 3 gives CompareType3, Format3 and IgnoreCharacters3. A
        /// repeated number within one profile makes Add throw; this is logged and that profile is
        /// not stored.
        /// </summary>
        private void LoadTable_AnalysisProfile(IDatabaseConnection db)
        {
            String sectionIdentifier = "AnalysisProfile";
            IList<String> extractionSettings = GetKeys("ExtractionProfile");
            int analysisProfileID;
            int counter;
            IDictionary<string, ISettingSimple> tempDictionary;
            ISettingSimple simpleValue;
            List<object> parms = new List<object>();
            foreach (string extractionKey in extractionSettings)
            {
                analysisProfileID = GetDictionarySetting("ExtractionProfile", extractionKey)["AnalysisProfileID"].GetIntValue();
                parms.Clear();
                parms.Add(analysisProfileID.ToString());
                DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + sectionIdentifier + " Where AnalysisProfileID = @0 ", parms);
				try
				{
					if (results.HasRows)
					{
					    tempDictionary = new Dictionary<string, ISettingSimple>();
					    while (results.Read()) {
					        counter = results.GetInt32(1);
					        simpleValue = GetSimpleSettingFromDBReturn(results.GetValue(2));
					        tempDictionary.Add("CompareType" + counter.ToString(), simpleValue);
					        simpleValue = GetSimpleSettingFromDBReturn(results.GetValue(3));
					        tempDictionary.Add("Format" + counter.ToString(), simpleValue);
					        simpleValue = GetSimpleSettingFromDBReturn(results.GetValue(4));
					        tempDictionary.Add("IgnoreCharacters" + counter.ToString(), simpleValue);
					    }
					    AddDictionarySettingToStore(sectionIdentifier, analysisProfileID.ToString(), tempDictionary);
					}
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + sectionIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
				finally
				{
					// The reader is disposed in finally because it is not opened in a using block.
					if(results != null)
						results.Dispose();
				}
            }
        }

        /// <summary>
        /// Same pattern as LoadTable_AnalysisProfile, keyed by EvaluationProfileID. Columns 2 to 4
        /// become Context, IgnoreCharacters and Strong suffixed with the row number from column 1,
        /// e.g. Context1, IgnoreCharacters1 and Strong1.
        /// </summary>
        private void LoadTable_EvaluationProfile(IDatabaseConnection db)
        {
            string sectionIdentifier = "EvaluationProfile";
            IList<String> extractionSettings = GetKeys("ExtractionProfile");
            int evaluationProfileID;
            int counter;
            IDictionary<string, ISettingSimple> tempDictionary;
            ISettingSimple simpleValue;
            List<object> parms = new List<object>();
            foreach (string extractionKey in extractionSettings)
            {
                evaluationProfileID = GetDictionarySetting("ExtractionProfile", extractionKey)["EvaluationProfileID"].GetIntValue();
                parms.Clear();
                parms.Add(evaluationProfileID.ToString());
                var results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + sectionIdentifier + " Where EvaluationProfileID = @0 ", parms);
                try
                {
                    if (results.HasRows)
                    {
                        tempDictionary = new Dictionary<string, ISettingSimple>();
                        while (results.Read())
                        {
                            counter = results.GetInt32(1);
                            simpleValue = GetSimpleSettingFromDBReturn(results.GetValue(2));
                            tempDictionary.Add("Context" + counter.ToString(), simpleValue);
                            simpleValue = GetSimpleSettingFromDBReturn(results.GetValue(3));
                            tempDictionary.Add("IgnoreCharacters" + counter.ToString(), simpleValue);
                            simpleValue = GetSimpleSettingFromDBReturn(results.GetValue(4));
                            tempDictionary.Add("Strong" + counter.ToString(), simpleValue);
                        }
                        AddDictionarySettingToStore(sectionIdentifier, evaluationProfileID.ToString(), tempDictionary);
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + sectionIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
				finally
				{
					if(results != null)
						results.Dispose();
				}
            }
        }

        /// <summary>
        /// Table INSTR is stored as section INS.
        /// </summary>
        private void LoadTable_INSTR(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "INSTR", "INS", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_ITY(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "ITY", "ITY", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_LPR(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "LPR", "LPR", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_MAT(IDatabaseConnection db)
        {
            LoadProfileIndexedTable(db, "MAT", "MAT", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_MSC(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "MSC", "MSC", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_MSCCategory(IDatabaseConnection db)
        {
            LoadProfileIndexedTable(db, "MSCCategory", "MSC", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_NUM(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "NUM", "NUM", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_PMT(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "PMT", "PMT", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_PON(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "PON", "PON", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_PONFormats(IDatabaseConnection db)
        {
            LoadProfileIndexedTable(db, "PONFormats", "PON", "ProfileID", ClientData.ProfileID);
        }

        /// <summary>
        /// Table Profile is stored as section PRF.
        /// </summary>
        private void LoadTable_Profile(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "Profile", "PRF", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_SAP(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "SAP", "SAP", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_TAB(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "TAB", "TAB", "ProfileID", ClientData.ProfileID);
        }

        /// <summary>
        /// TAXCONFIG and TXJCodes both write into section TAX.
        /// </summary>
        private void LoadTable_TAXCONFIG(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "TAXCONFIG", "TAX", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_TXJCodes(IDatabaseConnection db)
        {
            LoadProfileIndexedTable(db, "TXJCodes", "TAX", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_UOM(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "UOM", "UOM", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_UOMType(IDatabaseConnection db)
        {
            LoadProfileIndexedTable(db, "UOMType", "UOM", "ProfileID", ClientData.ProfileID);
        }

        private void LoadTable_VND(IDatabaseConnection db)
        {
            LoadProfileOneRecordTable(db, "VND", "VND", "ProfileID", ClientData.ProfileID);
        }

        /// <summary>
        /// Reads key, type and value from the first three columns by position; any further columns
        /// are ignored. BOOL and INT, in any case, are parsed into typed settings, and any other
        /// type is kept as text. A value that does not parse throws, and because the try wraps the
        /// whole loop, the remaining rows are not loaded.
        /// </summary>
        private void LoadTypeCastedTable(IDatabaseConnection db, string TableIdentifier, string SectionIdentifier)
        {
            string keyValue = "";
            string settingType = "";
            string settingValue = "";
            using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + TableIdentifier, null))
            {
                try
                {
                    if (results.HasRows)
                    {
                        while (results.Read())
                        {
                            keyValue = results.GetString(0);
                            settingType = results.GetString(1);
                            if (results.IsDBNull(2)){
                                // VL only has to miss the BOOL and INT cases, so a null value is
                                // never parsed; GetSimpleSettingFromDBReturn turns the null into
                                // an empty setting.
                                settingType = "VL";
                                settingValue = null;    
                            } else {
                                settingValue = results.GetString(2);    
                            }
                            switch (settingType.ToUpper())
                            {
                                case "BOOL":
                                    AddSettingToStore(SectionIdentifier, keyValue, GetSimpleSettingFromDBReturn((bool)Boolean.Parse(settingValue)));
                                    break;
                                case "INT":
                                    AddSettingToStore(SectionIdentifier, keyValue, GetSimpleSettingFromDBReturn((int)Int32.Parse(settingValue)));
                                    break;
                                default:
                                    AddSettingToStore(SectionIdentifier, keyValue, GetSimpleSettingFromDBReturn(settingValue));
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + TableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
            }
        }

        /// <summary>
        /// Keys each message by the LanguageID text followed by the first column zero-padded to
        /// three digits, so language EN and number 7 give EN007. Without a LanguageID column the
        /// key is just 007. The value is the text of MessageColName, empty when that column is
        /// missing or NULL.
        /// </summary>
        public void LoadSimpleMessagesTable(IDatabaseConnection db, string TableIdentifier, string SectionIdentifier, string MessageColName)
        {
            string keyValue = "";
            string keyName = "";
            string stringValue = "";
            using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + TableIdentifier, null))
            {
                try
                {
                    if (results.HasRows)
                    {
                        while (results.Read())
                        {
                            stringValue = results.GetInt32(0).ToString("D3");
                            keyValue = GetSettingFromDataReader(results, "LanguageID") + stringValue;
                            keyName = GetSettingFromDataReader(results, MessageColName);
                            AddSettingToStore(SectionIdentifier, keyValue, new SettingSimple(keyName));
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + TableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
            }
        }

        /// <summary>
        /// Uses the same keys as LoadSimpleMessagesTable but also appends the key to the text, so
        /// message Not found under key EN007 is stored as Not found (EN007).
        /// </summary>
        public void LoadErrorMessagesTable(IDatabaseConnection db, string TableIdentifier, string SectionIdentifier, string MessageColName)
        {
            string keyValue = "";
            string keyName = "";
            string stringValue = "";
            using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + TableIdentifier, null))
            {
                try
                {
                    if (results.HasRows)
                    {
                        while (results.Read())
                        {
                            stringValue = results.GetInt32(0).ToString("D3");
                            keyValue = GetSettingFromDataReader(results, "LanguageID") + stringValue;
                            keyName = GetSettingFromDataReader(results, MessageColName);
                            keyName = keyName + " (" + keyValue + ")";
                            AddSettingToStore(SectionIdentifier, keyValue, new SettingSimple(keyName));
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + TableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
            }
        }

        /// <summary>
        /// Only the first row is read. Each column name becomes a key and its value is stored as
        /// text, so a NULL becomes an empty string through DBNull's ToString. Unlike the profile
        /// variant, the first column is kept.
        /// </summary>
        private void LoadSimpleOneRecordTable(IDatabaseConnection db, string TableIdentifier, string SectionIdentifier)
        {
            string keyName = "";
            string keyValue = "";
            using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + TableIdentifier))
            {
                try
                {
                    if (results.HasRows && results.Read())
                    {
                        for (int i = 0; i < results.FieldCount; i++)
                        {
                            keyName = results.GetName(i);
                            keyValue = results.GetValue(i).ToString();
                            AddSettingToStore(SectionIdentifier, keyName, new SettingSimple(keyValue));
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + TableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
            }
        }

        /// <summary>
        /// Column 0 must be an integer row number. Every other column becomes a dictionary named
        /// after the column that maps that number, as text, to the row's value. Example: rows (1,
        /// a) and (2, b) under column Name give the dictionary Name with 1 to a and 2 to b. A
        /// repeated number makes Add throw: dictionaries already stored stay, later ones are lost,
        /// and the error is logged.
        /// </summary>
        private void LoadSimpleIndexedTable(IDatabaseConnection db, string TableIdentifier, string SectionIdentifier)
        {
            string keyName = "";
            List<string> values;
            int counter = -1;
            string keyValue = "";
            ParsedIni parsedIni;
            Dictionary<string, List<ParsedIni>> parsedItems = new Dictionary<string, List<ParsedIni>>();
            using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + TableIdentifier))
            {
                try
                {
                    if (results.HasRows)
                    {
                        while (results.Read())
                        {
                            counter = results.GetInt32(0);
                            for (int i = 1; i < results.FieldCount; i++)
                            {
                                values = new List<string>();
                                keyName = results.GetName(i);
                                values.Add(GetSettingFromDataReader(results, keyName));
                                parsedIni = new ParsedIni(SectionIdentifier, keyName, counter.ToString(), values);
                                // Group plus column name keys the collection, so each column
                                // gathers one entry per row.
                                keyValue = parsedIni.groupName + parsedIni.keyName;
                                if (parsedItems.ContainsKey(keyValue))
                                {
                                    parsedItems[keyValue].Add(parsedIni);
                                }
                                else
                                {
                                    parsedItems.Add(keyValue, new List<ParsedIni>() { parsedIni });
                                }
                            }
                        }
                    }
                    foreach (KeyValuePair<string, List<ParsedIni>> pair in parsedItems)
                    {
                        IDictionary<string, ISettingSimple> tempDictionary = new Dictionary<string, ISettingSimple>();
                        foreach (ParsedIni store in pair.Value)
                        {
                            tempDictionary.Add(store.index, new SettingSimple(store.values[0]));
                        }
                        AddDictionarySettingToStore(pair.Value[0].groupName, pair.Value[0].keyName, tempDictionary);
                    }

                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + TableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
            }
        }

        /// <summary>
        /// Filters on the named profile column, with the ID passed as a text parameter, and reads
        /// only the first matching row. Column 0 is skipped and the rest become keys of
        /// SectionIdentifier. With no matching row the section is left untouched.
        /// </summary>
        private void LoadProfileOneRecordTable(IDatabaseConnection db, string TableIdentifier, string SectionIdentifier, string ProfileIdentifier, int ProfileIndex)
        {
            string keyName = "";
            string keyValue = "";
            List<object> parms = new List<object>();
            parms.Clear();
            parms.Add(ProfileIndex.ToString());
            using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + TableIdentifier + " Where " + ProfileIdentifier + " = @0 ", parms))
            {
                try
                {
                    if (results.HasRows && results.Read())
                    {
                        for (int i = 1; i < results.FieldCount; i++)
                        {
                            keyName = results.GetName(i);
                            keyValue = results.GetValue(i).ToString();
                            AddSettingToStore(SectionIdentifier, keyName, new SettingSimple(keyValue));
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + TableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
            }
            parms.Clear();
        }

        /// <summary>
        /// Like LoadSimpleIndexedTable but filtered by profile: column 0 is skipped, column 1 is
        /// the row number, and columns from 2 on become dictionaries keyed by it.
        /// </summary>
        private void LoadProfileIndexedTable(IDatabaseConnection db, string TableIdentifier, string SectionIdentifier, string ProfileIdentifier, int ProfileIndex)
        {
            string keyName = "";
            List<string> values;
            int counter = -1;
            string keyValue = "";
            ParsedIni parsedIni;
            Dictionary<string, List<ParsedIni>> parsedItems = new Dictionary<string, List<ParsedIni>>();
            List<object> parms = new List<object>();
            parms.Clear();
            parms.Add(ProfileIndex.ToString());
            using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbSettingsTablePrefix + TableIdentifier + " Where " + ProfileIdentifier + " = @0 ", parms))
            {
                try
                {
                    if (results.HasRows)
                    {
                        while (results.Read())
                        {
                            counter = results.GetInt32(1);
                            for (int i = 2; i < results.FieldCount; i++)
                            {
                                values = new List<string>();
                                keyName = results.GetName(i);
                                values.Add(GetSettingFromDataReader(results, keyName));
                                parsedIni = new ParsedIni(SectionIdentifier, keyName, counter.ToString(), values);
                                keyValue = parsedIni.groupName + parsedIni.keyName;
                                if (parsedItems.ContainsKey(keyValue))
                                {
                                    parsedItems[keyValue].Add(parsedIni);
                                }
                                else
                                {
                                    parsedItems.Add(keyValue, new List<ParsedIni>() { parsedIni });
                                }
                            }
                        }
                    }
                    foreach (KeyValuePair<string, List<ParsedIni>> pair in parsedItems)
                    {
                        IDictionary<string, ISettingSimple> tempDictionary = new Dictionary<string, ISettingSimple>();
                        foreach (ParsedIni store in pair.Value)
                        {
                            tempDictionary.Add(store.index, new SettingSimple(store.values[0]));
                        }
                        AddDictionarySettingToStore(pair.Value[0].groupName, pair.Value[0].keyName, tempDictionary);
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + TableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
				finally
				{
					if(results != null)
						results.Dispose();
				}
            }
            parms.Clear();
        }

        /// <summary>
        /// Builds up to three name maps from an export table. Column 1 names each row, and a value
        /// with HasValue true in a column called DBColumnName, ProcessITTag or XMLTag (in any case)
        /// is mapped from that name. The maps are stored with the table name as group, e.g.
        /// EXPHeader with keys DBColumnName and XMLTag, and EXPGL gets no ProcessITTag map. A name
        /// repeated across rows makes Add throw, which is logged, and then no maps are stored for
        /// the table.
        /// </summary>
        private void LoadProfileNamedEXPTable(IDatabaseConnection db, string TableIdentifier, string SectionIdentifier, string ProfileIdentifier, int ProfileIndex)
        {
            string keyName = "";
            string dbTableName = dbSettingsTablePrefix + TableIdentifier;
            string keyValue = "";
            List<object> parms = new List<object>();
            parms.Clear();
            parms.Add(ProfileIndex.ToString());
            using (DbDataReader results = db.ExecuteQueryConnection("Select * From " + dbTableName + " Where " + ProfileIdentifier + " = @0 ", parms))
            {
                try
                {
                    if (results.HasRows)
                    {
                        IDictionary<string, ISettingSimple> xmlTags = new Dictionary<string, ISettingSimple>();
                        IDictionary<string, ISettingSimple> dbNames = new Dictionary<string, ISettingSimple>();
                        IDictionary<string, ISettingSimple> itNames = new Dictionary<string, ISettingSimple>();
                        while (results.Read())
                        {
                            keyName = results.GetString(1);
                            for (int i = 2; i < results.FieldCount; i++)
                            {
                                ISettingSimple simpleSetting = GetSimpleSettingFromDBReturn(results.GetValue(i));
                                if (simpleSetting.HasValue)
                                {
                                    keyName = results.GetName(i);
                                    keyValue = results.GetString(1);
                                    switch (keyName.ToUpper())
                                    {
                                        case "DBCOLUMNNAME":
                                            dbNames.Add(keyValue, simpleSetting);
                                            break;
                                        case "PROCESSITTAG":
                                            itNames.Add(keyValue, simpleSetting);
                                            break;
                                        case "XMLTAG":
                                            xmlTags.Add(keyValue, simpleSetting);
                                            break;
                                    }
                                }
                            }
                        }
                        AddDictionarySettingToStore(TableIdentifier, "DBColumnName", dbNames);
                        AddDictionarySettingToStore(TableIdentifier, "XMLTag", xmlTags);
                        if (TableIdentifier.ToUpper() != "EXPGL")
                        {
                            AddDictionarySettingToStore(TableIdentifier, "ProcessITTag", itNames);
                        }                       
                    }
                }
                catch (Exception e)
                {
                    log.Log("Unable to load " + TableIdentifier + " table.  Message: " + e.Message, LoggingLevel.Info);
                }
				finally
				{
					if(results != null)
						results.Dispose();
				}
            }
            parms.Clear();
        }

        /// <summary>
        /// Returns a column's value as text, or an empty string when the column is missing, NULL or
        /// unreadable. The name is matched ignoring case and, failing that, with a trailing
        /// underscore, so LanguageID also finds LANGUAGEID_. With isBooleanValue, text other than
        /// True or False becomes True only for 1 and False otherwise. A single space is returned as
        /// empty.
        /// </summary>
        private string GetSettingFromDataReader(DbDataReader results, string columnName, bool isBooleanValue = false)
        {
            string returnString = string.Empty;
            if (!CheckColumnExists(results, columnName))
            {
                if (CheckColumnExists(results, columnName.ToUpper()))
                {
                    columnName = columnName.ToUpper();
                }
                else if (CheckColumnExists(results, columnName + "_"))
                {
                    columnName = columnName + "_";
                }
                else if (CheckColumnExists(results, columnName.ToUpper() + "_"))
                {
                    columnName = columnName.ToUpper() + "_";
                } else {
                    return "";
                }
            }
            try
            {
                int fieldIndex = results.GetOrdinal(columnName);
                if (!results.IsDBNull(fieldIndex))
                {
                    returnString = results.GetValue(fieldIndex).ToString();
                }
            }
            catch
            {
                returnString = string.Empty;
                log.Log("Unable to find column: " + columnName, LoggingLevel.Info);
            }
            if (isBooleanValue)
            {
                bool boolValue = false;
                if (Boolean.TryParse(returnString, out boolValue))
                {
                    return returnString;
                }                
                else
                {
                    if (returnString == "1")
                    {
                        returnString = "True";
                    }
                    else
                    {
                        returnString = "False";
                    }
                }

            }
            if (returnString == " ")
            {
                return string.Empty;
            }
            return returnString;
        }

        /// <summary>
        /// Maps a database value, or the value inside an ISettingSimple, to a typed setting: null
        /// becomes an empty setting, Int32, Double and Boolean get their typed settings, and
        /// anything else becomes text. DBNull.Value is not null, so a NULL column gives a text
        /// setting holding an empty string rather than an empty setting; long, decimal and date
        /// values also end up as text.
        /// </summary>
        private ISettingSimple GetSimpleSettingFromDBReturn(object resultValue)
        {
            ISettingSimple simpleSetting = resultValue as ISettingSimple;
            object theValue = (simpleSetting != null) ? simpleSetting.GetValue() : resultValue;

            if (theValue == null)
            {
                return new SettingSimpleEmpty();
            }
            if (theValue is Int32)
            {
                return new SettingSimpleInt((Int32)resultValue);
            }
            if (theValue is Double)
            {
                return new SettingSimpleDouble((Double)resultValue);
            }
            if (theValue is Boolean)
            {
                return new SettingSimpleBool((Boolean)theValue);
            }
            return new SettingSimple(theValue.ToString());
        }

        /// <summary>
        /// Linear, case-insensitive search over the reader's column names; a single
        /// GetSettingFromDataReader lookup may call it up to four times.
        /// </summary>
        private bool CheckColumnExists(DbDataReader reader, string ColumnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (reader.GetName(i).ToLower().Equals(ColumnName.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only a null connection string fails without trying. Otherwise a connection is created
        /// through the factory and disposed at once, and any exception counts as failure.
        /// </summary>
        private bool CheckConfigDBConnectionstring()
        {
            bool returnValue = false;
            if (ConfigDBConnectionString == null) return false;
            try
            {
                using( GetDatabaseConnection())
                {
                    returnValue = true;
                }
            }
            catch
            {
            }
            return returnValue;
        }
        
        /// <summary>
        /// After the base PopulateExistingSettings, fills in a missing connection string from the
        /// SQL section and, when a connection succeeds, resolves ClientData again for the workdoc.
        /// OnSettingsLoaded runs either way.
        /// </summary>
        public override void PopulateExistingSettings(IWorkdoc workdoc)
        {
            log.Debug("Project Settings: populate existing settings");
            base.PopulateExistingSettings(workdoc);
            if (String.IsNullOrEmpty(ConfigDBConnectionString))
            {
                log.Debug("Project Settings: populate existing settings - determine connection string");
                // -1 is the fallback when GRL has no SQLCONNECTIONGROUP setting; any negative
                // value leaves the connection string unset.
                int sqlConnectionGroup = GetIntSetting("GRL", "SQLCONNECTIONGROUP", -1);
                if (sqlConnectionGroup > -1)
                {
                    var sqlConnectionGroupAsString = sqlConnectionGroup.ToString();
                    // The group number, as text, selects an entry of each dictionary: group 2
                    // picks entry 2 of CONNECTIONSTRING and of ENCRYPTEDPASSWORD, matching the
                    // row-number keys of the indexed SQL table.
                    ConfigDBConnectionString = StringUtils.Trim(GetDictionarySetting("SQL","CONNECTIONSTRING")[sqlConnectionGroupAsString].GetStringValue(), null);
                    ConfigDBEncryptedPassword = StringUtils.Trim(GetDictionarySetting("SQL","ENCRYPTEDPASSWORD")[sqlConnectionGroupAsString].GetStringValue(), null);
                }
            }
            log.Debug("Project Settings: populate existing settings('" + Util.DBUtils.CensorConnectionString(ConfigDBConnectionString) + "')");
            if (!String.IsNullOrEmpty(ConfigDBConnectionString))
            {
                // Only a connection that opens without error leads to the CLIENT lookup in
                // GetClientData.
                if (CheckConfigDBConnectionstring())
                {
                    ClientData = GetClientData(workdoc);
                    log.Debug("Project Settings: populate existing settings - ClientData:");
                    log.Debug("    - ClientID: " + ClientData.ClientID.ToString());
                    log.Debug("    - ProfileID: " + ClientData.ProfileID.ToString());
                    log.Debug("    - ExportProfileID: " + ClientData.ExportProfileID.ToString());
                    log.Debug("    - VendorPartition: " + ClientData.VendorPartition.ToString());
                    log.Debug("    - EmployeePartition: " + ClientData.EmployeePartition.ToString());
                }
            }
            OnSettingsLoaded();
        }
    }
}
