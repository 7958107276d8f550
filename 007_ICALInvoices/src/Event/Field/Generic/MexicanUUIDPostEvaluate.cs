/*
 * Raises the weight of every candidate for this field after evaluation by 0.5, and by another 0.1
 * when the candidate's text contains a hyphen, so no candidate is dropped or reordered here.
 */
using ICAL.Framework.Event.Field;
using System;
using ICAL.ComponentAccess;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Event.Field.Generic
{

    public class MexicanUUIDPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        public MexicanUUIDPostEvaluate(ProjectContext ctx) : base(ctx)
        {

        }

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // The count is read once into numCandidates, which holds because the loop only changes
            // weights and never adds or removes candidates.
            for (int candidateIndex = 0, numCandidates = candidateList.Count; candidateIndex < numCandidates; ++candidateIndex)
            {
                //give every candidate a boost, we need one
                var candidate = candidateList[candidateIndex];
                candidate.Weight += 0.5;

                //boost candidates with a - in it
                if (candidate.Text.Contains("-"))
                {
                    // Example: a candidate at 0.2 whose text has a hyphen ends at 0.8; without a
                    // hyphen it ends at 0.7.
                    candidate.Weight += 0.1;
                }

            }
        }
    }
}
