/*
 * Builds a number parser for quantities by filling the inherited modifying and searching rule
 * lists in a fixed order. The searching rules built here try a few decimal layouts in turn. The
 * first accepts "-", "^" or a space before two final digits. The next uses the separator taken
 * from the settings sample. Another accepts '.' or ',' with two or four fractional digits. A
 * further rule turns a space into a missing decimal point.
 */
using System.Collections.Generic;
using ICAL.Framework.Util.Numbers.ParsingRules;

namespace ICAL.Framework.Util.Numbers
{
    /// <summary>
    /// Parser that attempts to deduce an amount starting from a string.
    /// </summary>
    public class QuantityParser : NumberParser
    {
        public QuantityParser()
        {
            // The list is copied from basicCurrencies, and the CurrencySearcher below holds this
            // copy.
            currencies = new List<ICurrency>(basicCurrencies);
            modifyingRules.Add(new OCRZeroCorrection());
            modifyingRules.Add(new ReplaceClosePunctuations());
            modifyingRules.Add(new ReplaceFinalPointMinus(-1));
            modifyingRules.Add(new AmountSignSearcher());
            modifyingRules.Add(new CurrencySearcher(currencies));
            modifyingRules.Add(new IntegerPartAbsenceCorrection());
            // Accepts "-", "^" or a space before exactly two fractional digits, with ',' as the
            // only thousands separator, e.g. "1,234-56".
            searchingRules.Add(
                new StructureSearcher(new[] { "-", "^", " " }, new[] { 2 }, new[] { "," }));
            INumberParsingRule fractionalRule = NumberParsingAnalyser.UseSampleForDecimalSeparators()
                                                                     .AdmitNoDecimals(true, new[] { 1, 2, 3 })
                                                                     .ThousandsSeparators(",", ".", " ")
                                                                     .Create();
            searchingRules.Add(fractionalRule);
            // Accepts '.' or ',' before two or four fractional digits. The weak checker lets ',',
            // '.' or a space group the thousands.
            searchingRules.Add(new StructureSearcher(new[] { ".", "," }, new[] { 2, 4 }, new IntegerPartWeakChecker(",", ".", " ")));
            searchingRules.Add(new HandleMissingDecimalPoint());
            searchingRules.Add(new StructureSearcher(new string[] {}, new[] { -1 }, new IntegerPartWeakChecker(",", ".")));
        }
    }
}
