/*
 * Completes amounts that have no digits before the decimal separator by supplying a zero integer
 * part. The exact text ".00" becomes 0.00. With wideSense set, any pair of groups made of '.' or
 * ',' followed by digits is completed the same way, keeping the separator that was found.
 */
using System.Linq;

namespace ICAL.Framework.Util.Numbers.ParsingRules
{
    internal class IntegerPartAbsenceCorrection : INumberParsingRule
    {
        /// <summary>
        /// Turns on the second check, which handles any separator followed by digits.
        /// </summary>
        private readonly bool wideSense;

        public IntegerPartAbsenceCorrection(bool wideSense = false)
        {
            this.wideSense = wideSense;
        }

        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            if(amount.JoinAll("") == ".00")
            {
                amount.SetValue("0.00");
                amount.SetIntegerPartCandidate(0);
                amount.IntegerPart = "0";
                amount.DecimalSeparator = ".";
                amount.FractionalPart = "00";
                amount.Complete();
            }

            if(wideSense)
            {
                if(amount.NumericGroups.Count == 2 && amount.NumericGroups.Last().Numeric)
                {
                    var firtCharacter = amount.NumericGroups.First().Word;
                    if(firtCharacter == "." || firtCharacter == ",")
                    {
                        // Example: the groups ",", "5" give the value "0,5", DecimalSeparator ","
                        // and FractionalPart "5".
                        amount.SetValue("0" + amount.JoinAll(""));
                        amount.SetIntegerPartCandidate(0);
                        amount.IntegerPart = "0";
                        amount.DecimalSeparator = firtCharacter;
                        amount.FractionalPart = amount.NumericGroups.Last().Word;
                        amount.Complete();
                    }
                }
            }
        }
    }
}
