/*
 * Decides whether a candidate read from an invoice can be a discount line amount: Validate zeroes
 * the weight, strips currency symbols, percent signs and asterisks, asks IsInvalid, and cleans the
 * amount only for candidates it keeps.
 */
using System.Globalization;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Event.Document;
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;

namespace ICAL.Invoices.Engine.LineItems
{
    class DiscountCandidate : LineItemsExtractionCandidate {
        public DiscountCandidate(ProjectContext ctx, InvoiceDocument doc, ICandidate candidate) : base(ctx, doc, candidate) {

        }

        public bool Validate() {
            Weight = 0;
            CandidateCleaner.RemoveCurrencySymbols(this);
            RemoveString("%");
            RemoveString("*");

            bool isInvalid = IsInvalid();

            if (!isInvalid) {
                CleanAmount(false, VendorCountry, false, false);
            }

            return !isInvalid;
        }


        internal bool IsInvalid() {
            // Rejects text in the top 15% of the first page; with an image height of 1000, any Top
            // up to 150 is dropped.
            if (PageIndex == 0 && Top <= Image.Height * 0.15)
                return true;

            IFieldAccessor annotationSubtotal = doc.GetFieldAccessor("AmountSubtotal", true);

            if (IsBelow(annotationSubtotal, 20))
                return true;

            if (IsSamePosition(annotationSubtotal))
                return true;

            double output = 0;
            string amountString = Text;

            // Only the first character is checked, so "0.5" is rejected (leading zero, value above
            // zero) while a plain "0" passes.
            if (!double.TryParse(amountString, NumberStyles.Any, CultureInfo.InvariantCulture, out output) || StringUtils.Left(amountString, 1) == "0" && output > 0) // Number should not contain leading zeroes
                return true;


            return false;
        }


    }
}
