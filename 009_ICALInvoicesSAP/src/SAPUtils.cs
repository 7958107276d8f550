/*
 * Three independent SAP lookups, each built on the same configurable table-read RFC
 * (RFC_READ_TABLE by default). CheckForDownpayment scans LFC3 rows for a vendor and company code,
 * ConvertWBSElementToInternal maps a POSID to its PSPNR in PRPS, and ReadConditionVendors gathers
 * LIFNR values from KONV for a condition key. Each method gets a connection from the factory,
 * empties the function's OPTIONS, FIELDS and DATA tables, adds its field list and WHERE text,
 * invokes, and reads the DATA rows. The shared errorNumbers marker is set before a step that can
 * fail, and each RfcBaseException handler switches on it to choose the RepositoryLookupException
 * message.
 */
using ICAL.Framework.Logger;
using ICAL.Framework.SAP;
using ICAL.Framework.Settings;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using SAP.Middleware.Connector;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ICAL.Invoices.SAP
{
    /// <summary>
    /// Collection of SAP lookup methods for down payments, WBS elements and condition vendors
    /// </summary>
    public class SAPUtils : IERPUtils, ISAPComponent
    {
        private IProjectSettingStore settings;
        private SAPConnectionFactory sap;
        private ProjectData projectData;
        private ILogger logger;
        /// <summary>
        /// Shared by all three methods on this instance; a handler can rely on it only for steps
        /// that set it before running and reset it afterwards.
        /// </summary>
        private ErrorNumbers errorNumbers;
        /// <summary>
        /// Built once from the ERR texts and used for the connection and read-problem messages of
        /// all three lookups.
        /// </summary>
        private TextMessageLookup errorTextLookup;

        /// <summary>
        /// Constructor for the SAPUtils class
        /// </summary>
        /// <param name="settings">Object which provides access to the settings for the project</param>
        /// <param name="logger">Object providing access to the log object</param>
        public SAPUtils(IProjectSettingStore settings, SAPConnectionFactory sap, ProjectData projectData, ILogger logger)
        {
            this.settings = settings;
            this.sap = sap;
            this.projectData = projectData;
            this.logger = logger;
            errorTextLookup = new TextMessageLookup(settings, "ERR", projectData, true);
            errorNumbers = new ErrorNumbers();
        }

        /// <summary>
        /// Method used to check if a down payment exists in SAP for a vendor
        /// </summary>
        /// <returns>True or False</returns>
        public bool CheckForDownpayment(string vendorID, string companyCode)
        {
            // Stays false unless a row whose GJAHR is this year or last year shows a nonzero
            // balance.
            bool foundDownpayment = false;
            ISAPConnection sapConnection = null;
            IRfcFunction readTableFunction = null;
            string rfcReadTableFunctionName = null;
            IRfcTable table;
            // Taken from the local clock once per call; with current year Y, only GJAHR values Y
            // and Y-1 are considered.
            int currentYear = DateTime.Now.Year;

            try
            {
                errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_NO_SAP_CONNECTION);
                sapConnection = sap.GetSAPConnection();
                errorNumbers.ResetErrorNumber();

                rfcReadTableFunctionName = settings.GetStringSetting(CategoryNames.SAP, SettingNames.RFCReadTableFunction, "RFC_READ_TABLE");
                readTableFunction = sapConnection.GetRFCFunction(rfcReadTableFunctionName);
                readTableFunction.SetValue("QUERY_TABLE", "LFC3");

                // Cleaning the RFC table
                for (int i = readTableFunction.GetTable("OPTIONS").RowCount - 1; i >= 0; i--)
                {
                    // Deleting from the end keeps the remaining indexes stable; the tables must
                    // start empty so table[0] to table[3] below are exactly the rows just
                    // inserted.
                    readTableFunction.GetTable("OPTIONS").Delete(i);
                }
                for (int i = readTableFunction.GetTable("FIELDS").RowCount - 1; i >= 0; i--)
                {
                    readTableFunction.GetTable("FIELDS").Delete(i);
                }
                for (int i = readTableFunction.GetTable("DATA").RowCount - 1; i >= 0; i--)
                {
                    readTableFunction.GetTable("DATA").Delete(i);
                }

                table = readTableFunction.GetTable("FIELDS");
                // The order of these inserts is the order of data[] below, so reordering them
                // breaks the index mapping used by the balance check.
                table.Insert();
                table.Insert();
                table.Insert();
                table.Insert();
                table[0].SetValue("FIELDNAME", "SALDV");
                table[1].SetValue("FIELDNAME", "SOLLL");
                table[2].SetValue("FIELDNAME", "HABNL");
                table[3].SetValue("FIELDNAME", "GJAHR");

                table = readTableFunction.GetTable("OPTIONS");
                table.Insert();
                // Both caller values have their quotes doubled by EscapeQuotes so each stays one
                // literal; the SHBKZ = 'A' condition is fixed.
                table[0].SetValue("TEXT", "LIFNR = '" + EscapeQuotes(vendorID) + "' AND BUKRS = '" + EscapeQuotes(companyCode) + "' AND SHBKZ = 'A'");

                errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_INVOCATION);
                readTableFunction.Invoke(sapConnection.SAPDestination);
                errorNumbers.ResetErrorNumber();

                string rowData = string.Empty;
                string[] data = new string[4]; // 0 = SALDV; 1 = SOLLL; 2 = HABNL; 3 = GJAHR

                if (readTableFunction.GetTable("DATA").RowCount > 0)
                {
                    // Rows are read from last to first, and the loop stops at the first qualifying
                    // row, so the result turns true as soon as any row qualifies.
                    for (int i = readTableFunction.GetTable("DATA").RowCount - 1; i >= 0; i--)
                    {
                        rowData = readTableFunction.GetTable("DATA")[i].GetString("WA");
                        table = readTableFunction.GetTable("FIELDS");
                        // Each field is cut at the OFFSET and LENGTH that SAP writes back into
                        // FIELDS; e.g. offset 10 length 4 yields characters 10 to 13 of the row.
                        for (int j = 0; j < table.RowCount; j++)
                        {
                            int offset = Convert.ToInt32(table[j].GetString("OFFSET"));
                            int length = Convert.ToInt32(table[j].GetString("LENGTH"));
                            if (rowData.Substring(offset).Length >= length)
                            {
                                data[j] = rowData.Substring(offset, length);
                            }
                            else
                            {
                                data[j] = rowData.Substring(offset);
                                break;
                            }
                        }

                        string SALDV = data[0];
                        string SOLLL = data[1];
                        string HABNL = data[2];
                        string GJAHR = data[3];
                        // The comparison is on text, so only a GJAHR equal to this year's or last
                        // year's number written as plain digits matches; any other row is skipped.
                        if (!GJAHR.Equals(currentYear.ToString()) && !GJAHR.Equals((currentYear - 1).ToString()))
                        {
                            continue;
                        }

                        // A nonzero net of SALDV + SOLLL - HABNL counts as a down payment: 100.00
                        // + 50.00 - 150.00 = 0 is ignored, while 100.00 + 0 - 40.00 = 60 sets the
                        // flag and ends the scan.
                        if (Math.Abs(ParseAmount(SALDV) + ParseAmount(SOLLL) - ParseAmount(HABNL)) != 0)
                        {
                            foundDownpayment = true;
                            break;
                        }
                    }
                }
            }
            catch (RepositoryLookupException)
            {
                // Rethrown unchanged so it is not wrapped a second time.
                throw;
            }
            catch (SAPConfigurationParameterMissingException sapConfigParameterException)
            {
                throw new RepositoryLookupException(errorTextLookup.GetText(ErrorNumbers.ERROR_NO_SAP_CONNECTION) + ": " + sapConfigParameterException.Message);
            }
            catch (RfcBaseException rfce)
            {
                // There is no separate RfcCommunicationException handler in this method, so those
                // exceptions also arrive in this switch; GetRFCFunction sets no marker, unlike the
                // connection and Invoke steps.
                switch (errorNumbers.ErrorNumber)
                {
                    case ErrorNumbers.ERROR_NO_SAP_CONNECTION:
                        throw new RepositoryLookupException(errorTextLookup.GetText(ErrorNumbers.ERROR_NO_SAP_CONNECTION), rfce);
                    case ErrorNumbers.ERROR_SAP_RFC_FUNCTION_INVOCATION:
                        throw new RepositoryLookupException(rfce.Message + " - downpayment", rfce);
                    default:
                        throw new RepositoryLookupException(rfce.Message, rfce);
                }
                
            }

            return foundDownpayment;
        }


        
        /// <summary>
        /// Method to convert external WBS Element to internal
        /// </summary>
        /// <param name="externalWBS">External WBS</param>
        /// <returns>Internal WBS</returns>
        public string ConvertWBSElementToInternal(string externalWBS)
        {
            ISAPConnection sapConnection = null;
            IRfcFunction rfcFunction = null;
            string function = string.Empty;
            string internalWBS = string.Empty;
            // Null or empty input returns null before any setting is read.
            if (string.IsNullOrEmpty(externalWBS)) { return null; }
            // Logging follows the LPR ActivateLog setting.
            bool logActive = settings.GetSetting("LPR", SettingNames.ActivateLog).GetBooleanValue();

            // The input is the fallback result: with ConvertWBSElements off, or when SAP returns
            // zero or several rows, the external value comes back unchanged.
            internalWBS = externalWBS;
            if (settings.GetSetting(CategoryNames.SAP, SettingNames.ConvertWBSElements).GetBooleanValue())
            {
                try
                {
                    if (logActive)
                    {
                        logger.Info("Converting WBS Element: " + externalWBS + "...");
                    }
                    // Unlike the function lookup and Invoke, this step sets no marker before it
                    // runs.
                    sapConnection = sap.GetSAPConnection();

                    function = settings.GetStringSetting(CategoryNames.SAP, SettingNames.RFCReadTableFunction, "RFC_READ_TABLE");
                    errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM);
                    rfcFunction = sapConnection.GetRFCFunction(function);
                    errorNumbers.ResetErrorNumber();
                    rfcFunction.SetValue("QUERY_TABLE", "PRPS");
                    // Cleaning the RFC table
                    for (int i = rfcFunction.GetTable("OPTIONS").RowCount - 1; i >= 0; i--)
                    {
                        rfcFunction.GetTable("OPTIONS").Delete(i);
                    }
                    for (int i = rfcFunction.GetTable("FIELDS").RowCount - 1; i >= 0; i--)
                    {
                        rfcFunction.GetTable("FIELDS").Delete(i);
                    }
                    for (int i = rfcFunction.GetTable("DATA").RowCount - 1; i >= 0; i--)
                    {
                        rfcFunction.GetTable("DATA").Delete(i);
                    }

                    IRfcTable rfcTable;
                    rfcTable = rfcFunction.GetTable("FIELDS");
                    rfcTable.Insert();
                    // Only PSPNR is requested, so the whole WA string of a result row is that one
                    // field.
                    rfcTable[0].SetValue("FIELDNAME", "PSPNR");

                    IRfcTable rfcTable2;
                    rfcTable2 = rfcFunction.GetTable("OPTIONS");
                    rfcTable2.Insert();
                    rfcTable2[0].SetValue("TEXT", "POSID = '" + EscapeQuotes(externalWBS) + "'");
                    errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_INVOCATION);
                    rfcFunction.Invoke(sapConnection.SAPDestination);
                    errorNumbers.ResetErrorNumber();

                    // Exactly one matching row is required; two rows for the same POSID keep the
                    // external value.
                    if (rfcFunction.GetTable("DATA").RowCount == 1)
                    {
                        // The WA text is returned as SAP sends it, with no trimming.
                        internalWBS = rfcFunction.GetTable("DATA")[0].GetString("WA");
                        if (logActive)
                        {
                            logger.Info("WBS Element converted to: " + internalWBS);
                        }
                    }
                }
                catch (RepositoryLookupException)
                {
                    throw;
                }
                catch (SAPConfigurationParameterMissingException sapConfigParameterException)
                {
                    throw new RepositoryLookupException(errorTextLookup.GetText(ErrorNumbers.ERROR_NO_SAP_CONNECTION) + ": " + sapConfigParameterException.Message);
                }
                catch (RfcBaseException rfce)
                {
                    // READ_PROBLEM marks a failed GetRFCFunction and INVOCATION a failed Invoke.
                    switch (errorNumbers.ErrorNumber)
                    {
                        case ErrorNumbers.ERROR_SAP_RFC_FUNCTION_INVOCATION:
                            throw new RepositoryLookupException(rfce.Message + ": RFC_READ_TABLE (PRPS)", rfce);
                        case ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM:
                            throw new RepositoryLookupException(errorTextLookup.GetText(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM) + ": (PRPS)", rfce);
                        default:
                            throw new RepositoryLookupException(rfce.Message, rfce);
                    }
                }
            }

            return internalWBS;
        }
        
        /// <summary>
        /// This function reads the vendors in the Vendor branch of the Pricing Procedure used in the invoice from SAP
        /// </summary>
        /// <param name="conditionKey">Condition Key used to obtain the vendors</param>
        /// <returns>Vendors in the invoice Pricing Procedure</returns>
        public string ReadConditionVendors(string conditionKey)
        {
            // Accumulates the non-empty LIFNR values joined by '~'.
            StringBuilder vendorNumber = new StringBuilder(string.Empty);
            ISAPConnection sapConnection = null;
            IRfcFunction rfcReadTableFunction = null;
            string LIFNR = string.Empty;
            string storeTable = string.Empty;
            // Nothing is queried when the key is empty or the VND CheckConditionVendors setting is
            // false; both cases lead to a null return.
            if (!string.IsNullOrEmpty(conditionKey) && 
                settings.GetSetting("VND", "CheckConditionVendors").GetBooleanValue())
            {
                try
                {

                    errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_NO_SAP_CONNECTION);
                    sapConnection = sap.GetSAPConnection();
                    errorNumbers.ResetErrorNumber();
                    storeTable = settings.GetStringSetting(CategoryNames.SAP, SettingNames.RFCReadTableFunction, "RFC_READ_TABLE");
                    errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM);
                    rfcReadTableFunction = sapConnection.GetRFCFunction(storeTable);
                    errorNumbers.ResetErrorNumber();
                    rfcReadTableFunction.SetValue("QUERY_TABLE", "KONV");
                    // Cleaning the RFC table
                    for (int i = rfcReadTableFunction.GetTable("OPTIONS").RowCount - 1; i >= 0; i--)
                    {
                        rfcReadTableFunction.GetTable("OPTIONS").Delete(i);
                    }
                    for (int i = rfcReadTableFunction.GetTable("FIELDS").RowCount - 1; i >= 0; i--)
                    {
                        rfcReadTableFunction.GetTable("FIELDS").Delete(i);
                    }
                    for (int i = rfcReadTableFunction.GetTable("DATA").RowCount - 1; i >= 0; i--)
                    {
                        rfcReadTableFunction.GetTable("DATA").Delete(i);
                    }

                    IRfcTable rfcTable;
                    rfcTable = rfcReadTableFunction.GetTable("FIELDS");
                    rfcTable.Insert();
                    // A single requested field makes each WA row just the LIFNR value.
                    rfcTable[0].SetValue("FIELDNAME", "LIFNR");

                    IRfcTable rfcTable2;
                    rfcTable2 = rfcReadTableFunction.GetTable("OPTIONS");
                    rfcTable2.Insert();
                    rfcTable2[0].SetValue("TEXT", "KNUMV = '" + EscapeQuotes(conditionKey) + "'");
                    rfcReadTableFunction.Invoke(sapConnection.SAPDestination);

                    for (int i = 0; i < rfcReadTableFunction.GetTable("DATA").RowCount; i++)
                    {
                        LIFNR = rfcReadTableFunction.GetTable("DATA")[i].GetString("WA");
                        // Empty values are skipped, but the others are kept as sent, with no
                        // trimming and no removal of duplicates; e.g. rows 100, empty, 200, 100
                        // give "100~200~100".
                        if (!string.IsNullOrEmpty(LIFNR))
                        {
                            // The first value goes in without a separator, so the result never
                            // starts with '~'.
                            if (string.IsNullOrEmpty(vendorNumber.ToString()))
                            {
                                vendorNumber.Append(LIFNR);
                            }
                            else
                            {
                                vendorNumber.Append("~");
                                vendorNumber.Append(LIFNR);
                            }
                        }
                        
                    }
                }
                catch (RepositoryLookupException)
                {
                    throw;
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
                            throw new RepositoryLookupException(errorTextLookup.GetText(ErrorNumbers.ERROR_NO_SAP_CONNECTION), rfce);

                        case ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM:
                            throw new RepositoryLookupException(errorTextLookup.GetText(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM), rfce);
                        default:
                            throw new RepositoryLookupException(rfce.Message, rfce);
                    }
                }
            }

            // When no vendors are found, including the cases where the query is skipped, the
            // result is null rather than an empty string.
            if(string.IsNullOrEmpty(vendorNumber.ToString()))
            {
                return null;
            }

            return vendorNumber.ToString();
        }

        /// <summary>
        /// NumberStyles.Number also accepts surrounding blanks and thousands separators; empty or
        /// non-numeric text throws FormatException, which is not among the exceptions the calling
        /// method's handlers catch.
        /// </summary>
        private static decimal ParseAmount(string text)
        {
            // Amounts come as invariant text and may carry a trailing sign, e.g. 100.00-
            return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Doubles single quotes so a value stays one quoted literal in the WHERE text, e.g. O'B
        /// becomes O''B; null passes through as null.
        /// </summary>
        private static string EscapeQuotes(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }
    }
}
