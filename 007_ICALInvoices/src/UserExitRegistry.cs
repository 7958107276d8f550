/*
 * Holds one settable slot per customization point, grouped by the processing area that uses it.
 * Code reaches the registry through ctx.UserExits, so a handler stored here is visible to every
 * object that shares that context. Each slot keeps its type's default until something assigns it.
 * Several slots share one handler type but are stored separately, such as the two address search
 * filters and the many field validators, so setting one does not fill another.
 */
namespace ICAL.Invoices
{
    // This file is inteded to hold only declaration of useexit registry properties
    public class UserExitRegistry
    {
        #region ComponentEvents
        /// <summary>
        /// Component-level points: amount post-evaluation, bank account checks, vendor and employee
        /// search filtering, post-extract and post-classify steps and script module setup.
        /// </summary>
        public UserExitAmountMiscPostEvaluate AmountMiscPostEvaluateEvent { get; set; }
        public UserExitCheckBankAccount CheckBankAccount { get; set; }
        /// <summary>
        /// Same handler type as FilterEmployeeSearch, but a separate slot; assigning one leaves the
        /// other unchanged.
        /// </summary>
        public UserExitFilterAddressSearch FilterVendorSearch { get; set; }
        public UserExitFilterAddressSearch FilterEmployeeSearch { get; set; }
        public UserExitPostExtract PostExtract { get; set; }
        public UserExitScriptModuleInitialize ScriptModuleInitialize { get; set; }
        public UserExitPostClassify PostClassify { get; set; }

        /// <summary>
        /// Older name for ReadVendorAddress with no storage of its own, so reading or writing
        /// either name uses the same slot.
        /// </summary>
        [System.Obsolete("Use ReadVendorAddress")]
        public UserExitReadVendorAddress AddressArray { get { return ReadVendorAddress; } set { ReadVendorAddress = value; } }
        public UserExitReadVendorAddress ReadVendorAddress { get; set; }

        #endregion

        #region CDE Events
        /// <summary>
        /// Export outcome points: one slot for a failed export and one for a successful export.
        /// </summary>
        public UserExitExportFailure ExportFailure { get; set; }
        public UserExitExportSuccess ExportSuccess { get; set; }
        #endregion

        #region ValidateInitialFieldValues
        /// <summary>
        /// Field validators share the UserExitFieldValidate type; each is stored on its own, so a
        /// handler set for one field does not apply to another.
        /// </summary>
        public UserExitFieldValidate AccountNumberValidate { get; set; }
        public UserExitFieldValidate AlternatePayeeValidate { get; set; }
        public UserExitFieldValidate CompanyCodeValidate { get; set; }
        /// <summary>
        /// This region also holds non-validation points such as CSV, database header and XML
        /// output, SAP password and archiving, and entry sheet handling, each with its own handler
        /// type.
        /// </summary>
        public UserExitCSVFile CSVFile { get; set; }
        public UserExitDBHeaderExport DBHeaderExport { get; set; }
        public UserExitFieldValidate DeliveryDateValidate { get; set; }
        public UserExitFieldValidate DocumentTypeValidate { get; set; }
        public UserExitDocumentValidate DocumentValidate { get; set; }
        public UserExitFieldValidate DueDateValidate { get; set; }
        public UserExitEditDocumentWebLink EditDocumentWebLink { get; set; }
        public UserExitFieldValidate EmployeeIDValidate { get; set; }
        public UserExitFieldValidate InvoiceDateValidate { get; set; }
        public UserExitFieldValidate InvoiceNumberValidate { get; set; }
        public UserExitFieldValidate MexicanUUIDValidate { get; set; }
        public UserExitOCRXMLOutput OCRXMLOutput { get; set; }
        /// <summary>
        /// Separate from ReadPurchaseOrder and ReadPODetails; this slot has its own handler type.
        /// </summary>
        public UserExitAbortSAPReadPO AbortSAPReadPO { get; set; }
        public UserExitPONumberValidate PONumberValidate { get; set; }
        public UserExitPONumberPostEvaluate PONumberPostEvaluate { get; set; }
        public UserExitSAPArchiving SAPArchiving { get; set; }
        public UserExitSetEntrySheetNumber SetEntrySheetNumber { get; set; }
        public UserExitSetReferenceForEntrySheet SetReferenceForEntrySheet { get; set; }
        public UserExitSetSAPPassword SetSAPPassword { get; set; }
        public UserExitSetVendorCountry SetVendorCountry { get; set; }
        public UserExitValueCheck ValueCheck { get; set; }
        public UserExitVoidDocumentExport VoidDocumentExport { get; set; }
        public UserExitChangeReportingCountry ChangeReportingCountry { get; set; }
        public UserExitTextFieldFormatting TextFieldFormatting { get; set; }
        #endregion

        #region Export Events
        /// <summary>
        /// Export points for SAP document creation, line pairing before and after, PO reading and
        /// validation, tolerance, conditions, posting retry and failure, and document flags.
        /// </summary>
        public UserExitCreateSAPDocument CreateSAPDocument { get; set; }
        public UserExitCSVFileLine CSVFileLine { get; set; }
        public UserExitCustomExport CustomExport { get; set; }
        public UserExitLinePairingPOs LinePairingPOs { get; set; }
        public UserExitPopulateSAPAccountAssignment PopulateSAPAccountAssignment { get; set; }
        public UserExitPostLinePairing PostLinePairing { get; set; }
        public UserExitPOValidateStart POValidateStart { get; set; }
        public UserExitPOVendorValidate POVendorValidate { get; set; }
        public UserExitPreLinePairing PreLinePairing { get; set; }
        public UserExitPreMaterialLinePairing PreMaterialLinePairing { get; set; }
        /// <summary>
        /// Still readable and writable, but using it produces a compiler warning; ReadPurchaseOrder
        /// is a separate slot and is not kept in step with it.
        /// </summary>
        [System.Obsolete]
        public UserExitReadPODetails ReadPODetails { get; set; }
        public UserExitReadPurchaseOrder ReadPurchaseOrder { get; set; }
        public UserExitReadSAPAccountAssignment ReadSAPAccountAssignment { get; set; }
        public UserExitSAPConditions SAPConditions { get; set; }
        public UserExitSAPPostingFailure SAPPostingFailure { get; set; }
        public UserExitSAPPostingRetry SAPPostingRetry { get; set; }
        public UserExitSendToSAPProcessDirector SendToSAPProcessDirector { get; set; }
        public UserExitSendToSAPProcessDirectorGeneric SendToSAPProcessDirectorGeneric { get; set; }
        public UserExitSetDocFlags SetDocFlags { get; set; }
        public UserExitSetTolerance SetTolerance { get; set; }
        public UserExitXMLOutput XMLOutput { get; set; }
        #endregion

        #region Rules
        /// <summary>
        /// Rule points: cell text formatting and rejecting a PO during line pairing.
        /// </summary>
        public UserExitCellTextFormatting CellTextFormatting { get; set; }
        public UserExitRejectPOForLinePairing RejectPOForLinePairing { get; set; }
        #endregion
    }
}
