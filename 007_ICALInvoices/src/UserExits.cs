using ICAL.Invoices.Data;
using System.Collections.Generic;
using System.Xml;
using System;
using ICAL.ComponentAccess;

namespace ICAL.Invoices
{
    /// <summary>
    /// Delegate used for PIT to abort a SAP PO search that takes too long.
    /// </summary>
    /// <param name="poNumber">PO in question.</param>
    /// <param name="poItemCount">Item count for PO.</param>
    /// <param name="poHistoryItemCount">PO History item count</param>
    /// <param name="poTooLarge">Whether the PO is too large.</param>
    public delegate void UserExitAbortSAPReadPO(string poNumber, int poItemCount, int poHistoryItemCount, ref bool poTooLarge);

    /// <summary>
    /// Delegate used by PIT easier per client amount evaluation.
    /// </summary>
    public delegate void UserExitAmountMiscPostEvaluate(IWorkdoc workdoc, ICandidateList candidateList);

    /// <summary>
    /// Delegate used to more easily customise the exported file.
    /// </summary>
    /// <param name="doc">Document.</param>
    /// <param name="recordText">The existing  the external system.</param>
    /// <param name="key">The user exit to add.</param>
    public delegate void UserExitCSVFile(IWorkdoc doc, ref string recordText, string key);
    /// <summary>
    /// Delegate used to more easily customise the exported file.
    /// </summary>
    /// <param name="doc">Document.</param>
    /// <param name="lineData">The Line item to be manipulated</param>
    /// <param name="recordText">The existing  the external system.</param>
    /// <param name="Key">The user exit to add.</param>
    public delegate void UserExitCSVFileLine(IWorkdoc doc, LineData lineData, ref string recordText, string Key);

    /// <summary>
    /// Delegate used to format a table cell to display for verification.
    /// Currently called for customized, View-type tables.
    /// Useful for folders that use a lot of 3rd-party validation, e.g. parts catalogs.
    /// </summary>
    /// <param name="worktext">The text to fill the cell with.</param>
    /// <param name="fs">The FieldSettings used to decide the nature of the text.</param>
    /// <param name="table">The customized table being filled.</param>
    /// <param name="row">The row where the worktext belongs.</param>
    /// <param name="columnName">The column where the worktext belongs.</param>
    /// <param name="client">Client data.</param>
    /// <param name="valid">Set this to true from within the user exit to override ErrorChecker's result.</param>
    /// <param name="error">The reason why the field can't hold the suggested value (returned to the ErrorChecker).</param>
    public delegate void UserExitCellTextFormatting(IWorkdoc doc, object worktext, IFieldSettings fs, ITable table, int row, string columnName, IClientData client, ref bool valid, ref string error);

    /// <summary>
    /// Called in the pre-UE phase of STField.TriggerSubstringExtractionRules and ChangeReportingCountry.
    /// </summary>
    public delegate void UserExitChangeReportingCountry(IWorkdoc workdoc, ref string countryData);

    /// <summary>
    /// Wrapper around SetFieldValidWhenTrue, but transforms the bool parameter into the AI's "lblGeneral" field name.
    /// </summary>
    /// <param name="doc">Document being checked</param>
    /// <param name="vendorAddress">The found vendor.</param>
    /// <param name="currency">Currency of the current invoice</param>
    public delegate void UserExitCheckBankAccount(IWorkdoc doc, IVendorAddress vendorAddress, string currency);

    /// <summary>
    /// Calls user exit before the document is sent to SAP.
    /// </summary>
    /// <param name="doc">The current document.</param>
    /// <param name="lineData">Array containing the existing line items.</param>
    /// <param name="taxData">The existing array of taxItems.</param>
    /// <param name="glData">Array containing the existing GL items.</param>
    /// <param name="post">Post flag.</param>
    /// <param name="completeTax">Flag determining whether SAP should compute taxes.</param>
    /// <param name="bapiHeader">Bapi header object.</param>
    /// <param name="abort">Param for aborting export after UE was run.</param>
    /// <param name="bapi">Generic bapi object.</param>
    public delegate void UserExitCreateSAPDocument(IWorkdoc doc, ILineData[] lineData, ITaxData[] taxData, IAccountingData[] glData, bool post, bool completeTax, object bapiHeader, ref bool abort, object bapi);

