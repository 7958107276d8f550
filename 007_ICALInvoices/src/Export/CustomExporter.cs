/*
 * Passes an exported document to the CustomExport user exit, along with its vendor address and its
 * line, GL and tax data as arrays. Overrides ExecuteForInvoicesOnly to false instead of the base
 * default of true.
 */
using System;
using ICAL.ComponentAccess;
using ICAL.Invoices.Util;
using ICAL.Invoices.Data;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;

namespace ICAL.Invoices.Export
{
    public class CustomExporter : DocumentExporter
    {
        public CustomExporter(ProjectContext ctx)
            : base(ctx, "%CUS")
        {
        }

        public override bool Enabled
        {
            get
            {
                // Needs both the EXP CUSTOMEXPORT setting and a registered exit.
                return Settings.GetBooleanSetting("EXP", "CUSTOMEXPORT", false) && ctx.UserExits.CustomExport != null;
            }
        }

        public override bool ExecuteForInvoicesOnly
        {
            get
            {
                return false;
            }
        }

        public override void Export(ExportDocument doc, string path)
        {
            if (ctx.UserExits.CustomExport != null)
            {
                VendorAddress address = doc.VendorAddressField.GetAddress(doc.VendorKey);
                // Missing lists become empty arrays, so the exit never receives null for lines, GL
                // data or tax data.
                LineData[] lines = doc.LineData != null ? doc.LineData.ToArray() : new LineData[0];
                AccountingData[] gldata = doc.GLData != null ? doc.GLData.ToArray() : new AccountingData[0];
                TaxData[] taxdata = doc.TaxData != null ? doc.TaxData.ToArray() : new TaxData[0];
                ctx.UserExits.CustomExport(doc.Workdoc, path, doc.DocLink, lines, gldata, taxdata, doc.LinesRequired, address, doc.Flags);
            }
        }
    }
}
