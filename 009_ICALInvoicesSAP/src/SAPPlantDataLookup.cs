/*
 * Looks up the country, region and tax jurisdiction code of a plant by reading table T001W through
 * a configurable read-table RFC, filtering on WERKS. Results are cached per plant in
 * PlantDataCacheUtils. The cache is emptied whenever the settings store raises SettingsLoaded, and
 * Dispose detaches that handler. Connection, configuration and RFC failures are rethrown as
 * RepositoryLookupException, with the errorNumbers step marker choosing the message.
 */
using System;
using ICAL.Invoices.Component;
using ICAL.Framework.Settings;
using ICAL.Invoices.Data;
using ICAL.Framework.SAP;
using ICAL.Framework.Logger;
using ICAL.Invoices.Util;
using ICAL.Invoices.Export;
using SAP.Middleware.Connector;

namespace ICAL.Invoices.SAP
{
    /// <summary>
    /// Connect to SAP Finance module to retrieve plant data.
    /// </summary>
    public class SAPPlantDataLookup : IPlantDataLookup, IDisposable, ISAPComponent
    {
        /// <summary>
        /// The project settings.
        /// </summary>
        private IProjectSettingStore settings;

        /// <summary>
        /// The logger to use for all log messages.
        /// </summary>
        /// <remarks>
        /// This is never <code>null</code>.
        /// </remarks>
        private ILogger logger;

		/// <summary>
		/// Plant Cache to get plant data from the key.
		/// </summary>
        private PlantDataCacheUtils plantDataCache;

        /// <summary>
        /// SAP Connection factory.
        /// </summary>
        private SAPConnectionFactory sap;

        /// <summary>
        /// Supplies the CONNECTION_ERROR and SAPERROR texts used in the exceptions thrown by
        /// GetPlantData.
        /// </summary>
        private TextMessageLookup errorMessageLookup;

        /// <summary>
        /// Step marker set before the connect, function lookup and invoke steps. It is left set
        /// when one of them throws, so the handlers can tell the steps apart.
        /// </summary>
        private ErrorNumbers errorNumbers;
        
        /// <summary>
        /// Initialises a new instance of the <see cref="SAPPlantDataLookup" />
        /// class.
        /// </summary>
        /// <param name="settings">
        /// The project settings.
        /// </param>
        /// <param name="logger">
        /// The logger to use.
        /// </param>
        /// <param name="projectData">
        /// The project data used to get the company code for the text lookup message.
        /// </param>
        public SAPPlantDataLookup(IProjectSettingStore settings, SAPConnectionFactory sap,
            ProjectData projectData, ILogger logger)
        {
            this.settings = settings;
            this.logger = logger;
            this.plantDataCache = new PlantDataCacheUtils();
            this.sap = sap;
            this.errorNumbers = new ErrorNumbers();
            errorMessageLookup =
                new TextMessageLookup(
                this.settings,
                "ERR",
                projectData,
                true);

            // Subscribes ClearCache so plant data read under old settings is dropped on reload.
            // The settings store then holds a reference to this instance until Dispose removes it.
            this.settings.SettingsLoaded += new SettingsLoadedEventHandler(this.ClearCache);

        }

        /// <summary>
		/// Implements <see cref="IPlantDataLookup.ClearCache" />.
		/// </summary>
		public void ClearCache()
		{
			this.plantDataCache.Clear();
		}

