/*
 * Creates the amount accessor for one work document; the caller chooses noDecimalPlaces for each
 * document.
 */
using ICAL.ComponentAccess;
using ICAL.Invoices.Util.FieldAccess;

namespace ICAL.Invoices.Util.AmountAccess
{
    public interface IAmountFieldAccessorFactory
    {
        IAmountFieldAccessor Create(ProjectContext ctx, 
            IWorkdoc doc, bool noDecimalPlaces);
    }
}
