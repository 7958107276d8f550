/*
 * Keeps a per-vendor history of invoice numbers in a database table whose name and column names
 * come from the "NUM" settings category. GetInvoiceNumbers reads the stored numbers for one vendor
 * and document type and normalises them. Add appends a new number after deleting the rows with the
 * smallest RecID until the count is one below the configured maximum. When UseVendorPartition is
 * on, both methods add a third filter on the partition column, which is matched against the
 * client's VendorPartition. Values are bound as positional parameters @0, @1 and @2 in the order
 * they are added to the parameter list, while table and column names are concatenated into the SQL
 * text.
 */
using ICAL.Framework.Database;
using ICAL.Invoices.Util;
using System;
using System.Collections.Generic;
using System.Data.Common;
using ICAL.Framework.Logger;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
    /// <summary>
    /// Class that represents invoice number history
    /// </summary>
    public class DBInvoiceNumberHistory : IInvoiceNumberHistory
    {
        #region Fields

        /// <summary>
        /// Project settings.
        /// </summary>
        private IProjectSettingStore settings;

        /// <summary>
        /// Error messages.
        /// </summary>
        private TextMessageLookup errorMessageLookup;

        /// <summary>
        /// Db utils.
        /// </summary>
        private DBUtils dbUtils;

        #endregion

        #region Properties
        
        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        private ILogger logger { get; }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="DBInvoiceNumberHistory" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="databaseConnectionFactory">The database connection factory.</param>
        public DBInvoiceNumberHistory(IProjectSettingStore settings, DatabaseConnectionFactory databaseConnectionFactory, ProjectData projectData, ILogger log = null)
        {
            // The settings store is kept rather than copied into fields, so each call reads the
            // table, column, partition and limit settings at call time.
            this.settings = settings;
            // Error texts for the RepositoryLookupException messages and log entries come from the
            // "ERR" message category.
            this.errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData, true);
            // dbUtils supplies both the connection string check and the open connections for the
            // "NUM" connection group.
            this.dbUtils = new DBUtils(databaseConnectionFactory, settings, projectData: projectData);
            // The logger may be null; Add logs through ?. so validation failures are then dropped
            // without any output.
            logger = log;
        }

        #endregion

        #region IInvoiceNumberHistory Implementation

        /// <summary>
        /// Gets the invoice numbers.
        /// </summary>
        /// <param name="vendorId">The vendor unique identifier.</param>
        /// <param name="documentType">Type of the document.</param>
        /// <param name="maxHits">The maximum hits.</param>
        /// <returns>List of string</returns>
        /// <exception cref="RepositoryLookupException">NUM:DBTableName is not set - check your Project Settings</exception>
        /// <exception cref="RepositoryLookupException">NUM:PartitionID is not set - check your Project Settings</exception>
        /// <exception cref="RepositoryLookupException"></exception>
        public List<string> GetInvoiceNumbers(string vendorId, string documentType, int maxHits)
        {
            // Returned as is, so the caller gets an empty list when no rows match.
            List<string> invoiceNumberList = new List<string>();
            // Quote characters are stripped and whitespace is trimmed before the emptiness test,
            // so a value of only quotes or spaces counts as not set.
            string invoiceNumberFile = settings.GetStringSetting("NUM", "DBTableName", "").Replace("\"", "").Replace("'", "").Trim();
            if (invoiceNumberFile == "")
            {
                //NUM:DBTableName is not set - check your Project Settings
                throw new RepositoryLookupException(errorMessageLookup.GetText(Constants.MessageID.WrongRepositoryConfiguration));
            }

            // The partition column name is required only when partitioning is switched on;
            // otherwise PartitionID may be missing.
            bool useVendorPartition = settings.GetBooleanSetting("NUM", "UseVendorPartition", false);
            string vendorPartition = settings.GetStringSetting("NUM", "PartitionID", null);
            if (useVendorPartition && string.IsNullOrEmpty(vendorPartition))
            {
                //NUM:Partition ID is not set - check your Project Settings
                throw new RepositoryLookupException(errorMessageLookup.GetText(209));
            }

            // The using block disposes the connection both on normal return and when the query
            // throws.
            using (IDatabaseConnection connection = dbUtils.GetConnectionByGroupName("NUM", "SQLConnectionGroup"))
            {
                 // Parameter order matters: vendorId becomes @0 and documentType becomes @1.
                 List<object> parameters = new List<object>();
                 parameters.Add(vendorId);
                parameters.Add(documentType);
				
                 // Example: with INVOICENUMBER=INVNO, VENDORID=VEND and DOCUMENTTYPE=DTYPE the
                 // text is "SELECT INVNO FROM <table> WHERE VEND = @0 AND DTYPE = @1 ".
                 string cmdText = "SELECT " +
                                         settings.GetStringSetting("NUM", "INVOICENUMBER", string.Empty) +
                                         " FROM " +
                                         invoiceNumberFile +
                                         " WHERE " +
                                         settings.GetStringSetting("NUM", "VENDORID", string.Empty) +
                                         " = @0 AND " +
                                         settings.GetStringSetting("NUM", "DOCUMENTTYPE", string.Empty) +
                                         " = @1 ";

                if (useVendorPartition)
                {
                    // Added third so that it binds to @2 in the clause appended on the next line.
                    parameters.Add(settings.ClientData.VendorPartition);
                    cmdText += " AND " + vendorPartition + " = @2 ";
                }
                try
                {
                    // The reader is disposed by its own using block before the connection is
                    // disposed.
                    using (DbDataReader rdr = connection.ExecuteQueryConnection(cmdText, parameters, null))
                    {
                        // The parameters are no longer needed once the query has run.
                        parameters.Clear();
                        string invoiceColumn = settings.GetSetting("NUM", "INVOICENUMBER").GetStringValue();
                        // The ordinal is resolved once by the configured column name; GetOrdinal
                        // throws if the result has no such column.
                        int invoiceColOrd = rdr.GetOrdinal(invoiceColumn);
						
                        // Read runs before the count test, so once maxHits entries are collected
                        // one more row is advanced and skipped; maxHits of zero or less yields an
                        // empty list. Example: maxHits 3 with 5 matching rows returns 3 entries.
                        while (rdr.Read() && invoiceNumberList.Count < maxHits)
                        {
                                // Each number is normalised by removing spaces and upper-casing,
                                // e.g. " ab 12 " becomes "AB12".
                                invoiceNumberList.Add(
                                    rdr.GetString(invoiceColOrd).Replace(" ", "").ToUpper());
                        }
                    }
                }
                catch (DbException exception)
                {
                    // The exception message is built from message 10, ": ", the database message
                    // and the suffix " (NUM)", and the DbException is kept as the inner exception.
                    throw new RepositoryLookupException(
                        errorMessageLookup.GetText(10) + ": " + exception.Message + " (NUM)",
                        exception);
                }
            }
            return invoiceNumberList;
        }

        /// <summary>
        /// Adds the invoice.
        /// </summary>
        /// <param name="invoiceNumber">The invoice number.</param>
        /// <param name="vendorId">The vendor id.</param>
        /// <param name="documentType">Type of the document.</param>
        /// <exception cref="RepositoryLookupException"></exception>
        public void Add(string invoiceNumber, string vendorId, string documentType)
        {
            bool useVendorPartition = false;
            int maxRecords;
            int invoiceCount = 0;
            string documentTypeParam;
            string invoiceNumberTable = null;
            string vendorIDColumn = null;
            string documentTypeColumn = null;
            string invoiceNumberColumn = null;
            string recIDColumn = null;
            string partitionIDColumn = null;
            // Each validation failure below appends its reason to this prefix, logs it and
            // returns.
            string logMessage = "Invoice number history update: ";

            // Inputs are checked in the order document type, invoice number, vendor ID; the first
            // missing one is logged and the method returns without throwing, so the caller sees no
            // failure.
            if (string.IsNullOrEmpty(documentType))
            {
                logMessage += "Missing parameter: Document Type";
                logger?.Error(logMessage);
                return;
            }

            if (string.IsNullOrEmpty(invoiceNumber))
            {
                logMessage += "Missing parameter: Invoice Number";
                logger?.Error(logMessage);
                return;
            }

            if (string.IsNullOrEmpty(vendorId))
            {
                logMessage += "Missing parameter: Vendor ID";
                logger?.Error(logMessage);
                return;
            }

            //Determine the max number of records for this vendor
            if (StringUtils.IsNumeric(settings.GetStringSetting("NUM", "MaxRecords", null), allowDecimals: false))
            {
                // Reached only when MaxRecords passes the integer-only numeric check, so the
                // conversion is expected to succeed.
                maxRecords = Convert.ToInt32(settings.GetStringSetting("NUM", "MaxRecords", null));
            }
            else
            {
                // Used when MaxRecords is missing or not a whole number.
                maxRecords = 20;
            }

            //Determine the correct manner in which to reference the documentType
            documentTypeParam = string.Empty;
            // The switch is case-sensitive: only exactly "INVOICE" or "CREDIT" looks up an alias
            // setting.
            switch (documentType)
            {
                case "INVOICE":
                    documentTypeParam = settings.GetStringSetting("NUM", "INVOICEALIAS", null);
                    break;
                case "CREDIT":
                    documentTypeParam = settings.GetStringSetting("NUM", "CREDITALIAS", null);
                    break;
                default:
                    break;
            }
            // Any other document type, or an empty alias setting, falls back to the raw
            // documentType.
            if (string.IsNullOrEmpty(documentTypeParam))
            {
                documentTypeParam = documentType;
            }

            //Get the invoice number table name and the columns
            invoiceNumberTable = settings.GetStringSetting("NUM", "DBTableName", string.Empty);
            // A missing table name is logged and the method returns, whereas GetInvoiceNumbers
            // throws for the same setting.
            if (string.IsNullOrEmpty(invoiceNumberTable))
            {
                logMessage += errorMessageLookup.GetText(Constants.MessageID.WrongRepositoryConfiguration);
                logger?.Error(logMessage);
                return;
            }
            else
            {
                // The table name is upper-cased here; quote characters are not stripped as they
                // are in GetInvoiceNumbers.
                invoiceNumberTable = invoiceNumberTable.ToUpper();
            }
			
            vendorIDColumn = settings.GetStringSetting("NUM", "VendorID", string.Empty);
            documentTypeColumn = settings.GetStringSetting("NUM", "DocumentType", string.Empty);
            invoiceNumberColumn = settings.GetStringSetting("NUM", "InvoiceNumber", string.Empty);
            recIDColumn = settings.GetStringSetting("NUM", "RecID", string.Empty);
            partitionIDColumn = settings.GetStringSetting("NUM", "PartitionID", string.Empty);

            // These four columns are always needed; the partition column is checked later and only
            // when partitioning is on.
            if (string.IsNullOrEmpty(vendorIDColumn) || string.IsNullOrEmpty(documentTypeColumn) ||
                string.IsNullOrEmpty(invoiceNumberColumn) || string.IsNullOrEmpty(recIDColumn))
            {
                logMessage += errorMessageLookup.GetText(Constants.MessageID.WrongRepositoryConfiguration);
                logger?.Error(logMessage);
                return;
            }

            try
            {
                // Read inside the try so a settings failure is handled by the same catch blocks as
                // the database work.
                useVendorPartition = settings.GetSetting("NUM", "UseVendorPartition").GetBooleanValue();
                // The connection string is checked before any connection is opened; an empty one
                // raises message 211.
                if (string.IsNullOrEmpty(dbUtils.GetConnectionString("NUM", "SQLConnectionGroup")))
                {
                    throw new RepositoryLookupException(errorMessageLookup.GetText(211));
                }

                if (useVendorPartition && string.IsNullOrEmpty(partitionIDColumn))
                {
                    //NUM:Partition ID is not set - check your Project Settings
                    throw new RepositoryLookupException(errorMessageLookup.GetText(209));
                }

                if (useVendorPartition)
                {
                    // Message 210 carries a %CLT placeholder, which is replaced with the client
                    // ID.
                    if (string.IsNullOrEmpty(settings.ClientData.VendorPartition.ToString()))
                    {
                        throw new RepositoryLookupException(errorMessageLookup.GetText(210)
                            .Replace("%CLT", settings.ClientData.ClientID.ToString()));
                    }
                }

                // One connection serves the count, the deletes and the insert.
                using (IDatabaseConnection connection = dbUtils.GetConnectionByGroupName("NUM", "SQLConnectionGroup"))
                {
                    List<object> sqlParameters = new List<object>();
                    sqlParameters.Add(vendorId);
                    // The count filters on the same raw documentType that the delete and insert
                    // below use, so all three refer to the same rows.
                    sqlParameters.Add(documentType);

                    //Determine how many Invoice Numbers are for this Vendor ID
                    string sqlQuery = "SELECT COUNT(1) AS CNT FROM " +
                              invoiceNumberTable +
                              " WHERE " +
                              vendorIDColumn +
                              " = @0 AND " +
                              documentTypeColumn +
                              "= @1 ";

                    if (useVendorPartition)
                    {
                        sqlParameters.Add(settings.ClientData.VendorPartition.ToString());
                        sqlQuery += " AND " + partitionIDColumn + " = @2 ";
                    }

                    // The count covers only rows with the same vendor, document type and, if
                    // enabled, partition.
                    invoiceCount = Convert.ToInt32(connection.ExecuteScalarFunction(sqlQuery, sqlParameters));

                    // Trims so that after the insert the count equals maxRecords. Example:
                    // maxRecords 20 and count 22 run three deletes (22→21→20→19), then the insert
                    // brings it back to 20.
                    while (maxRecords - 1 < invoiceCount) //If at max, delete oldest record but one less than max
                    {
                        sqlParameters.Clear();
                        sqlParameters.Add(vendorId);
                        sqlParameters.Add(documentType);

                        if (useVendorPartition)
                        {
                            sqlParameters.Add(settings.ClientData.VendorPartition);
                            // Each delete removes the single row whose RecID is the smallest among
                            // this vendor's rows of this document type within the partition.
                            sqlQuery = "DELETE FROM "
                                       + invoiceNumberTable
                                       + " WHERE "
                                       + recIDColumn
                                       + " = (Select MIN("
                                       + recIDColumn
                                       + ") FROM "
                                       + invoiceNumberTable
                                       + " WHERE "
                                       + vendorIDColumn
                                       + " = @0 AND "
                                       + documentTypeColumn
                                       + " = @1 AND "
                                       + partitionIDColumn
                                       + " = @2)";
                        }
                        else
                        {
                            // Same delete as above, without the partition filter.
                            sqlQuery = "DELETE FROM "
                                       + invoiceNumberTable
                                       + " WHERE "
                                       + recIDColumn
                                       + " = (Select MIN("
                                       + recIDColumn
                                       + ") FROM "
                                       + invoiceNumberTable
                                       + " WHERE "
                                       + vendorIDColumn
                                       + " = @0 AND "
                                       + documentTypeColumn
                                       + " = @1)";
                        }

                        // One row is deleted per pass.
                        connection.ExecuteNonQueryConnection(sqlQuery, sqlParameters);
                        sqlParameters.Clear();
                        // The count is decremented in memory rather than requeried, so the loop
                        // always runs exactly count minus maxRecords plus one times.
                        invoiceCount--;
                    }
                    // Cleared so the insert's parameters start again at @0.
                    sqlParameters.Clear();

                    //Insert the new invoice number record
                    if (useVendorPartition) // Add partition as well
                    {
                        sqlParameters.Add(vendorId);
                        sqlParameters.Add(documentType);
                        sqlParameters.Add(invoiceNumber);
                        sqlParameters.Add(settings.ClientData.VendorPartition);

                        // Column names go through the connection's FormatColumnName here, but not
                        // in the count or delete queries; RecID is not supplied in the insert.
                        sqlQuery = "INSERT INTO " + invoiceNumberTable
                                       + " ("
                                       + connection.FormatColumnName(vendorIDColumn) + ","
                                       + connection.FormatColumnName(documentTypeColumn) + ","
                                       + connection.FormatColumnName(invoiceNumberColumn) + ","
                                       + connection.FormatColumnName(partitionIDColumn) + ")"
                                       + "values (@0, @1, @2, @3)";
                    }
                    else
                    {
                        sqlParameters.Add(vendorId);
                        sqlParameters.Add(documentType);
                        sqlParameters.Add(invoiceNumber);

                        // Same insert as above, without the partition column.
                        sqlQuery = "INSERT INTO " + invoiceNumberTable
                                       + " ("
                                       + connection.FormatColumnName(vendorIDColumn) + ","
                                       + connection.FormatColumnName(documentTypeColumn) + ","
                                       + connection.FormatColumnName(invoiceNumberColumn) + ")"
                                       + "values (@0, @1, @2)";
                    }

                    // The row is inserted only after the trimming loop has finished.
                    connection.ExecuteNonQueryConnection(sqlQuery, sqlParameters);
                    sqlParameters.Clear();
                }
            }
            catch (RepositoryLookupException)
            {
                // Configuration errors raised above propagate unchanged instead of being caught by
                // the DbException handler.
                throw;
            }
            catch (DbException ex)
            {
                // Database errors are wrapped with their own message only, without the message-10
                // prefix and " (NUM)" suffix used in GetInvoiceNumbers.
                throw new RepositoryLookupException(ex.Message, ex);
            }
        }

        #endregion
    }
}
