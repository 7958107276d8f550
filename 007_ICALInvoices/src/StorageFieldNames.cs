using ICAL.ComponentAccess;

namespace ICAL.Invoices
{
    /// <summary>
    /// Static class contains constants names of MV built-in storage fields.
    /// </summary>
    public static class StorageFieldNames
    {
        /// <summary>
        /// Storage for the alternate payee address.
        /// </summary>
        public const string AlternatePayeeAddress = "AlternatePayeeAddress";

        /// <summary>
        /// Temporary storage for ArcDocID after it is archived in SAP.
        /// </summary>
        public const string ArcDocID = "ArcDocID";

        /// <summary>
        /// MarkVIEW Built-in storage field "BatchName".
        /// </summary>
        public const string BatchName = "BatchName";

        /// <summary>
        /// MarkVIEW Built-in storage field "ClientID".
        /// </summary>
        public const string ClientID = "ClientID";

        /// <summary>
        /// Temporary storage for ERP Document Number returned by the SAP System upon export.
        /// </summary>
        public const string ERPDocNo = "ERPDOCNO";

        /// <summary>
        /// MarkVIEW Built-in storage field "InternalVendorID".
        /// </summary>
        public const string InternalVendorID = "InternalVendorID";

        /// <summary>
        /// MIRA indicator.
        /// </summary>
        public const string MIRA = "MIRA";

        /// <summary>
        /// Private Invoice Vendor setting.
        /// </summary>
        public const string PIVendor = "PIVendor";

        /// <summary>
        /// Where SAP says the PO is un-released.
        /// </summary>
        public const string POReleaseFlag = "POReleaseFlag";

        /// <summary>
        /// MarkVIEW Built-in storage field "ScanDate".
        /// </summary>
        public const string ScanDate = "ScanDate";

        /// <summary>
        /// Third Party Freight indicator.
        /// </summary>
        public const string ThirdPartyFreight = "ThirdPartyFreight";

        /// <summary>
        /// Temporary storage of whether PO is duplicate or not.
        /// </summary>
        public const string TmpDuplicatePO = "tmpDuplicatePO";

        /// <summary>
        /// Privately used by module to store status of sent document.
        /// </summary>
        public const string TmpERPDocStatus = "tmpERPDocStatus";

        /// <summary>
        /// Used to store status of forced document.
        /// </summary>
        public const string TmpExportStatus = "tmpExportStatus";

        /// <summary>
        /// Temporary storage of whether PO is a limit PO.
        /// </summary>
        public const string TmpLimits = "tmpLimits";

        /// <summary>
        /// Storage name for ProcessDirector work item.
        /// </summary>
        public const string TmpPDWorkItemID = "tmpPDWorkItemID";

        /// <summary>
        /// Used to configure if PO is a limits PO.
        /// </summary>
        public const string TmpPOValue = "tmpPOValue";

        /// <summary>
        /// Private invoice URN number, used by PIT as vendor token.
        /// <example>NOTE: Each time a URN is used, it must be given back to InvoiceBlaster or it can't be used again. So don't use URNs unless you are sure you will use them. This is not the same as WorkRef</example>
        /// </summary>
        public const string URN = "URN";

        /// <summary>
        /// Indicates that the ouput queue doc's utility flag has been enabled.
        /// </summary>
        public const string UtilityFlag = "UtilityFlag";

        /// <summary>
        /// Indicates if MiscCharges were processed.
        /// </summary>
        public const string MiscChargesProcessed = "MiscChargesProcessed";

        /// <summary>
        /// Used to store invoice type (PO/NON-PO)
        /// </summary>
        public const string InvoiceType = "InvoiceType";

        /// <summary>
        /// Used to store DestinationArchive
        /// </summary>
        public const string DestinationArchive = "DestinationArchive";

        /// <summary>
        /// Used to store Company Code
        /// </summary>
        public const string CompanyCode = "CompanyCode";

        /// <summary>
        /// Used to store the original filename.
        /// </summary>
        public const string Filename = "Filename";

        /// <summary>
        /// Defines from which source line items came from (subfield or fields)
        /// </summary>
        public const string LineItemsSource = "LineItemsSource";

        /// <summary>
        /// Storage field names act as keys into the document's storage table. Renaming this value
        /// makes anything already stored under the old name unreachable, so changes must go
        /// together with existing stored data.
        /// </summary>
        public const string OriginalClass = "OriginalClass";

        /// <summary>
        /// The stored key is "MsgLanguage", not the member name. Code or configuration that reads
        /// the storage table directly must use this value, not the identifier MessageLanguage.
        /// </summary>
        public const string MessageLanguage = "MsgLanguage";

        /// <summary>
        /// This name is the same as System.Environment. In a file that imports both System and
        /// ICAL.Invoices, refer to it as StorageFieldNames.Environment so it is not confused with
        /// the framework class.
        /// </summary>
        public const string Environment = "Environment";
    }
}
