/*
 * The second builder step: thousands separators are given as strings, optionally with a
 * Coincidence mode, or as a custom checker, before moving on to Create.
 */
namespace ICAL.Framework.Util.Numbers
{
    public interface INumberAnalyserIntegerPart
    {
        INumberAnalyserCreator
            ThousandsSeparators(params string[] separators);

        INumberAnalyserCreator
            ThousandsSeparators(IIntegerPartChecker integerPartChecker);

        INumberAnalyserCreator ThousandsSeparators
            (Coincidence coincidence, params string[] separators);
    }
}
