using System;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Numbers;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util.FieldAccess;

namespace ICAL.Invoices.Event.Document.PostExtract
{
    /// <summary>
    /// One rule of the post-extraction pass. The document handler runs its rules in order on one
    /// PostExtractDocument and hands each the vendor address by ref, so a rule may replace it for
    /// the rules after it.
    /// </summary>
    public abstract class DocumentPostExtractRule : DocumentEventHandler
    {
        protected DocumentPostExtractRule(ProjectContext ctx) : base(ctx)
        {
        }

        public abstract void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress);

        /// <summary>
        /// The number in the text, or null when the text is not numeric.
        /// </summary>
        protected double? ToDouble(string text)
        {
            return StringUtils.IsNumeric(text) ? StringUtils.ToDouble(text) : (double?)null;
        }

        /// <summary>
        /// Looks among the subtotal's candidates for the one worth the total less tax and freight
        /// (fields not set count 0), within maxDifference; the total's text is totalText when one
        /// is given. A candidate on the total's own place is never taken, nor one below the total
        /// unless the total stands above the line items (totalAboveLineItems), as on Japanese
        /// invoices. Of several, the heaviest wins, then the one nearest the total. Null when none
        /// fits or the total is missing.
        /// </summary>
        protected ICandidate ReEvaluateSubtotal(IWorkdoc workdoc, Tolerance tolerance, bool totalAboveLineItems,
            IFieldAccessor total, IFieldAccessor tax, IFieldAccessor freight, IFieldAccessor subtotal,
            string totalText, double maxDifference)
        {
            Amount totalAmount = AmountUtils.Parse(string.IsNullOrEmpty(totalText) ? total.Text : totalText, tolerance.NoDecimalPlaces, workdoc.Id);
            if (!totalAmount.HasValue || totalAmount.Value <= 0)
            {
                return null;
            }
            double net = totalAmount.Value - AmountValue(workdoc, tolerance, tax) - AmountValue(workdoc, tolerance, freight);

            ICandidate best = null;
            for (int i = 0; i < subtotal.Candidates.Count; i++)
            {
                ICandidate candidate = subtotal.Candidates[i];
                Amount value = AmountUtils.Parse(candidate.Text, tolerance.NoDecimalPlaces, workdoc.Id);
                bool samePlace = candidate.PageIndex == total.PageIndex && candidate.Top == total.Top && candidate.Left == total.Left;
                bool below = candidate.PageIndex > total.PageIndex || (candidate.PageIndex == total.PageIndex && candidate.Top > total.Top + 20);
                if (!value.HasValue || samePlace || (below && !totalAboveLineItems) || Math.Abs(value.Value - net) > maxDifference)
                {
                    continue;
                }
                if (best == null || candidate.Weight > best.Weight ||
                    (candidate.Weight == best.Weight && Math.Abs(candidate.Top - total.Top) < Math.Abs(best.Top - total.Top)))
                {
                    best = candidate;
                }
            }
            return best;
        }

        private static double AmountValue(IWorkdoc workdoc, Tolerance tolerance, IFieldAccessor field)
        {
            return field != null && field.IsSet() ? AmountUtils.Parse(field.Text, tolerance.NoDecimalPlaces, workdoc.Id).ValueOrZero : 0;
        }
    }
}
