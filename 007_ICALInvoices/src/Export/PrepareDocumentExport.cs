/*
 * Gets an invoice export document ready for export by working on the same ExportDocument in steps.
 * Execute first logs an unreleased PO if logging is on. It then converts WBS elements on the
 * paired lines, refreshes line data when lines are required, and refreshes tax data. Next it may
 * set a downpayment error for PO invoices, and last it passes lines and taxes through an optional
 * user exit. A failed line lookup ends Execute early, so the later steps do not run.
 */
using System;
using System.Collections.Generic;
using ICAL.Invoices;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using ICAL.Invoices.Component;

using ICAL.Framework.Util;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Export
{
    public class PrepareDocumentExport : DocumentExportTask
    {
        public PrepareDocumentExport(ProjectContext ctx)
            : base(ctx)
        {
        }

        public override void Execute(ExportDocument doc, string path)
        {
            // Logging runs only when both the PO-not-released flag and the LPR/ActivateLog setting
            // are true; the empty Info call writes a blank line before the file name.
            if (doc.Flags.PONotReleased && Settings.GetBooleanSetting("LPR", "ActivateLog", false))
            {
                Log.Info("");
                Log.Info(doc.Workdoc.FileName);
                Log.Info("PO not released.");
            }

            // Runs before the line data is refreshed and works only on the accounts held in
            // LinePairingResult.
            ConvertWBSElements(doc);

            if (doc.LinesRequired)
            {
                try
                {
                    doc.UpdateLineDataForExport();
                }
                catch (RepositoryLookupException ex)
                {
                    // The lookup message is stored as the export error, and the method returns
                    // without updating tax data or calling the user exit.
                    doc.ExportError = ex.Message;
                    return;
                }
            }

            doc.UpdateTaxDataForExport();

            // Any exception thrown inside this block is caught and dropped, and preparation goes
            // on to the user exit.
            try
            {
                // Do not check po/downpayment if
                // the po/vendor has been set to valid
                if (doc.InvalidReason == null ||
                    (doc.InvalidReason.RuleID != "SETVENDORTOVALID" && doc.InvalidReason.RuleID != "SETVENDORANDPOTOVALID"))
                {
                    // The check runs only with ERP utilities present and an InvoiceType field of
                    // exactly "PO".
                    if (ctx.ERPUtils != null && doc.GetFieldValue("InvoiceType", null) == "PO")
                    {
                        if (ctx.Settings.GetBooleanSetting("SAP", "ParkMMIfDownpayment", false))
                        {
                            if (ctx.ERPUtils.CheckForDownpayment(doc.GetFieldValue("VendorID", null), doc.GetFieldValue("CompanyCode", null)))
                            {
                                // Error 158 is set when the vendor has a downpayment in the given
                                // company code; the flow then continues unless ExportError is
                                // already non-empty.
                                doc.Error = GetErrorMessage(158, null);
                            }
                            if (!string.IsNullOrEmpty(doc.ExportError))
                            {
                                return;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            if (ctx.UserExits.PostLinePairing != null)
            {
                // The data is copied into interface-typed lists because the user exit takes
                // ILineData and ITaxData; the exit may change these lists.
                List<ILineData> lineData = new List<ILineData>();
                if (doc.LineData != null)
                {
                    doc.LineData.ForEach(l => lineData.Add(l));
                }
                List<ITaxData> taxData = new List<ITaxData>();
                if (doc.TaxData != null)
                {
                    doc.TaxData.ForEach(t => taxData.Add(t));
                }

                ctx.UserExits.PostLinePairing(doc.Workdoc, lineData, taxData, doc.LinesRequired);

                // The lists are rebuilt from whatever the exit left; an entry that is not a
                // LineData (or TaxData) becomes null through the as cast.
                doc.LineData = new List<LineData>();
                lineData.ForEach(l => doc.LineData.Add(l as LineData));

                // Update Tax data.
                doc.TaxData = new List<TaxData>();
                taxData.ForEach(t => doc.TaxData.Add(t as TaxData));
            }
        }

        /// <summary>
        /// Makes no change when ERP utilities or the pairing result are missing; lines without
        /// accounts are skipped, and each account's WBSElem is replaced in place.
        /// </summary>
        private void ConvertWBSElements(ExportDocument doc)
        {
            if (ctx.ERPUtils != null)
            {
                if (doc.LinePairingResult != null)
                {
                    foreach (LineData ld in doc.LinePairingResult.LineData)
                    {
                        if (ld.Accounts != null)
                        {
                            foreach (AccountingData ad in ld.Accounts)
                            {
                                ad.WBSElem = ctx.ERPUtils.ConvertWBSElementToInternal(ad.WBSElem);
                            }
                        }
                    }
                }
            }
        }
    }
}
