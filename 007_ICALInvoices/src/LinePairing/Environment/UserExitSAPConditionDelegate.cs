/*
 * Signature of a user exit over SAP conditions: it gets the document, line data, filtered
 * conditions and a misc charge, and can set the material line count, allotted flag and description
 * by reference.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Environment
{
    public delegate void UserExitSAPConditionsDelegate(
        IDocument doc,
        List<LineData> lineData,
        List<ConditionData> filteredConditionData,
        MiscCharges miscCharge,
        ref int materialLineCount,
        ref bool condAllotted,
        ref string description);
}
