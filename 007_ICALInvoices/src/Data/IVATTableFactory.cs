/*
 * Builds the VAT table view for a given work document.
 */
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Data
{
    public interface IVATTableFactory
    {
        IVATTable GetVATTable(IWorkdoc doc);
    }
}