    /// <summary>
    /// Delegate used to run custom modules after the exported LayDoc files (.ref/.dat/.img/.prt) have been created.
    /// </summary>
    /// <param name="doc">Doc that was exported.</param>
    /// <param name="exportPath">Export path the LayDoc files were copied to.</param>
    /// <param name="docLink">Document link of doc.</param>
    /// <param name="lineData">Array of line data.</param>
    /// <param name="glData">Array of glData.</param>
    /// <param name="taxData">Array of taxData.</param>
    /// <param name="linesRequired">Whether the doc had line items (or conditions).</param>
    /// <param name="address">Vendor address.</param>
    /// <param name="flags">Document flags.</param>
    public delegate void UserExitCustomExport(
        IWorkdoc doc,
        string exportPath,
        string docLink,
        LineData[] lineData,
        AccountingData[] glData,
        TaxData[] taxData,
        bool linesRequired,
        VendorAddress address,
        DocumentFlags flags);

    /// <summary>
    /// Delegate for changing exported header information for DB Export class.
    /// </summary>
    /// <param name="iniFileKeyName">Name of key from ini that value was read from.</param>
    /// <param name="fieldValue">Suggested value to write to integration table.</param>
    public delegate void UserExitDBHeaderExport(
        string iniFileKeyName,
        IWorkdoc doc,
        string docLink,
        ref string fieldValue);

    /// <summary>
    /// Delegate used with UserExitDocumentValidate.
    /// </summary>
    /// <param name="doc">Document being validated.</param>
    /// <param name="valid">Whether it's valid or not.</param>
    public delegate void UserExitDocumentValidate(IWorkdoc doc, ref bool valid);

    /// <summary>
    /// UEDelegate that is triggered in the UI module in ShowEditDocLink() Method.
    /// This Delegate is called with the prepared webLink that will be jumped to.
    /// If implementing a delegate with this signature the link for the weblink to invoke can be manipulated in the
    /// program coding.
    /// As the integrated AccessDoc plugin will not support our 1:n relationship directly we will use this UserExit
    /// to intervene.
    /// </summary>
    /// <param name="webLink">The weblink that will be passed to the browser. May be adjusted and manipulated.</param>
    /// <param name="docID">The document handle of the selected document for which the edit link was invoked.</param>
    public delegate void UserExitEditDocumentWebLink(ref string webLink, string docID);

    /// <summary>
    /// Calls additional, optional code when exporting fails.
    /// </summary>
    /// <param name="doc">The document that failed to export.</param>
    public delegate void UserExitExportFailure(IWorkdoc doc);

    /// <summary>
    /// Calls additional, optional code when exporting succeedes.
    /// </summary>
    /// <param name="doc">The document that was exported.</param>
    public delegate void UserExitExportSuccess(IWorkdoc doc);

    /// <summary>
    /// Delegate called (i.e. User Exit code) when TextValidate() method is underway in the STField.
    /// </summary>
    /// <param name="field">The current field.</param>
    /// <param name="doc">The current document.</param>
    /// <param name="valid">Flag whether the outcome of that procedure is valid or not so that the field can be colored in the user interface acordingly.</param>
    public delegate void UserExitFieldValidate(IField field, IWorkdoc doc, ref bool valid);

    /// <summary>
    /// Delegate called after we load the vendor info but before we add the candidate to the dropdown.
    /// Useful when there's a common BP approach, we want to filter it to what the client wants.
    /// </summary>
    /// <param name="doc">The active document.</param>
    /// <param name="candidate">The candidate containing the address ID.</param>
    /// <param name="address">The loaded VendorAddress object that's passed to the Candidate. Can be altered.</param>
    /// <param name="display">The suggested address display value. Can be overridden by the UE.</param>
    /// <param name="reject">The flag that tells whether the vendor should be listed, but displayed in red (false) or not at all (true).</param>
    public delegate void UserExitFilterAddressSearch(IWorkdoc doc, ICandidate candidate, IVendorAddress address, ref string display, ref bool reject);

    /// <summary>
    /// Calls user exit after module has finished standard ERP translation procedures.
    /// </summary>
    /// <param name="doc">Document being exported.</param>
    /// <param name="POs">Array containing PO Key objectes.</param>
    public delegate void UserExitLinePairingPOs(IWorkdoc doc, ref IPOKey[] POs);

