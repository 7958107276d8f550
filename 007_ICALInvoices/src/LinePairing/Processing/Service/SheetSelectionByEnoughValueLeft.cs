/*
 * Picks a goods-receipt entry sheet whose remaining value exceeds the invoice's service value and
 * posts the service value to it. With EnableIntegrityCheck on, more than one candidate sets
 * Unsuccessful. With it off, the first candidate in GRLines order is taken. For an SRIV-enabled
 * sheet the value goes to its single service line that has value and a remaining quantity of 1;
 * otherwise it goes to the sheet itself. Returns false only when no sheet qualifies.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Processing;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    internal class SheetSelectionByEnoughValueLeft : ServiceLineSelectionApproach
    {
        public bool EnableIntegrityCheck => Env.Settings.GetBool("EnableIntegrityCheck", "LPR", false);

        public SheetSelectionByEnoughValueLeft(
            LinePairingEnv env,
            TaxCodeResolver taxCodeResolver,
            LineSelector lineSelector)
           : base(env, taxCodeResolver, lineSelector)

        {

        }

        public override bool Execute(ServiceLinePairingCtx ctx)
        {
            var grLines = new List<GRLine>();

            foreach (GRLine grLine in ctx.Job.GRLines)
            {
                // Strictly greater: a sheet with exactly the service value left is not chosen,
                // e.g. 500 remaining against a 500 invoice is skipped.
                if (grLine.TotalRemaining > ctx.ServiceValue)
                {
                    grLines.Add(grLine);
                }
            }

            if (grLines.Count > 0)
            {
                if (grLines.Count == 1 || !this.EnableIntegrityCheck)
                {
                    if (!grLines[0].SRIVEnabled)
                    {
                        Log("Entry sheet " + grLines[0].RefDocNo + " selected: EV");
                        AddServiceData(ctx, grLines[0], ctx.ServiceValue, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);
                    }
                    else
                    {
                        int numLines = 0;
                        ERPLine serviceLine = null;

                        // Counts the service lines that have value left and remembers the first of
                        // them whose remaining quantity is 1.
                        foreach (ERPLine line in grLines[0].ServiceLines)
                        {
                            // Shipping Service entry lines with no value.
                            // These should be ignore as part of the line item pairing process.
                            // The users are unable to receive against these, and as such cannot use this method of pairing.
                            if (line.TotalRemaining <= 0)
                            {
                                continue;
                            }

                            numLines++;
                            if (serviceLine == null && line.QuantityRemaining == 1)
                            {
                                serviceLine = line;
                            }
                        }

                        if (numLines == 0)
                        {
                            Log("No service lines found for entry sheet");
                            ctx.ErrorCode = ErrorCode.Unsuccessful;
                            return true;
                        }
                        else if (numLines == 1 && serviceLine != null)
                        {
                            Log("Entry sheet " + serviceLine.RefDocNo + "/" + serviceLine.ExternalSheetItemNumber + " selected: EV");
                            AddServiceData(ctx, serviceLine, ctx.ServiceValue, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);
                        }
                        else
                        {
                            // Reached with several valued lines, or with one whose remaining
                            // quantity is not 1; no line data is added.
                            ctx.ErrorCode = ErrorCode.CannotApportionAccrossMultiSheets;
                            Log("Cannot apportion invoice value across multiple entry sheets/lines");
                        }
                    }

                    // Returns true after every outcome of the chosen-sheet path, including the
                    // error cases.
                    return true;
                }
            }

            if (grLines.Count > 1 && EnableIntegrityCheck)
            {
                Log("Unable to determine entry sheet - more than 1 match found and integrity check activated");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                return true;
            }

            return false;
        }
    }
}
