/*
 * Parse wraps the input in an AmountBuilder and runs every modifying rule on it in list order.
 * Searching rules then run in order until the builder reports Completed, and the builder's current
 * parts become the Amount. Subclasses fill the rule lists and currencies in their constructors, so
 * the rules belong to the parser instance and are reused on every call.
 */
using System.Collections.Generic;
using ICAL.Framework.Util.Numbers.ParsingRules;
using ICAL.ComponentAccess;
namespace ICAL.Framework.Util.Numbers
{
    public abstract class NumberParser : INumberParser
    {
        protected List<ICurrency> currencies;
        
        protected static readonly List<ICurrency> basicCurrencies;
        /// <summary>
        /// Runs once per type; CAD gets only its ISO code, so its Symbol, Alias and AmountPrefix
        /// stay null.
        /// </summary>
        static NumberParser()
        {
            basicCurrencies = new List<ICurrency>();   
            // версия USD
            basicCurrencies.Add(new Currency { Symbol = new[] { "$" }, ISOCode = "USD" ,AmountPrefix = new []{"US"} });                        
            // версия EUR
            basicCurrencies.Add(new Currency { Symbol = new[] { "€" }, ISOCode = "EUR" ,Alias = new []{"EUROS", "EURO"}});
            basicCurrencies.Add(new Currency{ ISOCode = "CAD" });
            // версия GBP
            basicCurrencies.Add(new Currency { Symbol = new[] { "£" }, ISOCode = "GBP" });
        }

        protected readonly List<INumberParsingRule> modifyingRules = new List<INumberParsingRule>();

        protected readonly List<INumberParsingRule> searchingRules = new List<INumberParsingRule>();

        public Amount Parse(string source, NumberParsingSettings settings = null)
        {
            // A null source skips all rules and yields an Amount whose parts are all null and that
            // is not negative.
            if (source == null)
            {
                return new Amount(null, null, null, null, false);
            }

            AmountBuilder builder=new AmountBuilder(source);
            
            // Default settings use ParserType.Amount and an empty DocId, since
            // NumberParsingSettings rejects a null DocId.
            return PerformParsing(builder, settings ?? new NumberParsingSettings(
                ParserType.Amount, ""));
        }

        public Amount Parse(ICandidate candidate, NumberParsingSettings settings = null)
        {
            var words = new List<IWord>();
            for (int i = 0; i < candidate.WordCount; i++)
            {
                words.Add(candidate.GetWord(i));
            }
            AmountBuilder builder=new AmountBuilder(words);
            return PerformParsing(builder, settings ?? new NumberParsingSettings(
                ParserType.Amount, ""));
        }

        private Amount PerformParsing(AmountBuilder builder, NumberParsingSettings settings)
        {
            ApplyWellKnownTransfrmations(builder, settings);

            DetermineStructure(builder, settings);

            // If no searching rule completed the builder, this still returns whatever parts the
            // rules managed to set, which may be null.
            return builder.CreateAmount();
        }

        private void ApplyWellKnownTransfrmations(AmountBuilder builder, NumberParsingSettings settings)
        {
            foreach (INumberParsingRule modifyingRule in this.modifyingRules)
            {
                modifyingRule.ApplyTo(builder, settings);
            }
        }

        private void DetermineStructure(AmountBuilder builder, NumberParsingSettings settings)
        {
            foreach (INumberParsingRule searchingRule in this.searchingRules)
            {
                // Checked before each rule, so a builder already completed by a modifying rule
                // skips the whole search.
                if (builder.Completed)
                {
                    return;
                }

                searchingRule.ApplyTo(builder, settings);
            }
        }
    }
}