    /// <summary>
    /// UserExit Export XML after line items were processed but before it is saved.
    /// </summary>
    /// <param name="doc">Workdoc object.</param>
    /// <param name="xmlDoc">The XmlDocument to be manipulated.</param>
    public delegate void UserExitOCRXMLOutput(IWorkdoc doc, XmlDocument xmlDoc);

    /// <summary>
    /// Called after the PO number candidates have been evaluated.
    /// </summary>
    /// <param name="candidateList">The evaluated PO number candidates.</param>
    /// <param name="doc">The current document.</param>
    public delegate void UserExitPONumberPostEvaluate(ICandidateList candidateList, IWorkdoc doc);

    /// <summary>
    /// Called when the PO number field is validated.
    /// </summary>
    /// <param name="field">The PO number field.</param>
    /// <param name="doc">The current document.</param>
    /// <param name="valid">Whether the field is valid. Can be overridden.</param>
    /// <param name="po">The purchase order that was read.</param>
    public delegate void UserExitPONumberValidate(IField field, IWorkdoc doc, ref bool valid, PurchaseOrder po);

    /// <summary>
    /// Called at the start of the PO validation.
    /// </summary>
    /// <param name="field">The PO number field.</param>
    /// <param name="doc">The current document.</param>
    /// <param name="valid">Whether the field is valid. Can be overridden.</param>
    /// <param name="exit">Whether the standard validation should be skipped.</param>
    /// <param name="poKey">The PO key being validated.</param>
    /// <param name="address">Vendor address.</param>
    public delegate void UserExitPOValidateStart(IField field, IWorkdoc doc, ref bool valid, ref bool exit, IPOKey poKey, IVendorAddress address);

    /// <summary>
    /// Called when the vendor of a PO is checked against the vendor of the document.
    /// </summary>
    /// <param name="doc">The current document.</param>
    /// <param name="poKey">The PO key being checked.</param>
    /// <param name="address">Vendor address.</param>
    /// <param name="client">Client data.</param>
    /// <param name="vendorOK">Whether the vendor matches. Can be overridden.</param>
    public delegate void UserExitPOVendorValidate(IWorkdoc doc, IPOKey poKey, IVendorAddress address, IClientData client, ref bool vendorOK);

    /// <summary>
    /// Called when a SAP account assignment is populated.
    /// </summary>
    /// <param name="doc">The current document.</param>
    /// <param name="accountAssignment">The account assignment being populated.</param>
    /// <param name="bapiAccount">BAPI account assignment object driving the struct.</param>
    public delegate void UserExitPopulateSAPAccountAssignment(IWorkdoc doc, IAccountingData accountAssignment, object bapiAccount);

    /// <summary>
    /// Called after the document has been classified.
    /// </summary>
    /// <param name="doc">The current document.</param>
    public delegate void UserExitPostClassify(IWorkdoc doc);

    /// <summary>
    /// Called after the document has been extracted.
    /// </summary>
    /// <param name="doc">The current document.</param>
    public delegate void UserExitPostExtract(IWorkdoc doc);

    /// <summary>
    /// Called after line pairing has been done.
    /// </summary>
    /// <param name="doc">The current document.</param>
    /// <param name="lineData">The paired line data.</param>
    /// <param name="taxData">The tax data.</param>
    /// <param name="linesRequired">Whether line items are being used or not.</param>
    public delegate void UserExitPostLinePairing(IWorkdoc doc, List<ILineData> lineData, List<ITaxData> taxData, bool linesRequired);

    /// <summary>
    /// Called before line pairing is done.
    /// </summary>
    /// <param name="doc">The current document.</param>
    /// <param name="client">Client data.</param>
    /// <param name="address">Vendor address.</param>
    /// <param name="purchaseOrders">The purchase orders used for line pairing.</param>
    /// <param name="taxInfo">The tax information used for line pairing.</param>
    public delegate void UserExitPreLinePairing(IWorkdoc doc, IClientData client, IVendorAddress address, List<PurchaseOrder> purchaseOrders, List<TaxInfo> taxInfo);

