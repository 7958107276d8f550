/*
 * Signature of a user exit run before material line pairing; it gets the document and its PO lines
 * and can change poTotal and grTotal by reference.
 */
using ICAL.Invoices.LinePairing.Data;
using System.Collections.Generic;
using Lines = System.Collections.Generic.List<ICAL.Invoices.Data.POLine>;

namespace ICAL.Invoices.LinePairing.Environment
{
    public delegate void UserExitPreMaterialLinePairingDelegate(
            IDocument doc,
            Lines poLines,
            ref float poTotal,
            ref float grTotal);
}
