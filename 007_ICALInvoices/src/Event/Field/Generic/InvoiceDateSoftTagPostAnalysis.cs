using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Invoices.Util;
using System;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// SoftTag for InvoiceDate: removes candidates preceded by a word indicating another kind of date.
    /// </summary>
    public class InvoiceDateSoftTagPostAnalysis : FieldPostAnalysisEventHandler, IFieldPostAnalysisEventHandler
    {
        /// <summary>
        /// SoftTag for InvoiceDate: removes candidates preceded by a word indicating another kind of date.
        /// </summary>
        /// <param name="ctx">context information / cannot be null</param>
        /// <exception cref="ArgumentNullException">ctx is null</exception>
        public InvoiceDateSoftTagPostAnalysis(ProjectContext ctx)
            : base(ctx)
        {

        }

        /// <summary>
        /// Evaluate InvoiceDate candidates at first pass and remove unlikely candidates.
        /// </summary>
        /// <param name="workdoc">Working document</param>
        /// <param name="candidateList">Candidate list</param>
        public void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList)
        {
            if (candidateList != null)
            {
                // Iterates from the end so that removing index i does not shift the candidates
                // still to be checked.
                for (int i = candidateList.Count - 1; i >= 0; i--)
                {
                    // The local named ctx hides the handler's field, so the field is reached
                    // through this.ctx.
                    CandidateContext ctx = new CandidateContext(this.ctx, candidateList[i], workdoc);

                    if (ctx.WordBeforeCandidate1 != null)
                    {
                        // Only the single word directly before the candidate is checked; a date
                        // labelled "INVOICE DUE DATE" is kept, since its preceding word is DATE.
                        // Candidates with no preceding word are never removed.
                        if (ctx.WordBeforeCandidate1.Matches("DUE", "SERVICE", "END", "START", "BEGIN", "DELIVERY", "SHIP", "ORDER"))
                        {
                            candidateList.Remove(i);
                        }
                    }
                }
            }
        }
    }
}
