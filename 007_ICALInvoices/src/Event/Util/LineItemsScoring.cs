/*
 * Scores how plausible an extracted line-item table is, as a weighted mix of two parts.
 * Completeness compares the sum of the line totals with the header amounts and carries two thirds
 * of the weight. Row quality is the average per-row score for filled cells and arithmetic
 * consistency and carries one third. An empty table scores 0 in both parts.
 */
using ICAL.ComponentAccess;
using ICAL.Invoices.Component;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util.AmountAccess;
using ICAL.Framework.Util;
using System;

namespace ICAL.Invoices.Event.Util
{
    public class LineItemsScoring
    {
        private ProjectContext ctx;

        /// <summary>
        /// Weight of completeness in the result; rows get the remaining third.
        /// </summary>
        internal double WeightCompleteness => 0.6666667F;
        internal double FactorIncompleteRows => 0.8F;

        public LineItemsScoring(ProjectContext ctx)
        {
            this.ctx = ctx;
        }


        public double GetScore(InvoiceDocument doc, ITable table)
        {
            double scoreCompleteness = GetCompletenessScore(doc, table);
            double scoreRows = GetRowsScore(doc, table);

            // Example: completeness 1.0 and rows 0.5 give 0.6667 + 0.1667, about 0.83.
            double resultScore = scoreCompleteness * WeightCompleteness + scoreRows * (1.0 - WeightCompleteness);

            return resultScore;
        }


        private double GetFieldValueAsAmount(InvoiceDocument doc, IFieldAccessor field)
        {
            // Absent optional header fields count as 0 in the comparison sum.
            if (field == null)
            {
                return 0.0;
            }

            return AmountUtils.Convert(field.Text, doc.Workdoc.Id, doc.Tolerance.NoDecimalPlaces);
        }


        private double GetCompletenessScore(InvoiceDocument doc, ITable table)
        {
            if (table.RowCount == 0)
            {
                return 0.0;
            }

            IVATTable vatField = doc.VATTable;
            IAmountFieldAccessor amountsAccessor = doc.AmountFieldAccessor;
            double netAmount = amountsAccessor.NetAmount;
            double taxAmount = amountsAccessor.TaxAmount;
            double total = GetFieldValueAsAmount(doc, amountsAccessor.Total);

            double freight = GetFieldValueAsAmount(doc, amountsAccessor.Freight);
            double withholdingTax = GetFieldValueAsAmount(doc, doc.GetFieldAccessor("AmountWithholdingTax", true));
            double discount = GetFieldValueAsAmount(doc, amountsAccessor.Discount);
            double otherAmounts = GetFieldValueAsAmount(doc, doc.GetFieldAccessor("AmountMisc", true));
            // Second reference value for the line totals: the total less tax, freight and misc
            // amounts, plus withholding tax and discount.
            double compareSumAmount = total - taxAmount - freight - otherAmounts + withholdingTax + discount;


            if (netAmount == 0.0 && compareSumAmount == 0.0)
            {
                return 0.0;
            }

            double amtCompare = 0.0;

            for (int i = 0; i < table.RowCount; i++)
            {
                amtCompare += AmountUtils.Convert(table.GetCellText(LineItemColumnNames.Total, i), doc.Workdoc.Id);
            }

            if (amtCompare == 0.0)
            {
                return 0.0;
            }

            double amountDifDef = doc.Tolerance.HeaderTolerance;

            // Being within HeaderTolerance of either the net amount or the derived sum scores 1.0.
            if (Math.Abs(amtCompare - netAmount) < amountDifDef || Math.Abs(amtCompare - compareSumAmount) < amountDifDef)
            {
                return 1.0;
            }

            double diffNetAmount = 0;
            double diffComparableSum = 0;


            // Otherwise the smaller-over-larger ratio against each positive reference is taken,
            // and the better one is scaled by 0.8. Line totals of 90 against a net amount of 100,
            // with no closer derived sum, give 0.9 × 0.8 = 0.72. A reference of 0 or less
            // contributes 0.
            diffNetAmount = (netAmount > 0) ? ((amtCompare < netAmount) ? amtCompare / netAmount : netAmount / amtCompare) : 0.0;

            diffComparableSum = (compareSumAmount > 0) ? ((amtCompare < compareSumAmount) ? amtCompare / compareSumAmount : compareSumAmount / amtCompare) : 0.0;

            return Math.Max(diffNetAmount, diffComparableSum) * FactorIncompleteRows;

        }

        private double GetRowsScore(InvoiceDocument doc, ITable table)
        {
            if (table.RowCount == 0)
            {
                return 0.0;
            }

            double score = 0.0; 
            for (int i = 0; i < table.RowCount; i++)
            {
                score += GetRowScore(doc,table, i);
            }

            return score / table.RowCount;
        }

        private double GetRowScore(InvoiceDocument doc, ITable table, int row)
        {
            string quantity = table.GetCellText(LineItemColumnNames.Quantity, row);
            string unitPrice = table.GetCellText(LineItemColumnNames.UnitPrice, row);
            string total = table.GetCellText(LineItemColumnNames.Total, row);

            int count = 0;
            if (!string.IsNullOrEmpty(quantity))
                count++;
            if (!string.IsNullOrEmpty(unitPrice))
                count++;
            if (!string.IsNullOrEmpty(total))
                count++;

            bool totalMatchesOthers = false;
            // The consistency check runs only when all three cells are filled.
            if (count == 3)
            {
                double quantityval = AmountUtils.Convert(quantity, doc.Workdoc.Id);
                double unitPriceval = AmountUtils.Convert(unitPrice, doc.Workdoc.Id);
                double totalVal = AmountUtils.Convert(total, doc.Workdoc.Id);

                string priceUnit = table.GetCellText(LineItemColumnNames.PriceUnit, row);

                double priceUnitVal = AmountUtils.Convert(priceUnit, doc.Workdoc.Id);
                // A missing or zero price unit is treated as 1, so the division stays defined.
                if (priceUnitVal == 0)
                {
                    priceUnitVal = 1;
                }

                string discount = table.GetCellText(LineItemColumnNames.Discount, row);
                double discountVal = AmountUtils.Convert(discount, doc.Workdoc.Id);

                totalMatchesOthers = Math.Abs(totalVal - (unitPriceval * quantityval / priceUnitVal)) < doc.Tolerance.TableRowTolerance;

                // A positive discount is tried first as a percentage, then as an amount per unit.
                // Quantity 2, unit price 10 and discount 10 give 18 via 10% off, or 0 via 10 off;
                // each result is compared with the total within TableRowTolerance.
                if (!totalMatchesOthers && discountVal > 0.0)
                {
                    double unitPriceDiscounted = unitPriceval - ((unitPriceval * (discountVal / 100)));

                    totalMatchesOthers = Math.Abs(totalVal - (unitPriceDiscounted * quantityval / priceUnitVal)) < doc.Tolerance.TableRowTolerance;
                    if (!totalMatchesOthers)
                    {
                        unitPriceDiscounted = unitPriceval - discountVal;
                        totalMatchesOthers = Math.Abs(totalVal - (unitPriceDiscounted * quantityval / priceUnitVal)) < doc.Tolerance.TableRowTolerance;
                    }
                }
            }

            // Half the row score is for how many of quantity, unit price and total are filled, and
            // half for the total matching. A row with only a total scores 1/3 × 0.5, about 0.17; a
            // full, consistent row scores 1.0.
            double score = (count / 3F) * 0.5 + (totalMatchesOthers ? 0.5 : 0.0);
            return score;
        }
    }
}
