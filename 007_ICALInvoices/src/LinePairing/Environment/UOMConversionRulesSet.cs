namespace ICAL.Invoices.LinePairing.Environment
{
    /// <summary>
    /// The environment's own rule set until the caller replaces it: it holds no rules, so every
    /// lookup finds none, as NullUOMConversionRuleSet.
    /// </summary>
    public class UOMConversionRulesSet : ICAL.Invoices.Component.NullUOMConversionRuleSet
    {
    }
}
