/*
 * Removes a minus sign at either end of the amount, or a surrounding pair of parentheses, and
 * marks the amount negative. Each case trims one character from the word of the first or last
 * numeric group in place. A group left blank by the trim is dropped, so later rules see only
 * digits and separators. With silent set, the signs are still stripped but Negative is left as it
 * was.
 */
using System.Linq;

namespace ICAL.Framework.Util.Numbers.ParsingRules
{
    internal class AmountSignSearcher : INumberParsingRule
    {
        /// <summary>
        /// When true, sign characters are removed without touching Negative.
        /// </summary>
        private readonly bool silent;

        public AmountSignSearcher(bool silent = false)
        {
            this.silent = silent;
        }

        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            if(amount.StartsWith("-"))
            {
                amount.NumericGroups.First().Word = amount.NumericGroups.First().Word.Remove(0, 1);
                if(string.IsNullOrWhiteSpace(amount.NumericGroups.First().Word))
                {
                    // Shifting every group one place left and then removing the last slot takes
                    // out the emptied first group while keeping the order of the rest.
                    for(int i = 0; i < amount.NumericGroups.Count - 1; i++)
                    {
                        amount.NumericGroups[i] = amount.NumericGroups[i + 1];
                    }

                    amount.NumericGroups.RemoveAt(amount.NumericGroups.Count - 1);
                }
                if(!silent)
                {
                    amount.Negative = true;
                }
            }

            // Checked after the leading case, so "-5-" is trimmed at both ends; Negative is set to
            // true again, not toggled.
            if(amount.EndsWith("-"))
            {
                var lastWord = amount.NumericGroups.Last().Word;
                amount.NumericGroups.Last().Word = lastWord.Remove(lastWord.Length - 1, 1);
                if(string.IsNullOrWhiteSpace(amount.NumericGroups.Last().Word))
                {
                    amount.NumericGroups.RemoveAt(amount.NumericGroups.Count - 1);
                }
                
                if(!silent)
                {
                    amount.Negative = true;
                }
            }

            // Parentheses count only as a pair: "(" comes off the first group and ")" off the
            // last, as in "(12.50)", and each emptied group is dropped.
            if(amount.StartsWith("(") && amount.EndsWith(")"))
            {
                amount.NumericGroups.First().Word = amount.NumericGroups.First().Word.Remove(0, 1);
                if(string.IsNullOrWhiteSpace(amount.NumericGroups.First().Word))
                {
                    for(int i = 0; i < amount.NumericGroups.Count - 1; i++)
                    {
                        amount.NumericGroups[i] = amount.NumericGroups[i + 1];
                    }

                    amount.NumericGroups.RemoveAt(amount.NumericGroups.Count - 1);
                }

                // Read after the possible front removal, so Last() refers to the list as it now
                // stands.
                var lastWord = amount.NumericGroups.Last().Word;
                amount.NumericGroups.Last().Word = lastWord.Remove(lastWord.Length - 1, 1);
                if(string.IsNullOrWhiteSpace(amount.NumericGroups.Last().Word))
                {
                    amount.NumericGroups.RemoveAt(amount.NumericGroups.Count - 1);
                }
                if(!silent)
                {
                    amount.Negative = true;
                }
            }
        }
    }
}
