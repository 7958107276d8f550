/*
 * Provides helpers for capture documents. They read and write text extensions and field values
 * through a new CaptureDocumentService on each call. They look up field settings, dates and
 * document variants through a pooled InvoicesClient, and pull parts out of file names using a
 * client's settings store. They also mask or read connection-string passwords, fetch a document's
 * source file and build help links. Every method that borrows an InvoicesClient from
 * InvoicesClientManager.Instance releases it in a finally block, so the client goes back even when
 * the lookup throws. Most readers catch all exceptions and return an empty string, false or a
 * caller-supplied default.
 */
using Agility.Sdk.Model.Capture;
using Agility.Sdk.Model.Server;
using ICAL.Framework.Logger;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.KTA.Component;
using ICAL.Invoices.Util;
using ICAL.KTAAccess;
using Document = ICAL.KTAAccess.Document;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TotalAgility.Sdk;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.KTA
{
    public class IPAUtils
    {
        /// <summary>
        /// Base URL that GetHelpBaseURL returns when the server defines no IPAHELPBASEURL variable.
        /// </summary>
        private static readonly string docshieldUrl = "http://docshield.kofax.com/";
        /// <summary>
        /// Host name that GetHelpLink looks for in the base URL; only when it is present is the
        /// version path inserted into the link.
        /// </summary>
        private static readonly string docshield = "docshield.kofax.com";

        /// <summary>
        /// Returns the raw extension text, or an empty string when the service call throws, so a
        /// failed call cannot be told apart from an empty extension.
        /// </summary>
        public string GetTextExtension(string sessionId, string docId, string name)
        {
            CaptureDocumentService service = new CaptureDocumentService();
            try
            {
                return service.GetTextExtension(sessionId, null, docId, name);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The stored value is read as Base64-encoded UTF-8 text. An empty decoded result, text
        /// that is not valid Base64, a null value or a failing service call all yield defaultValue.
        /// </summary>
        public string GetTextExtensionDecoded(string sessionId, string docId, string name, string defaultValue = "")
        {
            CaptureDocumentService service = new CaptureDocumentService();
            try
            {
                Byte[] b64 = Convert.FromBase64String(service.GetTextExtension(sessionId, null, docId, name));
                string decoded = Encoding.UTF8.GetString(b64);
                if (decoded.Length == 0)
                {
                    return defaultValue;
                }
                return decoded;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Only the text "true" in any casing gives true. Any other text gives false, and so does a
        /// null value (ToLower throws and is caught) or a failing call.
        /// </summary>
        public bool GetTextExtensionAsBoolean(string sessionId, string docId, string name)
        {
            CaptureDocumentService service = new CaptureDocumentService();
            try
            {
                string text = service.GetTextExtension(sessionId, null, docId, name);
                if (text.ToLower() == "true")
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the document's validation rules for the named field only, with no other fields
        /// included.
        /// </summary>
        public void ValidateField(string sessionId, string docId, string fieldName)
        {
            CaptureDocumentService service = new CaptureDocumentService();
            RuntimeFieldIdentityCollection fields = new RuntimeFieldIdentityCollection();
            fields.Add(new RuntimeFieldIdentity() { Name = fieldName });
            service.RunDocumentFieldsValidation(sessionId, docId, fields);
        }

        /// <summary>
        /// Writes the value into the named field through the capture service; no validation runs
        /// here, so ValidateField is a separate call.
        /// </summary>
        public void UpdateFieldValue(string sessionId, string docId, string fieldName, string value)
        {
            CaptureDocumentService service = new CaptureDocumentService();
            RuntimeField runtimeField = new RuntimeField()
            {
                Name = fieldName,
                Value = value
            };
            
            service.UpdateDocumentFieldValue(sessionId, null, docId, runtimeField);
        }

        /// <summary>
        /// Looks the settings up by the given name first, then by the name's internal mapping. When
        /// both lookups miss, a new default FieldSettings is returned, so callers never receive
        /// null.
        /// </summary>
        public FieldSettings GetFieldSettings(string sessionId, string docId, string fieldName)
        {
            Document doc = new Document(sessionId, docId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");
            try
            {
                FieldSettings settings = client.ProjectContext.FieldSettingsLookup.GetFieldSettings(fieldName);
                if (settings == null)
                {
                    fieldName = client.ProjectContext.FieldNameMapping.GetInternalName(fieldName);
                    settings = client.ProjectContext.FieldSettingsLookup.GetFieldSettings(fieldName);
                }
                return settings != null ? settings : new FieldSettings();
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }

        /// <summary>
        /// Logs one line per field with its Valid flag, framed by header and footer lines, through
        /// the manager's shared logger.
        /// </summary>
        public void LogFieldStatus(string sessionId, string docId)
        {
            ILogger logger = InvoicesClientManager.Instance.Logger;
            logger.Info("-- Fields of " + docId + " ---");

            Document doc = new Document(sessionId, docId);
            foreach (string fieldName in doc.FieldNames)
            {
                logger.Info(fieldName + " = " + doc.GetField(fieldName).Valid);
            }
            logger.Info("-- / Fields of " + docId + " ---");
        }

        /// <summary>
        /// A null or empty clientId becomes client 0. Any other value must be an integer string,
        /// because the Convert.ToInt32 call is not guarded. A null extractor result becomes an
        /// empty string.
        /// </summary>
        public string ExtractFromFilename(string sessionId, string clientId, string part, string filename)
        {
            if (String.IsNullOrEmpty(clientId))
            {
                clientId = "0";
            }
            ISettingStore settings = InvoicesClientManager.Instance.GetSettingsStore(sessionId, Convert.ToInt32(clientId));
            FilenamePartExtractor extractor = new FilenamePartExtractor(settings, InvoicesClientManager.Instance.Logger);
            string result = extractor.ExtractFromFileName(part, filename);
            if (result == null)
            {
                return string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Reads the "ClientID" part using client 0's settings. A missing or non-integer part falls
        /// back to "0", so the returned text always parses as an Int32; for example "ABC" gives
        /// "0".
        /// </summary>
        public string ExtractClientIDFromFilename(string sessionId, string filename)
        {
            ISettingStore settings = InvoicesClientManager.Instance.GetSettingsStore(sessionId, 0);
            FilenamePartExtractor extractor = new FilenamePartExtractor(settings, InvoicesClientManager.Instance.Logger);
            string clientId = extractor.ExtractFromFileName("ClientID", filename);
            int i = 0;
            if (clientId == null || !Int32.TryParse(clientId, out i))
            {
                clientId = "0";
            }
            return clientId;
        }

        /// <summary>
        /// Normalises a date stored in a text extension. Anything from the first space on is
        /// dropped, then the format list is tried in order. On the first match the date is rebuilt
        /// day-first, converted to the verifier format and saved back. The stripped value is
        /// returned unchanged and unsaved when no format matches, and "" is returned when anything
        /// throws.
        /// </summary>
        public string FormatXValueAsDate(string sessionId, string docId, string name)
        {
            CaptureDocumentService service = new CaptureDocumentService();
            Document doc = new Document(sessionId, docId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");
            try
            {
                string value = service.GetTextExtension(sessionId, null, docId, name);
                if (!String.IsNullOrEmpty(value))
                {

                    // Strip time (if present):
                    if (value.Contains(' '))
                    {
                        // For example "12/31/2023 10:15" becomes "12/31/2023" before parsing.
                        value = value.Substring(0, value.IndexOf(' '));
                    }


                    // Parse date with different formats (to be locale independent). A date already
                    // in the verifier format keeps its day and month, so with DDMMYYYY "d/M/yyyy"
                    // is tried first.
                    string[] formats = new string[] {
                        client.ProjectContext.Settings.GetStringSetting("DAT", "VERIFIERFORMAT", "MMDDYYYY").ToUpper() == "DDMMYYYY" ? "d/M/yyyy" : "M/d/yyyy",
                        "M/d/yyyy", "M.d.yyyy", "M-d-yyyy",
                        "d/M/yyyy", "d.M.yyyy", "d-M-yyyy",
                        "yyyy/M/d", "yyyy.M.d", "yyyy-M-d",
                        "yyyy/d/M", "yyyy.d.M", "yyyy-d-M",

                        "M/d/yy", "M.d.yy", "M-d-yy",
                        "d/M/yy", "d.M.yy", "d-M-yy",
                        "yy/M/d", "yy.M.d", "yy-M-d",
                        "yy/d/M", "yy.d.M", "yy-d-M",

                        "d/M-yy", "dd.MM.yyyy",
                    };

                    // The first format that parses wins, so otherwise month-first beats day-first:
                    // "03/04/2024" is read as 4 March, not 3 April.
                    foreach (string format in formats)
                    {
                        DateTime dateValue;
                        if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out dateValue))
                        {
                            // Was able to parse date, so change value
                            ISettingStore settings = client.ProjectContext.Settings;
                            // The intermediate text is always two-digit day, two-digit month and
                            // the year; for example 4 March 2024 becomes "04/03/2024" before
                            // DateUtils converts it.
                            value = (dateValue.Day.ToString("00") +
                                "/" + dateValue.Month.ToString("00") + "/" + dateValue.Year);
                            value = DateUtils.ConvertToExternalFormat(value,
                                settings.GetStringSetting("DAT", "VERIFIERFORMAT", "MMDDYYYY"), " / ");
                            // Only a successful parse writes back to the extension, and the loop
                            // stops at the first matching format.
                            service.SaveTextExtension(sessionId, null, docId, name, value);
                            break;
                        }
                    }
                }
                return value;
            }
            catch
            {
                // Any failure, including the save, returns "" while the finally block still
                // releases the client.
                return "";
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }

        /// <summary>
        /// Masks every Password or Pwd entry; spaces are ignored for matching, so "Password = x" is
        /// masked too, but the check of Password is case-sensitive.
        /// </summary>
        public string ReplacePassword(string sessionId, string connectionString)
        {
            // Splitting on ';' keeps empty pieces, so Join restores the original separators. For
            // example "Server=a;Pwd=x" becomes "Server=a;Password=*****", because a matched Pwd
            // entry is also rewritten under the Password key.
            List<String> adList = new List<string>(connectionString.Split(';'));
            for (int i = 0; i < adList.Count; i++)
            {
                if (adList[i].Trim().Replace(" ", "").StartsWith("Password=") || adList[i].Trim().Replace(" ", "").StartsWith("Pwd=", StringComparison.OrdinalIgnoreCase))
                {
                    adList[i] = "Password=*****";
                }
            }
            return String.Join(";", adList);
        }

        /// <summary>
        /// Returns the text after the first entry that starts with "Password=" once outer spaces
        /// are trimmed. For example "Server=a; Password=secret" gives "secret". "Pwd=" entries and
        /// "Password =" are not matched, and no match gives "".
        /// </summary>
        public string ReturnPassword(string sessionId, string connectionString)
        {
            string password = "";
            foreach (string param in new List<string>(connectionString.Split(';')))
            {
                string adParams = param.Trim();
                if (adParams.StartsWith("Password="))
                {
                    password = adParams.Replace("Password=", "");
                    return password;
                }
            }
            return password;
        }

        /// <summary>
        /// Returns the stored source file with its own MIME type. If fetching it throws, the TIFF
        /// rendering of the document is copied into memory and labelled "image/tiff". Exceptions
        /// from this fallback are not caught.
        /// </summary>
        public SourceFile GetSourceFile(string sessionId, string docId)
        {
            CaptureDocumentService service = new CaptureDocumentService();
            try
            {
                // Get the PDF file if possible
                DocumentSourceFile sourceFile = service.GetSourceFile(sessionId, null, docId);
                return new SourceFile
                {
                    MimeType = sourceFile.MimeType,
                    Content = sourceFile.SourceFile
                };
            }
            catch (Exception)
            {
                // If not then get the TIFF
                using (Stream inputStream = service.GetDocumentFile(sessionId, null, docId, "TIFF"))
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        inputStream.CopyTo(stream);
                        return new SourceFile
                        {
                            MimeType = "image/tiff",
                            Content = stream.ToArray()
                        };
                    }
                }
            }
        }

        private static void AppendToURL(StringBuilder url, string str)
        {
            if (url.Length == 0 || url[url.Length - 1] != '/')
            {
                url.Append('/');
            }
            if (!string.IsNullOrEmpty(str))
            {
                url.Append(str[0] == '/' ? str.Substring(1) : str);
            }
        }

        /// <summary>
        /// Joins the base, "IPA", a language folder, the version path (default host only) and the
        /// target path. With the default base, language "de-DE", versionPath "v1" and targetPath
        /// "x.htm", the link ends in "/IPA/de_DE/v1/x.htm". A base without that host gives
        /// ".../IPA/de_DE/x.htm".
        /// </summary>
        public string GetHelpLink(string sessionId, string language, string versionPath, string targetPath)
        {
            StringBuilder url = new StringBuilder();
            string helpURL = GetHelpBaseURL(sessionId);
            url.Append(GetHelpBaseURL(sessionId));

            AppendToURL(url, "IPA");
            AppendToURL(url, GetHelpLanguage(language));

            if (helpURL.Contains(docshield))
            {
                AppendToURL(url, versionPath);
            }

            AppendToURL(url, targetPath);

            return url.ToString();
        }

        /// <summary>
        /// Chooses the help folder from the first two letters, ignoring case. One-letter input and
        /// unlisted languages fall back to en_US, and "PT" maps to pt_BR.
        /// </summary>
        private static string GetHelpLanguage(string language)
        {
            string lang = language.Length > 1 ? language.Substring(0, 2) : language;
            switch (lang.ToUpper())
            {
                case "DE":
                    return "de_DE";
                case "ES":
                    return "es_ES";
                case "FR":
                    return "fr_FR";
                case "PT":
                    return "pt_BR";
                default:
                    return "en_US";
            }
        }

        /// <summary>
        /// Searches the current server's variables, filtered by the text "IPA", and returns the
        /// value of the one whose id is exactly IPAHELPBASEURL. A value that is not a string
        /// becomes null through the as cast, and when no variable matches the fixed default is
        /// returned.
        /// </summary>
        public string GetHelpBaseURL(string sessionId)
        {
            ServerService service = new ServerService();
            ServerSettingsSummary serverSummary = service.GetServerSettingsSummary(sessionId);
            ServerVariablesFilter filter = new ServerVariablesFilter();
            filter.SearchText = "IPA";
            filter.ServerIdentity = new ServerIdentity() { Id = serverSummary.ServerId };
            foreach (Agility.Sdk.Model.Variables.VariableSummary summary in service.GetServerVariables(sessionId, filter))
            {
                if (summary.Identity.Id == "IPAHELPBASEURL")
                {
                    return summary.Value as string;
                }
            }

            return IPAUtils.docshieldUrl;
        }

        /// <summary>
        /// Passes the document to the pooled client and releases the client afterwards, even if the
        /// call throws.
        /// </summary>
        public string GetDocumentVariant(string sessionId, string docId)
        {
            Document doc = new Document(sessionId, docId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");
            try
            {
                return client.GetDocumentVariant(doc);
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }

        /// <summary>
        /// The session id is not used; the answer comes only from the process-wide environment
        /// flag.
        /// </summary>
        public bool IsAzure(string sessionId)
        {
            return EnvironmentUtils.IsAzure;
        }
    }
}
