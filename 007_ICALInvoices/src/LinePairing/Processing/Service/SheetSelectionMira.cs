/*
 * Posts every entry sheet at its full remaining value when the remaining values of all the job's
 * GR lines sum to the service value within 0.001; otherwise it returns false without changes.
 * SRIV-enabled sheets are posted through their service lines with value left, and a sheet with
 * none sets Unsuccessful while the other sheets are still posted.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using System.Linq;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    internal class SheetSelectionMira : ServiceLineSelectionApproach
    {
        public SheetSelectionMira(
            LinePairingEnv env,
            TaxCodeResolver taxCodeResolver,
            LineSelector lineSelector)
           : base(env, taxCodeResolver, lineSelector)

        {

        }

        public override bool Execute(ServiceLinePairingCtx ctx)
        {
            // The sum covers every GR line, e.g. sheets with 600, 400 and 0 left match a 1000
            // invoice.
            var totalRemaining = ctx.Job.GRLines.Sum(grLine => grLine.TotalRemaining);

            if (System.Math.Abs(totalRemaining - ctx.ServiceValue) <= .001)
            {
                foreach (GRLine line in ctx.Job.GRLines)
                {
                    if (!line.SRIVEnabled)
                    {
                        Log("Entry sheet " + line.RefDocNo + " selected: MIRA");
                        AddServiceData(ctx, line, line.TotalRemaining, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);
                    }
                    else
                    {
                        var lineItemsAdded = false;
                        foreach (ERPLine serviceLine in line.ServiceLines)
                        {
                            if (serviceLine.TotalRemaining > 0)
                            {
                                Log("Entry sheet " + serviceLine.RefDocNo + "/" + serviceLine.ExternalSheetItemNumber + " selected: MIRA");
                                lineItemsAdded = true;
                                AddServiceData(ctx, serviceLine, serviceLine.TotalRemaining, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);
                            }
                        }

                        if (!lineItemsAdded)
                        {
                            Log("No service lines found for entry sheet");
                            ctx.ErrorCode = ErrorCode.Unsuccessful;
                        }
                    }

                }

                return true;
            }

            return false;
        }
    }
}