    /// <summary>
    /// Called before material line pairing is done.
    /// </summary>
    /// <param name="doc">The current document.</param>
    /// <param name="poLines">The PO lines used for line pairing.</param>
    /// <param name="poTotal">PO total. Can be overridden.</param>
    /// <param name="grTotal">Goods receipt total. Can be overridden.</param>
    public delegate void UserExitPreMaterialLinePairing(IWorkdoc doc, List<POLine> poLines, ref double poTotal, ref double grTotal);

    /// <summary>
    /// Calls user exit after the PO header and line item structures have been read.
    /// </summary>
    /// <param name="poHeader">The read header information. Might be <c>null</c>.</param>
    /// <param name="poLineItems">An array of read line item structures where the count equals poKey.POLineItemCount or with a length of zero when an error occured.</param>
    /// <param name="poKey">The PO key that was being read.</param>
    /// <param name="client">Client data.</param>
    /// <param name="address">Vendor address.</param>
    /// <param name="poReadError">Maybe return an error string.</param>
    /// <param name="readPOLines">Whether or not the user set readPOLines to true before reading the PO.</param>
    /// <param name="duplicatePO">Whether the PO was generated by 'BuildDuplicatePO'.</param>
    /// <param name="export">If reading PO from doc during export.</param>
    /// <param name="poNotFound">Whether or not the system found the PO in SAP.</param>
    /// <param name="loadAdditionalInfo">
    /// Whether the doc/custom table containing additional info will be filled with additional info from BAPI structures.
    /// If false, only header and line info that is necessary to perform line pairing will be loaded.
    /// </param>
    /// <remarks>In case of a Purchase Order not being found in SAP, only the po header is read. It is, however, the user's responsiblity to handle the error and null.</remarks>
    [System.Obsolete]
    public delegate void UserExitReadPODetails(
        IWorkdoc doc,
        IPOHeaderStructure poHeader,
        ref IPOLineItemsStructure[] poLineItems,
        IPOKey poKey,
        IClientData client,
        IVendorAddress address,
        ref string poReadError,
        bool readPOLines,
        ref bool duplicatePO,
        bool export,
        ref bool poNotFound,
        bool loadAdditionalInfo);

    /// <summary>
    /// This UE hook lets the client replace the standard function of
    /// reading a PO by implementing their own routine.
    /// </summary>
    /// <param name="doc">Workdoc of the current invoice.</param>
    /// <param name="poKey">Requested PO Number</param>
    /// <param name="includeLineData">If false, only header information is read</param>
    public delegate PurchaseOrder UserExitReadPurchaseOrder(
        IWorkdoc doc,
        POKey poKey,
        bool includeLineData);

    /// <summary>
    /// UserExitReadSAPAccountAssignment delegate.
    /// </summary>
    /// <param name="accountAssignment">The read account assignment struct.</param>
    /// <param name="bapiAccount">BAPI account assignment object driving the struct.</param>
    public delegate void UserExitReadSAPAccountAssignment(IWorkdoc doc, IAccountingData accountAssignment, object bapiAccount);

    /// <summary>
    /// UserExitReadVendorAddress delegate.
    /// </summary>
    /// <param name="field">The AddressSearchField firing the search.</param>
    /// <param name="vendorId">The ID to search for.</param>
    /// <param name="vendorAddress">The address to enhance.</param>
    public delegate void UserExitReadVendorAddress(IField field, string vendorId, IVendorAddress vendorAddress);

    /// <summary>
    /// UE for rejecting a PO in the middle of line pairing (i.e. not only after reading the POs).
    /// You can reject a PO by changing <c>reject</c> to <c>true</c>.
    /// </summary>
    /// <param name="doc">Workdoc of the current invoice.</param>
    /// <param name="dbPOHeaderRecordSet">DB PO header record set that may be populated already.</param>
    /// <param name="bapiPOHeader">BAPI callback object that may be used or not.</param>
    /// <param name="poKey">PO Number to be read.</param>
    /// <param name="reject">True if reading the PO should be skipped.</param>
    /// <param name="isSAP">True if PO is from SAP, false otherwise.</param>
    public delegate void UserExitRejectPOForLinePairing(
        IWorkdoc doc,
        object dbPOHeaderRecordSet,
        object bapiPOHeader,
        IPOKey poKey,
        ref bool reject,
        bool isSAP);

