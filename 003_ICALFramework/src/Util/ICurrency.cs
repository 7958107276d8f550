/*
 * Describes a currency by an ISO code plus arrays of aliases, amount prefixes and symbols.
 */
namespace ICAL.Framework.Util
{
    public interface ICurrency
    {
        string[] Alias { get; set; }
        string[] AmountPrefix { get; set; }
        string ISOCode { get; set; }
        string[] Symbol { get; set; }
    }
}
