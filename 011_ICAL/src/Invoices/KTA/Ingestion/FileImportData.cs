namespace ICAL.Invoices.KTA.Ingestion
{
    /// <summary>
    /// Data extracted from the input file name
    /// </summary>
    public class FileImportData
    {
        /// <summary>
        /// Each value is extracted from the file name by its own rule, so any of them may be null
        /// when its rule does not match.
        /// </summary>
        public string CompanyCode { get; set; }
        public string URN { get; set; }
        public string BatchName { get; set; }
        public string ScanDate { get; set; }
        public string DestinationArchive { get; set; }
        public string LanguageID { get; set; }
        /// <summary>
        /// InputSource is never filled by GetFileImportData.
        /// </summary>
        public string InputSource { get; set; }
    }
}
