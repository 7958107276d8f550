using System;
using System.Linq;

using ICAL.ComponentAccess;

using ICAL.Invoices.Util;

using ICAL.Invoices.Data;

using ICAL.Framework.Event.Field;


namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// Event Handler to adjust and verify the results of the standard HST/VAT evaluator for invoices
    /// </summary>
    public class HSTPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ctx">The common project context that holds references to all major resources and settings</param>
        public HSTPostEvaluate(ProjectContext ctx) : base(ctx) { }

        /// <summary>
        /// Post evaluates the results of the standard HST evaluator for invoices
        /// </summary>
        /// <param name="workdoc">The document being processed</param>
        /// <param name="candidateList">The results of the standard HST evaluation</param>
        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // Backing sheet candidates are removed first, so the list length compared below counts
            // only the remaining candidates.
            FieldPostEvaluateEventHandler.RemoveCandidatesFromBackingSheets(workdoc, candidateList);

            InvoiceDocument id = new InvoiceDocument(this.ctx, workdoc);
            ICandidateList candidateList1 = id.GetCandidateList("AmountFreightPrepaidAndAdded", true);
            IDocumentData documentData = this.ctx.GetDocumentData(workdoc);

            // The stored index is trusted only when this list lines up one to one with the freight
            // candidate list, so that the same index points to the same position on the page.
            if (candidateList1 != null && candidateList.Count == candidateList1.Count && documentData.CandidateIdxHST > -1)
            {
                if (documentData.CandidateIdxHST < candidateList.Count) // Avoid error if idx is out of bounds (documentData.CandidateIdxHST can occasionally be > candidateList.Count)
                {
                    // The weight is set to 0.7, not increased, no matter what earlier scoring gave
                    // this candidate.
                    candidateList[documentData.CandidateIdxHST].Weight = 0.7;
                }
            }
        }
    }
}
