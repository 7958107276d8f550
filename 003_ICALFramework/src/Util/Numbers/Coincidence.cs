/*
 * The matching mode taken by one ThousandsSeparators overload; its values are set explicitly.
 */
namespace ICAL.Framework.Util.Numbers
{
    public enum Coincidence
    {
        Exact = 0,
        ExtraneousSymbolsAcceptable = 2
    }
}
