/*
 * Turns an amount read as "o.oo", ".oo" or "O.OO" into "0.00"; mixed forms such as "O.oo" or "o.o"
 * stay unchanged.
 */
namespace ICAL.Framework.Util.Numbers.ParsingRules
{
    internal class OCRZeroCorrection : INumberParsingRule
    {
        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            var text = amount.JoinAll(" ");

            if (text == "o.oo" || text == ".oo" || text == "O.OO")
            {
                amount.SetValue("0.00");
            }
        }
    }
}
