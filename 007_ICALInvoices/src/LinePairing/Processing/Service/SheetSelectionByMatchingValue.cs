/*
 * Picks entry sheets whose remaining value equals the service value within 0.001. A single match,
 * or the first match when EnableIntegrityCheck is off, is posted. An SRIV-enabled sheet is posted
 * through each of its service lines that has value left, each at its own remaining value. Several
 * matches with the integrity check on set Unsuccessful, and the method returns false only when
 * nothing matches.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    /// <summary>
    /// SelectHitsByValueTotalRemainingMatchesServiceValue
    /// </summary>
    internal class SheetSelectionByMatchingValue : ServiceLineSelectionApproach
    {
        public bool EnableIntegrityCheck => Env.Settings.GetBool("EnableIntegrityCheck", "LPR", false);

        public SheetSelectionByMatchingValue(
            LinePairingEnv env,
            TaxCodeResolver taxCodeResolver,
            LineSelector lineSelector)
           : base(env, taxCodeResolver, lineSelector)

        {

        }


        public override bool Execute(ServiceLinePairingCtx ctx)
        {
            var hitLines = new List<GRLine>();

            foreach (GRLine line in ctx.Job.GRLines)
            {
                // Example: 1000.0008 remaining matches a service value of 1000, while 1000.002
                // does not.
                if (Math.Abs(line.TotalRemaining - ctx.ServiceValue) <= .001)
                {
                    hitLines.Add(line);
                }
            }

            if (hitLines.Count > 0)
            {
                if (hitLines.Count == 1 || !this.EnableIntegrityCheck)
                {
                    if (!hitLines[0].SRIVEnabled)
                    {
                        Log("Entry sheet " + hitLines[0].RefDocNo + " selected: MV");
                        AddServiceData(ctx, hitLines[0], ctx.ServiceValue, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);
                    }
                    else
                    {
                        // The sheet total already matches, so its valued lines are posted one by
                        // one at their own amounts; a sheet with no valued lines sets
                        // Unsuccessful.
                        var lineItemsAdded = false;
                        foreach (ERPLine serviceLine in hitLines[0].ServiceLines)
                        {
                            // Shipping Service entry lines with no value.
                            // These should be ignore as part of the line item pairing process.
                            // The users are unable to receive against these, and as such cannot use this method of pairing.
                            if (serviceLine.TotalRemaining <= 0)
                            {
                                continue;
                            }
                            Log("Entry sheet " + serviceLine.RefDocNo + "/" + serviceLine.ExternalSheetItemNumber + " selected: MV");
                            lineItemsAdded = true;
                            AddServiceData(ctx, serviceLine, serviceLine.TotalRemaining, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);
                        }

                        if (!lineItemsAdded)
                        {
                            Log("No service lines found for entry sheet");
                            ctx.ErrorCode = ErrorCode.Unsuccessful;
                        }
                    }

                    return true;
                }
            }

            if (hitLines.Count > 1 && EnableIntegrityCheck)
            {
                Log("Unable to determine entry sheet - more than 1 match found and integrity check activated");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                return true;
            }

            return false;
        }
    }
}
