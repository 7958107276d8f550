/*
 * Gives weight 1 to the first candidate whose text contains neither "44444444" nor "11111111",
 * then stops. Every other candidate keeps its weight, and so does every candidate when none
 * qualifies.
 */
using System;

using ICAL.Invoices.Data;

using ICAL.Framework.Event.Field;
using ICAL.ComponentAccess;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Component;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Event.Field.Invoices
{
    public class PORNumberPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        public PORNumberPostEvaluate(ProjectContext ctx) : base(ctx)
        {
        }

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            for (int i = 0; i < candidateList.Count; i++)
            if (!candidateList[i].Text.Contains("44444444") && !candidateList[i].Text.Contains("11111111")){
                candidateList[i].Weight = 1;
                return;
            }
        }
    }
}
