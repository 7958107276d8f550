namespace ICAL.Invoices.SAP
{
    /// <summary>
    /// Numbers of the ERR messages that the SAP components report; the other SAP components give
    /// the same messages by number.
    /// </summary>
    public static class MessageNumbers
    {
        public const int CONNECTION_ERROR = 2;
        public const int NO_ARCHIV_ID_FOUND = 42;
        public const int SAPERROR = 52;
        public const int ARCHIV_ID_CHECK = 62;
        public const int NO_MM_INVOICE_OBJECT_SET = 76;
        public const int NO_MM_CREDIT_OBJECT_SET = 77;
        public const int NO_FI_INVOICE_OBJECT_SET = 78;
        public const int NO_FI_CREDIT_OBJECT_SET = 79;
        public const int CopyImageDirectoryConfig = 256;
    }
}
