/*
 * Adds each exported document's invoice number, vendor and document type to the invoice-number
 * history when NUM UpdateDBAtExport is on. Execute acts as the gate and marks the export status
 * only after the history entry has been added without an exception.
 */
using System;
using ICAL.ComponentAccess;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Export
{
    public class InvoiceNumberHistoryExporter : DocumentExporter
    {
        public InvoiceNumberHistoryExporter(ProjectContext ctx)
            : base(ctx, "%NUM")
        {
        }

        public override bool Enabled
        {
            get
            {
                return Settings.GetBooleanSetting("NUM", "UpdateDBAtExport", false);
            }
        }

        public override void Execute(ExportDocument doc, string path)
        {
            if (Enabled
                && doc.CheckExport(ExportType)
                && doc.GetFieldValue(FieldNames.InvoiceNumber, null) != null
                && doc.GetFieldValue(FieldNames.DocumentType, null) != null)
            {
                // A vendor ID field value or an InternalVendorID storage value is enough. The
                // invalid-reason check then leaves out documents whose vendor was set to valid
                // under either rule ID.
                if (doc.GetFieldValue(FieldNames.VendorID, null) != null
                    || !string.IsNullOrEmpty(doc.Workdoc.GetStorageFieldValue("InternalVendorID")))
                {
                    if (doc.InvalidReason == null || (doc.InvalidReason.RuleID != InvalidReasonType.SetVendorToValid && doc.InvalidReason.RuleID != "SETVENDORANDPOTOVALID"))
                    {
                        this.Export(doc, path);
                        doc.UpdateExportStatus(ExportType);
                    }
                }
            }
        }

        public override void Export(ExportDocument doc, string path)
        {
            // The internal vendor ID takes precedence, and the VendorID field is only the
            // fallback.
            String vendorID = doc.Workdoc.GetStorageFieldValue("InternalVendorID");
            if (String.IsNullOrEmpty(vendorID))
            {
                vendorID = doc.GetFieldValue(FieldNames.VendorID, null);
            }
            ctx.InvoiceNumberHistory.Add(doc.GetFieldValue(FieldNames.InvoiceNumber, null), vendorID, doc.GetFieldValue(FieldNames.DocumentType, null));
        }
    }
}
