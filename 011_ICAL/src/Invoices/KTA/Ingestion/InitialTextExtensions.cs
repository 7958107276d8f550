/*
 * Carries the initial values that WriteTextExtensions writes to a new document's storage fields.
 * ScanDate is overwritten there with its reformatted value.
 */
namespace ICAL.Invoices.KTA.Ingestion
{
    public class InitialTextExtensions
    {
        public string DatabaseConnectionString { get; set; }
        public string DatabasePassword { get; set; }
        public string LoggingDirectory { get; set; }
        public string LoggingLevel { get; set; }
        /// <summary>
        /// Written to storage as its decimal string.
        /// </summary>
        public int LogFilesCount { get; set; }
        public string UserExitExtractionAssembly { get; set; }
        public string UserExitExtractionClass { get; set; }
        public string ClientID { get; set; }
        public string FileName { get; set; }
        public string CompanyCode { get; set; }
        public string InvoiceType { get; set; }
        public string LanguageID { get; set; }
        public string BatchName { get; set; }
        public string ScanDate { get; set; }
        public string DestinationArchive { get; set; }
        public string URN { get; set; }
    }
}
