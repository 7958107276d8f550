using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Invoices.Data;
using System;

namespace ICAL.Invoices.Event.Field.Generic
{

    /// <summary>
    /// Post-evaluate rule for the ISR retention field. Candidates on backing sheets are dropped
    /// first, then the candidate at the stored ISR retention index is given weight 0.7.
    /// </summary>
    public class ISRRetentionPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        public ISRRetentionPostEvaluate(ProjectContext ctx) : base(ctx)
        {

        }

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            //remove all candidates that are on the backing sheets
            RemoveCandidatesFromBackingSheets(workdoc, candidateList);

            InvoiceDocument doc = new InvoiceDocument(ctx, workdoc);
            ICandidateList freightList = doc.GetCandidateList("AmountFreightPrepaidAndAdded", true);
            IDocumentData documentData = ctx.GetDocumentData(workdoc);

            // The stored index is only used when this list has as many candidates as the freight
            // list, and only if it falls inside the list. An index of -1 or a shorter list leaves
            // all weights unchanged.
            if (freightList != null && candidateList.Count == freightList.Count &&
                documentData.CandidateIdxISRRetention > -1 &&
                documentData.CandidateIdxISRRetention < candidateList.Count)
            {
                //the candidateList is matching with the freight list
                //our document data is on that index, so set the weight of it to high
                candidateList[documentData.CandidateIdxISRRetention].Weight = 0.7;
            }
        }
    }
}
