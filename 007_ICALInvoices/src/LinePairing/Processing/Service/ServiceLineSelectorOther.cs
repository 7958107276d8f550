/*
 * Pairs a service invoice to a purchase order that has exactly one line, building one line-data
 * entry from that PO line and the invoice's service value. The quantity comes either from a flip,
 * where a unit price of exactly 1 makes quantity equal the value, or pro rata against the PO line
 * total. Any other case sets an Unsuccessful error code. Execute returns true on every path, so
 * failure shows only through ctx.ErrorCode.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    /// <summary>
    /// Pair all lines to a single PO line
    /// </summary>
    internal class ServiceLineSelectorOther : ServiceLineSelectionApproach
    {
        public ServiceLineSelectorOther(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
            : base(env, taxCodeResolver, lineSelector)
        {

        }

        public override bool Execute(ServiceLinePairingCtx ctx)
        {
            Log("Other service PO type");

            // Only a one-line PO is handled; with zero or several lines the job fails here, before
            // any line data is built.
            if (ctx.Job.POLines.Count != 1)
            {
                Log("Multi-line PO not supported for services");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                return true;
            }

            var job = ctx.Job;

            // Perform a "flip" having reset the Quantity to 0.00 (but retaining the unit)
            var listpriceLineItem = new LineData();

            var pol = ctx.Job.POLines[0];

            listpriceLineItem.InvoiceDocItem = 1;   // as sumarate wil always be line 1
            listpriceLineItem.PONumber = pol.PONumber;
            listpriceLineItem.POItem = pol.POLine;
            listpriceLineItem.Description = pol.Description;
            listpriceLineItem.POUnit = pol.UOM;
            listpriceLineItem.PO_PR_UOM = pol.PUOM;
            listpriceLineItem.TaxCode = taxCodeResolver.GetLineTaxCode(pol, job.Table, job.CompanyData, job.TaxInfo, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, "SERVICE", 99999, ctx.Job.VendorAddressLookup);
            listpriceLineItem.TaxJurCode = pol.TaxJurisdictionCode;
            listpriceLineItem.Item_Amount = ctx.ServiceValue;
            listpriceLineItem.LineType = pol.ItemCategory; // This should always be 'S'
            listpriceLineItem.CompanyCode = pol.CompanyCode;
            listpriceLineItem.POType = pol.POType;
            listpriceLineItem.BusinessUnit = pol.BusinessUnit;
            listpriceLineItem.DeliveryNote = pol.DeliveryNoteNumber;

            // Exact float comparison: with a unit price of 1 the quantity carries the value, e.g.
            // a service value of 250 gives quantity 250 at price 1.
            if (pol.UnitPrice == 1f)
            {
                Log("Performing quantity flip");
                listpriceLineItem.Quantity = ctx.ServiceValue;
                listpriceLineItem.UnitPrice = 1f;
            }
            else if (pol.POTotal > 0f)
            {
                Log("Pro-rata quantity");

                listpriceLineItem.UnitPrice = pol.UnitPrice;
                // Quantity is scaled by the invoiced share of the PO total, e.g. PO quantity 10,
                // PO total 1000 and service value 250 give quantity 2.5 at the PO unit price.
                listpriceLineItem.Quantity = pol.POQuantity * (ctx.ServiceValue / pol.POTotal);
            }
            else
            {
                Log("PO line has no total value - cannot pro-rata");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
                return true;
            }

            // The PO line is marked as copied and the entry tagged "P" only after a quantity has
            // been derived; the failure paths leave both untouched and add nothing to ctx.
            pol.CopiedToLineData = true;
            listpriceLineItem.PairingResultType = "P";
            ctx.Add(listpriceLineItem);
            return true;
        }


    }
}
