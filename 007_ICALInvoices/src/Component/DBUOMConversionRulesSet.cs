/*
 * Looks up a unit-of-measure conversion rule for one material in a database table whose table and
 * column names come from the UOM settings section. GetUOMConversionRule first maps the UOM to its
 * ISO code and then reads and checks the configured names. It queries by material and ISO code,
 * optionally limited to the client's PO partition, and builds a rule from the first matching row.
 * An ErrorNumbers instance marks which database step is running, so a DbException can be turned
 * into a RepositoryLookupException with a message for that step. A blank UOM or a query with no
 * matching row yields null.
 */
namespace ICAL.Invoices.Component
{
    using ICAL.Framework.Database;
    using ICAL.Framework.Logger;
    using ICAL.Invoices.Data;
    using ICAL.Invoices.Util;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    public class DBUOMConversionRulesSet : IUOMConversionRulesSet
    {
        private IProjectSettingStore settings;
        private DatabaseConnectionFactory dbConnectionFactory;
        private ILogger logger;
        private ProjectData projectData;
        private IISOCodeLookup isoCodeLookup;
        private TextMessageLookup errorMessageLookup;
        /// <summary>
        /// Holds the number of the database step in progress; the catch block in
        /// GetUOMConversionRule reads it to choose the error text it reports.
        /// </summary>
        private ErrorNumbers errorNumbers;

        public DBUOMConversionRulesSet(IProjectSettingStore settings, DatabaseConnectionFactory dbConnectionFactory, ProjectData projectData, ILogger logger, IISOCodeLookup isoCodeLookup)
        {
            this.settings = settings;
            this.dbConnectionFactory = dbConnectionFactory;
            this.projectData = projectData;
            this.logger = logger;
            this.isoCodeLookup = isoCodeLookup;
            this.errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData, true);
            this.errorNumbers = new ErrorNumbers();
        }

