/*
 * Pairs invoices on category-9 service POs with their entry sheets, which are the job's GR lines.
 * Execute fails at once when there are no GR lines. Otherwise it tries five sheet-selection
 * approaches in a fixed order and stops at the first one that returns true. If none of them
 * matches, the context is marked unsuccessful.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    internal class ServiceLineSelectorSAPService : ServiceLineSelectionApproach
    {
        List<ServiceLineSelectionApproach> approaches = new List<ServiceLineSelectionApproach>();

        public ServiceLineSelectorSAPService(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector) : base(env, taxCodeResolver, lineSelector) {
            // The order of these approaches sets their priority, because Execute stops at the
            // first one that reports a hit.
            approaches.Add(new SheetSelectionByInvoiceNumber(env, taxCodeResolver, lineSelector));
            approaches.Add(new SheetSelectionMira(env, taxCodeResolver, lineSelector));
            approaches.Add(new SheetSelectionByMatchingValue(env, taxCodeResolver, lineSelector));
            approaches.Add(new SheetSelectionByEnoughValueLeft(env, taxCodeResolver, lineSelector));
            approaches.Add(new SheetSelectionByServiceLineValue(env, taxCodeResolver, lineSelector));
            }

        public override bool Execute(ServiceLinePairingCtx ctx)
        {
            if (ctx.Job.GRLines.Count == 0)
            {
                Log("SAP Service PO - no entry sheets");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                // GRNotFound is set only in this branch; the caller's UpdateStatus turns these
                // flags into the final status.
                ctx.GRNotFound = true;

                return true;
            }

            // The SR-IV state is logged only for single-line POs and does not change which
            // approaches run.
            if (ctx.Job.POLines.Count == 1)
            {
                if (ctx.Job.POLines[0].SRIVEnabled == false)
                    Log("SAP service PO - non SR-IV");
                else
                    Log("SAP service PO - SR-IV");
            }

            bool approachHit = false;
            foreach (ServiceLineSelectionApproach approach in approaches)
            {
                if (approach.Execute(ctx))
                {
                    approachHit = true;
                    break;
                }
            }

            if (approachHit == false)
            {
                Log("No suitable entry sheet found");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
            }

            // Execute returns true on every path, so the result does not signal success; callers
            // must read ctx.ErrorCode.
            return true;
        }

    }
}
