/*
 * Conversion rule set that ignores material and UOM and always returns null.
 */
namespace ICAL.Invoices.Component
{
    using ICAL.Invoices.Data;

    public class NullUOMConversionRuleSet : IUOMConversionRulesSet
    {
        public UOMConversionRule GetUOMConversionRule(string material, string UOM)
        {
            return null;
        }
    }
}
