/*
 * Pairs the invoice's material lines with purchase order and goods receipt lines using
 * interchangeable approaches that share one MaterialLinePairingCtx. A caller checks IsApplicable
 * before Execute, and LineIdentificationCompletedOnSuccess tells it whether a successful Execute
 * finishes identification. PairByDeliveryNote books the single invoice line against the one PO
 * line whose receipt delivery note appears in the document text. PairMira books whole PO or
 * receipt balances when the invoice net equals their total. PairRemainingAsGroup pairs each open
 * row with PO lines of the same amount. Results go into the context through ctx.Add, and the ERP
 * lines used are flagged Match or CopiedToLineData.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Processing.Material;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Processing.Material
{
    /// <summary>
    /// Base for whole-document approaches; by default an approach is always applicable and
    /// identification goes on after it succeeds.
    /// </summary>
    internal abstract class AbstractLineIdentificationApproach : LineIdentificationBase
    {
        public virtual bool IsApplicable(MaterialLinePairingCtx ctx)
        {
            return true;
        }

        /// <summary>
        /// When true, a successful Execute is meant to end line identification; only PairMira
        /// overrides it here.
        /// </summary>
        public virtual bool LineIdentificationCompletedOnSuccess
        {
            get { return false; }
        }

        /// <summary>
        /// Returns true when the approach paired lines; the paired data is added to ctx through
        /// ctx.Add.
        /// </summary>
        public abstract bool Execute(MaterialLinePairingCtx ctx);

        public AbstractLineIdentificationApproach(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
           : base(env, taxCodeResolver, lineSelector)
        {
        }
    }

    /// <summary>
    /// Pairs the document's single material line through a goods receipt delivery note number found
    /// in the document text.
    /// </summary>
    internal class PairByDeliveryNote : AbstractLineIdentificationApproach
    {
        /// <summary>
        /// Needs line-level pairing not enforced, exactly one material invoice line, at least one
        /// goods receipt line and the delivery-note search switched on.
        /// </summary>
        public override bool IsApplicable(MaterialLinePairingCtx ctx)
        {
            return
                !ctx.EnforceLineLevelPairing
                &&
                ctx.SingleMaterialInvoiceLine
                &&
                ctx.Job.GRLines.Count > 0
                &&
                ctx.FindGRWithDeliveryNumber;
        }

        public PairByDeliveryNote(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
           : base(env, taxCodeResolver, lineSelector)
        {
        }

        /// <summary>
        /// Rechecks the IsApplicable conditions, so calling Execute without that check just returns
        /// false when they do not hold.
        /// </summary>
        public override bool Execute(MaterialLinePairingCtx ctx)
        {
            LinePairingJob job = ctx.Job;
            if (ctx.SingleMaterialInvoiceLine)
            {
                if (job.GRLines.Count > 0)
                {
                    if (ctx.FindGRWithDeliveryNumber)
                    {
                        // Counts goods receipt lines with an open amount whose delivery note
                        // appears in the text, and keeps the parent PO line of the last one found.
                        int numberOfHits = 0;
                        POLine hit = null;

                        foreach (GRLine grLine in job.GRLines)
                        {
                            if (grLine.TotalRemaining > 0)
                            {
                                if (ctx.ProcessedDocument.TextContains(grLine.DeliveryNoteNumber))
                                {
                                    numberOfHits++;
                                    hit = grLine.Parent;
                                }
                            }
                        }

                        // Only a unique hit is used: two open receipts whose notes both appear,
                        // even on the same PO line, give numberOfHits 2 and nothing is paired.
                        if (numberOfHits == 1 && hit != null)
                        {
                            var row = new ProcessedLineItem(ctx.ProcessedDocument, ctx.TableRowNum, true);
                            Log("");
                            Log("Evaluating line " + (ctx.TableRowNum + 1) + "...");
                            Log(row.ToString());

                            Log("Process ID: DN");
                            Log("Hit: " + hit.ToShortString());

                            // The selector gets the invoice row's own total, unit price, quantity,
                            // price unit and unit of measure, anchored on the hit PO line.
                            List<ERPLine> matchLines = lineSelector.Single(ctx, row.LineTotal, row.UnitPrice, row.Quantity, row.PriceUnit, row.UOM, hit, ctx.TableRowNum);

                            // Each selected ERP line becomes one LineData with result type "P" and
                            // is flagged as copied; an empty selection falls through to false.
                            if (matchLines.Count > 0)
                            {
                                foreach (ERPLine match in matchLines)
                                {
                                    var copiedLineData = Utility.LineDataUtils.CopyLineData(ctx, match, row.Data, ctx.ProcessedDocument.Tax, job.Document.POType, row.TaxPc, taxCodeResolver, "P");
                                    match.CopiedToLineData = true;
                                    ctx.Add(copiedLineData);
                                }
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Books the open PO and goods receipt balances wholesale when the invoice net equals their
    /// sum.
    /// </summary>
    internal class PairMira : AbstractLineIdentificationApproach
    {
        /// <summary>
        /// Applies when line-level pairing is not enforced and either of the total checks below
        /// holds.
        /// </summary>
        public override bool IsApplicable(MaterialLinePairingCtx ctx)
        {
            return
                !ctx.EnforceLineLevelPairing
                &&
                (MiraOnGR(ctx) || MiraOnPO(ctx));
        }

        public override bool LineIdentificationCompletedOnSuccess
        {
            get { return true; }
        }

        public PairMira(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector) : base(env, taxCodeResolver, lineSelector)
        {
        }

        /// <summary>
        /// Net, or net without freight, must be within 0.0001 of the PO total while Net is
        /// positive; e.g. Net 1200.50, NetNoFreight 1150.50 and POTotal 1150.50 pass through the
        /// second clause.
        /// </summary>
        private bool MiraOnPO(MaterialLinePairingCtx ctx)
        {
            return
                Math.Abs(ctx.Net - ctx.POTotal) <= 0.0001f && ctx.Net > 0 ||
                Math.Abs(ctx.NetNoFreight - ctx.POTotal) <= 0.0001f && ctx.Net > 0;
        }

        /// <summary>
        /// Same test against the goods receipt total.
        /// </summary>
        private bool MiraOnGR(MaterialLinePairingCtx ctx)
        {
            return
                Math.Abs(ctx.Net - ctx.GRTotal) <= 0.0001f && ctx.Net > 0 ||
                Math.Abs(ctx.NetNoFreight - ctx.GRTotal) <= 0.0001f && ctx.Net > 0;
        }

        /// <summary>
        /// Recomputes both flags because Execute may run without IsApplicable. When both hold, PO
        /// lines without receipt-based invoicing take full PO values and receipt-based ones are
        /// booked per receipt.
        /// </summary>
        public override bool Execute(MaterialLinePairingCtx ctx)
        {
            bool miraOnGR = MiraOnGR(ctx);
            bool miraOnPO = MiraOnPO(ctx);

            if (!miraOnGR && !miraOnPO)
            {
                return false;
            }

            Log("");
            Log("Process ID: MIRA");
            LinePairingJob job = ctx.Job;

            for (int i = 0; i < job.POLines.Count; i++)
            {
                POLine poLine = job.POLines[i];

                // PO lines without receipt-based invoicing and with a nonzero PO total are booked
                // straight from the PO line.
                if (!poLine.GRIVEnabled && poLine.POTotal != 0) // usual case
                {
                    // Reads as (TotalRemaining != 0 && miraOnGR) || miraOnPO: on a PO match every
                    // such line is booked, on a GR match only lines with a remaining amount.
                    if (poLine.TotalRemaining != 0 && miraOnGR || miraOnPO)
                    {
                        LineData lineData = new LineData();
                        // InvoiceDocItem is the index in job.POLines, not a count of added lines,
                        // so skipped PO lines leave gaps.
                        lineData.InvoiceDocItem = i;
                        lineData.PONumber = poLine.PONumber; 
                        lineData.POItem = poLine.POLine; 
                        lineData.MaterialNo = poLine.MaterialNo; 
                        lineData.MaterialGroup = poLine.MaterialGroup; 
                        // The tax code comes from the resolver for this PO line, together with the
                        // document total and tax.
                        lineData.TaxCode = taxCodeResolver.GetLineTaxCode(poLine, job.Table, job.CompanyData, job.TaxInfo, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, job.Document.POType, 99999f, job.VendorAddressLookup); 
                        lineData.TaxJurCode = poLine.TaxJurisdictionCode; 
                        lineData.POUnit = poLine.UOM; 
                        lineData.PO_PR_UOM = poLine.PUOM; 
                        // DE_CRE_IND is "X" only when the context enables the check and
                        // CheckForSubDeb(0) holds for the line; otherwise it is null.
                        lineData.DE_CRE_IND = ctx.ActivateSubDebCheck && poLine.CheckForSubDeb(0) ? "X" : null; 
                        lineData.Description = poLine.Description;

                        // A PO-total match bills the ordered quantity and the full PO value; a GR
                        // match bills only what is still open.
                        if (miraOnPO)
                        {
                            lineData.Quantity = poLine.POQuantity;
                            lineData.UnitPrice = poLine.UnitPrice; 
                            lineData.Item_Amount = poLine.POTotal; 
                        }
                        else
                        {
                            lineData.Quantity = poLine.QuantityRemaining; 
                            lineData.UnitPrice = poLine.UnitPrice; 
                            lineData.Item_Amount = poLine.TotalRemaining; 
                        }

                        // The order-price-unit quantity is the billed quantity scaled by the PO
                        // line's ConN1 / ConD1 ratio.
                        lineData.PO_PR_QNT = lineData.Quantity * (poLine.ConN1 / poLine.ConD1); 
                        lineData.LineType = poLine.ItemCategory; 
                        lineData.ChargeCode = poLine.ChargeCode; 
                        lineData.ChargeCodeID = poLine.ChargeCodeID; 
                        lineData.Plant = poLine.Plant; 
                        lineData.POType = poLine.POType; 
                        lineData.BusinessUnit = poLine.BusinessUnit;

                        // Limits lines keep only their amount: quantity, price, units and the
                        // order-unit quantity are cleared.
                        if (poLine.IsLimitsPOLine())
                        {
                            lineData.Quantity = 0;
                            lineData.UnitPrice = 0;
                            lineData.POUnit = null;
                            lineData.PO_PR_UOM = null;
                            lineData.PO_PR_QNT = 0;
                        }

                        lineData.PairingResultType = "P";
                        lineData.DeliveryNote = poLine.DeliveryNoteNumber;
                        poLine.Match = true;
                        poLine.CopiedToLineData = true;
                        ctx.Add(lineData);
                        continue;
                    }
                }

                // PO lines with receipt-based invoicing are booked per receipt on a GR match, and
                // through the selector otherwise.
                if (poLine.GRIVEnabled && poLine.POTotal != 0)
                {
                    if (miraOnGR)
                    {
                        // loop over all GR lines
                        foreach (GRLine grLine in poLine.GRLines)
                        {
                            // Only receipts with an open amount are booked, each as its own
                            // LineData carrying the receipt's reference document, year and item.
                            if (grLine.TotalRemaining > 0)
                            {
                                // Without DeliveryNoteNeeded every open receipt is taken; with it,
                                // the receipt's delivery note must appear in the document text.
                                if (!ctx.DeliveryNoteNeeded || ctx.ProcessedDocument.TextContains(grLine.DeliveryNoteNumber))
                                {
                                    Log("GR " + grLine.RefDocNo + " selected: " + (ctx.DeliveryNoteNeeded ? "MIRADN" : "MIRA"));
                                    LineData lineData = new LineData();
                                    lineData.PONumber = grLine.PONumber;
                                    lineData.POItem = grLine.POLine;
                                    lineData.MaterialNo = grLine.MaterialNo;
                                    lineData.MaterialGroup = grLine.MaterialGroup;
                                    // The tax code is still resolved from the parent PO line, not
                                    // from the receipt.
                                    lineData.TaxCode = taxCodeResolver.GetLineTaxCode(poLine, job.Table, job.CompanyData, job.TaxInfo, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, job.Document.POType, 99999f, job.VendorAddressLookup);
                                    lineData.TaxJurCode = grLine.TaxJurisdictionCode;
                                    lineData.POUnit = grLine.UOM;
                                    lineData.PO_PR_UOM = grLine.PUOM;
                                    lineData.DE_CRE_IND = ctx.ActivateSubDebCheck && grLine.CheckForSubDeb(0) ? "X" : null;
                                    lineData.Description = grLine.Description;
                                    lineData.Quantity = grLine.QuantityRemaining;
                                    lineData.UnitPrice = grLine.UnitPrice;
                                    lineData.Item_Amount = grLine.TotalRemaining;
                                    lineData.PO_PR_QNT = lineData.Quantity * (grLine.ConN1 / grLine.ConD1);
                                    lineData.LineType = grLine.ItemCategory;
                                    lineData.ChargeCode = grLine.ChargeCode;
                                    lineData.ChargeCodeID = grLine.ChargeCodeID;
                                    lineData.Plant = grLine.Plant;
                                    lineData.POType = grLine.POType;
                                    lineData.BusinessUnit = grLine.BusinessUnit;
                                    lineData.CompanyCode = grLine.CompanyCode;
                                    lineData.RefDoc = grLine.RefDocNo;
                                    lineData.RefDocYear = grLine.RefDocYear;
                                    lineData.RefDocIt = grLine.RefDocItem;
                                    lineData.PairingResultType = "P";

                                    grLine.CopiedToLineData = true;
                                    ctx.Add(lineData);
                                }
                                else
                                {
                                    // A receipt whose note is missing marks the whole context
                                    // unsuccessful and adds an unpaired "U" line that
                                    // CopyFailedLineData builds from the PO line; Execute still
                                    // returns true.
                                    ctx.ErrorCode = ErrorCode.Unsuccessful;
                                    ctx.GRNotFound = true;
                                    Log("GR " + grLine.RefDocNo + ": delivery note " + grLine.DeliveryNoteNumber + " cannot be found");

                                    LineData copyfaildLineData = CopyFailedLineData(poLine);

                                    copyfaildLineData.PairingResultType = "U";

                                    ctx.Add(copyfaildLineData);
                                    poLine.Match = true;
                                    poLine.CopiedToLineData = true;
                                    ctx.AllLinesPaired = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only on a PO-total match: the selector looks for receipts that
                        // cover the full PO quantity and value, anchored on this PO line with row
                        // number 0.
                        Log("Search alternate GR: " + poLine.PONumber + "/" + poLine.POLine);
                        List<ERPLine> matchLines = lineSelector.Single(ctx, poLine.POTotal, poLine.UnitPrice, poLine.POQuantity, poLine.PriceUnit, poLine.UOM, poLine, 0);
                        if (matchLines.Count > 0)
                        {
                            foreach (ERPLine match in matchLines)
                            {
                                var copiedLineData = Utility.LineDataUtils.CopyLineData(ctx, match, null, ctx.ProcessedDocument.Tax, ctx.ProcessedDocument.Document.POType, 99999f, taxCodeResolver, "P");
                                match.CopiedToLineData = true;
                                ctx.Add(copiedLineData);
                            }
                            poLine.Match = true;
                            poLine.CopiedToLineData = true;
                        }
                        else
                        {
                            // With nothing selected, the PO line is added as an unpaired "U" line
                            // with its PO values and is not marked Match.
                            ctx.ErrorCode = ErrorCode.Unsuccessful;
                            ctx.GRNotFound = true;

                            LineData lineData = new LineData();
                            lineData.Quantity = poLine.POQuantity; 
                            lineData.POUnit = poLine.UOM; 
                            lineData.Item_Amount = poLine.POTotal; 
                            lineData.Description = poLine.Description; 
                            lineData.UnitPrice = poLine.UnitPrice; 
                            lineData.MaterialNo = poLine.MaterialNo;
                            lineData.PairingResultType = "U";
                            lineData.DeliveryNote = poLine.DeliveryNoteNumber;
                            ctx.Add(lineData);
                            ctx.AllLinesPaired = false;
                        }
                    }
                }
            }

            // Misc charges are cleared only when the gross Net matched a total, not when only
            // NetNoFreight did, and only if ExcludeFreightFromMIRAProcess is not set.
            if (!ctx.ExcludeFreightFromMIRAProcess)
                if (Math.Abs(ctx.Net - ctx.GRTotal) < 0.0001f || Math.Abs(ctx.Net - ctx.POTotal) < 0.0001)
                {
                    ctx.ProcessedDocument.MiscCharges.Clear();
                }


            // Returns true once a total has matched, even if some lines were added as unpaired.
            return true;
        }
    }

    /// <summary>
    /// Pairs each open material row with PO lines of the same amount, but only when as many rows
    /// share that amount as PO lines do.
    /// </summary>
    internal class PairRemainingAsGroup : AbstractLineIdentificationApproach
    {
        public override bool IsApplicable(MaterialLinePairingCtx ctx)
        {
            return
                 !ctx.EnforceLineLevelPairing;
        }

        public PairRemainingAsGroup(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector) : base(env, taxCodeResolver, lineSelector)
        {
        }

        /// <summary>
        /// Every comparison uses a tolerance of 0.011, so 100.00 and 100.01 count as equal but
        /// 100.00 and 100.02 do not.
        /// </summary>
        void PairRow(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            int numberOfRowsGR = 0;
            int numberOfRowsPO = 0;
            int numberOfHits = 0;

            for (int rowNum2 = 0; rowNum2 < ctx.Job.Table.Rows.Count; rowNum2++)
            {
                var btrow = ctx.Job.Table.Rows[rowNum2];
                if (btrow.Total > 0)
                {
                    ProcessedLineItem row2 = new ProcessedLineItem(ctx.ProcessedDocument, rowNum2, ctx.SingleMaterialInvoiceLine);

                    // Already matched rows and rows with a category are left out of the count of
                    // equal-amount rows.
                    if (Math.Abs(row.LineTotal - row2.LineTotal) <= 0.011 && !row2.Data.Match && row2.Data.Category == null)
                    {
                        numberOfRowsGR++;
                    }
                }
            }

            // Matched PO lines are ignored, so lines booked for earlier rows drop out of later
            // counts.
            foreach (POLine poLine in ctx.Job.POLines)
            {
                if (!poLine.Match && Math.Abs(row.LineTotal - poLine.TotalRemaining) <= 0.011)
                {
                    numberOfRowsPO++;
                }

                if (!poLine.Match && Math.Abs(row.LineTotal - poLine.POTotal) <= 0.011)
                {
                    numberOfHits++;
                }
            }

            // Pairing happens only when the count of equal-amount rows equals one of the two PO
            // counts; e.g. two rows of 250.00 with two open PO lines at 250.00 remaining qualify,
            // three rows against two lines do not.
            if (numberOfRowsGR > 0)
            {
                if (numberOfRowsPO == numberOfRowsGR || numberOfHits == numberOfRowsGR)
                {
                    Log("");
                    Log("Process ID: GRP");
                    Log(row.Data.Description + ":" + row.Data.MaterialNo + ":" + row.Data.Quantity + ":" + row.Data.UnitOfMeasurement + ":" + row.Data.UnitPrice + ":" + row.Data.PriceUnit + ":" + row.Data.Total);

                    foreach (POLine poLine4 in ctx.Job.POLines)
                    {
                        // The remaining amount is used when both counts fit; the 0 branch is never
                        // used here because the outer check already requires one count to equal
                        // numberOfRowsGR.
                        float value = numberOfRowsPO == numberOfRowsGR ? poLine4.TotalRemaining : numberOfHits == numberOfRowsGR ? poLine4.POTotal : 0;
                        if (Math.Abs(row.LineTotal - value) <= 0.011 && !poLine4.Match)
                        {
                            Log("Hit: " + poLine4.ToShortString());

                            List<ERPLine> matchLines = new List<ERPLine>();
                            if (numberOfRowsPO == numberOfRowsGR)
                            {
                                // The selector gets the row total but the PO line's unit price,
                                // price unit and unit, plus the remaining or the ordered quantity
                                // to fit the chosen comparison.
                                matchLines = lineSelector.Single(ctx, row.LineTotal, poLine4.UnitPrice, poLine4.QuantityRemaining, poLine4.PriceUnit, poLine4.UOM, poLine4, row.RowNum);
                            }
                            else if (numberOfHits == numberOfRowsGR)
                            {
                                matchLines = lineSelector.Single(ctx, row.LineTotal, poLine4.UnitPrice, poLine4.POQuantity, poLine4.PriceUnit, poLine4.UOM, poLine4, row.RowNum);
                            }

                            if (matchLines.Count > 0)
                            {
                                foreach (ERPLine match in matchLines)
                                {
                                    var copiedLineData = Utility.LineDataUtils.CopyLineData(ctx, match, row.Data, ctx.ProcessedDocument.Tax, ctx.Job.Document.POType, row.TaxPc, taxCodeResolver, "P");
                                    // The invoice row records the PO line number of the selected
                                    // ERP line; when there are several, the last one is kept.
                                    row.Data.Line = match.POLine;
                                    match.CopiedToLineData = true;
                                    ctx.Add(copiedLineData);
                                    // ClosePOLine from the base class receives the parent PO line,
                                    // the new LineData and all line data collected so far.
                                    ClosePOLine(match.ParentPOLine, copiedLineData, ctx.LineData);
                                }
                                // The row is booked against the first PO line that yields a
                                // selection; later PO lines of the same amount are left for other
                                // rows.
                                break;
                            }
                            // An empty selection sets GRNotFound, and the loop tries the next PO
                            // line of the same amount.
                            ctx.GRNotFound = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Walks the invoice table in order, so earlier rows get first pick of equal-amount PO
        /// lines.
        /// </summary>
        public override bool Execute(MaterialLinePairingCtx ctx)
        {
            for (int i = 0; i < ctx.Job.Table.Rows.Count; i++)
            {
                var row = ctx.Job.Table.Rows[i];
                // makes sure that material and service lines are paired separately
                if (!row.Match && row.Category == null)
                {
                    ProcessedLineItem row1 = new ProcessedLineItem(ctx.ProcessedDocument, i, ctx.SingleMaterialInvoiceLine);
                    // Rows without a positive line total are skipped.
                    if (row1.LineTotal > 0)
                    {
                        PairRow(ctx, row1);
                    }
                }
            }

            // Returns true whether or not any row was paired.
            return true;
        }
    }
}
