/*
 * Runs a fixed, ordered list of export tasks against one KTA document and reports the outcome in
 * an ExportResult. Before the first task that needs it, the document is moved into a newly created
 * folder, and this happens at most once per export. When every task succeeds, the success user
 * exit runs, changes are submitted and processing is marked completed. The first task that throws
 * stops the loop. The failure path then runs the failure user exit, submits changes and rejects
 * the document with the error text.
 */
using System.Collections.Generic;
using ICAL.Framework;
using ICAL.Invoices.Data;
using ICAL.Invoices.Export;
using Agility.Sdk.Model.Capture;
using Agility.Sdk.Model.Server;
using TotalAgility.Sdk;
using ICAL.ComponentAccess;
using System;
using System.Security.Cryptography.X509Certificates;
using ICAL.Invoices.KTA.Export.Json;
using ICAL.KTAAccess;
using Document = ICAL.KTAAccess.Document;

namespace ICAL.Invoices.KTA.Export
{
    class DocumentExportHandler : InvoicesBase
    {
        #region Fields

        public readonly Dictionary<string, int> statusMap = new Dictionary<string, int>();

        private List<DocumentExportTask> tasks = new List<DocumentExportTask>();

        /// <summary>
        /// Counts a task when it needs a PDF and is either not a DocumentExporter or is an enabled
        /// one. Tasks of other types count whether or not they would run.
        /// </summary>
        public bool RequiresPDF
        {
            get
            {
                foreach (DocumentExportTask task in tasks)
                {
                    DocumentExporter exporter = task as DocumentExporter;
                    if (task.RequiresPDF && (exporter == null || exporter.Enabled))
                    {
                        return true;
                    }

                }
                return false;
            }
        }

        #endregion Fields

        #region Members

        /// <summary>
        /// Handles the document exportation
        /// </summary>
        /// <param name="workdoc">KTA Document</param>
        /// <param name="exportPath">Export Path</param>
        public ExportResult ExportDocument(IWorkdoc workdoc, string exportPath)
        {
            // An empty or null path falls back to DEFAULTEXPORTPATH, which may itself be empty.
            if (string.IsNullOrEmpty(exportPath))
            {
                exportPath = Settings.GetStringSetting("EXP", "DEFAULTEXPORTPATH", "");
            }

            //this serves as a caching mechanism ...
            Document ktaDoc = (workdoc as Document);
            // Loads every field value up front, so the many reads made by the tasks come from the
            // cache. A workdoc that is not a KTAAccess.Document is null here and throws; the outer
            // catch handles that.
            ktaDoc.PreloadFields(ktaDoc.FieldNames, null);

            KTAExportDocument doc = new KTAExportDocument(ctx, workdoc);
            ExportResult result = new ExportResult() { DocumentMoved = false };
            try
            { 
                foreach (DocumentExportTask task in tasks)
                {
                    // Tasks marked for invoices only are skipped for other documents; the other
                    // tasks run for every document.
                    if (doc.IsInvoice || !task.ExecuteForInvoicesOnly)
                    {
                        // Only the first task that needs a move triggers it. The folder id is kept
                        // in the result even if a later task fails, so a failed result can still
                        // report DocumentMoved true.
                        if (task.RequiresMove && !result.DocumentMoved)
                        {
                            result.NewFolderId = MoveDocumentToNewFolder(ktaDoc);
                            result.DocumentMoved = true;
                        }

                        try
                        {
                            task.Execute(doc, exportPath);
                        }
                        catch (Exception ex)
                        {
                            // Wraps any task failure with the task's type name, for example
                            // "APAExporter: <message>", and the remaining tasks are skipped.
                            throw new ExportException(task.GetType().Name + ": " + ex.Message);
                        }
                    }
                }

                if (ctx.UserExits.ExportSuccess != null)
                {
                    ctx.UserExits.ExportSuccess(workdoc);
                }
                ((Document)workdoc).SubmitChanges();
                MarkProcessingCompleted(doc);
                result.Succeeded = true;
            }
            catch (ICALException ex)
            {
                result.Succeeded = false;
                // ICAL exceptions log only their message; any other exception logs its full
                // ToString, with stack trace. The message, or the type name when there is none,
                // becomes the rejection reason.
                Log.Error("Export of document " + workdoc.Id + " failed: " + ex.Message);
                OnError(doc, exportPath, ex.Message);
            }
            catch (Exception ex)
            {
                result.Succeeded = false;
                Log.Error("Export of document " + workdoc.Id + " failed: " + ex.ToString());
                OnError(doc, exportPath, ex.Message != null ? ex.Message : ex.GetType().Name);
            }

            return result;
        }

