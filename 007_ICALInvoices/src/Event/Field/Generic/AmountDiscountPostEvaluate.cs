using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;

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
    public class AmountDiscountPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        public AmountDiscountPostEvaluate(ProjectContext ctx) : base(ctx)
        {
        }

        /********************************************************************************************************
         * Called once of each candidate list.
         *******************************************************************************************************/

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // Candidates from backing sheets are removed first, so the discount index recorded
            // below is applied only to the list that remains.
            RemoveCandidatesFromBackingSheets(workdoc, candidateList);

            var invoiceDocument = new InvoiceDocument(ctx, workdoc);
            var candidateListAmountFreightPrepaidAndAdded = invoiceDocument.GetCandidateList(
                "AmountFreightPrepaidAndAdded");

            // ReSharper disable once RedundantNameQualifier
            var documentData = ctx.GetDocumentData(workdoc);

            // The discount index is recorded while the freight list is being scored. It is trusted
            // only when both lists have the same length, since an index from a list of another
            // size could point at an unrelated candidate. The range check guards against -1 ("no
            // discount") and against indexes past the end.
            if (candidateList.Count == candidateListAmountFreightPrepaidAndAdded.Count
                && documentData.CandidateIdxAmountDiscount > -1
                && documentData.CandidateIdxAmountDiscount < candidateList.Count)
            {
                // This assigns 0.7 instead of adding it, so the recorded candidate ends at one
                // fixed weight whatever its earlier score.
                candidateList[documentData.CandidateIdxAmountDiscount].Weight = 0.7;
            }

            // The final weight normalisation runs after the recorded candidate's weight has been
            // set, so that weight takes part in it.
            AdjustWeights(candidateList, 0.5, 0.8, 0.1);
        }
    }
}
