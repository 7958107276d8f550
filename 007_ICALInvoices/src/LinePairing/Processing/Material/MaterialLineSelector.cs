/*
 * Runs material line pairing for one job. IdentifyMaterialLines builds a MaterialLinePairingCtx
 * and turns third-party freight invoices into a single misc charge. Otherwise it lets an optional
 * user exit adjust the PO lines and totals, tries the main approaches in order and, unless the
 * winner reports completion, runs the applicable catch-up approaches. It then checks every table
 * row for a match, handles unpaired lines, splits paired lines across multiple account assignments
 * and sets the reporting stats. One TaxCodeResolver and one LineSelector are shared by all
 * approaches.
 */
using System;
using System.Collections.Generic;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Framework.Logger;

namespace ICAL.Invoices.LinePairing.Processing.Material
{
    class MaterialLineSelector : LinePairingBase
    {
        private List<AbstractLineIdentificationApproach> mainApproaches = 
            new List<AbstractLineIdentificationApproach>();
        private List<AbstractLineIdentificationApproach> catchUpApproaches =
            new List<AbstractLineIdentificationApproach>();

        public MaterialLineSelector(LinePairingEnv env) : base(env)
        {
            // Built once here and passed to every approach, so all approaches work with the same
            // resolver and selector instances.
            var taxCodeResolver = new TaxCodeResolver(env);
            var lineSelector = new LineSelector(env);

            // Main approaches are executed until the first one succeeds.
            this.mainApproaches.Add(new PairMira(env, taxCodeResolver, lineSelector));
            this.mainApproaches.Add(new PairSingleLine(env, taxCodeResolver, lineSelector));
            this.mainApproaches.Add(new PairByDeliveryNote(env, taxCodeResolver, lineSelector));
            this.mainApproaches.Add(new PairIndividually(env, taxCodeResolver, lineSelector));

            // Catch up approaches are always executed after success of the main approaches.
            this.catchUpApproaches.Add(new PairRemainingAsGroup(env, taxCodeResolver, lineSelector));
            // The catch-up approaches run in this order against the same context, so the second
            // sees whatever the first changed.
            this.catchUpApproaches.Add(new PairSingleRowSinglePO(env, taxCodeResolver, lineSelector));
        }

        private void AddMiscChargesThirdPartyFreight(MaterialLinePairingCtx ctx)
        {
            this.Env.Log("Third party freight");
            var ip = ctx.ProcessedDocument;
            var miscCharge = new MiscCharges();
            miscCharge.Code = this.Env.Settings.Get("ThirdPartyFreightCode", "MSC");
            // The charge amount is the net: the total, which includes the tax, less the tax.
            miscCharge.Add(ip.Total - ip.Tax);
            ip.MiscCharges.Add(miscCharge);
        }

        public LinePairingCtx IdentifyMaterialLines(LinePairingJob job)
        {
            var ctx = new MaterialLinePairingCtx(this.Env, job);
            var processedDocument = ctx.ProcessedDocument;


            // Third-party freight invoices are not paired line by line. The whole net is booked as
            // one misc charge and the context is returned as fully paired, skipping the user exit,
            // the approaches, the row checks and the stats.
            if (processedDocument.ThirdPartyFreight)
            {
                this.AddMiscChargesThirdPartyFreight(ctx);
                ctx.AllLinesPaired = true;
                return ctx;
            }
            if (this.Env.UserExitPreMaterialLinePairing != null)
            {
                // The exit gets the totals by ref and the PO list, and what it hands back replaces
                // the job's PO lines and the context totals. Net and the single-row flag computed
                // in the constructor are not recalculated.
                float total = ctx.POTotal;
                float gr = ctx.GRTotal;
                List<POLine> poLines = job.POLines;
                this.Env.UserExitPreMaterialLinePairing(job.Document, poLines, ref total, ref gr);
                job.POLines = poLines;
                ctx.POTotal = total;
                ctx.GRTotal = gr;
            }

            this.Log("Invoice Total = " + processedDocument.Total);
            this.Log("Invoice Tax = " + processedDocument.Tax);
            this.Log("Misc Charge Total = " + processedDocument.MiscChargesTotal);
            this.Log("PO Total = " + ctx.POTotal);
            this.Log("GR Total = " + ctx.GRTotal);
            this.Log("");
            this.LogPOGR(job);
            
            // First successful of the main approaches wins.
            bool lineIdentificationCompleted = false;
            foreach (var approach in mainApproaches)
            {
                // Execute runs only on applicable approaches, and a false result moves on to the
                // next one. If none succeeds, lineIdentificationCompleted stays false and the
                // catch-up approaches still run.
                if (approach.IsApplicable(ctx) && approach.Execute(ctx))
                {
                    lineIdentificationCompleted = approach.LineIdentificationCompletedOnSuccess;
                    break;
                }
            }

            // Unless the successful approach indicated that it completed the line identification.
            if (!lineIdentificationCompleted)
            {
                // The catch up approaches are always executed after that, wherever they are usable.
                foreach (var approach in catchUpApproaches)
                {
                    if (approach.IsApplicable(ctx)) approach.Execute(ctx);
                }
            }

            // The outcome comes from the table rows' Match flags, not from what the approaches
            // returned: one row without Match marks the job Unsuccessful.
            ctx.AllLinesPaired = true;
            // Go through all the table lines to see if there were any unmatched
            // lines. If so then set it to no success code.
            foreach (LineItemsTableRow row in job.Table)
            {
                if (!row.Match)
                {
                    ctx.AllLinesPaired = false;
                    ctx.ErrorCode = ErrorCode.Unsuccessful;
                    break;
                }
            }

            if (!ctx.AllLinesPaired)
                this.UpdateLineDataWithUnpaired(ctx, processedDocument.ICMS, ctx.SingleMaterialInvoiceLine, false);

            foreach (var lineData in ctx.LineData)
            {
                if (lineData.POItem != null)
                {
                    // Only paired lines get account assignment, since the lookup below is keyed on
                    // the PO item.
                    this.SetAccountAssignment(ctx, lineData);
                }
            }

            ctx.UpdateReportingStats();

            return ctx;
        }

