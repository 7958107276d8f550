/*
 * Runs AmountBuilder.Remove once for each string given to the constructor, in that order; an empty
 * list leaves the amount unchanged.
 */
namespace ICAL.Framework.Util.Numbers.ParsingRules
{
	internal class RemoveStringTramsformation : INumberParsingRule
	{
		private readonly string[] strToDel;

        public RemoveStringTramsformation(params string[] strToDel)
        {
	        this.strToDel = strToDel;
        }

        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
		{
			foreach (var del in strToDel)
			    amount.Remove(del);
		}
    }
}
