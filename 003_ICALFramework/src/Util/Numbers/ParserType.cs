/*
 * Parser kinds, from amounts and quantities to general numbers.
 */
namespace ICAL.Framework.Util.Numbers
{
    public enum ParserType
    {
        Amount,
        NoDecimals,
        TableAmountCandidate,
        Quantity,
        GeneralNumbers
    }
}
