/*
 * Hands the export to an exporter created by the context's component factory when both the
 * ConnectToSAP and SendToProcessDirector settings are on, and reports that a PDF is required
 * first.
 */
using ICAL.Framework.Settings;

namespace ICAL.Invoices.Export
{
    public class ProcessDirectorExporterProxy : DocumentExporter
    {
        public ProcessDirectorExporterProxy(ProjectContext ctx)
            : base(ctx, "%SDP")
        {
        }

        public override bool Enabled
        {
            get
            {
                return Settings.GetBooleanSetting("SAP", "ConnectToSAP", false) &&
                        Settings.GetBooleanSetting("EXP", "SendToProcessDirector", false);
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
            // A new exporter is created for every call. Without a factory, the export fails with
            // an ExportException.
            if (ctx.SAPComponentFactory != null)
            {
                ctx.SAPComponentFactory.CreateProcessDirectorExporter().Export(doc, path);
            }
            else
            {
                throw new ExportException(GetErrorMessage(248));
            }
        }
    }
}
