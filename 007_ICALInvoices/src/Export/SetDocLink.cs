/*
 * Sets the document link for a document.
 */
using System.IO;
using ICAL.Invoices;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using ICAL.Framework.Util;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Export
{
    public class SetDocLink : DocumentExportTask
    {
        public SetDocLink(ProjectContext ctx)
            : base(ctx)
        {
        }

        public override void Execute(ExportDocument doc, string path)
        {
            // With an ArchiveURL set, the link is built from the archive document ID. Without that
            // ID, it is built from a URN taken from the first document file's name, or else from
            // that file's bare name.
            string archiveURL = Settings.GetStringSetting("REP", "ArchiveURL", null);
            if (doc.ArchiveDocID != null && archiveURL != null)
            {
                doc.DocLink = GenerateDocLink(doc.ArchiveDocID);
            }
            else if (archiveURL != null)
            {
                string urn = ExtractFromFileName("URN", doc.Workdoc.GetDocFileName(0));
                doc.DocLink = GenerateDocLink(urn != null ? urn : Path.GetFileName(doc.Workdoc.GetDocFileName(0)));
            }
            else
            {
                // With no ArchiveURL, the image is copied to the storage directory and the
                // returned value becomes the link.
                doc.DocLink = CopyImageToStorageDirectory(doc);
            }

            // If every route above gave null, the full path of the first document file is used, so
            // DocLink is never left null.
            if (doc.DocLink==null)
            {
                doc.DocLink = doc.Workdoc.GetDocFileName(0);
            }
        }
    }
}
