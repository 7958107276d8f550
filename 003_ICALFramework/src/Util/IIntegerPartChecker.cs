/*
 * A parsing rule that also checks a list of AmountBuilder numeric groups, returning a pass flag.
 */
using System.Collections.Generic;
using ICAL.Framework.Util.Numbers;
using ICAL.Framework.Util.Numbers.ParsingRules;

namespace ICAL.Framework.Util
{
    public interface IIntegerPartChecker : INumberParsingRule
    {
        bool Check(List<AmountBuilder.Group> numericGroups);
    }
}
