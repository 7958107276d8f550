using System.Collections.Generic;

namespace ICAL.Framework.Util.Mapping
{
    /// <summary>
    /// Maps the solution's internal field names to the names a project uses (external names) and
    /// to the locators that deliver their candidates. A name that was never registered maps to
    /// itself.
    /// </summary>
    public class FieldNameMapping
    {
        private readonly Dictionary<string, string> externalNames = new Dictionary<string, string>();
        private readonly Dictionary<string, string> locatorNames = new Dictionary<string, string>();
        private readonly Dictionary<string, string> internalNames = new Dictionary<string, string>();

        /// <summary>
        /// Registers (or re-registers) a field; the locator is optional.
        /// </summary>
        public void Register(string internalName, string externalName, string locatorName = null)
        {
            externalNames[internalName] = externalName;
            internalNames[externalName] = internalName;
            if (!string.IsNullOrEmpty(locatorName))
            {
                locatorNames[internalName] = locatorName;
                internalNames[locatorName] = internalName;
            }
        }

        /// <summary>
        /// The external name of a field, or with <paramref name="locator"/> the name of its
        /// locator where one is registered.
        /// </summary>
        public string GetExternalName(string internalName, bool locator = false)
        {
            string name;
            if (internalName == null)
            {
                return null;
            }
            if (locator && locatorNames.TryGetValue(internalName, out name))
            {
                return name;
            }
            return externalNames.TryGetValue(internalName, out name) ? name : internalName;
        }

        /// <summary>
        /// The internal name of a field given its external name or its locator's name.
        /// </summary>
        public string GetInternalName(string externalName)
        {
            string name;
            return externalName != null && internalNames.TryGetValue(externalName, out name) ? name : externalName;
        }

        /// <summary>
        /// The names of all registered locators.
        /// </summary>
        public IEnumerable<string> GetLocatorNames()
        {
            return new List<string>(locatorNames.Values);
        }
    }
}
