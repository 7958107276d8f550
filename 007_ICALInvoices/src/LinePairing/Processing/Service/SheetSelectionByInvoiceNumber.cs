/*
 * Finds entry sheets for a service invoice by a sheet number from a user exit or, when that
 * returns null, by matching the invoice reference against delivery note numbers. Both lookups add
 * each hit's remaining value to ctx.TotalSheetValue. A single hit is posted directly, either as
 * the sheet or through its service lines depending on SRIVEnabled. Several hits are all posted at
 * full remaining value only when their total equals the service value within 0.001. Returns false
 * only when nothing is found and OnlyUseInvoiceNumberToFindSES is off.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    internal class SheetSelectionByInvoiceNumber : ServiceLineSelectionApproach
    {
        public bool FindSESWithInvoiceNumber => Env.Settings.GetBool("FindSESWithInvoiceNumber", "LPR", false);

        public bool ParkIfSESValueLessThanInvoiceValue => Env.Settings.GetBool("ParkIfSESValueLessThanInvValue", "LPR", false);

        public bool OnlyUseInvoiceNumberToFindSES => Env.Settings.GetBool("OnlyUseInvoiceNumberToFindSES", "LPR", false);

        public SheetSelectionByInvoiceNumber(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
           : base(env, taxCodeResolver, lineSelector)
        {

        }

        /// <summary>
        /// Returns null when the user exit is absent or leaves the number null, which lets Execute
        /// fall back to the invoice-number search; a non-null result may still be empty.
        /// </summary>
        private List<GRLine> SelectHitsByUserExit(ServiceLinePairingCtx ctx)
        {
            string entrySheetNumber = null;
            Env.UserExitSetEntrySheetNumber?.Invoke(ctx.Job.Document, ref entrySheetNumber);

            if (entrySheetNumber != null)
            {
                Log($"Service entry sheet provided by user exit: {entrySheetNumber}");

                var hitLines = new List<GRLine>();

                foreach (GRLine line in ctx.Job.GRLines)
                {
                    // Sheets match on exact RefDocNo equality and must still have value left.
                    if (line.TotalRemaining > 0f && (entrySheetNumber == line.RefDocNo))
                    {
                        hitLines.Add(line);
                        ctx.TotalSheetValue += line.TotalRemaining;
                    }
                }

                return hitLines;
            }

            return null;
        }

        /// <summary>
        /// Returns null when the setting is off; otherwise a list, which is empty if the reference
        /// is null or nothing matches.
        /// </summary>
        private List<GRLine> SelectHitsWithInvoiceNumber(ServiceLinePairingCtx ctx)
        {
            if (!FindSESWithInvoiceNumber)
            {
                return null;
            }

            var hitLines = new List<GRLine>();
            string invoiceNumber = ctx.Job.Document.InvoiceNumber;
            // The user exit receives the service value and may replace the invoice number with
            // another reference, or set it to null so that no sheet is searched.
            Env.UserExitSetReferenceForEntrySheet?.Invoke(ctx.Job.Document, ref invoiceNumber, ctx.ServiceValue);

            if (invoiceNumber != null)
            {
                Env.Logger.Debug("SelectHitsWithInvoiceNumber: " + invoiceNumber);
                // Both sides go through FormatTextToAZ09 before comparing, so the invoice number
                // and each delivery note number are compared in the same form.
                invoiceNumber = LinePairingBase.FormatTextToAZ09(invoiceNumber);

                foreach (GRLine line in ctx.Job.GRLines)
                {
                    if (line.TotalRemaining > 0f && (invoiceNumber == LinePairingBase.FormatTextToAZ09(line.DeliveryNoteNumber)))
                    {
                        hitLines.Add(line);
                        ctx.TotalSheetValue += line.TotalRemaining;
                    }
                }

                Env.Logger.Debug($"{hitLines.Count} hits");
            }

            return hitLines;
        }

        /// <summary>
        /// Posts the full service value to the sheet even when it exceeds the sheet's remaining
        /// value; the excess sets an error code only when ParkIfSESValueLessThanInvoiceValue is on,
        /// and the line data stays added.
        /// </summary>
        private void AddServiceDataNonSRIV(ServiceLinePairingCtx ctx, float serviceValue, GRLine hitLine)
        {
            Log("Entry sheet " + hitLine.RefDocNo + " selected: IN");
            AddServiceData(ctx, hitLine, serviceValue, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);

            if (serviceValue > hitLine.TotalRemaining && ParkIfSESValueLessThanInvoiceValue)
            {
                ctx.ErrorCode = ErrorCode.InvoiceValueGreaterThanEntrySheetValue;
                Log("Invoice value greater than entry sheet value");
            }
        }

        private void AddServiceDataSRIV(ServiceLinePairingCtx ctx, float serviceValue, GRLine hitLine)
        {
            // Resets the total gathered during hit selection so it holds only this sheet's valued
            // service lines.
            ctx.TotalSheetValue = 0f;
            int numLines = 0;
            ERPLine serviceLine = null;

            foreach (ERPLine line in hitLine.ServiceLines)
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

                ctx.TotalSheetValue += line.TotalRemaining;
            }

            if (numLines == 0)
            {
                Log("No service lines found for entry sheet");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                return;
            }
            else if (numLines == 1 && serviceLine != null)
            {
                // One valued line with a remaining quantity of 1 takes the whole service value;
                // the park check then allows 0.001 of slack, e.g. 100.0005 against a sheet total
                // of 100 passes.
                Log("Entry sheet " + serviceLine.RefDocNo + "/" + serviceLine.ExternalSheetItemNumber + " selected: SRIV-IN");
                AddServiceData(ctx, serviceLine, serviceValue, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);

                if (serviceValue > (ctx.TotalSheetValue + 0.001) && ParkIfSESValueLessThanInvoiceValue)
                {
                    Log("Invoice value greater than entry sheet value");
                    ctx.ErrorCode = ErrorCode.InvoiceValueGreaterThanEntrySheetValue;
                    return;
                }
            }
            else if (Math.Abs(ctx.TotalSheetValue - serviceValue) <= 0.001)
            {
                // Several valued lines, or one whose remaining quantity is not 1, are posted at
                // their own remaining values, but only when those sum to the service value within
                // 0.001.
                foreach (ERPLine line in hitLine.ServiceLines)
                {
                    if (line.TotalRemaining > 0)
                    {
                        Log("Entry sheet " + line.RefDocNo + "/" + line.ExternalSheetItemNumber + " selected: MIRA-SRIV-IN");
                        AddServiceData(ctx, line, line.TotalRemaining, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);
                    }
                }
            }
            else
            {
                Log("Cannot apportion invoice value across multiple entry sheets/lines");
                ctx.ErrorCode = ErrorCode.CannotApportionAccrossMultiSheets;
            }
        }

        /// <summary>
        /// Every given hit with value left is posted at its full remaining value.
        /// </summary>
        private void MiraOnSheetValues(ServiceLinePairingCtx ctx, float serviceValue, List<GRLine> hitLines)
        {
            // Each SRIV-enabled hit is split into its valued service lines; a sheet with none sets
            // Unsuccessful while the other hits are still posted.
            foreach (GRLine line in hitLines)
            {
                if (line.TotalRemaining > 0)
                {
                    if (!line.SRIVEnabled)
                    {
                        Log("Entry sheet " + line.RefDocNo + " selected: MIRA-MIN");
                        AddServiceData(ctx, line, line.TotalRemaining, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);
                    }
                    else
                    {
                        var lineItemsAdded = false;
                        foreach (var serviceLine in line.ServiceLines)
                        {
                            if (serviceLine.TotalRemaining > 0)
                            {
                                Log("Entry sheet " + serviceLine.RefDocNo + "/" + serviceLine.ExternalSheetItemNumber + " selected: MIRA-SRIV-MIN");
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
            }
        }

        public override bool Execute(ServiceLinePairingCtx ctx)
        {
            // The user exit takes priority; any non-null list from it, even an empty one, skips
            // the invoice-number search.
            var hitLines = SelectHitsByUserExit(ctx);
            if (hitLines == null)
            {
                hitLines = SelectHitsWithInvoiceNumber(ctx);
            }

            if (hitLines != null && hitLines.Count == 1)
            {
                if (!hitLines[0].SRIVEnabled)
                {
                    AddServiceDataNonSRIV(ctx, ctx.ServiceValue, hitLines[0]);
                }
                else
                {
                    AddServiceDataSRIV(ctx, ctx.ServiceValue, hitLines[0]);
                }

                return true;
            }

            // TotalSheetValue is the sum gathered during selection, e.g. two hits with 300 and 200
            // left fit a 500 invoice.
            if (hitLines != null && hitLines.Count > 1 && Math.Abs(ctx.TotalSheetValue - ctx.ServiceValue) < 0.001)
            {
                MiraOnSheetValues(ctx, ctx.ServiceValue, hitLines);
                return true;
            }

            // Reached with several hits whose sum does not match the service value, so nothing is
            // posted.
            if (hitLines != null && hitLines.Count > 0)
            {
                Log("Multiple entry sheets found for invoice number - cannot apportion values");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                return true;
            }
            else if (OnlyUseInvoiceNumberToFindSES)
            {
                Log("No service entry sheets found for invoice number");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                return true;
            }

            return false;
        }
    }
}
