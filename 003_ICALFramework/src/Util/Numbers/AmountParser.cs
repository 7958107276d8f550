/*
 * Sets up the amount parser as a fixed chain of modifying rules that reshape the builder, followed
 * by an ordered list of searching rules. NumberParser tries the searching rules until one marks
 * the builder completed. When no currency list is passed, the parser starts from a copy of the
 * shared basic currencies, and CurrencySearcher receives that same list instance.
 */
using System.Collections.Generic;

using ICAL.Framework.Util.Numbers.ParsingRules;

namespace ICAL.Framework.Util.Numbers
{
    /// <summary>
    /// The amount parser.
    /// </summary>
    public class AmountParser : NumberParser
    {
        protected List<ICurrency> originalCurrencies;

        /// <summary>
        /// Initializes a new instance of the AmountParser class.
        /// </summary>
        public  AmountParser()
            :this(null)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AmountParser"/> class.
        /// </summary>
        /// <param name="currencies">
        /// The currencies.
        /// </param>
        public AmountParser(List<ICurrency> currencies = null)
        {
            // Because this is a copy, a change made to this list leaves the static basicCurrencies
            // untouched, and every parser shares that static list.
            this.currencies = currencies ?? new List<ICurrency>(basicCurrencies);
            // Keeps a separate list holding the entries this parser started with, so later changes
            // to the currencies list do not reach it.
            originalCurrencies = new List<ICurrency>(this.currencies);
            modifyingRules.Add(new OCRZeroCorrection());
            modifyingRules.Add(new ReplaceClosePunctuations());
                modifyingRules.Add(new ReplaceFinalPointMinus(-1)); 
            modifyingRules.Add(new CurrencySearcher(this.currencies));
            modifyingRules.Add(new OCRCorrection());
            
            modifyingRules.Add(new AmountSignSearcher());
            modifyingRules.Add(new IntegerPartAbsenceCorrection());                        
            modifyingRules.Add(new RemoveNonDigitalTail());            
            
            
            searchingRules.Add(new StructureSearcher(new[] { "-", "^", " " }, new[] { 2 }, new[] {","}));
            searchingRules.Add(new StructureSearcher(new[] { "." }, new[] { 1, 2 }, new[] { ",", " ", "'" }));
            searchingRules.Add(new StructureSearcher(new[] { "," }, new[] { 2 }, exclude: new[] { ".", ",", "'" }));
            searchingRules.Add(new StructureSearcher(new[] { "." }, new[] { 4 }, exclude: new[] { ",", " " }));
            searchingRules.Add(new HandleMissingDecimalPoint());
            // The chain yields a StructureSearcher that accepts '.' or ',' as decimal separator
            // and a two-digit fraction. It also accepts a missing fraction in any case and a
            // separator left at the end.
            var analyser = NumberParsingAnalyser
                .DecimalSeparators(".", ",")
                .AdmitIntegerWithEndedSeparator()
                .ThousandsSeparators(new IntegerPartWeakChecker(",", "."))
                .Create();
            searchingRules.Add(analyser);

            // Runs last, and only when no earlier searching rule has completed the builder.
            searchingRules.Add(new StructureSearcher(new[] { ",", "." }, new[] { 3 },exclude:new [] {"."}));
        }
    }
}
