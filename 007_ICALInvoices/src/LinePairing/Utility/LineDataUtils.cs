/*
 * Builds one LineData pairing entry from a matched ERP line. It copies the line's identifiers,
 * remaining amounts and descriptive fields, and resolves the tax code through the supplied
 * TaxCodeResolver. When an invoice table row is given, the matched PO number and line are also
 * written back onto that row.
 */
using System;
using System.Linq;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Processing;
using System.Globalization;

namespace ICAL.Invoices.LinePairing.Utility
{
    public static class LineDataUtils
    {
        /// <summary>
        /// Quantity and amount come from the ERP line's remaining values, not from the invoice row,
        /// so the entry describes what is still open on that line.
        /// </summary>
        internal static LineData CopyLineData(LinePairingCtx ctx, ERPLine matchLine, LineItemsTableRow tableRow, Single tax, string poType, Single taxPc, TaxCodeResolver taxCodeResolver, string pairingResultType = null)
        {
            LinePairingJob job = ctx.Job;

            LineData lineData = new LineData();
            bool isLimits = matchLine.IsLimitsPOLine();

            lineData.PONumber = matchLine.PONumber;
            lineData.POItem = matchLine.POLine;

            // The row is optional; when one is given it records which PO line it was paired with.
            if (tableRow != null)
            {
                tableRow.PO = matchLine.PONumber;
                tableRow.Line = matchLine.POLine;
            }

            lineData.MaterialNo = matchLine.MaterialNo;
            lineData.MaterialGroup = matchLine.MaterialGroup;
            
            lineData.TaxCode = taxCodeResolver.GetLineTaxCode(matchLine, ctx.ProcessedDocument.Table, job.CompanyData, job.TaxInfo, ctx.ProcessedDocument.Total, tax, poType, taxPc, 
                job.VendorAddressLookup);
            lineData.TaxJurCode = matchLine.TaxJurisdictionCode;
            // Limits lines leave quantity, unit price and both units at their LineData defaults.
            if (!isLimits)
            {
                lineData.Quantity = matchLine.QuantityRemaining; // invoiced quantity
                lineData.UnitPrice = matchLine.UnitPrice;
                lineData.POUnit = matchLine.UOM;
                lineData.PO_PR_UOM = matchLine.PUOM;
                // For example, 10 remaining with ConN1 4 and ConD1 2 gives a PO_PR_QNT of 20.
                lineData.PO_PR_QNT = matchLine.QuantityRemaining * (matchLine.ConN1 / matchLine.ConD1); // No unit price in Limits
            }

            // The flag is "X" only when the context enables the substitute debit check and the
            // line's own check on InvoiceUnitPrice passes; otherwise it is null.
            lineData.DE_CRE_IND = ctx.ActivateSubDebCheck && matchLine.CheckForSubDeb(matchLine.InvoiceUnitPrice) ? "X" : null;
            lineData.Item_Amount = matchLine.TotalRemaining; // Item Amount = total from PO/GR line, including tax
            lineData.Description = matchLine.Description;
            lineData.ChargeCode = matchLine.ChargeCode;
            lineData.ChargeCodeID = matchLine.ChargeCodeID;
            lineData.LineType = matchLine.ItemCategory;
            lineData.Plant = matchLine.Plant;
            lineData.CompanyCode = matchLine.CompanyCode;
            lineData.POType = matchLine.POType;
            lineData.BusinessUnit = matchLine.BusinessUnit;

            // TaxRate is set only when taxPc is not 99999. The invariant culture keeps a dot as
            // the decimal separator, so 7.5 becomes "7.5" on any locale.
            if (taxPc != 99999)
            {
                lineData.TaxRate = taxPc.ToString(CultureInfo.InvariantCulture); // this is for Misc Charque Handler
            }

            // Reference document fields are copied only when GRIVEnabled is set on the line.
            if (matchLine.GRIVEnabled)
            {
                lineData.RefDoc = matchLine.RefDocNo;
                lineData.RefDocYear = matchLine.RefDocYear;
                lineData.RefDocIt = matchLine.RefDocItem;
            }

            lineData.DeliveryNote = matchLine.DeliveryNoteNumber;

            // A null or empty value defaults to "A", which LinePairingResult.AvailableLines counts
            // as available.
            lineData.PairingResultType = string.IsNullOrEmpty(pairingResultType) ? "A" : pairingResultType;
            
            return lineData;
        }
    }
}
