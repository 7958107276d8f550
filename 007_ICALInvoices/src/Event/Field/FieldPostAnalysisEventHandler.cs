/*
 * Filters a candidate list after analysis. It drops every entry whose text has no digit, and also
 * any entry containing PAGE or STRONA in any letter case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Event.Field
{
    public class FieldPostAnalysisEventHandler : FieldEventHandler
    {
        public FieldPostAnalysisEventHandler(ProjectContext ctx) : base(ctx) { }

        public void RemoveNoNumberCandidates(ICandidateList candidateList)
        {
            // Walks backwards so that Remove(i) never shifts an index still to be visited. A null
            // list yields -1, which skips the loop.
            for (int i = (candidateList?.Count - 1 ?? -1); i >= 0; i--)
            {
                bool hasDigit = false;
                ICandidate candidate = candidateList[i];
                for (int j = 0; j < candidate.Text.Length; j++)
                {
                    if (Char.IsDigit(candidate.Text[j]))
                    {
                        hasDigit = true;
                        break;
                    }
                }
                // Text with a digit is still dropped when it contains a page label, so "Page 2"
                // goes while "12/2023" stays.
                if (!hasDigit)
                {
                    candidateList.Remove(i);
                }
                else if (candidateList[i].Text.ToUpper().Contains("PAGE") || candidateList[i].Text.ToUpper().Contains("STRONA"))
                {
                    candidateList.Remove(i);
                }
            }
        }
    }
}
