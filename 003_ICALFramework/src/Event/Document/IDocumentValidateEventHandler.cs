/*
 * Document validation hook; the ref flag lets a handler read and overwrite validity.
 */
using ICAL.ComponentAccess;

namespace ICAL.Framework.Event.Document
{
    public interface IDocumentValidateEventHandler
    {
        void Validate(IWorkdoc workdoc, ref bool valid);
    }
}
