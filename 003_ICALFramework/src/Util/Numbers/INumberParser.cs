/*
 * Parses a string or a candidate into an Amount; the settings argument is optional.
 */
using ICAL.ComponentAccess;

namespace ICAL.Framework.Util.Numbers
{
    public interface INumberParser
    {
        Amount Parse(string source, NumberParsingSettings settings = null);
        Amount Parse(ICandidate candidate, NumberParsingSettings settings = null);
    }
}
