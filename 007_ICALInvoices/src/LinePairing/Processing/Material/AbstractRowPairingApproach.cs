/*
 * Pairs one invoice row at a time: each subclass has an Id for the log, can decline a row through
 * IsApplicable, and pairs a ProcessedLineItem in Execute. The shared helpers narrow the PO lines
 * to the unmatched ones for the row's PO key and drop a lone limits line. They then ask the
 * LineSelector for ERP lines and copy each selected line into the context as LineData before
 * closing its PO line.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Utility;
using System.Collections.Generic;
using System.Linq;

namespace ICAL.Invoices.LinePairing.Processing.Material
{
    internal abstract class AbstractRowPairingApproach : LineIdentificationBase
    {
        public abstract string Id { get; }

        public virtual bool IsApplicable(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            return true;
        }

        public abstract bool Execute(MaterialLinePairingCtx ctx, ProcessedLineItem row);

        public AbstractRowPairingApproach(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
           : base(env, taxCodeResolver, lineSelector)
        {
        }

        /// <summary>
        /// PO lines not yet matched, of the row's PO when the row names one.
        /// </summary>
        protected static IEnumerable<POLine> OpenLines(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            // The query is lazy: it reads the Match flags when enumerated, so it reflects the
            // flags at the moment PairRow copies it with ToList.
            return ctx.Job.POLines.Where(line => !line.Match && row.MatchesPOKey(line.POKey));
        }

        /// <summary>
        /// Books the row against the hits: several hits only when they are one material or text,
        /// which the selector's multiple-line rules then split. False when nothing was selected.
        /// </summary>
        protected bool PairRow(MaterialLinePairingCtx ctx, ProcessedLineItem row, IEnumerable<POLine> candidates)
        {
            List<POLine> hits = candidates.ToList();
            RemoveServiceLine(hits);
            // Every hit must be the same material or text as the first, or the row is rejected. An
            // empty list passes this check and then fails below, because SelectMatchingLines
            // returns null for it.
            if (hits.Any(hit => !hits[0].IsSameMaterialOrText(hit)))
            {
                return false;
            }
            // More than one hit switches the selector to Multiple mode, still anchored on the
            // first hit.
            List<ERPLine> matchLines = SelectMatchingLines(ctx, row, hits, hits.Count > 1);
            if (matchLines == null || matchLines.Count == 0)
            {
                return false;
            }
            CopyMatchingLines(ctx, row, matchLines, "P");
            return true;
        }

        protected void RemoveServiceLine(List<POLine> hits)
        {
            // Only a lone limits line is dropped; limits lines among several hits stay in the
            // list.
            if (hits.Count == 1 && hits[0].IsLimitsPOLine())
            {
                hits.Clear();
            }
        }

        protected void CopyMatchingLines(MaterialLinePairingCtx ctx, ProcessedLineItem row, List<ERPLine> matchLines, string pairingResultType = null)
        {
            foreach (ERPLine match in matchLines)
            {
                var copiedLineData = LineDataUtils.CopyLineData(ctx, match, row.Data, ctx.ProcessedDocument.Tax, ctx.ProcessedDocument.Document.POType, row.TaxPc, taxCodeResolver, pairingResultType);
                match.CopiedToLineData = true;
                ctx.Add(copiedLineData);
                // Each selected line's parent PO line is closed right after its data is added.
                ClosePOLine(match.ParentPOLine, copiedLineData, ctx.LineData);
            }
        }

        protected List<ERPLine> SelectMatchingLines(MaterialLinePairingCtx ctx, ProcessedLineItem row, List<POLine> hits, bool multiple)
        {
            List<ERPLine> matchLines = null;

            // With no hits the result stays null, which PairRow treats as nothing selected.
            if (hits.Count > 0)
            {
                if (multiple)
                {
                    Log("Process ID: " + Id);
                    Log("Hit: " + hits[0].PONumber + "/" + hits[0].POLine);

                    matchLines = (lineSelector.Multiple(ctx, row.LineTotal, row.UnitPrice, row.Quantity, row.PriceUnit, row.UOM, hits[0], row.RowNum));
                }
                else
                {
                    Log("Process ID: " + Id);
                    Log("Hit: " + hits[0].PONumber + "/" + hits[0].POLine);

                    matchLines = (lineSelector.Single(ctx, row.LineTotal, row.UnitPrice, row.Quantity, row.PriceUnit, row.UOM, hits[0], row.RowNum));
                }
            }

            return matchLines;
        }
    }
}
