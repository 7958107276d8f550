/*
 * A single step applied to an AmountBuilder under given parsing settings.
 */
namespace ICAL.Framework.Util.Numbers.ParsingRules
{
    public interface INumberParsingRule
    {
        void ApplyTo(AmountBuilder amount, NumberParsingSettings settings);
    }
}
