/*
 * Signature of a user exit that can replace a document's entry sheet number.
 */
using ICAL.Invoices.LinePairing.Data;

namespace ICAL.Invoices.LinePairing.Environment
{
    public delegate void UserExitSetEntrySheetNumberDelegate(
        IDocument doc,
        ref string entrySheetNo);
}
