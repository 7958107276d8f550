using ICAL.ComponentAccess;
using ICAL.KTAAccess;
using TotalAgility.Sdk;

namespace ICAL.Invoices.KTA.Export
{
    /// <summary>
    /// Implementation of the KTA Document export action
    /// </summary>
    public class DocumentExportAction
    {
        #region ExportDocument

        /// <summary>
        /// Export the current document
        /// </summary>
        /// <param name="documentId">Document id</param>
        /// <param name="exportPath">Export Path</param>
        public ExportResult ExportDocument(string sessionId, string documentId, string exportPath)
        {
            // Every entry point gets a pooled client and releases it in finally, so a failed
            // export cannot leak a client.
            InvoicesClientManager.Instance.Logger.Info("Export " + documentId);

            Document doc = new Document(sessionId, documentId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");
            try
            {
                return client.Exporter.ExportDocument(doc, exportPath);
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }

        /// <summary>
        /// Export the current document
        /// </summary>
        /// <param name="documentId">Document id</param>
        /// <param name="exportPath">Export Path</param>
        public void ExportNAIDocument(string sessionId, string documentId, string exportPath)
        {
            InvoicesClientManager.Instance.Logger.Info("Export NAI " + documentId);

            Document doc = new Document(sessionId, documentId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");
            try
            {
                // Does nothing unless a VoidDocumentExport user exit is configured.
                if (client.ProjectContext.UserExits.VoidDocumentExport != null)
                {                        
                    // An empty path falls back to DEFAULTEXPORTPATH, the same as in the normal
                    // export.
                    if (string.IsNullOrEmpty(exportPath))
                    {
                        exportPath = client.ProjectContext.Settings.GetStringSetting("EXP", "DEFAULTEXPORTPATH", "");
                    }
                    KTAExportDocument task = new KTAExportDocument(client.ProjectContext, doc);
                    client.ProjectContext.UserExits.VoidDocumentExport(doc, exportPath, task.DocLink);
                }
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }
        #endregion ExportDocument

        #region IsPDFCreationRequired
        /// <summary>
        /// To determine whether PDF Rendering is Required or Not. Rendering is required if an enabled export needs a PDF,
        /// unless the source file already is a PDF with a text layer
        /// </summary>
        /// <param name="documentId">Document id</param>
        /// <returns>boolean value values true or false</returns>
        public bool IsPDFCreationRequired(string sessionId, string documentId)
        {
            Document doc = new Document(sessionId, documentId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");
            try
            {
                // True when any task needs a PDF and is either not a DocumentExporter or is
                // enabled.
                bool isPDFCreationRequired = client.Exporter.RequiresPDF;
                if (isPDFCreationRequired)
                {
                    string pdfWithTextLayer = doc.GetStorageFieldValue("PDFWithTextLayer");
                    // Rendering is skipped only when the flag is "True", ignoring case, and the
                    // source file really is a PDF.
                    if (pdfWithTextLayer != null && pdfWithTextLayer.Equals("True", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            // Any failure in the source-file check is ignored, so rendering still
                            // happens.
                            Agility.Sdk.Model.Capture.DocumentSourceFile sourceFile = doc.CoreDocument.DocumentService.GetSourceFile(doc.SessionId, null, doc.Id);
                            if (sourceFile != null && sourceFile.MimeType != null && sourceFile.MimeType.Equals("application/pdf", System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                //no need to rendering, document does have pdf image that has text layer
                                isPDFCreationRequired = false;
                            }
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                }

                return isPDFCreationRequired;
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }
        #endregion IsPDFCreationRequired
    }
}
