/*
 * Field event hook: PostAnalysis receives the work document and a candidate list.
 */
using ICAL.ComponentAccess;

namespace ICAL.Framework.Event.Field
{
    public interface IFieldPostAnalysisEventHandler
    {
        void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList);
    }
}
