/*
 * Creates a new AmountFieldAccessor on each call for the given context, workdoc and
 * no-decimal-places flag.
 */
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Util.AmountAccess
{
    public class AmountFieldAccessorFactory : IAmountFieldAccessorFactory
    {
        public IAmountFieldAccessor Create(ProjectContext ctx, IWorkdoc doc, bool noDecimalPlaces)
        {
            return new AmountFieldAccessor(ctx, doc, noDecimalPlaces);
        }
    }
}
