/*
 * The final step of the analyser builder chain, which yields a parsing rule.
 */
using ICAL.Framework.Util.Numbers.ParsingRules;

namespace ICAL.Framework.Util.Numbers
{
    public interface INumberAnalyserCreator
    {
        INumberParsingRule Create();
    }
}
