using System.Globalization;

namespace ICAL.Framework.Util.Numbers
{
    /// <summary>
    /// A number as a parser read it from a text: its integer and fractional digits, sign,
    /// decimal separator and currency symbol. An amount whose integer part was not found has no
    /// value.
    /// </summary>
    public class Amount
    {
        /// <summary>
        /// The amount of a text that holds no number.
        /// </summary>
        public static readonly Amount Null = new Amount(null, null, null, null, false);

        public Amount(string original, string integerPart, string fractionalPart, string decimalSeparator, bool negative, string currencySymbol = null)
        {
            Original = original;
            IntegerPart = integerPart;
            FractionalPart = fractionalPart;
            DecimalSeparator = decimalSeparator;
            Negative = negative;
            CurrencySymbol = currencySymbol;
        }

        public string Original { get; }

        public string IntegerPart { get; }

        public string FractionalPart { get; }

        public string DecimalSeparator { get; }

        public bool Negative { get; }

        public string CurrencySymbol { get; }

        public bool HasValue => !string.IsNullOrEmpty(IntegerPart);

        /// <summary>
        /// The value, or NaN when the text held no number.
        /// </summary>
        public double Value => HasValue ? double.Parse(ToString(), CultureInfo.InvariantCulture) : double.NaN;

        public double ValueOrZero => HasValue ? Value : 0.0d;

        /// <summary>
        /// The canonical text of the amount, as ToString gives it.
        /// </summary>
        public string Formated => ToString();

        /// <summary>
        /// The canonical form, e.g. "-1234.56" (no thousands separators, "." as decimal point), or
        /// an empty string when there is no value.
        /// </summary>
        public override string ToString()
        {
            if (!HasValue)
            {
                return string.Empty;
            }
            string text = (Negative ? "-" : string.Empty) + IntegerPart;
            return string.IsNullOrEmpty(FractionalPart) ? text : text + "." + FractionalPart;
        }
    }
}
