/*
 * Post-analysis handler for the field Custom4: passes that field name and the candidate list to
 * AutoExtractPostAnalysis, which may drop candidates according to the field's extraction profile.
 */
using ICAL.Framework;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;

namespace ICAL.Invoices.Event.Field.Generic
{
    public class Custom4PostAnalysis : CustomFieldPostAnalysisEventHandler, IFieldPostAnalysisEventHandler
    {
        public Custom4PostAnalysis(ProjectContext ctx)
            : base(ctx)
        { }

        public void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList)
        {
            AutoExtractPostAnalysis("Custom4", candidateList);
        }
    }
}
