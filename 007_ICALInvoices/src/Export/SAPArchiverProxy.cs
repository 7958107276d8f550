/*
 * Passes archiving of a PDF document to the SAP archiver that the context's component factory
 * creates, registered with the base under "%ARC". Enabled needs both the SAP ConnectToSAP and
 * ArchiveViaSAP settings to be true.
 */
using ICAL.Invoices;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Export
{
    public class SAPArchiverProxy : DocumentExporter
    {
        public SAPArchiverProxy(ProjectContext ctx)
            : base(ctx, "%ARC")
        {
        }

        public override bool Enabled
        {
            get
            {
                return Settings.GetBooleanSetting("SAP", "ConnectToSAP", false) && Settings.GetBooleanSetting("SAP", "ArchiveViaSAP", false);
            }
        }

        public override bool RequiresPDF
        {
            get
            {
                return true;
            }
        }

        public override void Export(ExportDocument doc, string path)
        {
            if (ctx.SAPComponentFactory != null)
            {
                ctx.SAPComponentFactory.CreateSAPArchiver().Export(doc, path);
            }
            else
            {
                // With no SAP component factory, export fails with message 249 rather than being
                // skipped.
                throw new ExportException(GetErrorMessage(249, null));
            }
        }

    }
}
