/*
 * Searches all of the job's service lines for one whose remaining value equals the service value
 * within 0.001 and posts that line at its remaining value. With several matches the first is taken
 * unless EnableIntegrityCheck is on, in which case it returns false without setting an error, as
 * it does when nothing matches.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    internal class SheetSelectionByServiceLineValue : ServiceLineSelectionApproach
    {
        public bool EnableIntegrityCheck => Env.Settings.GetBool("EnableIntegrityCheck", "LPR", false);

        public SheetSelectionByServiceLineValue(
            LinePairingEnv env,
            TaxCodeResolver taxCodeResolver,
            LineSelector lineSelector)
           : base(env, taxCodeResolver, lineSelector)

        {

        }

        public override bool Execute(ServiceLinePairingCtx ctx)
        {
            var serviceLines = new List<ERPLine>();

            foreach (var serviceLine in ctx.Job.GetServiceLines())
            {
                if (Math.Abs(serviceLine.TotalRemaining - ctx.ServiceValue) <= .001)
                {
                    serviceLines.Add(serviceLine);
                }
            }

            if (serviceLines.Count == 1 || (serviceLines.Count > 1 && !this.EnableIntegrityCheck))
            {
                var serviceLine = serviceLines[0];

                Log($"Entry sheet {serviceLine.RefDocNo}/{serviceLine.ExternalSheetItemNumber} selected: MV");
                // Posts the line's remaining value rather than ctx.ServiceValue; the two differ by
                // at most 0.001.
                AddServiceData(ctx, serviceLine, serviceLine.TotalRemaining, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);
                return true;
            }

            return false;
        }
    }
}
