using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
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
    public class AccountNumberPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        /// <summary>
        /// Creates one handler per project context; the constructor only passes the context to the
        /// base handler.
        /// </summary>
        public AccountNumberPostEvaluate(ProjectContext ctx) : base(ctx)
        {
        }

        /********************************************************************************************************
         * Called once of each candidate list.
         *******************************************************************************************************/

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // Each candidate is scored independently, so the result never depends on the order in
            // which earlier candidates were scored.
            for (var idx = 0; idx < candidateList.Count; idx++)
            {
                var candidate = candidateList[idx];
                // A horizontal tolerance of 100 lets words that sit slightly off the candidate's
                // line still count as being before or above it.
                var candidateContextSettings = new CandidateContextSettings
                {
                    AllowedHorizontalTolerance = 100,
                };

                var candidateContext = new CandidateContext(ctx, candidate, workdoc, candidateContextSettings);

                /********************************************************
                 * Increase weight if preceding words are "ACC" and
                 * "NO" or "NUMBER" respectively.
                 *******************************************************/

                if (candidateContext.WordBeforeCandidate1 != null
                    && candidateContext.WordBeforeCandidate1.Matches("NUMBER", "NO", "NR", "NUMMER")
                    && candidateContext.WordBeforeCandidate2 != null
                    && candidateContext.WordBeforeCandidate2.Matches("ACC", "ACCNT", "ACCOUNT", "REKENING"))
                {
                    // An "account number" label raises the weight by 0.7, which on its own can
                    // reach the 0.5 adoption threshold.
                    candidate.Weight += 0.7;

                    if (candidateContext.WordBeforeCandidate3 != null
                        && candidateContext.WordBeforeCandidate3.Matches("BANK"))
                    {
                        // This assigns rather than adds: a preceding "BANK" marks a bank account
                        // number, so the candidate is pushed down to 0.1 whatever it had gathered.
                        candidate.Weight = 0.1;
                    }
                }

                // This test runs even if the left-label test already matched, so a candidate with
                // both labels reaches at least 1.4 more than before.
                if (candidateContext.WordAboveCandidate1 != null
                    && candidateContext.WordAboveCandidate1.Matches("ACCOUNT", "ACC")
                    && candidateContext.WordAboveCandidate2 != null
                    && candidateContext.WordAboveCandidate2.Matches("NO", "NUMBER"))
                {
                    candidate.Weight += 0.7;
                }
            }
        }
    }
}
