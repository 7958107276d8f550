using System.Collections.Generic;
using System.Linq;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util.FieldAccess;

namespace ICAL.Invoices.Event.Document.PostExtract
{
    /// <summary>
    /// Turns what was read for the currency, an ISO code, alias, amount prefix or symbol of the
    /// configured currencies, into the ISO code: the field's value first, then its candidates by
    /// weight. A "$" that several currencies share decides nothing: it is recorded as DollarFound
    /// and the field is left empty, so that the vendor's currency fills it at validation.
    /// </summary>
    public class CurrencyResolver : DocumentPostExtractRule
    {
        public CurrencyResolver(ProjectContext ctx) : base(ctx)
        {
        }

        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            IFieldAccessor currencyField = GetField(doc, "Currency");
            if (currencyField == null)
            {
                return;
            }

            List<Currency> currencies = ctx.CurrencyLookup.GetCurrencies();
            currencyField.SortCandidatesByWeight(true);

            bool dollarFound = false;
            string isoCode = Resolve(currencies, currencyField.Text, ref dollarFound);
            for (int i = 0; isoCode == null && i < currencyField.Candidates.Count; i++)
            {
                isoCode = Resolve(currencies, currencyField.Candidates[i].Text, ref dollarFound);
            }

            if (isoCode != null)
            {
                currencyField.AssignText(isoCode);
            }
            else if (dollarFound)
            {
                ctx.GetDocumentData(doc.Workdoc).DollarFound = true;
                currencyField.ClearValue();
            }
        }

        /// <summary>
        /// The ISO code of the one currency that the text names, or null when none or several do.
        /// </summary>
        private static string Resolve(List<Currency> currencies, string text, ref bool dollarFound)
        {
            string value = text?.Trim().ToUpper();
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            List<string> isoCodes = currencies
                .Where(c => c.ISOCode?.ToUpper() == value || Names(c).Any(n => n.ToUpper() == value))
                .Select(c => c.ISOCode.ToUpper())
                .Distinct()
                .ToList();
            if (isoCodes.Count == 1)
            {
                return isoCodes[0];
            }

            dollarFound |= isoCodes.Count > 1 && value.Contains("$");
            return null;
        }

        private static IEnumerable<string> Names(Currency currency)
        {
            return (currency.Alias ?? new string[0]).Concat(currency.AmountPrefix ?? new string[0]).Concat(currency.Symbol ?? new string[0]);
        }
    }
}
