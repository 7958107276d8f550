/*
 * Reads the table named by the MSC DBTableName setting over the MSC SQLConnectionGroup connection
 * and turns each row into a MiscAccData. Eight fixed columns are copied into it as upper-case
 * text. When the table has a POPartition column, rows tagged with a partition other than the
 * client's are skipped, while untagged rows are kept. A missing table name is logged and yields an
 * empty list instead of an error. Database errors become RepositoryLookupException.
 */
namespace ICAL.Invoices.Component
{
    using ICAL.Framework.Database;
    using ICAL.Framework.Logger;
    using ICAL.Invoices.Data;
    using ICAL.Invoices.Util;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    public class MiscAccDataLookup : IMiscAccDataLookup
    {
        private IProjectSettingStore settings;

        private TextMessageLookup errorMessageLookup;

        private DBUtils dbUtils;

        private ILogger logger;

        public MiscAccDataLookup(IProjectSettingStore settings, DatabaseConnectionFactory dbConnectionFactory,
            ProjectData projectData, ILogger logger)
        {
            this.logger = logger;
            // DBUtils is built without a logger; the logger field is used only for the
            // missing-table message below.
            dbUtils = new DBUtils(dbConnectionFactory, settings, projectData, null);
            this.settings = settings;
            errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData, true);
        }

        /// <summary>
        /// Returns a new list on each call, with rows in reader order. The list is empty when the
        /// table name is missing or no rows are kept.
        /// </summary>
        public List<MiscAccData> GetMiscAccData()
        {
            var miscAccDatas = new List<MiscAccData>();

            var dBTableName = settings.GetStringSetting("MSC", "DBTableName", null);
            if (string.IsNullOrEmpty(dBTableName))
            {
                logger.Info(errorMessageLookup.GetText(Constants.MessageID.WrongRepositoryConfiguration, null));
                return miscAccDatas;
            }

            try
            {

                using (IDatabaseConnection dbconn = dbUtils.GetConnectionByGroupName("MSC", "SQLConnectionGroup"))
                {
                    // The table name goes straight into the SQL text, and the query takes no
                    // parameters.
                    var sqlCmdStr = "SELECT * FROM " + dBTableName;

                    using (DbDataReader reader = dbconn.ExecuteQueryConnection(sqlCmdStr, null))
                    {
                        int whichCol;
                        // Checked once for the whole result set; for tables without the column,
                        // every row is loaded.
                        var isColumnExist = DBUtils.HasColumn(reader, "POPartition");
                        while (reader.Read())
                        {
                            if (isColumnExist)
                            {
                                whichCol = reader.GetOrdinal("POPartition");
                                // Example with client partition 5: a row holding 7 is skipped, a
                                // row holding 5 is kept, and a row holding NULL or empty text is
                                // kept.
                                if (!reader.IsDBNull(whichCol))
                                {
                                    var fieldValue = reader.GetValue(whichCol).ToString();
                                    if (!string.IsNullOrEmpty(fieldValue))
                                    {
                                        if (fieldValue != settings.ClientData.POPartition.ToString())
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }

                            // Unlike the partition column, the eight columns below have no
                            // existence check, so GetOrdinal needs each one to be present. A DB
                            // null leaves the matching property at its default.
                            var miscAccData = new MiscAccData();

                            //assign Company Code value
                            whichCol = reader.GetOrdinal("COMPANYCODE");
                            if (!reader.IsDBNull(whichCol))
                            {
                                miscAccData.CompCode = reader.GetValue(whichCol).ToString().ToUpper();
                            }
                            //assign Category Name value
                            whichCol = reader.GetOrdinal("CATEGORY");
                            if (!reader.IsDBNull(whichCol))
                            {
                                miscAccData.Category = reader.GetValue(whichCol).ToString().ToUpper();
                            }
                            //assign Plant value
                            whichCol = reader.GetOrdinal("PLANT");
                            if (!reader.IsDBNull(whichCol))
                            {
                                miscAccData.Plant = reader.GetValue(whichCol).ToString().ToUpper();
                            }
                            //assign Line Type value
                            whichCol = reader.GetOrdinal("LINETYPE");
                            if (!reader.IsDBNull(whichCol))
                            {
                                miscAccData.LineType = reader.GetValue(whichCol).ToString().ToUpper();
                            }
                            //assign Cost Center Value
                            whichCol = reader.GetOrdinal("COSTCENTER");
                            if (!reader.IsDBNull(whichCol))
                            {
                                miscAccData.CostCenter = reader.GetValue(whichCol).ToString().ToUpper();
                            }
                            //assign GL Account Value
                            whichCol = reader.GetOrdinal("GLACCOUNT");
                            if (!reader.IsDBNull(whichCol))
                            {
                                miscAccData.GLAccount = reader.GetValue(whichCol).ToString().ToUpper();
                            }
                            //assign Profit Center Value
                            whichCol = reader.GetOrdinal("PROFITCENTER");
                            if (!reader.IsDBNull(whichCol))
                            {
                                miscAccData.ProfitCenter = reader.GetValue(whichCol).ToString().ToUpper();
                            }
                            //assign Tax Code Value
                            whichCol = reader.GetOrdinal("TAXCODE");
                            if (!reader.IsDBNull(whichCol))
                            {
                                miscAccData.TaxCode = reader.GetValue(whichCol).ToString().ToUpper();
                            }
                            miscAccDatas.Add(miscAccData);
                        }
                    }
                }
            }
            catch (RepositoryLookupException)
            {
                // rethrow as is, to preserve original error message
                throw;
            }
            catch (DbException e)
            {
                // Database failures are rewrapped as RepositoryLookupException with the same
                // message, keeping the original as the inner exception.
                throw new RepositoryLookupException(e.Message, e);
            }
            return miscAccDatas;
        }
    }
}
