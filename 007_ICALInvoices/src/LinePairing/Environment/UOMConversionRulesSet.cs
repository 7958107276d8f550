using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Environment
{
    public class UOMConversionRulesSet : ICAL.Invoices.Component.IUOMConversionRulesSet
    {
        /// <summary>
        /// Keyed by material and unit; a later rule for the same pair replaces the earlier one.
        /// </summary>
        public void Add(UOMConversionRule rule)
        {
            rules[Key(rule.Material, rule.UOM)] = rule;
        }

        /// <summary>
        /// Returns null when no rule converts the unit of this material.
        /// </summary>
        public UOMConversionRule GetUOMConversionRule(string material, string UOM)
        {
            UOMConversionRule rule = null;
            rules.TryGetValue(Key(material, UOM), out rule);
            return rule;
        }

        private static string Key(string material, string uom) => material + "|" + uom;

        private Dictionary<string, UOMConversionRule> rules = new Dictionary<string, UOMConversionRule>();
    }
}
