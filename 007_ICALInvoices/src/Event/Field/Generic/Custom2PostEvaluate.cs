/*
 * Post-evaluate handler for the field Custom2: hands the field name, candidate list and workdoc to
 * AutoExtractPostEvaluate, which adds the profile's base weighting and raises weights of
 * candidates placed near Eval context candidates.
 */
using ICAL.Framework.Event.Field;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;


using ICAL.Framework;
using ICAL.Invoices.Data;
using ICAL.Framework.Event;
using MatchingUtils;

namespace ICAL.Invoices.Event.Field.Generic
{
    public class Custom2PostEvaluate : CustomBasePostEvaluate, IFieldPostEvaluateEventHandler
    {
        public Custom2PostEvaluate(ProjectContext ctx) : base(ctx)
        { }

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            AutoExtractPostEvaluate("Custom2", candidateList, workdoc);
        }
    }
}
