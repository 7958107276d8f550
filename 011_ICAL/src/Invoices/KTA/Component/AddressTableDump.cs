/*
 * Exports three master tables as semicolon-separated CSV files and stores each as a resource asset
 * in category InvoiceProcessingAgility. WriteCSVFiles initializes the client manager for the
 * session and reads the session variables matching "Database" to decide, per table, whether rows
 * are exported. It then opens one database connection and calls WriteAsset for the vendor,
 * employee and company-code tables in turn. WriteAsset builds each file in memory as UTF-16 with a
 * header row and falls back to a fixed sample line when no rows were written. It uploads the file
 * only when its SHA-1 checksum differs from the one recorded in the existing asset's description.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Agility.Sdk.Model.Assets;
using Agility.Sdk.Model.Categories;
using Agility.Sdk.Model.Variables;
using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.KTA;
using ICAL.Invoices.Util;
using TotalAgility.Sdk;

namespace ICAL.Invoices.KTA.Component
{
    public class AddressTableDump
    {
        /// <summary>
        /// These file names are both the asset names and the keys into defaultLines.
        /// </summary>
        private const string FileNameVendor = "VendorASE.csv";
        private const string FileNameEmployee = "EmployeeASE.csv";
        private const string FileNameCompanyCode = "CompanyCodeASE.csv";
        private const string AgilityCategoryId = "3EF0471B54A54990959616192D0E5F76";
        private const string AgilityCategory = "InvoiceProcessingAgility";
        /// <summary>
        /// The same asset type is used for listing, creating and updating, so the lookup finds the
        /// kind of asset that is written.
        /// </summary>
        private const short ResourceAssetType = 5;

        /// <summary>
        /// Maps an asset name to one sample row that is written when an export produced no rows, so
        /// each resource holds a header and at least one data line.
        /// </summary>
        private static Dictionary<string, string> defaultLines;

        static AddressTableDump()
        {
            if (defaultLines == null)
            {
                defaultLines = new Dictionary<string, string>();
            }

            defaultLines[FileNameVendor] = "0-10000001;0;10000001;;Example Vendor Inc;100 Sample Road;;Sampletown;CA 00000-0000;;US;;;;USD;;;;;;;;;;;;;;;;;;;;0";
            defaultLines[FileNameEmployee] = "0-10000001;0;10000001;Sample Employer;1 Sample Street;;Sampleton;AB1 2CD;;UK;;;";
            defaultLines[FileNameCompanyCode] = "EXV;Example Vendor Inc;100 Sample Road,Sampletown, CA 00000-0000";
        }

        public void WriteCSVFiles(string sessionId)
        {
            // Open a database connection and dump the tables BRWVendorMaster, BRWEmployeeMaster and BRWCompanyAddressMaster
            // as semicolon-separated CSV resources
            InvoicesClientManager.Instance.Initialize(sessionId);

            var sServer = new ServerService();
            var variableFilter = new Agility.Sdk.Model.Variables.SessionVariableFilter { SearchText = "Database" };
            List<SessionVariable> databaseSettings = sServer.GetSessionVariables(sessionId, variableFilter);

            // A table's rows are skipped only when its variable exists in the configured category
            // and holds exactly the listed value; a missing variable or any other value exports
            // the table in full.
            SessionVariable isVendorKSMS = databaseSettings.Find(v => v.Identity.Name == "DatabaseVendor" && v.Category.Id == AgilityCategoryId);
            bool vendorFilesKSMS = isVendorKSMS != null && isVendorKSMS.Value == "VendorKSMS";
            SessionVariable isEmployeeKSMS = databaseSettings.Find(v => v.Identity.Name == "DatabaseEmployee" && v.Category.Id == AgilityCategoryId);
            bool employeeFilesKSMS = isEmployeeKSMS != null && isEmployeeKSMS.Value == "EmployeeKSMS";
            SessionVariable isCompanyCodeKSMS = databaseSettings.Find(v => v.Identity.Name == "DatabaseCompanyCode" && v.Category.Id == AgilityCategoryId);
            bool companyCodeFilesKSMS = isCompanyCodeKSMS != null && isCompanyCodeKSMS.Value == "CompanyCodeKSMS";

            // settings
            DBUtils dbUtils = null;
            try
            {
                ProjectSettingStore settings = InvoicesClientManager.Instance.GetBasicSettings(sessionId);
                dbUtils = new DBUtils(InvoicesClientManager.Instance.DatabaseConnectionFactory, settings, new ProjectData { Language = "EN" });
                // All three exports share this connection and run in order; an exception in one
                // stops the ones after it.
                using (IDatabaseConnection db = dbUtils.GetConnectionByGroupName("GRL", "SQLConnectionGroup"))
                {
                    WriteAsset(sessionId, db, FileNameVendor, "BRWVendorMaster", vendorFilesKSMS);
                    WriteAsset(sessionId, db, FileNameEmployee, "BRWEmployeeMaster", employeeFilesKSMS);
                    WriteAsset(sessionId, db, FileNameCompanyCode, "BRWCompanyAddressMaster", companyCodeFilesKSMS);
                }
            }
            catch (Exception e)
            {
                // dbUtils is null only if loading the settings or building DBUtils failed, and
                // then no connection string can be logged. The string is passed through
                // CensorConnectionString before logging, and the exception is rethrown unchanged.
                if (dbUtils != null)
                    InvoicesClientManager.Instance.Logger.Error("Creating CSV files from Vendor/Employee Master tables failed. Connection used: " + DBUtils.CensorConnectionString(dbUtils.GetConnectionString("GRL", "SQLConnectionGroup")) + " Error: " + e.Message);
                else
                    InvoicesClientManager.Instance.Logger.Error("Creating CSV files from Vendor/Employee Master tables failed. Error: " + e.Message);
                throw;
            }

            InvoicesClientManager.Instance.Logger.Info("Successfully created CSV files from Vendor/Employee Master tables. Connection used: " + DBUtils.CensorConnectionString(dbUtils.GetConnectionString("GRL", "SQLConnectionGroup")));
        }

        private void WriteAsset(string sessionId, IDatabaseConnection db, string assetName, string table, bool skipDatabaseEntries)
        {
            ILogger logger = InvoicesClientManager.Instance.Logger;

            byte[] bytes = null;
            string checksum = null;
            int records = 0;
            // With skipping on, TOP(1) still returns the column schema needed for the header while
            // fetching at most one row.
            string whatToLoose = skipDatabaseEntries ? "TOP(1) " : ""; // Do not export any entry for that table but create the header
            using (DbDataReader reader = db.ExecuteQueryConnection($"SELECT {whatToLoose} * FROM {table}"))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // UTF16 LE without BOM
                    using (StreamWriter stream = new StreamWriter(ms, new UnicodeEncoding(false, true)))
                    {
                        // header
                        var headerData = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                        StringBuilder header = new StringBuilder();
                        header.Append(string.Join(";", headerData));
                        stream.WriteLine(header.ToString());

                        // n is the last column index; a separator follows every column but the
                        // last, e.g. columns a, b and c give "a;b;c".
                        int n = reader.FieldCount - 1;
                        // Read() runs before the flag is tested, so when skipping, the loop reads
                        // one row and exits without writing it. records stays 0 and the default
                        // line is written.
                        while (reader.Read() && !skipDatabaseEntries)
                        {
                            records++;
                            StringBuilder entry = new StringBuilder();
                            for (int i = 0; i <= n; i++)
                            {
                                string seperator;
                                if (i == n)
                                {
                                    seperator = "";
                                }
                                else
                                {
                                    seperator = ";";
                                }

                                string value;
                                // Non-NULL bit columns are written as 1 or 0; NULL values of any
                                // type go through ToString, which gives an empty field for DBNull.
                                if (reader.GetDataTypeName(i) == "bit" && !reader.IsDBNull(i))
                                {
                                    // bit is stored as boolean by the database provider
                                    value = reader.GetBoolean(i) ? "1" : "0";
                                }
                                else
                                {
                                    value = reader[i].ToString();
                                }

                                // Semicolons inside values are dropped so they cannot shift
                                // columns, e.g. "A;B" is written as "AB".
                                entry.Append(value.Replace(";", "") + seperator);
                            }

                            stream.WriteLine(entry.ToString());
                        }

                        // This applies both to empty tables and to skipped ones; a name without an
                        // entry gets only the header.
                        if (records == 0 && defaultLines.ContainsKey(assetName))
                        {
                            // Add defaultLine
                            stream.WriteLine(defaultLines[assetName]);
                        }
                    }

                    // The bytes are read after the writer is disposed, so all buffered text has
                    // been flushed into the memory stream.
                    bytes = ms.ToArray();

                    // Create SHA1 hash of the content as checksum
                    using (SHA1CryptoServiceProvider crypto = new SHA1CryptoServiceProvider())
                    {
                        // The Base64 SHA-1 of the exact file bytes goes into the asset description
                        // and is compared on the next export.
                        checksum = Convert.ToBase64String(crypto.ComputeHash(bytes));
                    }
                }
            }

            // Store resource
            var assetService = new AssetService();
            // An existing resource is matched by exact name within this category and asset type;
            // no match creates a new asset.
            var assets = assetService.GetAssetSummaries(sessionId, new CategoryIdentity { Name = AgilityCategory }, ResourceAssetType);
            var asset = assets.FirstOrDefault(a => a.Identity.Name == assetName);
            if (asset == null)
            {
                logger.Info($"Create new asset for {assetName}");
                Asset createAsset = new Asset
                {
                    AssetData = bytes,
                    Description = $"Checksum = {checksum}",
                    Category = new CategoryIdentity { Name = AgilityCategory },
                    Identity = new AssetIdentity
                    {
                        AssetType = ResourceAssetType,
                        Name = assetName
                    }
                };

                assetService.AddAsset(sessionId, createAsset);
            }
            else
            {
                string assetId = asset.Identity.Id;

                assetService.GetAsset(sessionId, new AssetIdentity { Id = assetId });
                // Content is uploaded again only when the stored description lacks the new
                // checksum, so an unchanged table causes no update; a null description counts as
                // changed.
                if (asset.Description == null || !asset.Description.Contains(checksum))
                {
                    logger.Info($"Update asset {assetName}, id = {assetId}");
                    Asset updateAsset = new Asset
                    {
                        AssetData = bytes,
                        Description = $"Checksum = {checksum}",
                        Category = new CategoryIdentity { Name = AgilityCategory },
                        Identity = new AssetIdentity
                        {
                            AssetType = ResourceAssetType,
                            Name = assetName,
                            Id = assetId
                        }
                    };

                    // The update carries the existing asset Id, so the same asset is replaced
                    // rather than a second one being created.
                    assetService.UpdateAsset(sessionId, updateAsset);
                }
            }
        }
    }
}
