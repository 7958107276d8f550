/*
 * Finds a currency in the amount text and removes its markers so that only the number is left. For
 * each currency it checks the ISO code, then every amount prefix, then the ISO code again, then
 * each symbol at either end of the amount. On a match it records the currency and the matched
 * code, prefix or symbol on the amount. Each match overwrites Currency, so if several currencies
 * match, the last one checked is kept. The currency list comes from the settings, or from the
 * constructor when the settings have none.
 */
using System.Collections.Generic;

namespace ICAL.Framework.Util.Numbers.ParsingRules
{
    internal class CurrencySearcher : INumberParsingRule
    {
        private readonly List<ICurrency> basicCurrencies;

        public CurrencySearcher(List<ICurrency> currencies)
        {
            // A null list becomes empty, so GetCurrencies can fall back on it without another null
            // check.
            basicCurrencies = currencies ?? new List<ICurrency>();
        }

        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            foreach(var currency in GetCurrencies(settings))
            {
                string isoCode = currency.ISOCode;
                var prefixes = currency.AmountPrefix ?? new string[] { };
                // The code is skipped here when a prefix contains it, so the longer prefix is
                // removed in the loop below. Only this branch raises the weight.
                if(!string.IsNullOrEmpty(isoCode) && amount.JoinAll(" ").ToUpper().Contains(isoCode) &&
                   !string.Join(",", prefixes).Contains(isoCode))
                {
                    amount.Remove(isoCode);
                    amount.Currency = currency;
                    amount.ISOCode = isoCode;
                    amount.UpdateWeight(0.1);
                }

                if(prefixes != null)
                {
                    foreach(string prefix in prefixes)
                    {
                        string tag = prefix.ToUpper();
                        if(tag.Trim().Length != 0)
                        {
                            string check = amount.JoinAll(" ").ToUpper();
                            if(check.Contains(tag))
                            {
                                // A period after the prefix is removed with it, so the tag "RS" in
                                // "RS. 10" becomes "RS.".
                                if(check.Contains(tag + "."))
                                {
                                    tag += ".";
                                }

                                amount.Currency = currency;
                                amount.Prefix = prefix;
                                amount.Remove(tag);
                            }
                        }
                    }
                }

                // A second ISO pass catches a code skipped above that is still present after
                // prefix removal. It does not change the weight.
                if(!string.IsNullOrEmpty(isoCode) && amount.JoinAll(" ").ToUpper().Contains(isoCode))
                {
                    amount.Currency = currency;
                    amount.ISOCode = isoCode;
                    amount.Remove(isoCode);
                }

                string[] currencySymbols = currency.Symbol;
                if(currencySymbols != null && currencySymbols.Length > 0)
                {
                    foreach(string singSymbol in currencySymbols)
                    {
                        // Symbols count only at the start or end of the amount, never in the
                        // middle.
                        if(amount.StartsWith(singSymbol) || amount.EndsWith(singSymbol))
                        {
                            amount.Currency = currency;
                            amount.CurrencySymbol = singSymbol;
                            amount.Remove(singSymbol);
                        }
                    }
                }
            }
        }

        private List<ICurrency> GetCurrencies(NumberParsingSettings settings)
        {
            return settings.Currencies ?? basicCurrencies;
        }
    }
}
