/*
 * Passes the project context to EventHandlerBase; the field handlers derive from it.
 */
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;

namespace ICAL.Invoices.Event.Field
{
    public class FieldEventHandler : EventHandlerBase
    {
        public FieldEventHandler(ProjectContext ctx) : base(ctx) { }
    }
}
