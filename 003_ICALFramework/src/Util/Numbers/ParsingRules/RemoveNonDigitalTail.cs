/*
 * Strips every non-digit character after the last digit of the joined amount, so "12.50 EUR"
 * becomes "12.50" and "12.-" becomes "12".
 */
namespace ICAL.Framework.Util.Numbers.ParsingRules
{
	using System.Text.RegularExpressions;

	internal class RemoveNonDigitalTail : INumberParsingRule
	{
        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            amount.SetValue(Regex.Replace(amount.JoinAll(" "), "[^0-9]*$", string.Empty, RegexOptions.RightToLeft));
        }
	}
}
