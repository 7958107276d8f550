/*
 * Pairs invoice rows with purchase order lines when exactly one of each is left to choose.
 * PairSingleLine applies when the invoice has a single material row and the PO exactly one open
 * line. PairSingleRowSinglePO makes its own count of unmatched rows and open lines and acts only
 * when each count is one. Both hand the pair to the shared static Pair, which asks the
 * LineSelector which ERP lines to book, copies each into line data and closes its PO line. Neither
 * applies while line-level pairing is enforced.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using System.Collections.Generic;
using System.Linq;

namespace ICAL.Invoices.LinePairing.Processing.Material
{
    /// <summary>
    /// Pairs an invoice of a single material row with a PO of a single open line.
    /// </summary>
    internal class PairSingleLine : AbstractLineIdentificationApproach
    {
        public override bool IsApplicable(MaterialLinePairingCtx ctx)
        {
            // Open lines are counted rather than the list size taken, because lines already
            // matched stay in ctx.Job.POLines.
            return
                !ctx.EnforceLineLevelPairing
                &&
                ctx.SingleMaterialInvoiceLine
                &&
                ctx.Job.POLines.Count(line => !line.Match) == 1;
        }

        public PairSingleLine(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
           : base(env, taxCodeResolver, lineSelector)
        {
        }

        public override bool Execute(MaterialLinePairingCtx ctx)
        {
            // IsApplicable found exactly one open line, so First returns that line.
            POLine hit = ctx.Job.POLines.First(line => !line.Match);
            // The row is built for ctx.TableRowNum with the single-material flag set to true, in
            // line with the check in IsApplicable.
            var row = new ProcessedLineItem(ctx.ProcessedDocument, ctx.TableRowNum, true);
            Log("");
            Log("Evaluating line " + (ctx.TableRowNum + 1) + "...");
            Log(row.ToString());
            Log("Process ID: SGL");
            Log("Hit: " + hit.ToShortString());
            return PairSingleRowSinglePO.Pair(ctx, row, hit, lineSelector, taxCodeResolver, this);
        }
    }

    /// <summary>
    /// After the other approaches: a single row left unpaired and a single PO line left open are
    /// paired with each other.
    /// </summary>
    internal class PairSingleRowSinglePO : AbstractLineIdentificationApproach
    {
        public override bool IsApplicable(MaterialLinePairingCtx ctx)
        {
            return !ctx.EnforceLineLevelPairing;
        }

        public PairSingleRowSinglePO(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
           : base(env, taxCodeResolver, lineSelector)
        {
        }

        /// <summary>
        /// Rows that count are unmatched, without a category and of a positive total.
        /// </summary>
        public override bool Execute(MaterialLinePairingCtx ctx)
        {
            var rows = new List<ProcessedLineItem>();
            for (int i = 0; i < ctx.Job.Table.Rows.Count; i++)
            {
                var row = ctx.Job.Table.Rows[i];
                // Rows with a category are skipped, and so are rows whose total is 0 or below. A
                // row totalling -5.00 does not count even when it is the only unmatched row.
                if (!row.Match && row.Category == null && row.Total > 0)
                {
                    rows.Add(new ProcessedLineItem(ctx.ProcessedDocument, i, ctx.SingleMaterialInvoiceLine));
                }
            }
            List<POLine> open = ctx.Job.POLines.Where(line => !line.Match).ToList();
            // Both counts must be exactly one. Two candidate rows or two open lines leave the
            // choice open, so nothing is paired.
            if (rows.Count != 1 || open.Count != 1)
            {
                return false;
            }

            Log("");
            Log("Process ID: SRSP");
            Log("Hit: " + open[0].ToShortString());
            return Pair(ctx, rows[0], open[0], lineSelector, taxCodeResolver, this);
        }

        /// <summary>
        /// Books the row against the PO line (or its goods receipts) the selector accepts.
        /// </summary>
        internal static bool Pair(MaterialLinePairingCtx ctx, ProcessedLineItem row, POLine hit, LineSelector lineSelector, TaxCodeResolver taxCodeResolver, LinePairingBase log)
        {
            // The selector checks the row's total, unit price, quantity, price unit and UOM
            // against the hit. An empty result fails the pairing before anything is added to the
            // context.
            List<ERPLine> matchLines = lineSelector.Single(ctx, row.LineTotal, row.UnitPrice, row.Quantity, row.PriceUnit, row.UOM, hit, row.RowNum);
            if (matchLines.Count == 0)
            {
                log.Log("Failed");
                return false;
            }
            foreach (ERPLine match in matchLines)
            {
                // The copied line data takes the document's tax, the PO type and the row's tax
                // percent, with "P" passed as given.
                var copiedLineData = Utility.LineDataUtils.CopyLineData(ctx, match, row.Data, ctx.ProcessedDocument.Tax, ctx.Job.Document.POType, row.TaxPc, taxCodeResolver, "P");
                match.CopiedToLineData = true;
                ctx.Add(copiedLineData);
                log.ClosePOLine(match.ParentPOLine, copiedLineData, ctx.LineData);
            }
            return true;
        }
    }
}
