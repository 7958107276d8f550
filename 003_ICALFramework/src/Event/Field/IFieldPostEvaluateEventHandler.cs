/*
 * Field event hook: PostEvaluate receives the work document and a candidate list.
 */
using ICAL.ComponentAccess;

namespace ICAL.Framework.Event.Field
{
    public interface IFieldPostEvaluateEventHandler
    {
        void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList);
    }
}
