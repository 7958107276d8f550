using System;
using ICAL.ComponentAccess;
using ICAL.Framework.Exceptions;
using ICAL.Framework.Interfaces;
using ICAL.Framework.Logging;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Data.PODS;
using ICAL.Invoices.Util;
using PODS = ICAL.Invoices.Data.PODS;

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

        /// <summary>
        /// Records the number only when it, the document type and a vendor are present. It is
        /// skipped when the vendor was forced valid by the exception rules, since that vendor is
        /// not a real match.
        /// </summary>
        public override void Execute(ExportDocument doc, string path)
        {
            if (Enabled
                && doc.CheckExport(ExportType)
                && doc.GetFieldValue(DocumentFieldName.InvoiceNumber, null) != null
                && doc.GetFieldValue(DocumentFieldName.DocumentType, null) != null)
            {
                if (doc.GetFieldValue(DocumentFieldName.VendorID, null) != null
                    || !string.IsNullOrEmpty(doc.Workdoc.GetStorageFieldValue("InternalVendorID")))
                {
                    if (doc.InvalidReason == null || (doc.InvalidReason.RuleID != ExceptionRulesList.SETVENDORTOVALID && doc.InvalidReason.RuleID != "SETVENDORANDPOTOVALID"))
                    {
                        this.Export(doc, path);
                        doc.UpdateExportStatus(ExportType);
                    }
                }
            }
        }

        public override void Export(ExportDocument doc, string path)
        {
            // The internal vendor ID takes precedence over the visible vendor ID.
            String vendorID = doc.Workdoc.GetStorageFieldValue("InternalVendorID");
            if (String.IsNullOrEmpty(vendorID))
            {
                vendorID = doc.GetFieldValue(DocumentFieldName.VendorID, null);
            }
            ctx.InvoiceNumberHistory.Add(doc.GetFieldValue(DocumentFieldName.InvoiceNumber, null), vendorID, doc.GetFieldValue(DocumentFieldName.DocumentType, null));
        }
    }
}
