/*
 * Adapts the shared CSV exporter to KTA, where each document is handled alone. The batch hooks
 * treat it as a one-document batch that is always complete, with no combined batch file, and its
 * image comes from the component layer as a TIFF stream.
 */
using System.IO;
using ICAL.ComponentAccess;
using System.Collections.Generic;
using ICAL.Invoices.Export;
using ICAL.Invoices.KTA;

namespace ICAL.Invoices.KTA.Export
{
    public class CSVExporter : Invoices.Export.CSVExporter
    {
        public override bool Enabled
        {
            get { return Settings.GetBooleanSetting("EXP", "OUTPUTCSVFILE", false); }
        }

        public override bool CombinedPerBatchSupported
        {
            get { return false; }
        }

        public CSVExporter(ProjectContext ctx)
            : base(ctx)
        {
        }

        // we don't support combined per batch export in KTA
        public override string GetBatchFileName(IWorkdoc doc)
        {
            return null;
        }

        public override IWorkdoc GetDocument(IWorkdoc doc, int docindex)
        {
            return doc;
        }

        public override int GetDocumentCount(IWorkdoc doc)
        {
            return 1;
        }

        public override bool IsBatchCompleted(IWorkdoc doc)
        {
            return true;
        }

        /// <summary>
        /// FileMode.Create overwrites an existing target file. Both streams are disposed even if
        /// the copy fails part way.
        /// </summary>
        protected override void OutputImage(ExportDocument doc, string targetFile)
        {
            Log.Debug("Copy image to export directory");
            using (Stream srcStream = ctx.ComponentUtils.GetTiff(doc.Workdoc))
            using (FileStream fileStream = new FileStream(targetFile, FileMode.Create))
            {
                srcStream.CopyTo(fileStream);
            }
        }
    }

}
