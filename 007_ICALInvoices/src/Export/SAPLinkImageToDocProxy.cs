/*
 * Passes linking of a document's PDF image to SAP to the component that the context's factory
 * creates, registered under "%LINK". Export throws with message 251 when no factory is configured.
 */
using ICAL.Framework.Util;

using ICAL.Invoices;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Export
{
    public class SAPLinkImageToDocProxy : DocumentExporter
    {
        public SAPLinkImageToDocProxy(ProjectContext ctx)
            : base(ctx, "%LINK")
        {
        }

        public override bool Enabled
        {
            get 
            {
                // ConnectToSAP is always required, and at least one of ARCHIVETOURL or
                // CreateLinkToExternalArchive must also be true.
                return Settings.GetBooleanSetting("SAP", "ConnectToSAP", false) &&
                       (Settings.GetBooleanSetting("SAP", "ARCHIVETOURL", false) || Settings.GetBooleanSetting("SAP", "CreateLinkToExternalArchive", false));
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
                ctx.SAPComponentFactory.CreateLinkImageToDoc().Export(doc, path);
            }
            else
            {
                throw new ExportException(GetErrorMessage(251, null));
            }
        }
    }
}
