/*
 * Document event hook: PostExtract receives the work document and returns no value.
 */
using ICAL.ComponentAccess;

namespace ICAL.Framework.Event.Document
{
    public interface IDocumentPostExtractEventHandler
    {
        void PostExtract(IWorkdoc workdoc);
    }
}