        /// <summary>
        /// Implements <see cref="IPlantDataLookup.GetPlantData" />.
        /// </summary>
        public PlantData GetPlantData(string plant)
        {
            ISAPConnection connection = null;
            IRfcFunction rfcFunction = null;
            PlantData data = null;
            string[] split = new string[3]; 

            int lastStart = -1;
            int lastLength = -1;

            // An empty or null plant key yields null without touching the cache or SAP.
            if (string.IsNullOrEmpty(plant))
            {
                return null;
            }

            // A cache hit returns without any SAP call, so only misses connect.
            data = this.plantDataCache.GetPlantData(plant);


            if (data == null)
            {

                try
                {

                    errorNumbers.SetErrorNumber(ErrorNumbers.SAPConnect);
                    connection = this.sap.GetSAPConnection();
                    errorNumbers.ResetErrorNumber();

                    // The read-table function name is configurable, defaults to RFC_READ_TABLE,
                    // and is trimmed and upper-cased before lookup. A failed lookup is reported
                    // with the SAPERROR text.
                    string function = this.settings.GetStringSetting("SAP", "RFCReadTableFunction", "RFC_READ_TABLE");
                    errorNumbers.SetErrorNumber(ErrorNumbers.SAPConfigurationRFCReadTableFunctionNameProblem);
                    rfcFunction = connection.GetRFCFunction(function.Trim().ToUpper());
                    errorNumbers.ResetErrorNumber();

                    rfcFunction.SetValue("QUERY_TABLE", "T001W");

                    IRfcTable options = rfcFunction.GetTable("OPTIONS");
                    IRfcTable fields = rfcFunction.GetTable("FIELDS");
                    IRfcTable rfcData = rfcFunction.GetTable("DATA");

                    // Empties OPTIONS, FIELDS and DATA from the last row down so no earlier rows
                    // carry into this query.
                    for (int i = options.RowCount - 1; i >= 0; i--)
                    {
                        options.Delete(i);
                    }

                    for (int i = fields.RowCount - 1; i >= 0; i--)
                    {
                        fields.Delete(i);
                    }

                    for (int i = rfcData.RowCount - 1; i >= 0; i--)
                    {
                        rfcData.Delete(i);
                    }

                    fields = rfcFunction.GetTable("FIELDS");
                    // Requests three columns in a fixed order. The parse below relies on that
                    // order, storing country, region and tax jurisdiction at positions 0, 1 and 2
                    // of split.
                    fields.Insert();
                    fields.Insert();
                    fields.Insert();
                    fields[0].SetValue("FIELDNAME", "LAND1");
                    fields[1].SetValue("FIELDNAME", "REGIO");
                    fields[2].SetValue("FIELDNAME", "TXJCD"); 

                    IRfcTable optionTable = rfcFunction.GetTable("OPTIONS");
                    optionTable.Insert();
                    // Surrounding spaces are trimmed and single quotes are doubled for the WHERE
                    // text, so plant O'1 gives WERKS = 'O''1'.
                    optionTable[0].SetValue("TEXT", "WERKS = '" + plant.Trim().Replace("'", "''") + "'");

                    

                    errorNumbers.SetErrorNumber(ErrorNumbers.SAPCallOne);                   
                    rfcFunction.Invoke(connection.SAPDestination);
                    errorNumbers.ResetErrorNumber();

                    // No matching plant gives null and nothing is cached, so the next call for
                    // that plant queries SAP again.
                    if (rfcFunction.GetTable("DATA").RowCount == 0)
                    {
                        return null;
                    }
                                                                               
                    string line = rfcFunction.GetTable("DATA")[0].GetString("WA");

                    fields = rfcFunction.GetTable("FIELDS");

                    // After the call, FIELDS carries each column's OFFSET and LENGTH within the
                    // fixed-width WA line. Each value is cut at its offset, and when the line ends
                    // early the remainder is taken and parsing stops, leaving later entries null.
                    // For example, offsets 0, 3 and 6 with lengths 3, 3 and 15 on the 9-character
                    // line 'AB 01 XYZ' give 'AB ', '01 ' and 'XYZ'.
                    for (int i = 0; i < fields.RowCount; i++)
                    {
                        lastStart = Convert.ToInt32(fields[i].GetString("OFFSET"));
                        lastLength = Convert.ToInt32(fields[i].GetString("LENGTH"));

                        if (line.Substring(lastStart).Length >= lastLength)
                        {
                            split[i] = line.Substring(lastStart, lastLength);
                        }
                        else
                        {
                            split[i] = line.Substring(lastStart);
                            break;
                        }
                    }

                    string landCode = split[0];
                    string regionCode = split[1];
                    string taxJurCode = split[2];

                    // Values are trimmed and blanks turned into null before the result is cached
                    // under its plant key.
                    data = new PlantData(plant,
                        CheckForNull(landCode),
                        CheckForNull(regionCode),
                        CheckForNull(taxJurCode));
                    
                    this.plantDataCache.AddPlantData(data);
                }
                catch (RepositoryLookupException)
                {
                    // Already in the form callers receive, so it is rethrown unchanged.
                    throw;
                }
                catch (SAPConfigurationParameterMissingException e)
                {
                    throw new RepositoryLookupException(errorMessageLookup.GetText(
                        MessageNumbers.CONNECTION_ERROR, null) + ": " + e.Message);
                }
                catch (RfcCommunicationException e)
                {
                    // Communication errors are handled here, ahead of the general RFC handler.
                    // During the connect step they get the connection-error text, and otherwise
                    // the raw message.
                    if (errorNumbers.ErrorNumber == ErrorNumbers.SAPConnect)
                    {
                        throw new RepositoryLookupException(errorMessageLookup.GetText(MessageNumbers.CONNECTION_ERROR, null), e);
                    }
                    else 
                    {
                        throw new RepositoryLookupException(e.Message, e);
                    }
                    
                }
                catch (RfcBaseException e)
                {
                    // The step marker picks the message: a failed invoke names the function and
                    // table, and a failed function lookup gets the SAPERROR text.
                    switch (errorNumbers.ErrorNumber)
                    {
                        case ErrorNumbers.SAPCallOne:
                            throw new RepositoryLookupException(e.ToString() + ": " + "RFC_READ_TABLE (T001W)", e);
                        case ErrorNumbers.SAPConfigurationRFCReadTableFunctionNameProblem:
                            throw new RepositoryLookupException(errorMessageLookup.GetText(MessageNumbers.SAPERROR, null), e); 
                        default:
                            throw new RepositoryLookupException(e.Message, e);
                    }
                }
                
            }

			return data;
        }

        /// <summary>
        /// Trims the value and maps null, empty or all-blank input to null, so '  ' gives null and
        /// ' US ' gives 'US'.
        /// </summary>
        private string CheckForNull(string data)
        {
            if (data != null)
            {
                data = data.Trim();
            }

            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            return data;
        }

        public void Dispose()
        {
            // A new delegate for the same instance and method compares equal to the one added in
            // the constructor, so this removes that subscription.
            this.settings.SettingsLoaded -= new SettingsLoadedEventHandler(ClearCache);
        }
    }
}
