using ICAL.ComponentAccess;
using ICAL.Invoices.Util.FieldAccess;


namespace ICAL.Invoices.Event 
{
    /// <summary>
    /// The base class for all business rules implementations.
    /// See other classes in this namespace
    /// </summary>
    public class EventHandlerBase : InvoicesBase
    {
        /// <summary>
        /// Initializes a new instance of the EventHandlerBase class
        /// </summary>
        /// <param name="ctx">The ProjectContext object.</param>
        public EventHandlerBase(ProjectContext ctx)
            : base(ctx)
        {
        }

        protected IFieldAccessor GetField(InvoiceDocument doc, string fieldName)
        {
            return doc.GetFieldAccessor(fieldName, true);
        }
    }
}
