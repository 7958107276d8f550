/*
 * Tests whether a value occurs in one column of one SAP table, both fixed per instance by the
 * constructor, using the configurable table-read RFC (RFC_READ_TABLE by default). Exists strips
 * quotes from the value and clears the function's OPTIONS, FIELDS and DATA tables. It then
 * requests the configured field with a WHERE on that same field, invokes the function, and reports
 * whether any row came back. The errorNumbers marker set before each risky step tells the
 * RfcBaseException handler which message to put in the RepositoryLookupException.
 */
using ICAL.Framework.Logger;
using ICAL.Framework.SAP;
using ICAL.Framework.Settings;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using SAP.Middleware.Connector;
using System;

namespace ICAL.Invoices.SAP
{
    /// <summary>
    /// Checks if a value exists in an SAP table. e.g. tax code exists in table T007A in a certain field
    /// </summary>
    public class SAPValueChecker : IValueChecker, ISAPComponent
    {
        private IProjectSettingStore settings;
        private SAPConnectionFactory sap;
        private ProjectData projectData;
        private ILogger logger;
        private ErrorNumbers errorNumbers;
        private TextMessageLookup errorTextLookup;
        private string category = null;
        /// <summary>
        /// sapTable and sapField are fixed for the instance; sapField is both the column returned
        /// and the column matched in OPTIONS.
        /// </summary>
        private string sapTable = null;
        private string sapField = null;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">Object which provides access to the settings for the project</param>
        /// <param name="logger">Object providing access to the log object</param>
        /// <param name="category">The category of the value to be found</param>
        /// <param name="sapTable">The table in SAP to obtain the value</param>
        /// <param name="sapField">The column in the SAP table to obtain the value</param>
        public SAPValueChecker(IProjectSettingStore settings, SAPConnectionFactory sapFactory, ProjectData projectData, ILogger logger, string category, string sapTable, string sapField)
        {
            this.settings = settings;
            this.sap = sapFactory;
            this.projectData = projectData;
            this.logger = logger;
            this.category = category;
            this.sapTable = sapTable;
            this.sapField = sapField;

            errorNumbers = new ErrorNumbers();
            errorTextLookup = new TextMessageLookup(settings, "ERR", this.projectData, true);
        }
        
        /// <summary>
        /// Checks if the provided value is present in the table and column as configured.
        /// </summary>
        /// <param name="value">The value to be looked up and replaced with the value found.</param>
        /// <returns>True or false depending if the value is found</returns>
        public bool Exists(ref string value)
        {
            ISAPConnection sapConnection = null;
            IRfcFunction rfcReadTableFunctionToExecute = null;
            string rfcReadTableFunction = null;

            // The result starts true, but every path below overwrites it: false for empty input or
            // no rows, true for one or more rows.
            bool exists = true;
            // Null or empty input returns false without contacting SAP and leaves the caller's
            // variable as it was.
            if (!string.IsNullOrEmpty(value))
            {
                // Because value is passed by ref, the caller's variable keeps the quote-stripped
                // text even if the lookup later throws; e.g. AB'C comes back as ABC.
                value = value.Replace("\"", string.Empty);
                value = value.Replace("'", string.Empty);

                try
                {
                    errorNumbers.SetErrorNumber(1);
                    sapConnection = sap.GetSAPConnection();
                    errorNumbers.ResetErrorNumber();
                    rfcReadTableFunction = settings.GetStringSetting(CategoryNames.SAP, SettingNames.RFCReadTableFunction, "RFC_READ_TABLE");
                    errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_NO_SAP_CONNECTION);
                    rfcReadTableFunctionToExecute = sapConnection.GetRFCFunction(rfcReadTableFunction);
                    errorNumbers.ResetErrorNumber();
                    rfcReadTableFunctionToExecute.SetValue("QUERY_TABLE", sapTable);

                    // Cleaning the RFC table
                    for (int i = rfcReadTableFunctionToExecute.GetTable("OPTIONS").RowCount - 1; i >= 0; i--)
                    {
                        // Deleting from the end keeps the remaining indexes stable; the tables
                        // must be empty so index 0 below is the row just inserted.
                        rfcReadTableFunctionToExecute.GetTable("OPTIONS").Delete(i);
                    }
                    for (int i = rfcReadTableFunctionToExecute.GetTable("FIELDS").RowCount - 1; i >= 0; i--)
                    {
                        rfcReadTableFunctionToExecute.GetTable("FIELDS").Delete(i);
                    }
                    for (int i = rfcReadTableFunctionToExecute.GetTable("DATA").RowCount - 1; i >= 0; i--)
                    {
                        rfcReadTableFunctionToExecute.GetTable("DATA").Delete(i);
                    }

                    IRfcTable rfcTable = rfcReadTableFunctionToExecute.GetTable("FIELDS");
                    rfcTable.Insert();
                    rfcTable[0].SetValue("FIELDNAME", sapField);

                    IRfcTable rfcTable2 = rfcReadTableFunctionToExecute.GetTable("OPTIONS");
                    rfcTable2.Insert();
                    // The WHERE text is the field name followed by the value in single quotes;
                    // with sapField X and value 12 it reads X = '12'.
                    rfcTable2[0].SetValue("TEXT", sapField + " = '" + value + "'");
                    errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_INVOCATION);
                    rfcReadTableFunctionToExecute.Invoke(sapConnection.SAPDestination);
                    errorNumbers.ResetErrorNumber();

                    // Any number of rows counts as found; the returned data itself is not read.
                    if (rfcReadTableFunctionToExecute.GetTable("DATA").RowCount > 0)
                    {
                        exists = true;
                    }
                    else
                    {
                        exists = false;
                    }
                }
                catch (RfcCommunicationException communicationException)
                {
                    // Must stay ahead of the RfcBaseException handler, since it is a derived type.
                    throw new RepositoryLookupException(errorTextLookup.GetText(ErrorNumbers.ERROR_NO_SAP_CONNECTION), communicationException);
                }

                catch (SAPConfigurationParameterMissingException sapConfigParameterException)
                {
                    throw new RepositoryLookupException(errorTextLookup.GetText(ErrorNumbers.ERROR_NO_SAP_CONNECTION) + ": " + sapConfigParameterException.Message);
                }

                catch (RfcBaseException rfce)
                {
                    switch (errorNumbers.ErrorNumber)
                    {
                        case ErrorNumbers.ERROR_NO_SAP_CONNECTION:
                            // Only with the default function name is the read-problem text used; a
                            // configured custom name keeps the RFC message.
                            if (rfcReadTableFunction.Equals("RFC_READ_TABLE"))
                            {
                                rfcReadTableFunctionToExecute = null;
                                throw new RepositoryLookupException(errorTextLookup.GetText(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM) + ": " + sapTable, rfce);

                            }
                            throw new RepositoryLookupException(rfce.Message + ": " + sapTable, rfce);
                        case ErrorNumbers.ERROR_SAP_RFC_FUNCTION_INVOCATION:
                            throw new RepositoryLookupException(rfce.Message + ": RFC_READ_TABLE (" + sapTable + ")", rfce);
                        default:
                            throw new RepositoryLookupException(rfce.Message, rfce);
                    }
                }
            }
            else
            {
                exists = false;
            }
            
            

            return exists;
        }
    }
}
