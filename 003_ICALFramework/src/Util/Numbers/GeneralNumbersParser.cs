/*
 * Builds a parser with the same modifying rules, in the same order, as AmountParser, but with a
 * different searching chain. Here the '.' rule with length 4 runs before the ',' rule with length
 * 2, and the chain ends with the analyser and adds no further rule. It keeps no copy of its
 * starting currency list.
 */
using System.Collections.Generic;
using ICAL.Framework.Util.Numbers.ParsingRules;

namespace ICAL.Framework.Util.Numbers
{
    public class GeneralNumbersParser : NumberParser
    {
        public GeneralNumbersParser()
            :this(null)
        {
            
        }
        /// <summary>
        /// Общий парсинг чисел, включая "потерянные" суммы
        /// </summary>
        /// <param name="currencies"></param>
        public GeneralNumbersParser(List<ICurrency> currencies = null)
        {
            this.currencies = currencies ?? new List<ICurrency>(basicCurrencies);
            modifyingRules.Add(new OCRZeroCorrection());
            modifyingRules.Add(new ReplaceClosePunctuations());                       
            modifyingRules.Add(new ReplaceFinalPointMinus(-1));            
            modifyingRules.Add(new CurrencySearcher(this.currencies));
            

            modifyingRules.Add(new OCRCorrection());
            modifyingRules.Add(new AmountSignSearcher());
            modifyingRules.Add(new IntegerPartAbsenceCorrection());

            modifyingRules.Add(new RemoveNonDigitalTail());
            
            searchingRules.Add(new StructureSearcher(new[] { "-", "^", " " }, new[] { 2 }, exclude:new[] {","}));
            searchingRules.Add(new StructureSearcher(new[] { "." }, new[] { 1, 2 }, exclude: new[] { ",", " ", "'" }));
            searchingRules.Add(new StructureSearcher(new[] { "." }, new[] { 4 }, exclude: new[] { ",", " " }));
            searchingRules.Add(new StructureSearcher(new[] { "," }, new[] { 2 }, exclude: new[] { ".", ",", "'" }));
            searchingRules.Add(new HandleMissingDecimalPoint());
            // AdmitNoDecimals(true, -1) makes the analyser accept a number with no fraction in any
            // case, and -1 is its only fractional length, where AmountParser uses 2.
            var analyser = NumberParsingAnalyser
                .DecimalSeparators(".", ",")
                .AdmitNoDecimals(true,-1)
                .ThousandsSeparators(new IntegerPartWeakChecker(",", "."))
                .Create();            
            this.searchingRules.Add(analyser);
        }
    }
}
