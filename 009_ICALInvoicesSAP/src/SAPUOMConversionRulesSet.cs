/*
 * Looks up a material's unit-of-measure conversion pair in SAP through a configurable table-read
 * RFC (RFC_READ_TABLE by default) against MARM. GetUOMConversionRule first maps the given unit to
 * its ISO code. It then clears and refills the function's FIELDS and OPTIONS tables, invokes it,
 * and cuts the two requested fields out of the single fixed-width result row, using the OFFSET and
 * LENGTH that SAP writes back into FIELDS. Before each risky step the errorNumbers marker is set,
 * and it is reset afterwards, so the RfcBaseException handler can tell which step failed and
 * choose the message for the RepositoryLookupException it throws.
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
    /// Collection of methods to check for UOM conversion rules in SAP
    /// </summary>
    public class SAPUOMConversionRulesSet : IUOMConversionRulesSet, ISAPComponent
    {
        /// <summary>
        /// Read for the log flag and for the name of the table-read function; the constructor also
        /// hands it to the error text lookup.
        /// </summary>
        private IProjectSettingStore settings;
        private ILogger logger;
        private ProjectData projectData;
        private IISOCodeLookup isoCodeLookup;
        /// <summary>
        /// Built once in the constructor from the ERR texts; supplies the messages placed in the
        /// RepositoryLookupExceptions thrown here.
        /// </summary>
        private TextMessageLookup errorMessageLookup;
        /// <summary>
        /// Step marker shared by every call on this instance: it is set just before a step that can
        /// throw and reset right after it, so when an exception escapes that step it still names
        /// the step.
        /// </summary>
        private ErrorNumbers errorNumbers;
        private SAPConnectionFactory sap;

        /// <summary>
        /// Constructor for the class SAPUOMConversionRules
        /// </summary>
        /// <param name="settings">Object which provides access to the settings for the project</param>
        /// <param name="logger">Object providing access to the log object</param>
        public SAPUOMConversionRulesSet(IProjectSettingStore settings, SAPConnectionFactory sap, ProjectData projectData, ILogger logger, IISOCodeLookup isoCodeLookup)
        {
            this.settings = settings;
            this.sap = sap;
            this.projectData = projectData;
            this.logger = logger;
            this.isoCodeLookup = isoCodeLookup;

            errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData, true);
            errorNumbers = new ErrorNumbers();
        }

        /// <summary>
        /// Method used to retrieve the UOM conversion rate from the RFCStore in SAP
        /// </summary>
        /// <param name="material">Material number</param>
        /// <param name="UOM">UOM being used</param>
        /// <returns>Object holding the UOM conversion rate</returns>
        public UOMConversionRule GetUOMConversionRule(string material, string UOM)
        {
            // Stays null unless exactly one MARM row matches, so a null result covers no ISO code,
            // no row and several rows alike.
            UOMConversionRule uomConversionRule = null;
            string ISOUOM = null;
            bool logActive = false;
            ISAPConnection sapConnection = null;
            IRfcFunction rfcReadTableFunctionToExecute = null;
            string[] data = new string[2]; // 0 = UMREZ; 1 = UMREN
            string storeTable = null;

            // Logging follows the LPR category's ActivateLog setting, which is false when unset.
            logActive = settings.GetBooleanSetting("LPR", SettingNames.ActivateLog, false);

            // The SAP query uses the ISO code of the unit, while the rule built below keeps the
            // caller's original UOM.
            ISOUOM = isoCodeLookup.GetISOCode(UOM, ISOCodeLookup.UOM);
            if (!String.IsNullOrEmpty(ISOUOM))
            {
                // Quotes are removed and blanks trimmed because the code is placed inside a quoted
                // literal in the WHERE text; e.g. " 'ABC' " becomes "ABC".
                ISOUOM = ISOUOM.Replace("'", string.Empty).Trim();
            }

            // A unit with no ISO code skips SAP entirely and the method returns null.
            if (!string.IsNullOrEmpty(ISOUOM))
            {
                if (logActive)
                {
                    logger.Info("Checking for UOM conversion ratios in SAP...");
                }
                try
                {
                    errorNumbers.SetErrorNumber(1);
                    sapConnection = sap.GetSAPConnection();
                    errorNumbers.ResetErrorNumber();
                    // The read function name is configurable; its default matters again in the
                    // RfcBaseException handler, which compares against it.
                    storeTable = settings.GetStringSetting(CategoryNames.SAP, SettingNames.RFCReadTableFunction, "RFC_READ_TABLE");
                    errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_NO_SAP_CONNECTION);
                    rfcReadTableFunctionToExecute = sapConnection.GetRFCFunction(storeTable);
                    errorNumbers.ResetErrorNumber();
                    rfcReadTableFunctionToExecute.SetValue("QUERY_TABLE", "MARM");
                    // Cleaning the RFC table
                    for (int i = rfcReadTableFunctionToExecute.GetTable("OPTIONS").RowCount - 1; i >= 0; i--)
                    {
                        // Rows are deleted from the last index down so each Delete leaves the
                        // indexes still to visit unchanged; the tables must be empty so the rows
                        // inserted below land at indexes 0 and 1.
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
                    IRfcTable rfcTable;
                    rfcTable = rfcReadTableFunctionToExecute.GetTable("FIELDS");
                    // Two inserts give FIELDS rows 0 and 1, whose order fixes which value ends up
                    // in data[0] and data[1].
                    rfcTable.Insert();
                    rfcTable.Insert();
                    rfcTable[0].SetValue("FIELDNAME", "UMREZ");
                    rfcTable[1].SetValue("FIELDNAME", "UMREN");

                    IRfcTable rfcTable2;
                    rfcTable2 = rfcReadTableFunctionToExecute.GetTable("OPTIONS");
                    rfcTable2.Insert();
                    // The material is trimmed and its single quotes doubled so it stays one
                    // literal; e.g. A'B becomes A''B.
                    rfcTable2[0].SetValue("TEXT", "MATNR = '" + material.Trim().Replace("'", "''") + "' AND MEINH = '" + ISOUOM + "'");
                    errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_INVOCATION);
                    rfcReadTableFunctionToExecute.Invoke(sapConnection.SAPDestination);
                    errorNumbers.ResetErrorNumber();

                    // Zero or several matching rows leave the result null.
                    if (rfcReadTableFunctionToExecute.GetTable("DATA").RowCount == 1)
                    {
                        string rowData = rfcReadTableFunctionToExecute.GetTable("DATA")[0].GetString("WA");
                        rfcTable = rfcReadTableFunctionToExecute.GetTable("FIELDS");
                        for (int i = 0; i < rfcTable.RowCount; i++)
                        {
                            // OFFSET and LENGTH are read back from FIELDS after the call; with,
                            // say, UMREZ at offset 0 length 5 and UMREN at offset 5 length 5, the
                            // row "    1    3" gives data = {"    1", "    3"}.
                            int offset = Convert.ToInt32(rfcTable[i].GetString("OFFSET"));
                            int length = Convert.ToInt32(rfcTable[i].GetString("LENGTH"));
                            // A row shorter than offset plus length keeps what remains and stops,
                            // so later fields stay null and ConvertToFloat turns them into 0; an
                            // offset past the row end makes Substring throw
                            // ArgumentOutOfRangeException, which none of the handlers below catch.
                            if (rowData.Substring(offset).Length >= length)
                            {
                                data[i] = rowData.Substring(offset, length);
                            }
                            else
                            {
                                data[i] = rowData.Substring(offset);
                                break;
                            }
                        }
                        // Blank-padded text parses because float.Parse's default number style
                        // allows leading and trailing white space.
                        float ratio1 = ConvertToFloat(data[0]);
                        float ratio2 = ConvertToFloat(data[1]);
                        String comp = null;

                        uomConversionRule = new UOMConversionRule(material, UOM, comp, ratio1, ratio2);
                    }
                }
                catch (RepositoryLookupException)
                {
                    // Already in the form callers expect, so it is rethrown unchanged with its
                    // stack trace.
                    throw;
                }
                catch (SAPConfigurationParameterMissingException sapConfigParameterException)
                {
                    throw new RepositoryLookupException(errorMessageLookup.GetText(ErrorNumbers.ERROR_NO_SAP_CONNECTION) + ": " + sapConfigParameterException.Message);
                }
                catch (RfcCommunicationException communicationException)
                {
                    // Must stay ahead of the RfcBaseException handler, since
                    // RfcCommunicationException derives from it.
                    throw new RepositoryLookupException(errorMessageLookup.GetText(ErrorNumbers.ERROR_NO_SAP_CONNECTION), communicationException);
                }
                catch (RfcBaseException rfce)
                {
                    // ERROR_NO_SAP_CONNECTION is the marker set around GetRFCFunction and
                    // ERROR_SAP_RFC_FUNCTION_INVOCATION the one around Invoke; any other value
                    // goes to the default case.
                    switch (errorNumbers.ErrorNumber)
                    {
                        case ErrorNumbers.ERROR_NO_SAP_CONNECTION:
                            // Only with the default function name is the configured read-problem
                            // text used; a custom function name keeps the RFC message.
                            if (storeTable.Equals("RFC_READ_TABLE"))
                            {
                                if (logActive)
                                {
                                    logger.Info(errorMessageLookup.GetText(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM) + ": (MARM)");
                                }
                                throw new RepositoryLookupException(errorMessageLookup.GetText(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM) + ": (MARM)", rfce);
                            }
                            throw new RepositoryLookupException(rfce.Message + ": (MARM)", rfce);
                        case ErrorNumbers.ERROR_SAP_RFC_FUNCTION_INVOCATION:
                            if (logActive)
                            {
                                logger.Info(rfce.ToString() + ": RFC_READ_TABLE (MARM)");
                            }
                            throw new RepositoryLookupException(rfce.Message + ": RFC_READ_TABLE (MARM)", rfce);
                        default:
                            throw new RepositoryLookupException(rfce.Message, rfce);
                    }
                }
            }

            return uomConversionRule;
        }

        /// <summary>
        /// Turns a field cut from the result row into a float in invariant culture, so a dot is
        /// always the decimal separator; null or empty gives 0, and other non-numeric text throws
        /// FormatException.
        /// </summary>
        private float ConvertToFloat(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return 0;
            }
            return float.Parse(number, CultureInfo.InvariantCulture);
        }
    }
}
