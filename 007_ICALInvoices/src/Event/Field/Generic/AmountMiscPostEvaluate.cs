using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// More details in user guide.
    /// </summary>
    /// <remarks>
    /// Meaning of the L1, L2, etc. constants:
    ///
    /// <list type="bullet">1
    /// <item>L1: one candidate to the left.</item>
    /// <item>L2: two candidates to the left.</item>
    /// <item>L3: three candidates to the left, etc.</item>
    /// <item>You can also use R: to the right, A: above (in same column), B: below.</item>
    /// <item>Constants can be added: i.e. D = L1 + A: left above (diagonally).</item>
    /// </list>
    ///
    /// Meaning of the weight increments:
    ///
    /// <list type="bullet">
    /// <item>Weight increment between 0.0000 and 0.4999 never causes an adoption of a candidate.</item>
    /// <item>Weight increment of 0.5000 or larger can be sufficient for a candidate adoption, assuming that no other
    /// candidates score 0.5000 or higher.</item>
    /// <item>Weight increment of 1.000 is sufficient for a candidate adoption, unless two or more candidates score
    /// 1.0000 or higher. If that is the case, a multiple candidate conflict is recorded in the log.</item>
    /// </list>
    /// </remarks>
    public class AmountMiscPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        /// <summary>
        /// This handler has no scoring rules of its own; the constructor only passes the context
        /// on.
        /// </summary>
        public AmountMiscPostEvaluate(ProjectContext ctx) : base(ctx)
        {
        }

        /********************************************************************************************************
         * Called once of each candidate list.
         *******************************************************************************************************/

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // Everything here is left to an optional user exit. If no exit is registered, the
            // candidate weights stay as the earlier evaluation left them.
            ctx.UserExits.AmountMiscPostEvaluateEvent?.Invoke(workdoc, candidateList);
        }
    }
}