    /// <summary>
    /// Calls User Exit code where the used can decide on which ERP archiving configuration to use.
    /// </summary>
    /// <param name="doc">Work document that is about to be exported.</param>
    /// <param name="destinationArchive">A string containing the archive name from which to choose via a switch statement.</param>
    /// <param name="archiveDocID">The ID in the ERP system after archiving is complete.</param>
    public delegate void UserExitSAPArchiving(IWorkdoc doc, string destinationArchive, ref string archiveDocID);

    /// <summary>
    /// Calls user exit code after conditions are evaluated and created.
    /// </summary>
    /// <param name="doc">Document being processed.</param>
    /// <param name="lineData">Line data array.</param>
    /// <param name="condData">Condition data array.</param>
    /// <param name="miscCharge">Misc charge structure.</param>
    /// <param name="materialLineCount">Passed in how many lines there are, then maybe this is appended if necessary.</param>
    /// <param name="condAllotted">Whether the conditions overall total and the line item totals are the same.</param>
    /// <param name="description">Description of condition. If overriding, certain charactars (#) may affect the item total calculation algorithm.</param>
    public delegate void UserExitSAPConditions(IWorkdoc doc, List<ILineData> lineData, List<IConditionData> condData, IMiscCharges miscCharge, ref int materialLineCount, ref bool condAllotted, ref string description);

    /// <summary>
    /// UserExitSAPPostingFailure delegate.
    /// </summary>
    /// <param name="doc">Doc that failed to export.</param>
    /// <param name="lineData">Line data that was passed to BAPI.</param>
    /// <param name="taxData">Tax data that was passed to BAPI.</param>
    /// <param name="docKey">Passing the document key by reference to use if necessary.</param>
    /// <param name="address">Vendor address.</param>
    /// <param name="linesRequired">Param that determines whether line items are being used or not.</param>
    /// <param name="sapReturn">The return messages object. Either one message (<c>BAPI_RETURN</c>) or a table
    /// (<c>MARKVIEW_LOGTABLE</c>)in newer PD versions.</param>
    public delegate void UserExitSAPPostingFailure(
        IWorkdoc doc,
        ILineData[] lineData,
        ITaxData[] taxData,
        ref string docKey,
        IVendorAddress address,
        bool linesRequired,
        object sapReturn);

    /// <summary>
    /// UserExitSAPPostingRetry delegate.
    /// </summary>
    /// <param name="doc">Doc that is being exported.</param>
    /// <param name="lineData">Line data that was passed to BAPI.</param>
    /// <param name="taxData">Tax data that was passed to BAPI.</param>
    /// <param name="retry">Whether the document should be re-sent.</param>
    /// <param name="sapReturn">The return messages object. Either one message (<c>BAPI_RETURN</c>) or a table
    /// (<c>MARKVIEW_LOGTABLE</c>)in newer PD versions.</param>
    public delegate void UserExitSAPPostingRetry(IWorkdoc doc, ILineData[] lineData, ITaxData[] taxData, ref bool retry, object sapReturn);

    /// <summary>
    /// Called when initializing a client script module.
    /// </summary>
    /// <remarks>Because password hashing was added in version 1.6, this will only be called if the DB has been patched at least once.</remarks>
    /// <param name="moduleName">Name of module that is being initialized, e.g. DocClass.</param>
    public delegate void UserExitScriptModuleInitialize(string moduleName);

    /// <summary>
    /// Exit delegate after export control.
    /// </summary>
    /// <param name="doc">Current doc.</param>
    /// <param name="lineData">Array of all the line data used (or generated).</param>
    /// <param name="taxData">Array of all the tax data used (or generated).</param>
    /// <param name="glData">Array of all the GL data used (or generated).</param>
    /// <param name="bapi">The bapi class.</param>
    /// <param name="abort">Whether to abort the export after UE has been processed.</param>
    public delegate void UserExitSendToSAPProcessDirector(
        IWorkdoc doc,
        ILineData[] lineData,
        ITaxData[] taxData,
        IAccountingData[] glData,
        object bapi,
        object bapiHeader,
        ref bool abort);