        /// <summary>
        /// We need to move all output documents to a separate folder so that they don't get processed again
        /// in the KTA document processing lifecycle.
        /// </summary>
        /// <returns></returns>
        private string MoveDocumentToNewFolder(Document ktaDoc)
        {
            CaptureDocumentService docService = ktaDoc.CoreDocument.DocumentService;

            // Creates a folder with all optional arguments left null or zero and moves the
            // document into it; the new folder id is returned to the caller.
            string folderId = docService.CreateFolder(ktaDoc.SessionId, null, null, null, 0, null, null);
            docService.MoveDocument(ktaDoc.SessionId, null, ktaDoc.Id, folderId, 0);

            return folderId;
        }

        #region OnError

        /// <summary>
        /// Handling an error in export, trigger an event.
        /// </summary>
        internal void OnError(ExportDocument doc, string path, string exportError)
        {
            //handle error here.
            ctx.Log.Error("Export failed for document " + doc.Workdoc.Id + " with this error: " + exportError);
           // The failure user exit runs before SubmitChanges, so any changes it makes to the
           // document are persisted.
           if (ctx.UserExits.ExportFailure != null)
            {
                ctx.UserExits.ExportFailure(doc.Workdoc);
            }
            ((Document)doc.Workdoc).SubmitChanges();

            Document ktaDoc = (Document)doc.Workdoc;
            // The error message becomes the rejection reason for the document.
            ktaDoc.CoreDocument.DocumentService.RejectDocument(ktaDoc.CoreDocument.SessionId, ktaDoc.CoreDocument.DocumentID, exportError);

            //workaround for erroneous Cognitive Capture behaviour.
            try
            {
                // Removes the XValue.tmpSettingsHash extension only when it has a value. Any error
                // while reading or deleting it is swallowed, so it never hides the original export
                // failure.
                if (!string.IsNullOrEmpty(ktaDoc.CoreDocument.DocumentService.GetTextExtension(ktaDoc.CoreDocument.SessionId, null, ktaDoc.CoreDocument.DocumentID, "XValue.tmpSettingsHash")))
                {
                    ktaDoc.CoreDocument.DocumentService.DeleteExtension(ktaDoc.CoreDocument.SessionId, null, ktaDoc.CoreDocument.DocumentID, "XValue.tmpSettingsHash");
                }
            }
            catch (Exception)
            {
            }
        }

      
        internal void MarkProcessingCompleted(ExportDocument doc)
        {
            Document ktaDoc = (Document)doc.Workdoc;
            // The service takes a collection, so a one-item collection is built for this single
            // document.
            StringCollection docIds = new StringCollection();
            docIds.Add(ktaDoc.Id);
            ktaDoc.CoreDocument.DocumentService.UpdateDocumentsProcessingCompleted(ktaDoc.CoreDocument.SessionId, docIds);
        }
        #endregion OnError
        #endregion Members

        /// <summary>
        /// The order of the list is the order of execution, which decides which task triggers the
        /// folder move and which tasks are skipped after a failure. Preparation runs first and the
        /// JSON export runs last.
        /// </summary>
        public DocumentExportHandler(ProjectContext ctx)
            : base(ctx)
        {
            //add tasks here.

            tasks.Add(new PrepareDocumentExport(ctx));

            tasks.Add(new SAPArchiverProxy(ctx));
            tasks.Add(new SAPDocumentExporterProxy(ctx));
            tasks.Add(new SAPLinkImageToDocProxy(ctx));

            tasks.Add(new SetDocLink(ctx));

            tasks.Add(new ProcessDirectorExporterProxy(ctx));

            //Adding the invocation of KTA's renderer, this will happen in the same session.
            tasks.Add(new PDFExporter(ctx));
            tasks.Add(new TiffExporter(ctx));
            tasks.Add(new XMLExporter(ctx));
            tasks.Add(new MarkViewExporterProxy(ctx));
            tasks.Add(new CSVExporter(ctx));
            tasks.Add(new InvoiceNumberHistoryExporter(ctx));
            tasks.Add(new DBExporter(ctx));
            tasks.Add(new OCRXMLExporter(ctx));
            tasks.Add(new Invoices.Export.CustomExporter(ctx));
            tasks.Add(new APAExporter(ctx));

            tasks.Add(new JsonExporter(ctx));
        }
    }
}
