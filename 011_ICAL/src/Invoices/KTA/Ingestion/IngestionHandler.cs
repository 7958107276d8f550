/*
 * Supports document ingestion in two steps. GetFileImportData reads batch, company, archive,
 * language, scan date and URN values out of a file name, using filename rules from the client's
 * settings store. WriteTextExtensions stores the initial values as storage fields on the document,
 * after normalizing the scan date through FormatDate into the configured verifier format. Both
 * steps get the client through InvoicesClientManager; WriteTextExtensions releases it in a finally
 * block.
 */
using System;
using System.Globalization;
using ICAL.Framework.Settings;
using ICAL.KTAAccess;
using ICAL.Invoices.Util;
using TotalAgility.Sdk;

namespace ICAL.Invoices.KTA.Ingestion
{
    public class IngestionHandler
    {
        #region GetDataOfFile

        /// <summary>
        /// Extract the data from the file name using the filename rules
        /// </summary>
        public FileImportData GetFileImportData(string sessionId, string clientId, string fileName)
        {
            // A missing client id is treated as client "0". A non-numeric id makes int.Parse throw
            // a FormatException.
            if (string.IsNullOrEmpty(clientId))
            {
                clientId = "0";
            }

            FilenamePartExtractor extractor = new FilenamePartExtractor(
                    InvoicesClientManager.Instance.GetSettingsStore(sessionId, int.Parse(clientId)),
                    InvoicesClientManager.Instance.Logger);

            // InputSource is not extracted, so it stays null.
            return new FileImportData
            {
                BatchName = extractor.ExtractFromFileName("BATCHNAME", fileName),
                CompanyCode = extractor.ExtractFromFileName("COMPANYCODE", fileName),
                DestinationArchive = extractor.ExtractFromFileName("DESTINATIONARCHIVE", fileName),
                LanguageID = extractor.ExtractFromFileName("LANGUAGEID", fileName),
                ScanDate = extractor.ExtractFromFileName("SCANDATE", fileName),
                URN = extractor.ExtractFromFileName("URN", fileName)
            };
        }

        #endregion GetDataOfFile

        #region WriteExtensions

        /// <summary>
        /// Write the initial extensions of the document using the values passed in the parameter list
        /// </summary>
        public void WriteTextExtensions(string sessionId, string docId, InitialTextExtensions values)
        {
            Document doc = new Document(sessionId, docId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");

            try
            {
                // ScanDate is replaced on the caller's object, so the caller sees the reformatted
                // value afterwards.
                values.ScanDate = FormatDate(client.ProjectContext.Settings, values.ScanDate);

                doc.SetStorageFieldValue("IPADataBaseConnectionString", values.DatabaseConnectionString);
                doc.SetStorageFieldValue("IPADataBasePassword", values.DatabasePassword);
                doc.SetStorageFieldValue("LanguageID", values.LanguageID);
                // The count is stored as a decimal string, for example 5 becomes "5".
                doc.SetStorageFieldValue("IPALOGFILESCOUNT", values.LogFilesCount.ToString());
                doc.SetStorageFieldValue("IPALoggingDirectory", values.LoggingDirectory);
                doc.SetStorageFieldValue("IPALoggingLevel", values.LoggingLevel);
                doc.SetStorageFieldValue("IPAUserExitExtractionAssembly", values.UserExitExtractionAssembly);
                doc.SetStorageFieldValue("IPAUserExitExtractionClass", values.UserExitExtractionClass);
                doc.SetStorageFieldValue("ClientID", values.ClientID);
                doc.SetStorageFieldValue("BatchName", values.BatchName);
                doc.SetStorageFieldValue("CompanyCode", values.CompanyCode);
                doc.SetStorageFieldValue("DestinationArchive", values.DestinationArchive);
                doc.SetStorageFieldValue("Filename", values.FileName);
                doc.SetStorageFieldValue("InvoiceType", values.InvoiceType);
                doc.SetStorageFieldValue("ScanDate", values.ScanDate);
                doc.SetStorageFieldValue("URN", values.URN);
                // Records whether the client manager runs on Azure ("Azure") or not ("Default").
                doc.SetStorageFieldValue("Environment", (InvoicesClientManager.Instance.Azure) ? "Azure" : "Default");
                // Nothing is persisted until this call; if a setter throws earlier, none of the
                // values are saved, and the client is still released.
                doc.SubmitChanges();
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }

        #endregion WriteExtensions

        #region Format

        #region FormatDate

        /// <devdoc>
        /// To format a date from the values parsed from the document name (ie. file name)
        /// </devdoc>
        /// <param name="value">Date format to parse</param>
        /// <returns>formatted value</returns>
        internal static string FormatDate(ISettingStore settings, string value)
        {
            // Null or empty input is returned as is.
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains(" "))
                {
                    // Drops everything from the first space on, so "03/04/2023 10:15" is parsed as
                    // "03/04/2023".
                    value = value.Substring(0, value.IndexOf(' '));
                }

                // Formats are tried in order and the first match wins, so month-first beats
                // day-first for ambiguous dates: "03/04/2023" is read as March 4th. Moving entries
                // changes results. A date already in the verifier format keeps its day and month,
                // so with DDMMYYYY "d/M/yyyy" is tried first.
                string[] formats = new string[]
                {
                    settings.GetStringSetting("DAT", "VERIFIERFORMAT", "MMDDYYYY").ToUpper() == "DDMMYYYY" ? "d/M/yyyy" : "M/d/yyyy",
                    "M/d/yyyy", "M.d.yyyy", "M-d-yyyy",
                    "d/M/yyyy", "d.M.yyyy", "d-M-yyyy",
                    "yyyy/M/d", "yyyy.M.d", "yyyy-M-d",
                    "yyyy/d/M", "yyyy.d.M", "yyyy-d-M",
                    "M/d/yy", "M.d.yy", "M-d-yy",
                    "d/M/yy", "d.M.yy", "d-M-yy",
                    "yy/M/d", "yy.M.d", "yy-M-d",
                    "yy/d/M", "yy.d.M", "yy-d-M", "d/M-yy",
                    "dd.MM.yyyy"
                };

                foreach (string format in formats)
                {
                    DateTime d;
                    // Uses the invariant culture, so parsing does not depend on the server locale.
                    // If no format matches, the value is returned unchanged apart from the removed
                    // time part.
                    if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out d))
                    {
                        // Rebuilds the date as a two-digit day and month plus the year: 4 March
                        // 2023 becomes "04/03/2023". That string goes to ConvertToExternalFormat
                        // with the verifier format and " / ".
                        value = DateUtils.ConvertToExternalFormat(d.Day.ToString("00") +
                            '/' + d.Month.ToString("00") + '/' + d.Year.ToString(),
                            settings.GetStringSetting("DAT", "VERIFIERFORMAT", "MMDDYYYY"), " / ");
                        break;
                    }
                }
            }

            return value;
        }

        #endregion FormatDate

        #endregion Format
    }
}
