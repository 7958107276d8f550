/*
 * Number-parsing rule that replaces letters and symbols listed in a lookup table with the digits
 * they stand in for, such as 'l' with '1' and 'o' with '0'. ApplyTo first scans the joined amount
 * with FindCorrections. That scan returns the listed characters found, but only when every
 * character of the text is a digit, a separator or a listed character. FixMisreads then replaces
 * each of them, unless more distinct characters were found than the allowed limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICAL.Framework.Util.Numbers.ParsingRules
{
	internal class OCRCorrection : INumberParsingRule
	{
		private readonly Dictionary<char, char> misreads = new Dictionary<char, char>
		{
			{'£', '2'},
			{'l', '1'},
			{'o', '0'},
			{'O', '0'}
		};

		/// <summary>
		/// Limits distinct characters, not occurrences; a negative value lifts the limit.
		/// </summary>
		private readonly int maxCorrectionsCount = 2;

		private readonly List<char> separators = new List<char> { '.', ',', ' ', '^', '\'', '-' };

		public OCRCorrection(Dictionary<char, char> errors, int correctionsCount)
		{
			this.misreads = errors;
			this.maxCorrectionsCount = correctionsCount;
		}

		public OCRCorrection()
		{

		}

		public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            var corrections = FindCorrections(amount);

            if (maxCorrectionsCount < 0 || corrections.Count <= maxCorrectionsCount)
            {
                FixMisreads(amount, corrections);
            }
        }

        private void FixMisreads(AmountBuilder amount, IEnumerable<char> corrections)
        {
            foreach (var correction in corrections)
            {
                amount.Replace(correction.ToString(), misreads[correction].ToString());
            }
        }

        private List<char> FindCorrections(AmountBuilder amount)
        {
            // Parts are joined with a space, which is itself a separator and so never blocks a
            // correction.
            var text = amount.JoinAll(" ");
            var result = new List<char>();

            var correctionsCount = 0;
            var digitsCount = text.Count(c => Char.IsDigit(c) || separators.Contains(c));

            foreach (KeyValuePair<char, char> pair in misreads)
            {
                if(text.Contains(pair.Key))
                {
                    correctionsCount += text.Count(c => c == pair.Key);
                    result.Add(pair.Key);
                }
            }

            // Every character must be accounted for. "l2o.5" has 2 listed characters plus 3 digits
            // or separators, matching its length of 5, so 'l' and 'o' are returned. "12a" has
            // length 3 but only 2 counted, so nothing is corrected.
            if (text.Length != correctionsCount + digitsCount)
            {
                return new List<char>();
            }

            return result;
        }
	}
}
