/*
 * Passes SAP document creation to the exporter from the context's component factory, registered
 * under "%SAP". Each call builds a new exporter. Enabled needs both CREATESAPDOCUMENTS and
 * ConnectToSAP to be true.
 */
using ICAL.Framework.Util;
using ICAL.Invoices;

namespace ICAL.Invoices.Export
{
    public class SAPDocumentExporterProxy : DocumentExporter
    {
        public SAPDocumentExporterProxy(ProjectContext ctx)
            : base(ctx, "%SAP")
        {
        }

        public override bool Enabled
        {
            get
            {
                return Settings.GetBooleanSetting("SAP", "CREATESAPDOCUMENTS", false) &&
                       Settings.GetBooleanSetting("SAP", "ConnectToSAP", false);
            }
        }

        public override void Execute(ExportDocument doc, string path)
        {
            // When disabled, Execute returns without doing anything; a missing factory only raises
            // an error while enabled.
            if (Enabled)
            {
                if (ctx.SAPComponentFactory != null)
                {
                    ctx.SAPComponentFactory.CreateSAPDocumentExporter().Execute(doc, path);
                }
                else
                {   
                    throw new ExportException(GetErrorMessage(250, null));
                }
            }
        }

        /// <summary>
        /// Unlike Execute, Export does not check Enabled; it fails with message 250 whenever the
        /// factory is missing.
        /// </summary>
        public override void Export(ExportDocument doc, string path)
        {
            if (ctx.SAPComponentFactory != null)
            {
                ctx.SAPComponentFactory.CreateSAPDocumentExporter().Export(doc, path);
            }
            else
            {
                throw new ExportException(GetErrorMessage(250, null));
            }

        }
    }
}
