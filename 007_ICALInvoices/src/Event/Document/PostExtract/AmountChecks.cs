/*
 * Cleans up the extracted total, subtotal, tax, freight and discount fields of a document by
 * clearing values that overlap one another or fail plausibility checks. Execute first fixes the
 * raw text of the total and tax, then parses all amounts. It rejects implausible taxes and, when
 * the kept tax is doubtful, picks a tax candidate whose value fits a configured tax rate applied
 * to the total. A re-evaluated subtotal candidate is then either selected or used to clear the
 * subtotal, and a missing tax is derived as total minus subtotal. Results go back into the fields
 * and into flags and values on the document.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.Util.FieldAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using ICAL.Invoices.Component;
using ICAL.Invoices.Util;
using ICAL.ComponentAccess;
using ICAL.Framework.Util.Numbers;
using ICAL.Framework.Util;

namespace ICAL.Invoices.Event.Document.PostExtract
{
    public class AmountChecks : DocumentPostExtractRule
    {
        public AmountChecks(ProjectContext ctx) : base(ctx)
        {

        }

        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            IFieldAccessor amountFieldTotal = GetField(doc, "AmountTotal");
            IFieldAccessor amountFieldFreight = GetField(doc, "AmountFreightPrepaidAndAdded");
            IFieldAccessor amountFieldTax = GetField(doc, "AmountTax");
            IFieldAccessor amountFieldSubtotal = GetField(doc, "AmountSubtotal");
            IFieldAccessor amountFieldDiscount = GetField(doc, "AmountDiscount");

            string taxAmount = string.Empty;
            string nonRoundedTotal = string.Empty;
            int selectedCandidateTop = 0;
            double totalInDouble;
            Amount taxprimary;
            Amount taxsecondary;
            Amount subTotal;
            Amount total;
            double? finalTax = 0;

            bool currencyPresentAboveLineItems = false;
            bool currencyAbove = false;

            IWorkdoc workdoc = doc.Workdoc;
            Tolerance tolerance = doc.Tolerance;
            string subtotalfromAggregate = ctx.GetDocumentData(workdoc).AggregateSubTotal;
            // The header tolerance is the allowed gap between a tax and the tax implied by a rate;
            // it is raised to at least 0.011, so a tolerance of 0 becomes 0.011 and one-cent
            // differences still match.
            totalInDouble = tolerance.HeaderTolerance;

            if (totalInDouble < 0.011)
            {
                totalInDouble = 0.011;
            }

            // Records whether a tax was extracted at all, before any check below can clear it.
            doc.TaxExtracted = amountFieldTax.IsSet();

            // A subtotal read from the same spot as the total is taken as a duplicate and cleared;
            // here that means the same page and top, with left edges at most 25 apart. Freight and
            // tax below must match the total's position exactly.
            if (amountFieldTotal.PageIndex == amountFieldSubtotal.PageIndex && Math.Abs(amountFieldTotal.Left - amountFieldSubtotal.Left) <= 25 && amountFieldTotal.Top == amountFieldSubtotal.Top)
            {
                amountFieldSubtotal.ClearValue();
            }

            if (amountFieldTotal.PageIndex == amountFieldFreight.PageIndex && amountFieldTotal.Left == amountFieldFreight.Left && amountFieldTotal.Top == amountFieldFreight.Top)
            {
                amountFieldFreight.ClearValue();
            }

            if (amountFieldTotal.PageIndex == amountFieldTax.PageIndex && amountFieldTotal.Left == amountFieldTax.Left && amountFieldTotal.Top == amountFieldTax.Top)
            {
                amountFieldTax.ClearValue();
            }

            // An aggregate subtotal from the document data replaces the subtotal text, but only
            // when a subtotal was extracted.
            if (!string.IsNullOrEmpty(subtotalfromAggregate) && amountFieldSubtotal.IsSet())
            {
                amountFieldSubtotal.TextContainer.Text = subtotalfromAggregate;
            }

            // Both text fixes run before parsing, so the parsed amounts below see the corrected
            // text.
            RemoveAtEndofTotal(amountFieldTotal, tolerance);
            CheckTaxField(doc, amountFieldTax);

            taxprimary = AmountUtils.Parse(amountFieldTax.Text, tolerance.NoDecimalPlaces, doc.Workdoc.Id);
            taxsecondary = AmountUtils.Parse(amountFieldFreight.Text, tolerance.NoDecimalPlaces, doc.Workdoc.Id);
            subTotal = AmountUtils.Parse(amountFieldSubtotal.Text, tolerance.NoDecimalPlaces, doc.Workdoc.Id);
            total = AmountUtils.Parse(amountFieldTotal.Text, tolerance.NoDecimalPlaces, doc.Workdoc.Id);

            taxAmount = taxprimary.ToString();
            nonRoundedTotal = total.ToString();

            // These flags and values are taken once here, so they still hold the parsed amounts
            // after later checks clear fields.
            bool hasTotalAmount = total.HasValue;
            bool hasTaxAmount = taxprimary.HasValue;
            bool hasSubtotalAmount = subTotal.HasValue;
            double? totaltax = total.Value;
            double? tax = taxprimary.Value;
            double? subtotal = subTotal.Value;

            // nonRoundedTotal feeds the rate checks below and is stored on the document at the
            // end.
            nonRoundedTotal = ModifyTotalIfRounded(doc, nonRoundedTotal, tolerance, amountFieldTotal);

            // A discount above the subtotal, on an earlier page or higher on the same page, is
            // cleared.
            if (amountFieldDiscount.PageIndex < amountFieldSubtotal.PageIndex || (amountFieldDiscount.PageIndex == amountFieldSubtotal.PageIndex && amountFieldDiscount.Top < amountFieldSubtotal.Top))
            {
                amountFieldDiscount.ClearValue();
            }

            // A tax that lies below the total on the same page, is larger than the total, and
            // whose first candidate has weight under 1.0 is cleared.
            if (hasTotalAmount && hasTaxAmount && amountFieldTotal.Top < amountFieldTax.Top && amountFieldTotal.PageIndex == amountFieldTax.PageIndex && totaltax < tax && amountFieldTax.Candidates[0].Weight < 1.0)
            {
                amountFieldTax.ClearValue();
            }

            if (hasTaxAmount && tax > 0 && tax < 0.01)
            {
                amountFieldTax.ClearValue();
            }

            // A tax within 0.01 of a positive total, or above 75% of it, is cleared; e.g. total
            // 100 and tax 80 gives 75 < 80, so the tax goes.
            if (hasTotalAmount && hasTaxAmount && totaltax > 0 && (Math.Abs((double)totaltax) - (double)tax <= 0.01 || Math.Abs((double)totaltax) * 0.75 < Math.Abs((double)tax)))
            {
                amountFieldTax.ClearValue();
            }

            // Clears a tax whose parsed text is three characters with the point second, such as
            // 7.5.
            if (!string.IsNullOrEmpty(taxAmount) && taxAmount.LastIndexOf(".") == taxAmount.Length - 2 && taxAmount.Length == 3)
            {
                amountFieldTax.ClearValue();
            }

            // currencyAbove marks a tax text ending in 00; such a tax always sends the candidates
            // through the rate search below.
            currencyAbove = !string.IsNullOrEmpty(taxAmount) && taxAmount.EndsWith("00");

            // The current tax is kept only if it meets every test. It must be set, not end in 00,
            // and be non-zero. It must not exceed the total. It must be on the total's page
            // whenever the subtotal is. It must have no freight below it on its page and must
            // differ from the subtotal text. It must also not lie more than 10 away vertically
            // from a subtotal that sits within 10 of the total. Failing any test runs the rate
            // search.
            if (!(amountFieldTax.IsSet() && !currencyAbove && !CheckIfZero(amountFieldTax.Text) && !(tax > totaltax) && (amountFieldSubtotal.PageIndex != amountFieldTotal.PageIndex || amountFieldTax.PageIndex == amountFieldTotal.PageIndex) && (!amountFieldFreight.IsSet() || amountFieldFreight.PageIndex != amountFieldTax.PageIndex || amountFieldFreight.Top <= amountFieldTax.Top) && (amountFieldTax.Text != amountFieldSubtotal.Text) && !(amountFieldTotal.IsSet() && amountFieldSubtotal.IsSet() && amountFieldSubtotal.PageIndex == amountFieldTotal.PageIndex && Math.Abs(amountFieldSubtotal.Top - amountFieldTotal.Top) <= 10 && Math.Abs(amountFieldTax.Top - amountFieldSubtotal.Top) > 10)))
            {
                int bestCandidateIndex = -1;
                // selectedCandidateTop holds the vertical distance from the total of the best
                // candidate so far, not a position.
                selectedCandidateTop = 0;

                if (hasTotalAmount && totaltax != 0)
                {
                    // Candidates are scanned from last to first, and the rate search only runs for
                    // a non-zero total.
                    for (int i = amountFieldTax.Candidates.Count - 1; i >= 0; i--)
                    {
                        ICandidate currentCandidate = amountFieldTax.Candidates[i];
                        taxAmount = AmountUtils.Parse(currentCandidate.Text, tolerance.NoDecimalPlaces, doc.Workdoc.Id).ToString();

                        // A candidate is eligible when a tax was parsed, its weight is not 0.1,
                        // and its parsed text is longer than two characters. It must lie on the
                        // total's page, or below the subtotal on the subtotal's page. It must not
                        // start with 0 unless it reads as 0.x.
                        if (hasTaxAmount && currentCandidate.Weight != 0.1 && taxAmount.Length > 2 && (amountFieldTotal.PageIndex == currentCandidate.PageIndex || (amountFieldSubtotal.IsSet() && amountFieldSubtotal.PageIndex == currentCandidate.PageIndex && amountFieldSubtotal.Top < currentCandidate.Top)) && (!taxAmount.StartsWith("0") || (taxAmount.StartsWith("0") && taxAmount[1] == '.')))
                        {
                            // A primary-rate match within 20 of the total's top is selected at
                            // once; the index is reset to -1 so that the selection after the loop
                            // does not override it.
                            if (CheckTaxRateMatches(taxAmount, nonRoundedTotal, "PRIMARY", totalInDouble))
                            {
                                if (Math.Abs(currentCandidate.Top - amountFieldTotal.Top) <= 20)
                                {
                                    currentCandidate.Weight = 1.0;
                                    amountFieldTax.SelectCandidate(currentCandidate);
                                    doc.TaxConfident = true;
                                    bestCandidateIndex = -1;
                                    break;
                                }

                                // Otherwise the primary-rate match closest in height to the total
                                // is kept.
                                if (bestCandidateIndex == -1)
                                {
                                    bestCandidateIndex = i;
                                    selectedCandidateTop = Math.Abs(amountFieldTotal.Top - currentCandidate.Top);
                                }
                                else if (Math.Abs(amountFieldTotal.Top - currentCandidate.Top) < selectedCandidateTop)
                                {
                                    bestCandidateIndex = i;
                                    selectedCandidateTop = Math.Abs(amountFieldTotal.Top - currentCandidate.Top);
                                }
                            }
                            else if (CheckTaxRateMatches(taxAmount, nonRoundedTotal, "SECONDARY", totalInDouble) && bestCandidateIndex == -1)
                            {
                                // A secondary-rate match is kept only if no candidate was chosen
                                // yet; a later primary match still replaces it when that match
                                // lies closer to the total.
                                bestCandidateIndex = i;
                                selectedCandidateTop = Math.Abs(amountFieldTotal.Top - currentCandidate.Top);
                            }
                        }
                    }
                }

                // The kept candidate gets weight 1.0, is selected, and marks the tax as confident.
                if (bestCandidateIndex > -1)
                {
                    amountFieldTax.Candidates[bestCandidateIndex].Weight = 1.0;
                    amountFieldTax.SelectCandidate(amountFieldTax.Candidates[bestCandidateIndex]);
                    doc.TaxConfident = true;
                }
            }

            doc.BestSubtotalCandidate = ReEvaluateSubtotal(workdoc, tolerance, currencyPresentAboveLineItems, amountFieldTotal, amountFieldTax, amountFieldFreight, amountFieldSubtotal, nonRoundedTotal, totalInDouble);

            if (doc.BestSubtotalCandidate != null)
            {
                // A subtotal candidate within 20 of the total's or the tax's top is selected with
                // weight 1.0, and the stored candidate is reset to null. Otherwise the candidate
                // stays on the document, and the current subtotal is cleared if its value differs
                // from the candidate's by more than 0.0001.
                if (Math.Abs(doc.BestSubtotalCandidate.Top - amountFieldTotal.Top) <= 20 || Math.Abs(amountFieldTax.Top - doc.BestSubtotalCandidate.Top) <= 20)
                {
                    doc.BestSubtotalCandidate.Weight = 1.0;
                    amountFieldSubtotal.SelectCandidate(doc.BestSubtotalCandidate);
                    doc.BestSubtotalCandidate = null;
                }
                else
                {
                    Amount bestSubtotal = AmountUtils.Parse(doc.BestSubtotalCandidate.Text, tolerance.NoDecimalPlaces, doc.Workdoc.Id);
                    if (hasSubtotalAmount && bestSubtotal.HasValue && Math.Abs((double)subtotal - bestSubtotal.Value) > 0.0001)
                    {
                        amountFieldSubtotal.ClearValue();
                    }
                }
            }

            // With no usable tax, tax is derived as total minus subtotal; e.g. 121.00 - 100.00 =
            // 21.00, then a candidate with that value and a tax word on its line is selected.
            // A tax that the checks above cleared counts as no tax.
            if (hasTaxAmount && !amountFieldTax.IsSet())
            {
                tax = null;
            }
            if (subtotal > 0 && totaltax > 0 && (tax == 0 || !tax.HasValue) && subtotal < totaltax)
            {
                finalTax = totaltax - subtotal;
                // The derived tax must be non-zero and smaller than the subtotal; e.g. total 300
                // and subtotal 100 give 200, which is rejected.
                if (finalTax != 0 && finalTax < subtotal)
                {
                    // Candidates are scanned from first to last, and the first one equal to the
                    // derived tax that also has a tax word on or just above its line wins.
                    for (int i = 0; i <= amountFieldTax.Candidates.Count - 1; i++)
                    {
                        taxAmount = amountFieldTax.Candidates[i].Text;
                        taxprimary = AmountUtils.Parse(taxAmount, tolerance.NoDecimalPlaces, doc.Workdoc.Id);
                        if (AmountUtils.AreEqual((double)finalTax, taxprimary.Value) && IsTaxIndicatorInLine(amountFieldTax.Candidates[i], doc))
                        {
                            amountFieldTax.SelectCandidate(amountFieldTax.Candidates[i]);
                            doc.TaxConfident = true;
                            break;
                        }
                    }
                }
            }

            // The discount is checked again against the subtotal, which may have been cleared or
            // changed above.
            AmountDiscountCleanup(amountFieldDiscount, amountFieldSubtotal);
            doc.AmountTotalNonRounded = nonRoundedTotal;
        }

        /// <summary>
        /// When the total ends in .00, looks for another total candidate whose whole part equals
        /// the total's or is one less, and returns that candidate's text; otherwise the given total
        /// is returned. Candidates are scanned last to first and the first fit wins. Whole parts
        /// are cut three characters from the end. E.g. total 125.00 and candidate 124.60 give 125
        /// == 124 + 1, so 124.60 is returned; 125.40 would fit too.
        /// </summary>
        public String ModifyTotalIfRounded(PostExtractDocument doc, string total, Tolerance tolerance, IFieldAccessor fieldtotal)
        {
            double? totalBase;
            double? nonRoundedTotalDouble;
            string verifiedTotal = String.Empty;
            bool isnonRoundedValid = false;
            bool totalIsValid = false;

            if (!string.IsNullOrEmpty(total) && total.EndsWith(".00") && total.Length > 3)
            {
                string roundedTotal = total.Substring(0, total.Length - 3);
                totalIsValid = StringUtils.IsNumeric(roundedTotal);

                for (int i = fieldtotal.Candidates.Count - 1; i >= 0; i--)
                {
                    verifiedTotal = fieldtotal.Candidates[i].Text;
                    verifiedTotal = AmountUtils.Parse(verifiedTotal, tolerance.NoDecimalPlaces, doc.Workdoc.Id).ToString();

                    if (!string.IsNullOrEmpty(verifiedTotal) && verifiedTotal.Length > 3 && verifiedTotal != total)
                    {
                        isnonRoundedValid = StringUtils.IsNumeric(verifiedTotal.Substring(0, verifiedTotal.Length - 3));
                        totalBase = totalIsValid ? ToDouble(roundedTotal) : null;
                        nonRoundedTotalDouble = isnonRoundedValid ? ToDouble(verifiedTotal.Substring(0, verifiedTotal.Length - 3)) : null;

                        if (totalIsValid && isnonRoundedValid)
                        {
                            if (totalBase > 0.0)
                            {
                                if (totalBase == nonRoundedTotalDouble || totalBase == nonRoundedTotalDouble + 1)
                                {
                                    total = verifiedTotal;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Sorts the tax candidates by weight and flags the tax as confident when the first
        /// candidate weighs at least 1.0. If the field text equals that candidate's text and the
        /// candidate has two words, the second being 6, it removes the last character and then a
        /// trailing point.
        /// </summary>
        private void CheckTaxField(PostExtractDocument doc, IFieldAccessor taxfield)
        {
            taxfield.SortCandidatesByWeight(true);

            if (taxfield.Candidates.Count > 0)
            {
                if (taxfield.Candidates[0].Weight >= 1.0)
                {
                    doc.TaxConfident = true;
                }


                    if ((!string.IsNullOrEmpty(taxfield.Text) || !string.IsNullOrEmpty(taxfield.Candidates[0].Text)) && taxfield.Text == taxfield.Candidates[0].Text && taxfield.Candidates[0].WordCount == 2 && taxfield.Candidates[0].GetWord(1).Text == "6")
                    {
                        taxfield.TextContainer.Remove(taxfield.Text.Length - 1, 1);
                        if (taxfield.Text.EndsWith("."))
                        {
                            taxfield.TextContainer.Remove(taxfield.Text.Length - 1, 1);
                        }
                    }
                
            }
        }

        /// <summary>
        /// Drops a trailing 1 from a total whose last three characters are digits preceded by a
        /// comma or point, e.g. 12.341 becomes 12.34. It runs only when decimals are expected and
        /// the text is longer than four characters.
        /// </summary>
        private void RemoveAtEndofTotal(IFieldAccessor field,Tolerance tolerance)
        {
            if (field.IsSet() && field.Text.Length > 4 && !tolerance.NoDecimalPlaces && field.Text.EndsWith("1") && StringUtils.IsDigits(field.Text.Substring(field.Text.Length - 3, 3)))
            {
                var unwantedChar = field.Text[field.Text.Length - 4];
                if (unwantedChar == ',' || unwantedChar == '.')
                {
                    field.TextContainer.Remove(field.Text.Length - 1, 1);
                }
            }
        }

        private bool CheckIfZero(string toBeChecked)
        {
            if (StringUtils.IsNumeric(toBeChecked) && StringUtils.ToDouble(toBeChecked) == 0.00)
                return true;
            return false;
        }

        /// <summary>
        /// Looks for a tax word (BTW, TVA, IVA, MWST, VAT) in the upper-cased text line of the
        /// candidate, or for a line holding both % and OP. It then falls back to the word directly
        /// above the candidate. A missing line skips the first test.
        /// </summary>
        bool IsTaxIndicatorInLine(ICandidate cand, InvoiceDocument doc)
        {
            ITextBlock line = doc.GetTextLine(cand);
            string txt = line?.Text.ToUpper();

            if (txt != null && (StringUtils.ContainsAny(txt, new string[] { "BTW", "TVA", "IVA", "MWST", "VAT" }) || (txt.Contains("%") && txt.Contains("OP"))))
            {
                return true;
            }

            CandidateContext candctx = new CandidateContext(ctx, cand, doc.Workdoc);
            if (candctx.WordAboveCandidate1 != null && candctx.WordAboveCandidate1.Matches(new string[] { "BTW", "TVA", "IVA", "MWST", "VAT" }))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests whether the tax equals the tax part of the total at any rate in the PRIMARYRATES
        /// or SECONDARYRATES setting of section TAX, a comma-separated list of percentages: tax =
        /// total - total / (1 + rate / 100). E.g. total 121 at rate 21 gives 121 - 100 = 21, so a
        /// tax of 21.00 matches within the tolerance.
        /// </summary>
        private bool CheckTaxRateMatches(string tax, string total, string priority, double headTolerance)
        {

            string rates;
            double mid = 0.0;
            double taxAmount = StringUtils.ToDouble(tax);
            double totalAmount = StringUtils.ToDouble(total);

            rates = "SECONDARYRATES";
            if (priority.ToUpper() == "PRIMARY")
            {
                rates = "PRIMARYRATES";
            }


            foreach (string strRate in StringUtils.Split(ctx.Settings.GetStringSetting("TAX", rates), ','))
            {
                mid = (1 + StringUtils.ToDouble(strRate) / 100);
                if (Math.Abs(taxAmount - (totalAmount - (totalAmount / mid))) <= headTolerance)
                {
                    // A match is refused when the rate string has one digit after its point and
                    // equals the tax text itself.
                    if (!(strRate.IndexOf(".") == strRate.Length - 2 && strRate == tax))
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Clears a set discount that lies above the subtotal, on an earlier page or higher on the
        /// same page.
        /// </summary>
        internal void AmountDiscountCleanup(IFieldAccessor amountDiscount, IFieldAccessor subtotal)
        {
            if (amountDiscount.IsSet())
            {
                if (amountDiscount.PageIndex < subtotal.PageIndex || (amountDiscount.PageIndex == subtotal.PageIndex && amountDiscount.Top < subtotal.Top))
                {
                    amountDiscount.ClearValue();
                }
            }
        }
    }
}
