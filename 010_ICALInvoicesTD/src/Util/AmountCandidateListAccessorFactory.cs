/*
 * Supplies the amount accessor factory: each Create call wraps the document in a new
 * AmountCandidateListAccessor and passes on the no-decimal-places flag.
 */
using ICAL.Invoices.Util.AmountAccess;
using ICAL.ComponentAccess;
using ICAL.CascadeAccess;

namespace ICAL.Invoices.TD.Util
{
    public class AmountCandidateListAccessorFactory : IAmountFieldAccessorFactory
    {
        public IAmountFieldAccessor Create(ProjectContext ctx, IWorkdoc doc, bool noDecimalPlaces)
        {
            return new AmountCandidateListAccessor(ctx, doc, noDecimalPlaces);
        }
    }
}
