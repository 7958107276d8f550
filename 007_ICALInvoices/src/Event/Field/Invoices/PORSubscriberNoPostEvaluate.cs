/*
 * Adds weight by text shape: 0.6 for a length of 8 to 11 characters and 0.3 for a "01" prefix. A
 * candidate meeting both, such as "0123456789", gains 0.9.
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
    public class PORSubscriberNoPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        public PORSubscriberNoPostEvaluate(ProjectContext ctx) : base(ctx)
        {
        }

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            for (int i = 0; i < candidateList.Count; i++)
            {
                var candidate = candidateList[i];
                // Both bounds are exclusive, so lengths of 7 or 12 add nothing.
                if (candidate.Text.Length > 7 && candidate.Text.Length < 12)
                {
                    candidate.Weight += 0.6;
                }
                if (candidate.Text.StartsWith("01"))
                {
                    candidate.Weight += 0.3;
                }  
            }
        }
    }
}
