/*
 * Writes each document as a PDF file in the export folder when the EXP OUTPUTPDF setting is on.
 * GetFilename supplies the file name from the PDFNAME setting with a pdf extension, and
 * ComponentUtils renders the workdoc.
 */
using ICAL.Invoices.Export;
using ICAL.Framework.Util;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Export
{
    public class PDFExporter : DocumentExporter
    {
        ComponentUtils componentUtils = new ComponentUtils();
        public PDFExporter(ProjectContext ctx)
            : base(ctx, "%PDF")
        {
        }

        /// <summary>
        /// Reports that this exporter needs a PDF rendition.
        /// </summary>
        public override bool RequiresPDF
        {
            get { return true; }
        }

        #region DocumentExporter members

        public override bool Enabled
        {
            get
            {
                return Settings.GetBooleanSetting("EXP", "OUTPUTPDF", false);
            }            
        }

        public override void Export(ExportDocument doc, string path)
        {
            CheckPath(doc, ref path);

            string fn = GetFilename(doc, "PDFNAME", "pdf");
            string fullPath = path + fn;
            componentUtils.WriteToPDF(doc.Workdoc, fullPath);
            return;
        }

        #endregion
    }
}
