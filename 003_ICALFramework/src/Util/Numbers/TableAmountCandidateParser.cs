/*
 * Builds a number parser for amounts read from table cells by filling the inherited rule lists in
 * a fixed order. A tax-rate check runs early, before the sign, currency and string-removal rules.
 * The searching rules each pair a set of decimal separators with a set of thousands separators.
 * The first uses "-", "^" or a space with two fractional digits, then comes '.' or ',', then ','
 * alone, then '.' alone. A space-to-point fallback follows these. A zero-integer correction is
 * appended to the modifying rules at the end.
 */
using System.Collections.Generic;
using ICAL.Framework.Util.Numbers.ParsingRules;

namespace ICAL.Framework.Util.Numbers
{
    public class TableAmountCandidateParser : NumberParser
    {
        public TableAmountCandidateParser()
        {
            currencies = new List<ICurrency>(basicCurrencies);
            modifyingRules.Add(new OCRZeroCorrection());
            // Placed ahead of the sign and punctuation rules; it reads OriginalWords and drops a
            // second word such as "21" that follows an amount like "1,234.56".
            modifyingRules.Add(new CheckingTaxRateInTableAmount());
            modifyingRules.Add(new ReplaceClosePunctuations());
            modifyingRules.Add(new RemoveStringTramsformation(new[] { "US$", "CYL", "LTR", "EA" }));
            modifyingRules.Add(new ReplaceFinalPointMinus(5));
            modifyingRules.Add(new AmountSignSearcher());
            modifyingRules.Add(new CurrencySearcher(currencies));
            modifyingRules.Add(new RemoveSuffixTramsformation(3, new[] { "X", "T", "J" }));
            modifyingRules.Add(new RemoveStringTramsformation(new[] { ";", "*", "'", "[", "]" }));

            //Change rules, it is very importand the order of the rules
            INumberParsingRule fractionalRule = NumberParsingAnalyser.DecimalSeparators(new[] { "-", "^", " " })
                                                                     .FractionalPartLengthExactly(2)
                                                                     .ThousandsSeparators(",")
                                                                     .Create();
            searchingRules.Add(fractionalRule);
            fractionalRule = NumberParsingAnalyser.DecimalSeparators(new[] { ".", "," })
                                                  .AdmitNoDecimals(false, new[] { 2, 4 })
                                                  .ThousandsSeparators(",", ".", " ")
                                                  .Create();
            searchingRules.Add(fractionalRule);
            // This rule and the next have the same shape with the roles swapped: ',' as decimal
            // separator with '.' for thousands, then '.' as decimal separator with ',' for
            // thousands.
            fractionalRule = NumberParsingAnalyser.DecimalSeparators(new[] { "," })
                                                  .AdmitNoDecimals(false, new[] { 3 })
                                                  .ThousandsSeparators(".")
                                                  .Create();
            searchingRules.Add(fractionalRule);
            fractionalRule = NumberParsingAnalyser.DecimalSeparators(new[] { "." })
                                                  .AdmitNoDecimals(false, new[] { 3 })
                                                  .ThousandsSeparators(",")
                                                  .Create();
            searchingRules.Add(fractionalRule);

            // Added after all the separator-based rules, as a fallback that turns a space into a
            // point when the cell has no '.'.
            searchingRules.Add(new HandleMissingDecimalPoint());

            // Added to the modifying rules after the searching rules are built. Its wideSense flag
            // also completes a lone '.' or ',' followed by digits with a zero integer part.
            modifyingRules.Add(new IntegerPartAbsenceCorrection(true));
        }
    }
}
