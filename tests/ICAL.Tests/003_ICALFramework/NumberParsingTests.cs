/*
 * Checks AmountUtils on several amount formats: thousands and decimal separators in either order,
 * a leading currency sign and a trailing minus. It also covers the no-decimals, quantity and
 * Convert entry points, and text that holds no number at all.
 */
using ICAL.Framework.Util;
using ICAL.Framework.Util.Numbers;
using Xunit;

namespace ICAL.Tests.Framework
{
    public class NumberParsingTests
    {
        [Theory]
        [InlineData("1,234.56", 1234.56)]
        [InlineData("1.234,56", 1234.56)]
        [InlineData("$ 99.90", 99.90)]
        [InlineData("12.50-", -12.50)]
        public void AmountsOfSeveralFormatsParse(string text, double expected)
        {
            Amount amount = AmountUtils.Parse(text, "doc1");

            Assert.True(amount.HasValue);
            Assert.Equal(expected, amount.Value, 2);
        }

        [Fact]
        public void NoDecimalsAndQuantityUseTheirOwnParsers()
        {
            // With the true flag, "1.234" reads as 1234, so the dot is taken as a thousands
            // separator and not as a decimal point.
            Assert.Equal(1234, AmountUtils.Parse("1.234", true, "doc2").Value, 2);
            Assert.Equal(3, AmountUtils.ParseQuantity("3", "12.00", "doc2").Value, 2);
            Assert.Equal(1234.56, AmountUtils.Convert("1,234.56", "doc2"), 2);
        }

        [Fact]
        public void TextWithoutANumberHasNoValue()
        {
            Assert.False(AmountUtils.Parse("", "doc3").HasValue);
            Assert.False(AmountUtils.Parse("TOTAL", "doc3").HasValue);
            // A null text still gives an Amount, and ValueOrZero reads it as 0, as Convert does
            // for an empty string.
            Assert.Equal(0, AmountUtils.Parse(null, "doc3").ValueOrZero);
            Assert.Equal(0, AmountUtils.Convert("", "doc3"));
        }
    }
}
