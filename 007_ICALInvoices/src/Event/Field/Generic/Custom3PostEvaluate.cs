/*
 * Post-evaluate handler for the field Custom3: hands the field name, candidate list and workdoc to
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
    public class Custom3PostEvaluate : CustomBasePostEvaluate, IFieldPostEvaluateEventHandler
    {
        public Custom3PostEvaluate(ProjectContext ctx) : base(ctx)
        { }

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            AutoExtractPostEvaluate("Custom3", candidateList, workdoc);
        }
    }
}
