/*
 * Document event handler that only passes the project context to EventHandlerBase and adds nothing
 * of its own.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Document;

namespace ICAL.Invoices.Event.Document
{
    public class DocumentEventHandler : EventHandlerBase
    {
        public DocumentEventHandler(ProjectContext ctx) : base(ctx)
        {

        }
    }
}
