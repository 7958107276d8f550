/*
 * Collapses a comma and a point written side by side, in either order, into one point: "1,.50"
 * becomes "1.50".
 */
namespace ICAL.Framework.Util.Numbers.ParsingRules
{
	internal class ReplaceClosePunctuations : INumberParsingRule
	{
		public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
		{
			amount.Replace(",.", ".");
			amount.Replace(".,", ".");
		}
	}
}
