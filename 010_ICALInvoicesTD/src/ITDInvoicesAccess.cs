using System;
using System.Runtime.InteropServices;
using Kofax.Cascade.Project;
using Kofax.Cascade.XDoc;

namespace ICAL.Invoices.TD
{
    /// <summary>
    /// Dual COM interface so capture scripts can read the project's locator names for each Invoices
    /// field, through early or late binding.
    /// </summary>
    [ComVisible(true)]
    [Guid("6A0FD9EF-D730-47E9-AC2E-B4C4852429BF")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IFieldNames
    {
        /// <summary>
        /// Each property returns a locator or field name string; adding or reordering members
        /// changes the COM layout for existing callers.
        /// </summary>
        String AccountNumber { get; }
        String AlternatePayee { get; }
        String AmountDiscount { get; }
        String AmountFreightPrepaidAndAdded { get; }
        String AmountMisc { get; }
        String AmountSubtotal { get; }
        String AmountTax { get; }
        String AmountTotal { get; }
        String AmountWithholdingTax { get; }
        String BankAccount { get; }
        String BankAccountCode { get; }
        String BIC { get; }
        String BillToName { get; }
        String BillToVATRegNo { get; }
        String CompanyCode { get; }
        String Currency { get; }
        String Custom1 { get; }
        String Custom2 { get; }
        String Custom3 { get; }
        String Custom4 { get; }
        String Custom5 { get; }
        String DeliveryDate { get; }
        String DeliveryNote { get; }
        String DocumentType { get; }
        String DueDate { get; }
        String EmployeeASE { get; }
        String EmployeeID { get; }
        String ExchangeRate { get; }
        String HST { get; }
        String IBAN { get; }
        String ICMS { get; }
        String InvalidReason { get; }
        String InvoiceCodeCN { get; }
        String InvoiceDate { get; }
        String InvoiceNumber { get; }
        String InvoiceType { get; }
        String ISRRetention { get; }
        String LocalVATAmount { get; }
        String MexicanUUID { get; }
        String PasswordCN { get; }
        String PaymentReference { get; }
        String POExtension { get; }
        String PONumber { get; }
        String PORNumber { get; }
        String PORSubscriberNo { get; }
        String POType { get; }
        String PST { get; }
        String SiteID { get; }
        String VendorASSA { get; }
        String VendorID { get; }
        String VendorVATRegNo { get; }
        String YourRef { get; }
        String Discount { get; }
        String EvalCustom1 { get; }
        String EvalCustom2 { get; }
        String EvalCustom3 { get; }
        String EvalCustom4 { get; }
        String EvalCustom5 { get; }
        String FreightTag { get; }
        String InvoiceDateSoftTag { get; }
        String InvoiceDateTag { get; }
        String InvoiceNoTag { get; }
        String LineTotal { get; }
        String MaterialNo { get; }
        String PriceUnit { get; }
        String Quantity { get; }
        String UnitPrice { get; }
        String UOM { get; }
        String LineItems { get; }
        String LineItemsGeneric { get; }
        String ScriptLineItems { get; }
        String TaxRate1 { get; }
        String ClassExtracted { get; }
    }

    /// <summary>
    /// COM entry point used by the capture project's scripts to start up, configure logging and
    /// settings, and run the document event hooks.
    /// </summary>
    [ComVisible(true)]
    [Guid("5CF3A3FA-35B8-46E1-B927-2849523A48FE")]
    public interface ITDInvoicesAccess
    {       
        /// <summary>
        /// Returns information about the interface defining names of Invoices fields.
        /// </summary>
        IFieldNames FieldNames { get; }

        /// <summary>
        /// Iff connectionString is the connection string for our Azure SQL database, returns true.
        /// </summary>        
        /// <returns>True if the string is our Azure connection string.</returns>
        bool IsAzure(String connectionString);

        /// <summary>
        /// Configures logging to the given directory, using a rolling log file mechanism (specify numLogFiles to control the number of
        /// logs that can accumulate). Logging levels DEBUG, INFO, WARNING, ERROR can be specified, defaulting to INFO.
        /// </summary>
        /// <param name="logDir"></param>
        /// <param name="logLevel"></param>
        /// <param name="numLogFiles"></param>
        void ConfigureLogging(String logDir, String logLevel, int numLogFiles = 10);

        /// <summary>
        /// Configures SQL logging. For each log message, a stored procedure with the given connection string is called, using the log level as parameter.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="logLevel"></param>
        void ConfigureSQLLogging(String connectionString, String logLevel);

        /// <summary>
        /// Ensures that the ICAL Invoices interface is initialized. Called from project events.
        /// </summary>        
        /// <param name="project">The Kofax project.</param>
        /// <param name="configConnectionString">A SQL database connection string, which must reference a database with a CFG table.</param>
        /// <param name="isVerifier">Set to true iff executing in the context of the verifier application. Adjusts logging accordingly.</param>
        void Initialize(CscProject project, string configConnectionString, string configPassword, bool isVerifier = false);

        /// <summary>
        /// Registers a mapping from the ICAL internal field name to the Kofax locator name.
        /// </summary>
        /// <param name="internalFieldName"></param>
        /// <param name="locatorName"></param>
        void RegisterFieldNameMapping(String internalFieldName, String locatorName);

        /// <summary>
        /// Copies the alternatives of the locator with the specified source name to the destination locator in the specified document.
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        void CopyLocator(ICscXDocument xdoc, String source, String destination);

        /// <summary>
        /// Returns the text of the setting with the given key from the given group.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        string GetSetting(string group, string key);

        /// <summary>
        /// Returns the text of the setting with the given key from the given dictionary from the given group.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="dictionaryKey"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        string GetDictionarySetting(string group, string dictionaryKey, string key);

        /// <summary>
        /// Called when the script starts up, with DeinitializeScript as its counterpart at
        /// shutdown.
        /// </summary>
        void InitializeScript();

        void DeinitializeScript();

        /// <summary>
        /// Needs to be called before IPA is allowed to extract the document.
        /// </summary>        
        /// <param name="xdoc">The document.</param>
        void DocumentBeforeExtract(ICscXDocument xdoc);

        /// <summary>
        /// Needs to be called after IPA has extracted the document.
        /// </summary>        
        /// <param name="xdoc">The document.</param>
        void DocumentAfterExtract(ICscXDocument xdoc);

        /// <summary>
        /// Needs to be called after IPA has classified the document.
        /// </summary>        
        /// <param name="xdoc">The document.</param>
        void DocumentAfterClassify(ICscXDocument xdoc);

        /// <summary>
        /// Needs to be called after IPA analysis has determined field alternatives.
        /// </summary>
        /// <param name="xdoc">The document.</param>
        /// <param name="icalFieldName">The ICAL field name.</param>
        /// <param name="locatorName">The current locator name.</param>
        void PostAnalysis(ICscXDocument xdoc, String icalFieldName, String locatorName);

        /// <summary>
        /// Needs to be called after IPA evaluation has evaluated the results of a locator.
        /// </summary>
        /// <param name="xdoc">The document.</param>
        /// <param name="icalFieldName">The ICAL field name.</param>
        /// <param name="locatorName">The current locator name.</param>
        void PostEvaluate(ICscXDocument xdoc, String icalFieldName, String locatorName);

        /// <summary>
        /// Initializes the user exit handler by loading the managed class with the given name from the assembly with the given name.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="className"></param>
        void CustomInitialize(String assemblyName, String className);        

        /// <summary>
        /// Takes the given vendor id and possibly adds the vendor partition ID prefix.
        /// 
        /// Also removes the leading character of the string if doing so is appropriate.
        /// </summary>
        /// <param name="id">The vendor ID extracted from an invoice.</param>
        /// <param name="addPartition">True if the partition should be added, e.g. true if the vendor is the intercompany vendor.</param>
        /// <returns>The adjusted vendor ID.</returns>
        String AdjustVendorID(String id, bool addPartition);

        /// <summary>
        /// Takes the given employee id and possibly adds the vendor partition ID prefix.
        /// 
        /// Also removes the leading character of the string if doing so is appropriate.
        /// </summary>
        /// <param name="id">The employee ID extracted from an invoice.</param>
        /// <param name="addPartition">True if the partition should be added, e.g. true if the vendor is the intercompany vendor.</param>
        /// <returns>The adjusted employee ID.</returns>
        String AdjustEmployeeID(String id, bool addPartition);

        /// <summary>
        /// Returns true if vendor detected is set as MMDD vendor
        /// </summary>
        /// <param name="xdoc">The extraction document</param>
        /// <returns>True if the vendor is MMDD, false otherwise</returns>
        bool IsMMDDVendor(ICscXDocument xdoc);

        /// <summary>
        /// Writes a message from scripts to the configured log.
        /// </summary>
        void Log(String message);

        /// <summary>
        /// Keeps field values in the document across reclassification, which ReclassifyToInvoices
        /// performs.
        /// </summary>
        void PreserveFields(ICscXDocument xdoc);
        void ReclassifyToInvoices(ICscXDocument xdoc);
    }
}
