/*
 * Employee variant of the address locator, with a 13-column record layout and the client filter
 * column read from the GRL EmployeeFilterColumn setting.
 */
using Kofax.Cascade.XDoc;
using ICAL.Framework.Logger;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.CascadeAccess;
using ICAL.ComponentAccess;
using Kofax.Cascade.Project;

namespace ICAL.Invoices.TD.Component
{
    public class EmployeeAssaAddressLocator : AssaAddressLocator
    {
        /// <summary>
        /// Subfields from a database search are named by position from this list, which must follow
        /// the database record order.
        /// </summary>
        private static readonly string[] columns = { "IndexID", "PartitionID", "ID", "Name", "Address1", "Address2", "City", "Zip", "State", "Country", "TelNo", "TaxID1", "TaxID2" };
        protected override string[] ColumnNames
        {
            get { return columns; }
        }

        public EmployeeAssaAddressLocator(ILogger log, IProjectSettingStore settings, CscProject project, CscXDocument doc, string locatorName) : base(log, settings, project, doc, locatorName)
        {
            // Stays null when the setting is unset, which turns the ClientFilter setter into a
            // no-op.
            clientFilterColumn = settings.GetStringSetting("GRL", "EmployeeFilterColumn", null);
        }
    }
}
