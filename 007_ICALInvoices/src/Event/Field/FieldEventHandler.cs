using ICAL.Framework.Log;
using ICAL.Invoices.Event.EvalFunction;
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.Pattern.Interface;
using ICAL.Pattern.Predefined;
using ICAL.Framework.Common;

namespace ICAL.Invoices.Event.Field
{
    /// <summary>
    /// Common base for field event handlers. It only passes the project context on.
    /// </summary>
    public class FieldEventHandler : EventHandlerBase
    {
        public FieldEventHandler(ProjectContext ctx) : base(ctx) { }
    }
}
