/*
 * Turns a space between two digit groups into a decimal point when the amount text has no '.'. It
 * handles three groups shaped as digits, space, digits. It also handles four groups with a "-"
 * separator group at the front or the back. The fix is written into the groups in place, and the
 * method returns after the first match.
 */
using System.Linq;

namespace ICAL.Framework.Util.Numbers.ParsingRules
{
    internal class HandleMissingDecimalPoint : INumberParsingRule
    {
        private string decimalSeparator=".";

        public void ApplyTo(AmountBuilder amount, NumberParsingSettings settings)
        {
            // An amount that already contains a '.' is left unchanged.
            if(amount.JoinAll(" ").IndexOf('.') < 0)
            {
                if(SpaceBetweenNumbers(amount))
                {
                    // Example: the groups "12", " ", "50" become "12", ".", "50".
                    amount.NumericGroups[1].Word = decimalSeparator;
                    return;
                }

                // Four groups with a "-" sign at one end. A trailing "-" is rotated to the front
                // so the group order matches the leading-sign layout, and the space is then
                // replaced in that case as well.
                if(amount.NumericGroups.Count == 4)
                {
                    if(amount.NumericGroups.First().Separator && amount.NumericGroups.First().Word == "-")
                    {
                        // The fractional group needs at least two characters, so "-", "12", " ",
                        // "5" is left alone.
                        if(amount.NumericGroups[1].Numeric &&
                           amount.NumericGroups[3].Numeric &&
                           amount.NumericGroups[3].Word.Length > 1 &&
                           amount.NumericGroups[2].Word == " ")
                        {
                            amount.NumericGroups[2].Word = decimalSeparator;
                            return;
                        }
                    }
                    else if(amount.NumericGroups.Last().Separator && amount.NumericGroups.Last().Word == "-" &&
                            amount.NumericGroups[0].Numeric &&
                            amount.NumericGroups[2].Numeric &&
                            amount.NumericGroups[2].Word.Length > 1 &&
                            amount.NumericGroups[1].Word == " ")
                    {
                        // This rotates the groups right by one. For example, "12", " ", "50", "-"
                        // becomes "-", "12", " ", "50", which puts the space at index 2.
                        var group = amount.NumericGroups[3];
                        amount.NumericGroups[3] = amount.NumericGroups[2];
                        amount.NumericGroups[2] = amount.NumericGroups[1];
                        amount.NumericGroups[1] = amount.NumericGroups[0];
                        amount.NumericGroups[0] = group;
                        amount.NumericGroups[2].Word = decimalSeparator;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// True only for exactly three groups: digits, a single space, then digits at least two
        /// characters long.
        /// </summary>
        private static bool SpaceBetweenNumbers(AmountBuilder amount)
        {
            return amount.NumericGroups.Count == 3 && amount.NumericGroups.First().Numeric &&
                   amount.NumericGroups.Last().Numeric &&
                   amount.NumericGroups[2].Word.Length > 1 && amount.NumericGroups[1].Word == " ";
        }
    }
}
