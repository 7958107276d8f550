/*
 * Exports a document through an exporter that is created on first use from a separately deployed
 * assembly. Export asks a factory, loaded by name, for the real exporter. It passes that exporter
 * the document and, when server variables turn on debug logging, a per-invoice folder for debug
 * output. IsWithinFolder keeps that folder inside the log directory.
 */
using System;
using System.IO;
using Agility.Sdk.Model.Server;
using Agility.Sdk.Model.Variables;
using ICAL.Framework.Util;
using ICAL.Invoices.Export;
using TotalAgility.Sdk;

namespace ICAL.Invoices.KTA.Export
{
    /// <summary>
    /// This proxy class defers the load of the MarkView Export assembly, to prevent the entire IPA
    /// assembly becoming locked when the MarkView assembly is not present 
    /// </summary>
    public class MarkViewExporterProxy : DocumentExporter
    {
        /// <summary>
        /// Stays null until the first Export; if creation fails it stays null, and the next Export
        /// tries again.
        /// </summary>
        private DocumentExporter markViewExporter;

        public MarkViewExporterProxy(ProjectContext ctx)
            : base (ctx, "%MV")
        {
        }

        private void Initialize()
        {
            var factory = new AssemblyUtils(ctx.Log).CreateInstance<IDocumentExporterFactory>(
                "ICAL.Invoices.KTA.MarkView, Version=1.1.0.1, Culture=neutral, PublicKeyToken=0a00a7449ea4c480, processorArchitecture=MSIL",
                "ICAL.Invoices.KTA.MarkView.Export.MarkViewExporterFactory", true);
            if (factory != null)
            {
                markViewExporter = factory.Create(ctx);
            }
        }

        /// <summary>
        /// Returns null when the log level is not DEBUG or no log folder is set; otherwise it
        /// creates the folder and returns its path.
        /// </summary>
        private string DetermineMarkViewDebugLogPath(ExportDocument doc)
        {
            // Abort if debugging is not enabled.
            string sessionID = ((ICAL.KTAAccess.Document)doc.Workdoc).CoreDocument.SessionId;
            ServerService ss = new ServerService();
            ServerSettingsSummary ssInfo = ss.GetServerSettingsSummary(sessionID);
            // Only variables of this server that match the text IPALOG are fetched; IPALOGDIR
            // gives the folder, and IPALOGLEVEL must equal DEBUG, ignoring case.
            ServerVariablesFilter varFilter = new ServerVariablesFilter
            {
                SearchText = "IPALOG",
                ServerIdentity = new ServerIdentity { Id = ssInfo.ServerId }
            };
            VariableSummaryCollection vars = ss.GetServerVariables(sessionID, varFilter);
            bool active = false;
            string toFolder = String.Empty;
            foreach (VariableSummary v in vars)
            {
                switch (v.Identity.Id)
                {
                    case "IPALOGDIR":
                        toFolder = v.Value as string;
                        break;
                    case "IPALOGLEVEL":
                        active = String.Compare(v.Value as string, "DEBUG", StringComparison.OrdinalIgnoreCase) == 0;
                        break;
                }
            }
            string debugPath = null;

            if (active && !string.IsNullOrEmpty(toFolder))
            {
                string idpInvoiceNumber = doc.Workdoc.Id;
                string idpInvoiceNumberValue = doc.GetFieldValue("InvoiceNumber", null); 
                if (idpInvoiceNumberValue != null)
                {
                    // For example, invoice number 4711 on document abc gives the folder name
                    // 4711-abc; without an invoice number value, the document id alone is used.
                    idpInvoiceNumber = string.Format("{0}-{1}", idpInvoiceNumberValue, idpInvoiceNumber);
                }
                string markViewFolder = Path.Combine(toFolder, "MarkView");
                debugPath = Path.Combine(markViewFolder, idpInvoiceNumber);
                // The folder name includes field text, so a value with path parts such as .. could
                // resolve outside the MarkView folder; in that case the document id is used
                // instead.
                if (!IsWithinFolder(markViewFolder, debugPath))
                {
                    debugPath = Path.Combine(markViewFolder, doc.Workdoc.Id);
                }
                Directory.CreateDirectory(debugPath);                
            }
            return debugPath;
        }

        private static bool IsWithinFolder(string baseFolder, string path)
        {
            // A trailing separator is forced onto the base so that a sibling such as MarkView2
            // does not pass the prefix test; the comparison ignores case.
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        #region DocumentExporter Members

        public override bool Enabled
        {
            get
            {
                // On unless the EXP section sets ExportToMarkview to false.
                return Settings.GetBooleanSetting("EXP", "ExportToMarkview", true);
            }
        }

        public override void Export(ExportDocument doc, string path)
        {
            if (markViewExporter == null)
            {
                Initialize();
            }
            if (markViewExporter != null)
            {
                // The path argument is not passed on; the exporter gets the debug folder, or null
                // when debugging is off.
                markViewExporter.Export(doc, DetermineMarkViewDebugLogPath(doc));
            }
            else
            {
                throw new ExportException("MarkView support unavailable - unable to export to MarkView. Please contact your administrator");
            }
        }

        #endregion
    }
}
