using System.Linq;
using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Framework.Util.Mapping;
using ICAL.Invoices.Component;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Component
{
    /// <summary>
    /// Creates the employee or vendor address field depending on IsEmployeeAssa.
    /// </summary>
    public class AddressSearchFieldFactory : IAddressSearchFieldFactory
    {
        public bool IsEmployeeAssa { get; set; }

        public FieldNameMapping FieldNameMapping { get; set; }

        public ILogger Log { get; set; }

        public IProjectSettingStore Settings { get; set; }

        public VendorAddressCache VendorAddressCache { get; set; }

        public DatabaseConnectionFactory DbConnectionFactory { get; set; }

        public UserExitRegistry UserExitRegistry { get; set; }

        /// <param name="log">The application logger</param>
        /// <param name="settings">Class to retrieve settings from</param>
        /// <param name="dbConnectionFactory">Database connection factory</param>
        /// <param name="fieldNameMapping">Field name mapping of LCIDs</param>
        /// <param name="employeeAssa">Employee or Vendor</param>
        /// <param name="vendorAddressCache">Cache of vendor addresses</param>
        /// <param name="userExitRegistry">Registry of user exits</param>
        public AddressSearchFieldFactory(ILogger log, IProjectSettingStore settings, DatabaseConnectionFactory dbConnectionFactory, FieldNameMapping fieldNameMapping, bool employeeAssa, VendorAddressCache vendorAddressCache = null, UserExitRegistry userExitRegistry = null)
        {
            IsEmployeeAssa = employeeAssa;
            Log = log;
            Settings = settings;
            FieldNameMapping = fieldNameMapping;
            DbConnectionFactory = dbConnectionFactory;
            VendorAddressCache = vendorAddressCache;
            UserExitRegistry = userExitRegistry;
        }

        public IAddressSearchField GetAddressSearchField(ICAL.ComponentAccess.IWorkdoc doc)
        {
            if (IsEmployeeAssa)
            {
                // Employee filtering is on unless the GRL setting turns it off.
                bool activateEmployeeFiltering = this.Settings.GetBooleanSetting("GRL", "ActivateEmployeeFiltering", true);
                // The employee field is not given the shared cache or the user-exit registry, so
                // it always uses its own new cache.
                return new EmployeeAddressSearchField(Settings, Log, FieldNameMapping, DbConnectionFactory, doc, activateEmployeeFiltering);
            }
            else
            {
                // The shared cache replaces the field's own cache. If the factory was given no
                // cache, the field keeps its own cache.
                var vendorField = new VendorAddressSearchField(Settings, Log, FieldNameMapping, DbConnectionFactory, UserExitRegistry, doc);
                if (VendorAddressCache != null)
                {
                    vendorField.VendorAddressCache = VendorAddressCache;
                }
                return vendorField;
            }
        }
    }
}
