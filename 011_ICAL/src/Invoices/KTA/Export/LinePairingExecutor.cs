/*
 * Runs line pairing for one KTA document and stores the outcome in that document. PairLines loads
 * the document and preloads its fields, gets a client context and wraps the document as a
 * KTAExportDocument. It then pairs lines, runs export preparation when correction is needed, saves
 * the pairing data and a LinePairingSuccess flag, and submits. Any exception rejects the document
 * and returns false, and the client is released in every case.
 */
using System;
using ICAL.Invoices.Data;
using ICAL.Invoices.Export;
using ICAL.Invoices.KTA.Export;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Export
{
    public class LinePairingExecutor
    {
        public bool PairLines(string sessionID, string documentID)
        {
            // A null or empty id returns false before any document or client is created.
            if (String.IsNullOrEmpty(documentID)) {
                return false;
            }
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var doc = new Document(sessionID, documentID);
            doc.PreloadFields(doc.FieldNames, null);

            var ctx = InvoicesClientManager.Instance.GetClient(sessionID, doc, false, "EN");
            try
            {
                var exportDoc = new KTAExportDocument(ctx.ProjectContext, doc);
                ctx.LinePairing.Execute(exportDoc, string.Empty);
                if (exportDoc.LinePairingResult != null && exportDoc.LinePairingResult.CorrectionRequired)
                {
                    ctx.PrepareExport.Execute(exportDoc, string.Empty);//Also kicks on pre-process script
                }
                exportDoc.SaveLinePairingData();//A header is always saved
                // Success is true when there is no pairing result or the result needs no
                // correction; it is stored as the text "true" or "false".
                bool success = exportDoc.LinePairingResult == null || !exportDoc.LinePairingResult.CorrectionRequired;
                doc.SetStorageFieldValue("LinePairingSuccess", success ? "true" : "false");
                // See RFER # 11902 - Saving data on a reject
                doc.SubmitChanges();
                return success;
            }
            catch (Exception ex)
            {
                string reason = ex.Message != null ? ex.Message : ex.ToString();
                // The exception message becomes the reject reason. Removing the settings hash is
                // best effort: any failure there is swallowed, so false is still returned.
                doc.CoreDocument.DocumentService.RejectDocument(doc.SessionId, doc.Id, reason);
                try
                {
                    // See RFER # 11902 - Saving data on a reject
                    // Remove the settings hash in case the rescan takes a different IPA path.
                    if (!string.IsNullOrEmpty(doc.CoreDocument.DocumentService.GetTextExtension(doc.CoreDocument.SessionId, null, doc.CoreDocument.DocumentID, "XValue.tmpSettingsHash")))
                    {
                        doc.CoreDocument.DocumentService.DeleteExtension(doc.CoreDocument.SessionId, null, doc.CoreDocument.DocumentID, "XValue.tmpSettingsHash");
                    }
                }
                catch (Exception)
                {
                    // Ignore errors
                }
                return false;
            }
            finally
            {
                // Runs on both success and failure, so the client from GetClient is handed back
                // once per call.
                InvoicesClientManager.Instance.ReleaseClient(ctx);
            }
        }
    }
}
