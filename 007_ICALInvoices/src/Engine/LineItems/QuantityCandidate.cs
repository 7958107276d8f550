/*
 * Decides whether a line-item text candidate is a usable quantity. Validate drives the process: it
 * resets Weight, normalizes the text with PreCleanQuantity, and then rejects the candidate by page
 * position, by where it sits relative to the subtotal field, or by non-numeric text. After that it
 * cleans the value as an amount and also rejects integers that start with zero.
 */
using System;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;

namespace ICAL.Invoices.Engine.LineItems
{
    internal class QuantityCandidate : LineItemsExtractionCandidate
    {
        public QuantityCandidate(ProjectContext ctx, InvoiceDocument doc, ICandidate candidate)
            : base(ctx, doc, candidate)
        {
        }

        internal void PreCleanQuantity()
        {
            ConvertToUpperCase();

            // Longer tokens come before shorter ones they contain, such as EACH before EA and STCK
            // before ST, so the longer unit is stripped whole.
            RemoveString("'");
            RemoveString("*");
            RemoveString("PCS");
            RemoveString("EACH");
            RemoveString("EA");
            RemoveString("UN");
            RemoveString("KG");
            RemoveString("STCK");
            RemoveString("STK");
            RemoveString("LB");
            RemoveString("CD");
            RemoveString("KS");
            RemoveString("VNT");
            RemoveString("DB");
            RemoveString("ST");

            // Every dot except the last is dropped, so "1.234.5" becomes "1234.5".
            while (Text.CountCharacter('.') > 1)
            {
                Remove(Text.IndexOf('.'), 1);
            }
            // ",5" becomes "0,5", but ",5.0" is left unchanged.
            if (Text.CharIs(0, ',', '.') && !Text.Substring(1).ContainsAny('.', ','))
            {
                Insert(0, "0");
            }
        }

        public bool Validate()
        {
            Weight = 0;
            
            // This runs before the uppercase conversion, so it matches only a lone lowercase l,
            // which is read as the digit 1.
            if (Text == "l")
            {
                Substitute(0, 1, "1");
            }

            PreCleanQuantity();

            var invalid = IsInvalid();

            if (!invalid)
            {
                CleanAmount(false, VendorCountry, false, false);

                var text = Text;

                // "05" is rejected, while "0.5" passes.
                if (text.StartsWith("0") && !text.ContainsAny('.', ','))
                {
                    invalid = true;
                }
            }

            return !invalid;
        }

        private bool IsInvalid()
        {
            // it shouldn't be on header!
            if (PageIndex == 0 && Top <= Image.Height * 0.15)
            {
                return true;
            }

            // line items cannot be below the subtotal field
            IFieldAccessor subtotalAsset = doc.AmountFieldAccessor.Subtotal;
            // A Nota Fiscal document is exempt from this rule.
            if (IsBelow(subtotalAsset, 20) && !doc.Conditions.NotaFiscal)
            {
                return true;
            }

            // and shouldn't be at the same position as the subtotal
            if (IsSamePosition(subtotalAsset))
            {
                return true;
            }

            if (!Text.IsNumeric(true))
            {
                return true;
            }

            return false;
        }
    }
}
