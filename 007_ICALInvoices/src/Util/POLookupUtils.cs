using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.Util
{
    public static class POLookupUtils
    {
        /// <summary>
        /// Only "1" and "2" map to multiple assignment. "0", "3", null or any other value give
        /// None.
        /// </summary>
        public static MultipleAccountAssignment DetermineAccountAssignment(string distrib)
        {
            /* distribution indicator: 
             * "0" = One account assignment per line item
             * "1" = Multiple account assignment: Distribution according to quantity
             * "2" = Multiple account assignment: Distribution according to percentage
             * "3" = Distribution of value to be created in material management transaction
             */

            if (distrib == "1")
                return MultipleAccountAssignment.ByQuantity;
            else if (distrib == "2")
                return MultipleAccountAssignment.ByPercentage;

            return MultipleAccountAssignment.None;
        }

        /// <summary>
        /// Default computation of Remaining values for POLine object. Should allow to work with simple system.
        /// </summary>
        /// <param name="poLine">The PO line</param>
        public static void CompletePOLine(POLine poLine)
        {
            if (poLine.PriceUnit == 0f)
            {
                poLine.PriceUnit = 1f;
            }

            if (poLine.POTotal == 0f)
            {
                poLine.POTotal = poLine.POQuantity * (poLine.UnitPrice / poLine.PriceUnit);
            }
            
            // Remaining amounts are clamped at zero when more was invoiced than delivered.
            poLine.QuantityRemaining = poLine.QuantityDelivered - poLine.QuantityInvoiced;
            poLine.TotalRemaining = poLine.TotalDelivered - poLine.TotalInvoiced;

            if (poLine.QuantityRemaining < 0f)
            {
                poLine.QuantityRemaining = 0f;
            }

            if (poLine.TotalRemaining < 0f)
            {
                poLine.TotalRemaining = 0f;
            }

            // init ConD1/ConN1 to 1
            poLine.ConD1 = 1f;
            poLine.ConD2 = 1f;
            poLine.ConN1 = 1f;
            poLine.ConN2 = 1f;

            // compute con1 only if UOMs differ
            if (!string.IsNullOrEmpty(poLine.UOM) && !string.IsNullOrEmpty(poLine.PUOM) && poLine.UOM != poLine.PUOM)
            {
                if (poLine.POQuantity > 0f && poLine.UnitPrice > 0f && poLine.POTotal > 0f)
                {
                    poLine.ConD1 = poLine.POQuantity * poLine.UnitPrice / poLine.PriceUnit / poLine.POTotal;
                    if (poLine.ConD1 < 1f)
                    {
                        poLine.ConD1 = 1f;
                        poLine.ConN1 = poLine.POTotal / (poLine.POQuantity * poLine.UnitPrice / poLine.PriceUnit);
                    }
                }
            }
        }

        /// <summary>
        /// Drops lines whose invoiced quantity reaches the ordered quantity and flags
        /// PO.LineDeleted. Item categories "9" and "1" are always kept.
        /// </summary>
        public static void RemoveFullyInvoicedLines(PurchaseOrder PO)
        {
            List<POLine> lines = PO.POLines;
            List<POLine> linesToKeep = new List<POLine>();

            foreach (POLine line in lines)
            {
                // do not keep closed lines or on which debit of credit has been already invoiced
                if (line.QuantityInvoiced >= line.POQuantity && line.ItemCategory != "9" && line.ItemCategory != "1")
                {
                    PO.LineDeleted = true;
                }
                else
                {
                    linesToKeep.Add(line);
                }
            }

            PO.POLines = linesToKeep;

            return;
        }
    }
}
