/*
 * Post-evaluate handling for the withholding tax amount: RemoveCandidatesFromBackingSheets runs on
 * the list first, then the AmountFreightPrepaidAndAdded candidate list is fetched. When both lists
 * hold the same number of candidates, the candidate at the index kept in the document data gets
 * its weight set to 0.7.
 */
using System;
using System.Linq;

using ICAL.Framework.Event.Field;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Framework;
using ICAL.Invoices.Data;
using ICAL.Framework.Event;
using MatchingUtils;

namespace ICAL.Invoices.Event.Field.Generic
{
    public class AmountWithholdingTaxPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        public AmountWithholdingTaxPostEvaluate(ProjectContext ctx) : base(ctx)
        { }

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            RemoveCandidatesFromBackingSheets(workdoc, candidateList);


            InvoiceDocument invoiceDocument = new InvoiceDocument(ctx, workdoc);

            ICandidateList candidateListFreightAddControl = invoiceDocument.GetCandidateList("AmountFreightPrepaidAndAdded", true);

            var data = ctx.GetDocumentData(workdoc);

            // Each guard must hold for the change to happen: a null freight list, differing
            // counts, or a stored index below 0 or at or past Count skips it, so the indexer is
            // never out of range.
            if (candidateListFreightAddControl != null && (candidateList.Count == candidateListFreightAddControl.Count) && 
                (data.CandidateIdxAmountWithholdingTax > -1) &&
                (data.CandidateIdxAmountWithholdingTax < candidateList.Count))
            {
                // there is a suspicion due to total data inconsistency
                // reduce the weighting, so the machine value might be rejected, due to user request will not be ignored
                candidateList[data.CandidateIdxAmountWithholdingTax].Weight = 0.7;
            }

        }
    }
}