    /// <summary>
    /// Exit delegate after export control for generic bapis (ie T&amp;E).
    /// </summary>
    /// <param name="doc">Current doc.</param>
    /// <param name="lineData">Array of all the line data used (or generated).</param>
    /// <param name="taxData">Array of all the tax data used (or generated).</param>
    /// <param name="glData">Array of all the GL data used (or generated).</param>
    /// <param name="bapi">Generic bapi instance. Can be casted to expectation via client script.</param>
    /// <param name="abort">Whether to abort the export after UE has been processed.</param>
    public delegate void UserExitSendToSAPProcessDirectorGeneric(
        IWorkdoc doc,
        ILineData[] lineData,
        ITaxData[] taxData,
        IAccountingData[] glData,
        object bapi,
        ref bool abort);

    /// <summary>
    /// UE to set document health flags.
    /// </summary>
    public delegate void UserExitSetDocFlags(IWorkdoc doc, IDocumentFlags flags);

    /// <summary>
    /// UserExit Entry sheet number for returning custom entry sheet numbers.
    /// </summary>
    /// <param name="doc">Current document.</param>
    /// <param name="entrySheetNo">Entry sheet number suggested by module. Can be overriden.</param>
    public delegate void UserExitSetEntrySheetNumber(IWorkdoc doc, ref string entrySheetNo);

    /// <summary>
    /// UserExit Entry sheet for client specific reference set up.
    /// </summary>
    /// <param name="doc">Workdoc that is used in export.</param>
    /// <param name="reference">Result to return.</param>
    /// <param name="serviceValue">Service value.</param>
    public delegate void UserExitSetReferenceForEntrySheet(IWorkdoc doc, ref string reference, double serviceValue);

    /// <summary>
    /// Generic SAP password setter (to be called from CLIENT SCRIPT).
    /// </summary>
    /// <param name="password">Password.</param>
    public delegate void UserExitSetSAPPassword(ref string password);

    /// <summary>
    /// Sets the tolerance to use with this document. The reason this has to be in UE is because sometimes the tolerance group is not sufficient--sometimes more granularity is required.
    /// </summary>
    /// <param name="tolerance">The tolerance object to override.</param>
    public delegate void UserExitSetTolerance(Tolerance tolerance, IWorkdoc doc);

    /// <summary>
    /// PIT-only delegate to enable customer to change Reporting Country.
    /// </summary>
    /// <param name="country">Country that was found by PIT code. Can be overridden here.</param>
    /// <param name="doc">Doc currently being processed.</param>
    public delegate void UserExitSetVendorCountry(ref string country, IWorkdoc doc);

    /// <summary>
    /// Delegate used to program special changes on the fly to text fields..
    /// </summary>
    /// <param name="field">Text Field.</param>
    /// <param name="doc">Workdoc.</param>
    /// <param name="valid">To indicate field is valid or not.</param>
    /// <param name="fieldSettings">Passed in field settings straight from DB.</param>
    /// <param name="clientData">Passed in client data straight from DB.</param>
    public delegate void UserExitTextFieldFormatting(
        IField field,
        IWorkdoc doc,
        ref bool valid,
        FieldSettings fieldSettings,
        IClientData clientData);

    /// <summary>
    /// Delegate used to handle some extra processing after updating enumerated or textual value containing client specific setup parameter.
    /// </summary>
    /// <param name="field">IField object.</param>
    /// <param name="doc">IWorkdoc object.</param>
    /// <param name="candidate">Valueset method added element</param>
    public delegate void UserExitValueCheck(IField field, IWorkdoc doc, ICandidate candidate);

    /// <summary>
    /// Delegate used with VoidDocument.
    /// </summary>
    /// <param name="doc">Current document.</param>
    /// <param name="exportPath">Export path.</param>
    /// <param name="docLink">Doc link.</param>
    public delegate void UserExitVoidDocumentExport(IWorkdoc doc, string exportPath, string docLink);

    /// <summary>
    /// UserExit Invoice Data xml for changing xml.
    /// </summary>
    /// <param name="doc">Workdoc object.</param>
    /// <param name="lineData">Array of line data.</param>
    /// <param name="glData">Array of GL data.</param>
    /// <param name="taxData">Array of taxdata.</param>
    /// <param name="xmlDoc">Xmldocument obj to change.</param>
    /// <remarks>Requires a special license to program this. If not, exporter will return something like "Customer data not loaded" instead of issuing the user-exit.</remarks>
    public delegate void UserExitXMLOutput(
        IWorkdoc doc,
        ILineData[] lineData,
        IAccountingData[] glData,
        ITaxData[] taxData,
        XmlDocument xmlDoc);
}
