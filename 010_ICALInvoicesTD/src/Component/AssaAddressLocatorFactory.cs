/*
 * Builds the address search field for a document. It maps the internal name "EmployeeASSA" or
 * "VendorASSA" to the project's locator name; if the document has no such locator, it logs an
 * error and returns null, and otherwise it creates the employee or vendor locator over that field.
 * Only the vendor locator receives the address cache and the user-exit registry.
 */
using Kofax.Cascade.Project;
using Kofax.Cascade.XDoc;
using ICAL.Framework.Logger;
using ICAL.Framework.Settings;
using ICAL.Framework.Util.Mapping;
using ICAL.Invoices.Component;
using ICAL.ComponentAccess;
using ICAL.CascadeAccess;

namespace ICAL.Invoices.TD.Component
{
    public class AssaAddressLocatorFactory : IAddressSearchFieldFactory
    {
        public FieldNameMapping FieldNameMapping { get; set; }
        public ILogger Log { get; set; }
        public IProjectSettingStore Settings { get; set; }
        public IProject Project { get; set; }
        /// <summary>
        /// Chooses both the internal field name and the locator subclass built in
        /// GetAddressSearchField.
        /// </summary>
        public bool IsEmployeeAssa { get; set; }
        public VendorAddressCache VendorAddressCache { get; set; }
        public UserExitRegistry UserExitRegistry { get; set; }

        public AssaAddressLocatorFactory(ILogger log, IProjectSettingStore settings, FieldNameMapping fieldNameMapping, IProject project, bool employeeAssa = false, VendorAddressCache cache = null, UserExitRegistry userExitRegistry = null)
        {
            Log = log;
            FieldNameMapping = fieldNameMapping;
            Settings = settings;
            Project = project;
            IsEmployeeAssa = employeeAssa;
            // May be null; the vendor locator then looks up each id without a cache.
            VendorAddressCache = cache;
            this.UserExitRegistry = userExitRegistry;
        }

        public IAddressSearchField GetAddressSearchField(IWorkdoc doc)
        {
            var xdoc = doc.unwrap<CscXDocument>();
            var locatorName = FieldNameMapping.GetExternalName(IsEmployeeAssa ? "EmployeeASSA" : "VendorASSA", true);
            if (!xdoc.Locators.get_Exists(locatorName))
            {
                Log.Error("No such locator: " + locatorName);
                return null;
            }
            // A new locator is built on each call, so its cached candidate list and filters apply
            // only to that instance.
            return IsEmployeeAssa
                ? (AssaAddressLocator)new EmployeeAssaAddressLocator(Log, Settings, Project.unwrap<CscProject>(), xdoc, locatorName) { }
                : (AssaAddressLocator)new VendorAssaAddressLocator(Log, Settings, Project.unwrap<CscProject>(), this.UserExitRegistry, xdoc, locatorName) { VendorAddressCache = VendorAddressCache };
        }
    }
}
