/*
 * Looks up company code details in SAP through a configurable RFC function and caches the results
 * per company code. On a cache miss, GetCompanyData opens a connection and calls the function
 * named by the CompanyLookUp setting with COMPANYCODEID. It then copies COUNTRY, CURRENCY and
 * VAT_REG_NO from COMPANYCODE_DETAIL into a CompanyData and caches it. The cache is cleared
 * whenever the settings store raises SettingsLoaded; the constructor subscribes to that event and
 * Dispose unsubscribes. An error number set before each step lets the catch blocks turn SAP
 * exceptions into a RepositoryLookupException with a matching message.
 */
using ICAL.Framework.SAP;
using ICAL.Framework.Logger;
using ICAL.Invoices.Util;
using ICAL.Framework.Settings;
using ICAL.Invoices.Data;
using ICAL.Invoices.Component;
using SAP.Middleware.Connector;
using System;
using System.Linq;
using System.Text;

namespace ICAL.Invoices.SAP
{
    public class SAPCompanyDataLookup : ICompanyDataLookup, IDisposable, ISAPComponent
    {
        private readonly IProjectSettingStore settings;

        private readonly ILogger logger;

        /// <summary>
        /// Filled only by successful lookups; emptied by ClearCache.
        /// </summary>
        private readonly CompanyDataCache companyDataCache;

        private ICAL.Framework.SAP.SAPConnectionFactory sap;

        private readonly TextMessageLookup errorMessageLookup;

        private readonly ErrorNumbers errorNumbers;

        public SAPCompanyDataLookup(IProjectSettingStore settings, ICAL.Framework.SAP.SAPConnectionFactory sap, ProjectData projectData, ILogger logger)
        {
            this.settings = settings;
            this.logger = logger;
            this.companyDataCache = new CompanyDataCache();
            this.sap = sap;
            this.errorNumbers = new ErrorNumbers();
            // Supplies the localized texts for the connection and SAP error messages used in the
            // catch blocks.
            this.errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData, true);
            // The store holds this handler, and so this object, until Dispose removes it.
            this.settings.SettingsLoaded += new SettingsLoadedEventHandler(this.ClearCache);
        }

        public void ClearCache()
        {
            this.companyDataCache.Clear();
        }

        /// <summary>
        /// Returns null for a null or empty code, or when CompanyLookUp is not set. Such null
        /// results are not cached, so each later call connects again.
        /// </summary>
        public CompanyData GetCompanyData(string companyCode)
        {
            IRfcStructure structure = null;
            CompanyData companyData = null;
            IRfcFunction rfcFunction = null;
            if (string.IsNullOrEmpty(companyCode))
            {
                return null;
            }
            companyData = this.companyDataCache.GetCompanyData(companyCode);
            if (companyData == null)
            {
                try
                {
                    // The connection is opened before the function name is read, so a connection
                    // failure is reported even when no function is configured.
                    this.errorNumbers.SetErrorNumber(ErrorNumbers.SAPConnect);
                    ICAL.Framework.SAP.ISAPConnection sapConnection = this.sap.GetSAPConnection();
                    this.errorNumbers.ResetErrorNumber();
                    this.errorNumbers.SetErrorNumber(ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM);
                    string functionName = this.settings.GetStringSetting("SAP", "CompanyLookUp", null);
                    if (functionName != null)
                    {
                        rfcFunction = sapConnection.GetRFCFunction(functionName);
                    }
                    this.errorNumbers.ResetErrorNumber();
                    if (rfcFunction != null)
                    {
                        rfcFunction.SetValue("COMPANYCODEID", companyCode);
                        this.errorNumbers.SetErrorNumber(ErrorNumbers.SAPCallOne);
                        rfcFunction.Invoke(sapConnection.SAPDestination);
                        this.errorNumbers.ResetErrorNumber();
                        structure = rfcFunction.GetStructure("RETURN");
                        // Only TYPE "E" stops the lookup; any other return type goes on to read
                        // the detail structure.
                        if (structure.GetString("TYPE") == "E")
                        {
                            throw new RepositoryLookupException(structure.GetString("MESSAGE"));
                        }
                        structure = rfcFunction.GetStructure("COMPANYCODE_DETAIL");
                        companyData = new CompanyData();
                        companyData.CompanyCode = companyCode;
                        // Empty SAP strings are stored as null, so callers can test for a missing
                        // value with a single null check.
                        companyData.Country = this.CheckForNull(structure.GetString("COUNTRY"));
                        companyData.Curr = this.CheckForNull(structure.GetString("CURRENCY"));
                        companyData.VATRegNumbers = this.CheckForNull(structure.GetString("VAT_REG_NO"));
                        // ProfileID comes from the current client settings, not from SAP.
                        companyData.ProfileID = this.settings.ClientData.ProfileID;
                        this.companyDataCache.AddCompanyData(companyData);
                    }
                }
                catch (RepositoryLookupException)
                {
                    // Rethrown unchanged, so the SAP message from the RETURN structure is not
                    // wrapped again.
                    throw;
                }
                catch (SAPConfigurationParameterMissingException parameterMissingException)
                {
                    throw new RepositoryLookupException(string.Concat(this.errorMessageLookup.GetText(MessageNumbers.CONNECTION_ERROR, null), ": ", parameterMissingException.Message));
                }
                catch (RfcCommunicationException rfcCommunicationException)
                {
                    // A communication error while connecting gets the generic connection text; at
                    // any later step the raw RFC message is kept.
                    if (this.errorNumbers.ErrorNumber != ErrorNumbers.SAPConnect)
                    {
                        throw new RepositoryLookupException(rfcCommunicationException.Message, rfcCommunicationException);
                    }
                    throw new RepositoryLookupException(this.errorMessageLookup.GetText(MessageNumbers.CONNECTION_ERROR, null), rfcCommunicationException);
                }
                catch (RfcBaseException rfcBaseException)
                {
                    // An invoke failure names the configured function, a function-lookup failure
                    // gets the generic SAP error text, and any other step keeps the RFC message.
                    // Exceptions outside these catch types propagate unwrapped.
                    int errorNumber = this.errorNumbers.ErrorNumber;
                    if (errorNumber == ErrorNumbers.SAPCallOne)
                    {
                        throw new RepositoryLookupException(string.Concat(rfcBaseException.Message, ": ", this.settings.GetStringSetting("SAP", "CompanyLookUp", null)), rfcBaseException);
                    }
                    if (errorNumber != ErrorNumbers.ERROR_SAP_RFC_FUNCTION_READ_PROBLEM)
                    {
                        throw new RepositoryLookupException(rfcBaseException.Message, rfcBaseException);
                    }
                    throw new RepositoryLookupException(this.errorMessageLookup.GetText(MessageNumbers.SAPERROR, null), rfcBaseException);
                }
            }
            return companyData;
        }

        /// <summary>
        /// Maps an empty string to null and returns any other value unchanged.
        /// </summary>
        private string CheckForNull(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return value;
        }

        public void Dispose()
        {
            // Removing a new delegate for the same target and method detaches the handler added in
            // the constructor.
            this.settings.SettingsLoaded -= new SettingsLoadedEventHandler(this.ClearCache);
        }
    }
}
