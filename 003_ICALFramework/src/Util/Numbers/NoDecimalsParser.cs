/*
 * Builds a parser that always uses a copy of the basic currencies, runs AmountSignSearcher before
 * CurrencySearcher, and has no IntegerPartAbsenceCorrection.
 */
namespace ICAL.Framework.Util.Numbers
{
    using System.Collections.Generic;

    using ICAL.Framework.Util.Numbers.ParsingRules;

    public class NoDecimalsParser : NumberParser
    {
        public NoDecimalsParser()
        {
            this.currencies = new List<ICurrency>(basicCurrencies);
            this.modifyingRules.Add(new OCRZeroCorrection());
            this.modifyingRules.Add(new ReplaceClosePunctuations());
            this.modifyingRules.Add(new ReplaceFinalPointMinus(-1));                        
            this.modifyingRules.Add(new AmountSignSearcher());
            this.modifyingRules.Add(new CurrencySearcher(currencies));            
            this.modifyingRules.Add(new OCRCorrection());
            this.modifyingRules.Add(new RemoveNonDigitalTail());

            this.searchingRules.Add(new StructureSearcher(new[] { "-", "^", " " }, new[] { 2 }, new[] { "," }));
            this.searchingRules.Add(new StructureSearcher(new[] { ".", "," },new[]{2,4},new IntegerPartWeakChecker()));
            // DecimalSeparators() with no arguments gives the analyser an empty separator list,
            // and AdmitNoDecimals(true, 1, 2, 3) lets numbers without a fraction pass in any case.
            var analyser = NumberParsingAnalyser
                .DecimalSeparators()
                .AdmitNoDecimals(true, 1, 2, 3)
                .ThousandsSeparators(new IntegerPartWeakChecker())
                .Create();
            this.searchingRules.Add(analyser);
        }
    }
}
