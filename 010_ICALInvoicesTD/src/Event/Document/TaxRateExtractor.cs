/*
 * Fills the FL_TaxRate1 candidates with a tax rate when the TAX setting ExtractTaxIntoVATTable is
 * on. The tax and total amounts give a computed rate, and lookups then run in order, stopping at
 * the first success. They check a line-item row found by the tax amount, then a rate on the
 * document near the computed rate, then the tax line of the top tax candidate. Last come the tax
 * lines of other candidates with the same amount.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Numbers;
using ICAL.Invoices.Event.Document;
using ICAL.Invoices.Event.Document.PostExtract;
using ICAL.Invoices.Event.Util;
using ICAL.Invoices.Util.FieldAccess;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.TD.Event.Document
{
    public class TaxRateExtractor : DocumentPostExtractRule
    {
        private TaxRateExtractionUtils taxUtils;

        public TaxRateExtractor(ProjectContext ctx) : base(ctx) {
            taxUtils = new TaxRateExtractionUtils(ctx);
        }

        /// <summary>
        /// The word is added as a new one-word candidate, and the first candidate is selected; that
        /// is the new word only when the list was empty.
        /// </summary>
        private void AddCandidate(IWorkdoc doc, IFieldAccessor field, int wordId)
        {
            var words = new List<IWord>();
            words.Add(doc.GetWord(wordId));
            field.Candidates.Add(words);
            field.SelectCandidate(field.Candidates[0]);
        }

        public override void Execute(PostExtractDocument doc, ref Data.VendorAddress vendorAddress) {
            if (!Settings.GetBooleanSetting("TAX", "ExtractTaxIntoVATTable", false))
            {
                return;
            }

            IFieldAccessor amountTax = GetField(doc, "AmountTax");
            IFieldAccessor amountTotal = GetField(doc, "AmountTotal");
            IFieldAccessor amountSubTotal = GetField(doc, "AmountSubtotal");
            IFieldAccessor taxRateField = GetField(doc, "FL_TaxRate1");

            // With neither subtotal nor tax set, no rate is searched.
            if (!amountSubTotal.IsSet() && !amountTax.IsSet())
            {
                return;
            }

            if (amountTax.Candidates.Count>0)
            {
                // Candidates are sorted by weight, and the first one is taken as the tax amount
                // for all the searches below.
                amountTax.SortCandidatesByWeight(true);
                Amount amount = AmountUtils.Parse(amountTax.Candidates[0].Text, doc.Workdoc.Id);
                Amount total = AmountUtils.Parse(amountTotal.Text, doc.Workdoc.Id);
                Double VATAmount = amount.ValueOrZero;
                Double TotalAmount = total.ValueOrZero;
                // The rate is tax / (total - tax) × 100; tax 25 and total 125 give 25 / 100 × 100
                // = 25. It is 0 when either amount is missing or non-positive, or when tax is not
                // below total.
                Double TaxRate = VATAmount < TotalAmount && TotalAmount > 0 && VATAmount > 0 ? (VATAmount / (TotalAmount - VATAmount)) * 100 : 0;

                //get line
                ITable lineItems = GetField(doc, "LineItems").Candidates.Table;
                int rowId = taxUtils.FindTaxRateInTable(doc, lineItems, amount.ToString());
                int wordId;
                if (rowId > -1)
                {
                    // A matching row yields a new alternative with the VAT-rate cell's text, its
                    // box converted from edges to width and height, and confidence 1.0. The
                    // remaining searches are skipped.
                    var taxRateItem = ((ICAL.CascadeAccess.Alternatives)taxRateField.Candidates).CscXDocFieldAlternatives.Create();
                    taxRateItem.Text = lineItems.GetCellText(LineItemColumnNames.VATRate, rowId);
                    BoundingBox location = lineItems.GetCellLocation(LineItemColumnNames.VATRate, rowId);
                    taxRateItem.PageIndex = location.PageIndex;
                    taxRateItem.Top = location.Top;
                    taxRateItem.Left = location.Left;
                    taxRateItem.Height = location.Bottom - location.Top;
                    taxRateItem.Width = location.Right - location.Left;
                    taxRateItem.Confidence = 1.0;
                    return;
                } 
                
                wordId = taxUtils.FindTaxRateOnDocument(doc, 
                        amountTax, TaxRate);
                if (wordId > -1)
                {
                    AddCandidate(doc.Workdoc, taxRateField, wordId);
                    return;
                }

                //try to find in tax lines
                wordId = taxUtils.FindTaxRateInTaxLine(doc.Workdoc, amountTax.Candidates[0], true);
                if (wordId == -1)
                {
                    // Other candidates are tried only while the top candidate's weight is above
                    // 0.1 and nothing has been found yet. Only candidates whose amount equals the
                    // top one are searched.
                    for (var i = 1; i < amountTax.Candidates.Count && amountTax.Candidates[0].Weight > 0.1 && wordId == -1; i++) { //find tax value of amount matches the candidates
                        var amount1 = AmountUtils.Parse(amountTax.Candidates[i].Text, doc.Workdoc.Id).ValueOrZero;
                        if (AmountUtils.AreEqual(VATAmount, amount1)) {
                            wordId = taxUtils.FindTaxRateInTaxLine(doc.Workdoc, amountTax.Candidates[i], true);
                        }
                    }
                }
                
                if (wordId > -1)
                {
                    AddCandidate(doc.Workdoc, taxRateField, wordId);
                }
            }
        }
    }
}
