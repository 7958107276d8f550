/*
 * Drops a trailing two-digit word read as a tax rate beside a table amount. It acts only when the
 * original text has exactly two words. The first word must be longer than five characters and hold
 * a single separator followed by two or four characters. The second must be two digits whose value
 * is 5 to 24.
 */
using System;
using System.Linq;

namespace ICAL.Framework.Util.Numbers.ParsingRules
{
    internal class CheckingTaxRateInTableAmount : INumberParsingRule
    {
        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            if(amount.OriginalWords.Count() == 2)
            {
                var firstPart = amount.OriginalWords.First();
                var secondtPart = amount.OriginalWords.Last();
                if(firstPart.Length > 5 && secondtPart.Length == 2 && StringUtils.IsDigits(secondtPart))
                {
                    int ocupationRate = Int32.Parse(secondtPart);
                    if(4 < ocupationRate && ocupationRate < 25)
                    {
                        // A single '.' wins; otherwise a single ','; with none or several of
                        // either, -1 stops the rule. Example: in "1,234.56 21" the '.' is at index
                        // 5 of 8, which is Length - 3, so "21" is removed.
                        int separatorIndex = StringUtils.CountCharacter(firstPart, '.') == 1
                                                 ? firstPart.IndexOf('.')
                                                 : StringUtils.CountCharacter(firstPart, ',') == 1
                                                       ? firstPart.IndexOf(',')
                                                       : -1;
                        if(separatorIndex > -1)
                        {
                            if(separatorIndex == firstPart.Length - 5 || separatorIndex == firstPart.Length - 3)
                            {
                                amount.RemoveLast(secondtPart);
                            }
                        }
                    }
                }
            }
        }
    }
}
