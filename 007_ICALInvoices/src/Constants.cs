namespace ICAL.Invoices
{
    /// <summary>
    /// Defines constants used by the CRF scripting modules.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Default value for connection group.
        /// </summary>
        public const string DEFAULTCONNECTIONGROUP = "1";

        /// <summary>
        /// Language constant : english.
        /// </summary>
        public const string LANG_ENGLISH = "EN";

        /// <summary>
        /// Represents the percentage of the longuest name of two when fuzzy-matching an address name.
        /// </summary>
        public const double ADDRESSTOLERANCE = 0.28;

        /// <summary>
        /// Kept as a double, unlike most neighbouring constants, so it takes part in floating-point
        /// arithmetic without a cast. The value is used as it stands; nothing here explains its
        /// unit or scale.
        /// </summary>
        public const double INVNUMSEQUENCING = 100.0;

        /// <summary>
        /// Used in Verifier as value of userColDef.
        /// </summary>
        public const string VERIFIER = "VERIFIER";

        /// <summary>
        /// Represents an invoice document type.
        /// </summary>
        public const string DOCTYPE_INVOICE = "INVOICE";

        /// <summary>
        /// Value for "NONE".
        /// </summary>
        public const string NONE = "NONE";

        /// <summary>
        /// Value for MM related invoices.
        /// </summary>
        public const string INVOICETYPE_MM = "PO"; // PO Invoice

        /// <summary>
        /// Value for FI related invoices.
        /// </summary>
        public const string INVOICETYPE_FI = "NON-PO";

        /// <summary>
        /// Value used for 'Yes'.
        /// </summary>
        public const string YES = "YES";

        /// <summary>
        /// Value used for 'No'.
        /// </summary>
        public const string NO = "NO";

        /// <summary>
        /// Stands for 'X'.
        /// </summary>
        public const string X = "X";

        /// <summary>
        /// Constant for PO type of material.
        /// </summary>
        public const string POTYPE_MATERIAL = "MATERIAL";

        /// <summary>
        /// Special DB setting to allow for zero value invoicing.
        /// </summary>
        public const string ZERO_VALUE_INVOICE = "ZEROVALUEINVOICE";

        /// <summary>
        /// Credit document type.
        /// </summary>
        public const string DOCTYPE_CREDIT = "CREDIT";

        /// <summary>
        /// Default tolerance group.
        /// </summary>
        public const string DEFAULT_TOLERANCE_GROUP = "1";

        /// <summary>
        /// 'SERVICE' value.
        /// </summary>
        public const string SERVICE = "SERVICE";

        /// <summary>
        /// 'THIRD PARTY FREIGHT' value.
        /// </summary>
        public const string THIRD_PARTY_FREIGHT_DESC = "THIRD PARTY FREIGHT";

        /// <summary>
        /// 'MIRA' value.
        /// </summary>
        public const string MIRA = "MIRA";

        /// <summary>
        /// Description of invoices list column and outstream.
        /// </summary>
        public const string FISCAL_MARKUP = "FISCAL MARKUP";

        /// <summary>
        /// Value used upon purchase order invalidation.
        /// </summary>
        public const string DEFAULT_PO = "INVALID";

        /// <summary>
        /// PO type identified as a service type purchase order.
        /// </summary>
        public const string POTYPE_SERVICE = "SERVICE";
        /// <summary>
        /// 'Limits' value read from the DB.
        /// </summary>
        public const string POTYPE_SAP_LIMITS = "1";
        /// <summary>
        /// 'Service' value read from the DB.
        /// </summary>
        public const string POTYPE_SAP_SERVICE = "9";

        /// <summary>
        /// Country of vendor is in the European Union.
        /// </summary>
        public const string COUNTRY_EU = "EU";

        /// <summary>
        /// Country of vendor is outside the European Union.
        /// </summary>
        public const string COUNTRY_NON_EU = "XX";

        /// <summary>
        /// Some sort of insert query.
        /// </summary>
        public const string INSERTQUERY = "INSERT";
        /// <summary>
        /// Some sort of update query.
        /// </summary>
        public const string UPDATEQUERY = "UPDATE";

        /// <summary>
        /// Unknown value.
        /// </summary>
        public const string UNKNOWN = "UNKNOWN";

        /// <summary>
        /// Used for user exits.
        /// </summary>
        public const string PIT = "PIT";

        /// <summary>
        /// Indicates that the invoice should be exported back to the AP system.
        /// </summary>
        public const string DATABASE = "DATABASE";
        /// <summary>
        /// URN exporter
        /// </summary>
        public const string URN = "URN";

        /// <summary>
        /// SAP PD messageid exporter
        /// </summary>
        public const string E = "E";

        /// <summary>
        /// Held as text rather than a number, so it must be compared as the string "998". A numeric
        /// comparison would not match it, and a padded form such as "0998" would not match either.
        /// </summary>
        public const string PD_ERROR_NO = "998";

        /// <summary>
        /// The slashes belong to the identifier and must be kept exactly as written. It sits beside
        /// E and PD_ERROR_NO, and those three together seem to make up one message reference, so
        /// change any one of them only together with the others.
        /// </summary>
        public const string PD_MESSAGE_ID = "/COCKPIT/GEN";

        /// <summary>
        /// Export all files as PDF with invoice document.
        /// </summary>
        public const string PDF = "PDF";

        /// <summary>
        /// Expected ERP document status for documents to have been correctly posted.
        /// </summary>
        public const string POSTED = "POSTED";
        /// <summary>
        /// Expected ERP document status for documents to have been correctly parked.
        /// </summary>
        public const string PARKED = "PARKED";

        /// <summary>
        /// ERP document status to post as MM document.
        /// </summary>
        public const string POSTEDMM = "POSTEDMM";
        /// <summary>
        /// ERP document status to park as MM document.
        /// </summary>
        public const string PARKEDMM = "PARKEDMM";

        /// <summary>
        /// ERP document status to post as FI document.
        /// </summary>
        public const string POSTEDFI = "POSTEDFI";
        /// <summary>
        /// ERP document status to park as FI document.
        /// </summary>
        public const string PARKEDFI = "PARKEDFI";

        /// <summary>
        /// Document status indicating the document was blocked.
        /// </summary>
        public const string BLOCKED = "BLOCKED";

        /// <summary>
        /// Duplicate document status.
        /// </summary>
        public const string DUPLICATE = "DUPLICATE";

        /// <summary>
        /// Touchless document status.
        /// </summary>
        public const string TOUCHLESS = "TOUCHLESS";

        /// <summary>
        /// Name of SAP RFC function for generic query on a database table
        /// </summary>
        public const string SAP_RFC_READTABLEFUNCTION = "RFC_READ_TABLE";

        /// <summary>
        /// PO pairing result available
        /// </summary>
        public const string PAIRING_RESULT_AVAILABLE = "A";

        /// <summary>
        /// PO pairing result unpaired
        /// </summary>
        public const string PAIRING_RESULT_UNPAIRED = "U";

        /// <summary>
        /// PO pairing result paired
        /// </summary>
        public const string PAIRING_RESULT_PAIRED = "P";

        /// <summary>
        /// Export as fax.
        /// </summary>
        public const string FAX = "FAX";

        /// <summary>
        /// Same text as StorageFieldNames.DestinationArchive. If either value is renamed, the other
        /// must be renamed too; otherwise a value written under one name will not be found under
        /// the other.
        /// </summary>
        public const string DESTINATION_ARCHIVE = "DestinationArchive";

        /// <summary>
        /// A plain uppercase token, in the same style as PDF and FAX. Any comparison against it is
        /// exact unless the caller ignores case, so a lowercase "tif" would not match.
        /// </summary>
        public const string TIF = "TIF";

        /// <summary>
        /// Numbers of the ERR messages that the components raise.
        /// </summary>
        public static class MessageID
        {
            /// <summary>
            /// A value checker or database lookup lacks its table or column settings.
            /// </summary>
            public const int WrongRepositoryConfiguration = 8;

            /// <summary>
            /// Purchase order %PON not found.
            /// </summary>
            public const int PONumberNotFound = 267;

            /// <summary>
            /// Reading purchase orders via user exit is on, but no user exit reads them.
            /// </summary>
            public const int POReadingHandlerNotDefined = 276;
        }
    }
}
