/*
 * Post-analysis hook for this field: it hands the candidate list to the inherited
 * RemoveNoNumberCandidates filter and does nothing else, never reading the workdoc.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Event.Field.Generic
{
    public class MexicanUUIDPostAnalysis : FieldPostAnalysisEventHandler, IFieldPostAnalysisEventHandler
    {
        public MexicanUUIDPostAnalysis(ProjectContext ctx) : base(ctx)
        {

        }

        public void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList)
        {
            RemoveNoNumberCandidates(candidateList);
        }
    }
}
