/*
 * Chooses and runs the strategy that pairs an invoice's service value with purchase-order lines.
 * IdentifyServiceLines builds a ServiceLinePairingCtx from the job and logs its totals. It stops
 * with an unsuccessful status when the service value is not positive, the PO has no lines, or the
 * PO mixes limits lines with category-9 lines. Otherwise it passes the context to one of three
 * selectors, chosen by item category. All three selectors share one TaxCodeResolver and one
 * LineSelector built in the constructor.
 */
using System.Linq;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    internal class ServiceLineSelector : LinePairingBase
    {
        ServiceLineSelectionApproach selectorOther = null;
        ServiceLineSelectionApproach selectorSAPLimits = null;
        ServiceLineSelectionApproach selectorSAPService = null;

        public ServiceLineSelector(LinePairingEnv env) : base(env)
        {
            TaxCodeResolver taxCodeResolver =  new TaxCodeResolver(env);
            LineSelector lineSelector = new LineSelector(env);

            selectorSAPLimits = new ServiceLineSelectorSAPLimits(env, taxCodeResolver, lineSelector);
            selectorSAPService = new ServiceLineSelectorSAPService(env, taxCodeResolver, lineSelector);
            selectorOther = new ServiceLineSelectorOther(env, taxCodeResolver, lineSelector);
        }

        public LinePairingCtx IdentifyServiceLines(LinePairingJob job)
        {
            ServiceLinePairingCtx ctx = new ServiceLinePairingCtx(Env, job);

            Log("Invoice Total = " + ctx.ProcessedDocument.Total);
            Log("Invoice Tax = " + ctx.ProcessedDocument.Tax);
            Log("Misc Charge Total = " + ctx.ProcessedDocument.MiscChargesTotal);
            Log("Service Total = " + ctx.ServiceValue);

            Log("");
            LogPOGR(job);

            if (ctx.ServiceValue <= 0)
            {
                Log("Service has no value");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                ctx.UpdateStatus();

                return ctx;
            }

            if (!job.POLines.Any())
            {
                Log("PO has no lines");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                ctx.UpdateStatus();

                return ctx;
            }

            // The pairing approach is chosen from the first PO line's item category only; an empty
            // POLines list is marked unsuccessful above.
            string itemCategory = job.POLines[0].ItemCategory;
            // A first line in category "9" whose GRIVEnabled is false is handled as category "1",
            // so it goes to the limits selector instead of the service selector.
            if (itemCategory == "9" && job.POLines[0].GRIVEnabled == false)
            {
                itemCategory = "1";
            }

            bool hasExternalLimitsPOLine = false;
            bool hasInternalServicePOLine = false;
            foreach (ERPLine line in job.POLines)
            {
                // The else-if means a line that is a limits line and also category "9" counts only
                // as external, so that line alone never triggers the mixed-PO rejection below.
                if (line.IsLimitsPOLine()) hasExternalLimitsPOLine = true;
                else if (line.ItemCategory == "9") hasInternalServicePOLine = true;
            }

            if (hasExternalLimitsPOLine && hasInternalServicePOLine)
            {
                Log("Multi line service PO: combination of external and internal services not supported");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                ctx.UpdateStatus();
                return ctx;
            }

            switch (itemCategory)
            {
                // Each selector's Execute result is ignored here; the outcome is read from
                // ctx.ErrorCode and the flags it sets.
                case "1": selectorSAPLimits.Execute(ctx); break;
                case "9": selectorSAPService.Execute(ctx); break;
                default: selectorOther.Execute(ctx); break;
            }

            // The status is refreshed after every selector path, because the selectors only set
            // ErrorCode and flags and do not call UpdateStatus themselves.
            ctx.UpdateStatus();

            return ctx;
        }
    }
}
