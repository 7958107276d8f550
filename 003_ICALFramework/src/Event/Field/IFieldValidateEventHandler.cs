/*
 * Field validation hooks that pass validity by ref; only Validate also gets an optional UI
 * context, defaulting to null.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.UserInteraction;

namespace ICAL.Framework.Event.Field
{
    public interface IFieldValidateEventHandler
    {
        void PreValidate(IWorkdoc workdoc, IField field, ref bool valid);
        void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null);
    }
}
