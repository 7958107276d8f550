/*
 * Trims listed suffixes from an amount whose joined text is longer than minLength, testing each
 * suffix in order against the already-trimmed amount.
 */
namespace ICAL.Framework.Util.Numbers.ParsingRules
{
	using System;

	internal class RemoveSuffixTramsformation : INumberParsingRule
	{
		private readonly int minLength;
        private readonly string[] strToDel;

        public RemoveSuffixTramsformation(int minLength, params string[] strToDel)
        {
	        this.minLength = minLength;
	        this.strToDel = strToDel;
        }

        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
		{
			// The length is checked only once, before any trimming: with minLength 3, "12-" is
			// left alone while "120-" is trimmed.
			if (amount.JoinAll(" ").Length <= minLength) return;
			foreach (var del in strToDel)
            {
		        if (amount.EndsWith(del))
			        amount.RemoveLast(del);
            }
		}
    }
}
