using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Invoices.Data;
using System;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// Post-evaluate rule for the PST field. It does the same as the ISR retention rule, but uses
    /// the stored PST candidate index.
    /// </summary>
    public class PSTPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {

        public PSTPostEvaluate(ProjectContext ctx) : base(ctx)
        {

        }

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            //remove all candidates that are on the backing sheets
            RemoveCandidatesFromBackingSheets(workdoc, candidateList);

            InvoiceDocument doc = new InvoiceDocument(ctx, workdoc);
            ICandidateList freightList = doc.GetCandidateList("AmountFreightPrepaidAndAdded", true);
            IDocumentData documentData = ctx.GetDocumentData(workdoc);

            // The stored index is only used when the candidate count matches the freight list and
            // the index is within range.
            if (freightList != null && candidateList.Count == freightList.Count &&
                documentData.CandidateIdxPST > -1 &&
                documentData.CandidateIdxPST < candidateList.Count)
            {
                //the candidateList is matching with the freight list
                //our document data is on that index, so set the weight of it to high
                candidateList[documentData.CandidateIdxPST].Weight = 0.7;
            }
        }
    }
}