        /// <summary>
        /// Turns a column value's text into a float, and null or empty text gives 0. Other text
        /// goes through float.Parse, so it follows the current culture's number format and throws
        /// on text that is not a number.
        /// </summary>
        private float ConvertToFloat(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return 0f;
            }
            return float.Parse(number);
        }

        /// <summary>
        /// Returns null when UOM is null or empty, or when no row matches. Otherwise it returns a
        /// rule holding the material (quotes removed, trimmed), the UOM as passed in, the base UOM
        /// and both ratios. A missing material or a missing setting throws
        /// RepositoryLookupException.
        /// </summary>
        public UOMConversionRule GetUOMConversionRule(string material, string UOM)
        {
            UOMConversionRule rule = null;
            string baseUOM = null;
            float conversionNomRatio = 0f;
            float conversionDenRatio = 0f;
            string sqlCommand = null;
            int whichColumn;
            bool logInfo = false;
            if (!string.IsNullOrEmpty(UOM))
            {
                // Logging is switched by the LPR ActivateLog setting; when it is off, nothing
                // below is written to the logger and DBUtils is created without one.
                logInfo = settings.GetSetting("LPR", "ActivateLog").GetBooleanValue();
                // The query matches on the ISO code for the UOM, not on the UOM text itself;
                // single quotes are stripped and spaces trimmed before it becomes parameter @1.
                string isoCode = this.isoCodeLookup.GetISOCode(UOM, "UOM").Replace("'", string.Empty).Trim();
                if (logInfo)
                {
                    logger.Info("Checking for UOM conversion ratios in database...");
                }
                // The material is checked only after the ISO lookup, so an empty material still
                // triggers that lookup before message 138 is thrown.
                if (string.IsNullOrEmpty(material))
                {
                    if (logInfo)
                    {
                        logger.Info(errorMessageLookup.GetText(138, null));
                    }
                    throw new RepositoryLookupException(errorMessageLookup.GetText(138, null));
                }
                else
                {
                    material = material.Replace("'", string.Empty).Trim();
                }
                // The table and column names read below are concatenated into the SQL text rather
                // than passed as parameters, and each has its single quotes removed first.
                string conversionFileSource = settings.GetStringSetting("UOM", "DBTableName", "");
                if (conversionFileSource != null)
                {
                    conversionFileSource = conversionFileSource.Replace("'", string.Empty);
                }
                bool usePortFieldMode = settings.GetBooleanSetting("UOM", "UsePOPartition", false);
                string sFieldName = settings.GetStringSetting("UOM", "PartitionID", (string)null);
                if (sFieldName != null)
                {
                    sFieldName = sFieldName.Replace("'", string.Empty);
                }
                string dbMatnr = settings.GetStringSetting("UOM", "DBMaterialNo", "");
                if (dbMatnr != null)
                {
                    dbMatnr = dbMatnr.Replace("'", string.Empty);
                }
                string dbBasicUOM = settings.GetStringSetting("UOM", "DBBaseUOM", "");
                if (dbBasicUOM != null)
                {
                    dbBasicUOM = dbBasicUOM.Replace("'", string.Empty);
                }
                string dbExternalUOM = settings.GetStringSetting("UOM", "DBExternalUOM", "");
                if (dbExternalUOM != null)
                {
                    dbExternalUOM = dbExternalUOM.Replace("'", string.Empty);
                }
                string dbNumerator = settings.GetStringSetting("UOM", "DBNumerator", "");
                if (dbNumerator != null)
                {
                    dbNumerator = dbNumerator.Replace("'", string.Empty);
                }
                string dbDenominator = settings.GetStringSetting("UOM", "DBDenominator", "");
                if (dbDenominator != null)
                {
                    dbDenominator = dbDenominator.Replace("'", string.Empty);
                }
                // Checks run in a fixed order: table, partition column (only when UsePOPartition
                // is on), material column, external UOM column, numerator, denominator, base UOM.
                // The first missing name throws its message, and the later names are not checked.
                if (string.IsNullOrEmpty(conversionFileSource))
                {
                    if (logInfo)
                    {
                        logger.Info(errorMessageLookup.GetText(110, null));
                    }
                    throw new RepositoryLookupException(errorMessageLookup.GetText(110, null));
                }
                if (usePortFieldMode && string.IsNullOrEmpty(sFieldName))
                {
                    if (logInfo)
                    {
                        logger.Info(errorMessageLookup.GetText(856, null));
                    }
                    throw new RepositoryLookupException(errorMessageLookup.GetText(856, null));
                }
                if (string.IsNullOrEmpty(dbMatnr))
                {
                    if (logInfo)
                    {
                        logger.Info(errorMessageLookup.GetText(111, null));
                    }
                    throw new RepositoryLookupException(errorMessageLookup.GetText(111, null));
                }
                if (string.IsNullOrEmpty(dbExternalUOM))
                {
                    if (logInfo)
                    {
                        logger.Info(errorMessageLookup.GetText(112, null));
                    }
                    throw new RepositoryLookupException(errorMessageLookup.GetText(112, null));
                }
                if (string.IsNullOrEmpty(dbNumerator))
                {
                    if (logInfo)
                    {
                        logger.Info(errorMessageLookup.GetText(113, null));
                    }
                    throw new RepositoryLookupException(errorMessageLookup.GetText(113, null));
                }
                if (string.IsNullOrEmpty(dbDenominator))
                {
                    if (logInfo)
                    {
                        logger.Info(errorMessageLookup.GetText(114, null));
                    }
                    throw new RepositoryLookupException(errorMessageLookup.GetText(114, null));
                }
                if (string.IsNullOrEmpty(dbBasicUOM))
                {
                    if (logInfo)
                    {
                        logger.Info(errorMessageLookup.GetText(115, null));
                    }
                    throw new RepositoryLookupException(errorMessageLookup.GetText(115, null));
                }

                List<object> commandInputValues = null;
                DBUtils db = new DBUtils(dbConnectionFactory, settings, projectData, logInfo ? logger : null);
                try
                {
                    // Step 1 covers opening the connection; a DbException raised there is reported
                    // as message 10 with ": UOM" appended.
                    this.errorNumbers.SetErrorNumber(1);
                    // Open connection
                    using (IDatabaseConnection dbConn = db.GetConnectionByGroupName("TAX", "PlantSQLConnectionGroup"))
                    {
                        // Check UOM Conversion Rules
                        commandInputValues = new List<object>();
                        commandInputValues.Add(material);
                        commandInputValues.Add(isoCode);
                        this.errorNumbers.ResetErrorNumber();
                        // Example: table T, material column M and external UOM column E give
                        // SELECT * FROM T WHERE M = @0 AND E = @1, where @0 is the material and @1
                        // the ISO code.
                        sqlCommand = "SELECT * FROM " + conversionFileSource + " WHERE " + dbMatnr + " = @0 AND " + dbExternalUOM + " = @1 ";
                        // With partition mode on, a third condition is appended, and the client's
                        // POPartition as a string becomes @2, matching the order in which values
                        // were added to the list.
                        if (usePortFieldMode)
                        {
                            sqlCommand += " AND " + sFieldName + " = @2 ";
                            commandInputValues.Add(this.settings.ClientData.POPartition.ToString());
                        }
                        // Step 2 covers running the query; if it fails, the error message carries
                        // the SQL text.
                        this.errorNumbers.SetErrorNumber(2);
                        using (DbDataReader dbDataReader = dbConn.ExecuteQueryConnection(sqlCommand, commandInputValues))
                        {
                            this.errorNumbers.ResetErrorNumber();
                            commandInputValues.Clear();
                            // Only the first row is read, and any further matching rows are
                            // ignored; when there is no row, rule stays null.
                            if ((dbDataReader != null) && dbDataReader.HasRows && dbDataReader.Read())
                            {

                                // Assigning UOM Conversion Rules

                                // 1) Conversion Numerator Ratio
                                this.errorNumbers.SetErrorNumber(117);
                                whichColumn = dbDataReader.GetOrdinal(dbNumerator);
                                // A DB null numerator leaves the ratio at 0; for example, a column
                                // holding 3 gives 3f. The denominator below follows the same rule.
                                if (!dbDataReader.IsDBNull(whichColumn))
                                {
                                    conversionNomRatio = ConvertToFloat(dbDataReader.GetValue(whichColumn).ToString());
                                }
                                this.errorNumbers.ResetErrorNumber();

                                // 2) Conversion Denominator Ratio
                                this.errorNumbers.SetErrorNumber(118);
                                whichColumn = dbDataReader.GetOrdinal(dbDenominator);
                                if (!dbDataReader.IsDBNull(whichColumn))
                                {
                                    conversionDenRatio = ConvertToFloat(dbDataReader.GetValue(whichColumn).ToString());
                                }
                                this.errorNumbers.ResetErrorNumber();

                                // 3) Basic Unit of Measure
                                this.errorNumbers.SetErrorNumber(119);
                                // Example: a base UOM column holding " kg " becomes "KG"; a DB
                                // null leaves baseUOM null.
                                whichColumn = dbDataReader.GetOrdinal(dbBasicUOM);
                                if (!dbDataReader.IsDBNull(whichColumn))
                                {
                                    baseUOM = dbDataReader.GetValue(whichColumn).ToString().ToUpper().Trim();
                                }
                                this.errorNumbers.ResetErrorNumber();
                                // Text that is empty after trimming is stored as null, so the rule
                                // never carries an empty base UOM.
                                if (baseUOM == string.Empty)
                                {
                                    baseUOM = null;
                                }

                                // The rule keeps the UOM as passed in, not the ISO code used in
                                // the query.
                                rule = new UOMConversionRule(material, UOM, baseUOM, conversionNomRatio, conversionDenRatio);
                            }
                        }
                    }
                }
                catch (RepositoryLookupException)
                {
                    // A RepositoryLookupException raised inside the try is rethrown unchanged
                    // instead of reaching the DbException handler.
                    throw;
                }
                catch (DbException e)
                {
                    // The switch reads the step number set before the failing step. Steps 117 to
                    // 119 map to the message with the same number, and any other value wraps only
                    // the database message.
                    switch (this.errorNumbers.ErrorNumber)
                    {
                        case 1:
                            if (logInfo)
                            {
                                logger.Info(errorMessageLookup.GetText(10, null) + ": UOM");
                            }
                            throw new RepositoryLookupException(errorMessageLookup.GetText(10, null) + ": UOM", e);
                        case 2:
                            if (logInfo)
                            {

                                logger.Info(e.Message);
                                this.logger.Info(sqlCommand);
                            }
                            throw new RepositoryLookupException(e.Message + System.Environment.NewLine + sqlCommand, e);
                        case 117:
                            if (logInfo)
                            {
                                logger.Info(errorMessageLookup.GetText(117, null));
                            }
                            throw new RepositoryLookupException(errorMessageLookup.GetText(117, null), e);
                        case 118:
                            if (logInfo)
                            {
                                logger.Info(errorMessageLookup.GetText(118, null));
                            }
                            throw new RepositoryLookupException(errorMessageLookup.GetText(118, null), e);
                        case 119:
                            if (logInfo)
                            {
                                logger.Info(errorMessageLookup.GetText(119, null));
                            }
                            throw new RepositoryLookupException(errorMessageLookup.GetText(119, null), e);
                        default:
                            throw new RepositoryLookupException(e.Message, e);
                    }
                }
            }
            return rule;
        }
    }
}
