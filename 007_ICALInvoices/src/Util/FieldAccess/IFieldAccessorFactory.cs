/*
 * Creates an accessor for one named field of a work document.
 */
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Util.FieldAccess
{
    public interface IFieldAccessorFactory
    {
        IFieldAccessor Create(ProjectContext ctx, IWorkdoc doc, string fieldName);
    }
}
