/*
 * Pairs the invoice table rows one at a time, trying the row-pairing approaches in the order they
 * are added until one applies and succeeds. Execute returns true only if every positive,
 * uncategorized row was paired, so an empty table also gives true.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Processing.Material
{
    class PairIndividually : AbstractLineIdentificationApproach
    {
        private List<AbstractRowPairingApproach> rowPairingApproaches = new List<AbstractRowPairingApproach>();

        public PairIndividually(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
            : base(env, taxCodeResolver, lineSelector)
        {
            rowPairingApproaches.Add(new PairRowByMaterial(env, taxCodeResolver, lineSelector));
            rowPairingApproaches.Add(new PairRowByUnitPriceGRQuantity(env, taxCodeResolver, lineSelector));
            rowPairingApproaches.Add(new PairRowByUnitPricePOQuantity(env, taxCodeResolver, lineSelector));
            rowPairingApproaches.Add(new PairRowByUnitPrice(env, taxCodeResolver, lineSelector));
            rowPairingApproaches.Add(new PairRowByDescription(env, taxCodeResolver, lineSelector));
        }

        public override bool Execute(MaterialLinePairingCtx ctx)
        {
            bool allRowsPaired = true;
            for (int rowNum = 0; rowNum < ctx.ProcessedDocument.Table.Rows.Count; rowNum++)
            {
                var lineItem = new ProcessedLineItem(
                    ctx.ProcessedDocument, rowNum, ctx.SingleMaterialInvoiceLine);

                this.Log("");
                this.Log("Evaluating line " + (rowNum + 1) + "...");
                this.Log(lineItem.ToString());

                // Rows with a zero or negative total, or with a category, are skipped. A negative
                // row without a category is marked with Line "X" and clears ctx.AllLinesPaired,
                // but does not change the return value; the other skipped rows are only logged.
                if (lineItem.Data.Total <= 0 || !string.IsNullOrEmpty(lineItem.Data.Category))
                {
                    if (lineItem.Data.Total < 0 && string.IsNullOrEmpty(lineItem.Data.Category))
                    {
                        this.Log("Failed - negative value line item");
                        ctx.AllLinesPaired = false;
                        lineItem.Data.Line = "X";
                    }
                    else
                    {
                        this.Log("Line not relevant for pairing - either misc charge or zero value");
                    }
                    continue;
                }

                try
                {
                    bool rowPaired = false;
                    foreach (var approach in rowPairingApproaches)
                    {
                        if (approach.IsApplicable(ctx, lineItem) && approach.Execute(ctx, lineItem))
                        {
                            rowPaired = true;
                            break;
                        }
                    }
                    // A row that no approach pairs makes the result false, but the remaining rows
                    // are still tried.
                    if (!rowPaired) allRowsPaired = false;
                }
                finally
                {
                    // Runs even if an approach throws, so an engine left in the context by one row
                    // is closed and cleared before the next row starts.
                    if (ctx.LinesIdentificationEngine != null)
                    {
                        ctx.LinesIdentificationEngine.Close();
                        ctx.LinesIdentificationEngine = null;
                    }
                }
            }
            return allRowsPaired;
        }
    }
}
