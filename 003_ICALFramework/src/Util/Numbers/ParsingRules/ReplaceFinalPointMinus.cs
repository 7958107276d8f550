/*
 * Rewrites an amount ending in ".-" as whole units with zero cents, for example "12.-" to "12.00",
 * and sets FractionalPart to "00" to match.
 */
namespace ICAL.Framework.Util.Numbers.ParsingRules
{
	internal class ReplaceFinalPointMinus : INumberParsingRule
    {
	    private readonly int minLength;

	    public ReplaceFinalPointMinus(int minLength = -1)
	    {
		    this.minLength = minLength;
	    }

        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            if (amount.EndsWith(".-"))
            {
	            // A negative minLength, the default, skips the length test; otherwise the length
	            // is counted on the parts joined without spaces.
	            if (minLength < 0 || amount.JoinAll("").Length >= minLength)
	            {
		            amount.Replace(".-", ".00");
		            amount.FractionalPart = "00";
	            }
            }
        }
    }
}
