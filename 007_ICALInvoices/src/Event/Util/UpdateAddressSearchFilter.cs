/*
 * Restricts an address search field to one partition by setting its ClientFilter to the partition
 * number, when the GRL setting named by filterKey is on; a missing field is logged as an error.
 */
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Event.Util
{
    public class UpdateAddressSearchFilter : InvoicesBase
    {
        public UpdateAddressSearchFilter(ProjectContext ctx) : base(ctx)
        {
        }

        public void UpdateFilter(IAddressSearchField addressSearchField, string name, string filterKey, int partition)
        {
            if (addressSearchField == null)
            {
                Log.Error("Search field " + name + " not found");
                return;
            }

            if (Settings.GetBooleanSetting("GRL", filterKey))
            {
                Log.Debug("Filtering  " + name + ", partition = " + partition);
                addressSearchField.ClientFilter = partition.ToString();
            }
        }
    }
}
