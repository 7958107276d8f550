using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICAL.Invoices.LinePairing.Processing.Material
{
    /// <summary>
    /// Pairs a row with the open PO lines of its material number.
    /// </summary>
    internal class PairRowByMaterial : AbstractRowPairingApproach
    {
        public override string Id => "LPOM";

        public PairRowByMaterial(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
            : base(env, taxCodeResolver, lineSelector)
        {
        }

        public override bool IsApplicable(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            return !string.IsNullOrEmpty(row.Material);
        }

        public override bool Execute(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            return PairRow(ctx, row, OpenLines(ctx, row).Where(line => string.Equals(line.MaterialNo?.Trim(), row.Material, StringComparison.OrdinalIgnoreCase)));
        }
    }

    /// <summary>
    /// Pairs a row with the open PO lines of its unit price (per price unit, within a cent).
    /// </summary>
    internal class PairRowByUnitPrice : AbstractRowPairingApproach
    {
        public override string Id => "LPOU";

        public PairRowByUnitPrice(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
            : base(env, taxCodeResolver, lineSelector)
        {
        }

        public override bool IsApplicable(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            return row.UnitPrice > 0 && row.Quantity > 0;
        }

        public override bool Execute(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            return PairRow(ctx, row, SamePrice(ctx, row));
        }

        protected IEnumerable<POLine> SamePrice(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            return OpenLines(ctx, row).Where(line => line.IsSameUnitPrice(row.UnitPrice, row.PriceUnit, 0.011f));
        }
    }

    /// <summary>
    /// Pairs a row with the PO lines of its unit price that have an open goods receipt of the
    /// row's quantity.
    /// </summary>
    internal class PairRowByUnitPriceGRQuantity : PairRowByUnitPrice
    {
        public override string Id => "LPUG";

        public PairRowByUnitPriceGRQuantity(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
            : base(env, taxCodeResolver, lineSelector)
        {
        }

        public override bool Execute(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            return PairRow(ctx, row, SamePrice(ctx, row).Where(line => line.GRLines.Any(gr => !gr.Match && Math.Abs(gr.QuantityRemaining - row.Quantity) <= 0.0001)));
        }
    }

    /// <summary>
    /// Pairs a row with the PO lines of its unit price whose open quantity is the row's quantity.
    /// </summary>
    internal class PairRowByUnitPricePOQuantity : PairRowByUnitPrice
    {
        public override string Id => "LPUQ";

        public PairRowByUnitPricePOQuantity(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
            : base(env, taxCodeResolver, lineSelector)
        {
        }

        public override bool Execute(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            return PairRow(ctx, row, SamePrice(ctx, row).Where(line => Math.Abs(line.QuantityRemaining - row.Quantity) <= 0.0001));
        }
    }

    /// <summary>
    /// The last row approach: pairs a row with the open PO line whose description the line
    /// identification engine scores best. A row it can't pair is marked "X" (unmatched).
    /// </summary>
    internal class PairRowByDescription : AbstractRowPairingApproach
    {
        public override string Id => "LPOD";

        public PairRowByDescription(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
            : base(env, taxCodeResolver, lineSelector)
        {
        }

        /// <summary>
        /// Descriptions of four characters or fewer are not searched. Of several results the best
        /// is taken, unless the runner-up scores the same for another material or text.
        /// </summary>
        public override bool Execute(MaterialLinePairingCtx ctx, ProcessedLineItem row)
        {
            var hits = new List<POLine>();
            if (row.Description != null && row.Description.Length > 4)
            {
                if (ctx.LinesIdentificationEngine == null)
                {
                    ctx.LinesIdentificationEngine = BuildLineIdentificationPool(OpenLines(ctx, row));
                }
                if (ctx.LinesIdentificationEngine != null)
                {
                    var result = ctx.LinesIdentificationEngine.Search(row.Description);
                    result.RemoveAll(r => r.Line.Match || !row.MatchesPOKey(r.Line.POKey));
                    if (result.Count == 1 || result.Count > 1 && (result[0].Score > result[1].Score || result[0].Line.IsSameMaterialOrText(result[1].Line)))
                    {
                        POLine hit = result[0].Line;
                        hits.Add(hit);
                        hits.AddRange(OpenLines(ctx, row).Where(line => line != hit && hit.IsSameMaterialOrText(line)));
                    }
                }
            }

            if (!PairRow(ctx, row, hits))
            {
                Log("Failed");
                row.Data.Line = "X";
                return false;
            }
            return true;
        }
    }
}
