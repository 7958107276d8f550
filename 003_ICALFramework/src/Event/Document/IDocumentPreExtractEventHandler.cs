/*
 * Document event hook: PreExtract receives the work document and returns no value.
 */
using ICAL.ComponentAccess;

namespace ICAL.Framework.Event.Document
{
    public interface IDocumentPreExtractEventHandler
    {
        void PreExtract(IWorkdoc workdoc);
    }
}
