/*
 * Signature of a user exit that can rewrite the entry sheet reference, given the document and
 * service value.
 */
using ICAL.Invoices.LinePairing.Data;

namespace ICAL.Invoices.LinePairing.Environment
{
    public delegate void UserExitSetReferenceForEntrySheetDelegate(
        IDocument doc,
        ref string reference,
        float serviceValue);
}