        private void SetAccountAssignment(MaterialLinePairingCtx ctx, LineData lineData)
        {
            SetAccountAssignment(ctx.Job.POLines, ctx.Job.POAccounts, lineData, this.Env.Logger);
        }
        /// <summary>
        /// Splits one paired line across its PO item's account assignment lines in proportion to
        /// their quantities, appending a new AccountingData for each assignment to lineData. It
        /// does nothing when no PO line matches or the match has no multiple assignment.
        /// </summary>
        internal static void SetAccountAssignment(List<POLine> poLines, List<AccountingData> poAccounts, LineData lineData, ILogger log)
        {
            MultipleAccountAssignment multiAssignmentCode = MultipleAccountAssignment.None;
            //Check this line's PO Number to see if multiple assignment is turned on
            foreach (POLine item in poLines)
            {
                // The first PO line with the same PO number and item supplies the assignment code.
                if (item.PONumber == lineData.PONumber && item.POLine == lineData.POItem)
                {
                    multiAssignmentCode = item.MultiAccountAssignment;
                    break;
                }
            }
            if (multiAssignmentCode == MultipleAccountAssignment.None)
            {
                return;
            }

            log.Info("Multiple account assignment detected: " + lineData.PONumber + "/" + lineData.POItem);

            //Determine the total quantity from the account lines
            //Should be the same as 'item.Quantity'
            Single totalQuantity = 0;
            foreach (AccountingData accData in poAccounts)
            {
                if (accData.PONumber == lineData.PONumber && accData.POItem == lineData.POItem)
                {
                    totalQuantity = totalQuantity + accData.Quantity;
                    // Checked while summing, before anything is added, so a zero quantity leaves
                    // lineData unchanged rather than half split.
                    if (accData.Quantity == 0)
                    {
                        log.Info("Account assignment has zero quantity - cannot assign");
                        return;
                    }
                }
            }

            //Grab each assignment line for this PO Item number, insert our data & establish a new line
            foreach (AccountingData accData in poAccounts)
            {
                if (accData.PONumber == lineData.PONumber && accData.POItem == lineData.POItem)
                {
                    AccountingData newLineData = new AccountingData(accData);
                    newLineData.Invoice_Doc_Item = lineData.InvoiceDocItem;
                    newLineData.POUnit = lineData.POUnit;
                    newLineData.PO_PR_UOM = lineData.PO_PR_UOM;
                    newLineData.TaxCode = lineData.TaxCode;
                    newLineData.TaxJurCode = lineData.TaxJurCode;

                    // Each share is accData.Quantity / totalQuantity. With assignment quantities 3
                    // and 1, an amount of 100 for 8 units splits into 75 for 6 units and 25 for 2
                    // units.
                    newLineData.ItemAmount = lineData.Item_Amount * (accData.Quantity / totalQuantity);
                    newLineData.Quantity = lineData.Quantity * (accData.Quantity / totalQuantity);
                    newLineData.PO_PR_QNT = lineData.PO_PR_QNT * (accData.Quantity / totalQuantity);

                    //Add to our lines collection
                    lineData.Add(newLineData);
                }
            }

            log.Info("Account assignment successful");
        }
    }
}
