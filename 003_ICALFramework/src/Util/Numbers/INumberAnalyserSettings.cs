/*
 * A read-only view of analyser options; the nullable booleans can report unset, and the arrays
 * hold separators and fractional lengths.
 */
namespace ICAL.Framework.Util.Numbers
{
    public interface INumberAnalyserSettings
    {
        string[] DecimalSeparators { get; }
        bool? UseSample { get; }
        int[] FractionalLengths { get; }
        IIntegerPartChecker IntegerPartChecker { get; }
        string[] ThousandSeparators { get; }
        bool? NoFractionalPossible { get; }
        bool AlwaysAllowNoFractional { get; }
        bool AllowEndedSeparator { get; }
    }
}
