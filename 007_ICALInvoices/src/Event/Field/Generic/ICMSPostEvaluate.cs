/*
 * Reweights a field's candidates after evaluation, but only for documents whose conditions flag
 * NotaFiscal. PostEvaluate tries the overridden NotaFiscal search with two label expressions in
 * turn and stops at the first success. If both fail and the text contains "ICMS", it raises the
 * weight of each candidate whose directly preceding word matches "ICMS". The override wraps a base
 * overload that fills a temporary list.
 */
using System;

using ICAL.ComponentAccess;

using ICAL.Framework.Event.Field;

using ICAL.Invoices.Util;

namespace ICAL.Invoices.Event.Field.Generic
{
    public class ICMSPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {

        public ICMSPostEvaluate(ProjectContext ctx) : base(ctx)
        {
        }


        /// <summary>
        /// A false result from the base overload still counts as success when it left entries in
        /// the temporary list; in that case the ICMS field text is set to "ICMS".
        /// </summary>
        protected override bool NotaFiscal(ICandidateList candidates, InvoiceDocument invDoc, string expression, int wordCount, double distance, int vertical, bool isList, bool candidatesInLeftHalfOnly = false)
        {
            TempCandidateList tempCL = new TempCandidateList();

            if (!NotaFiscal(candidates, invDoc, tempCL, expression, wordCount, distance, vertical, isList, candidatesInLeftHalfOnly))
            {
                if (tempCL.Count > 0)
                {
                    GetField(invDoc, "ICMS").AssignText("ICMS");
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return true;
            }
        }


        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            RemoveCandidatesFromBackingSheets(workdoc, candidateList);
            var invDoc = new InvoiceDocument(ctx, workdoc);
            if (invDoc.Conditions.NotaFiscal)
            {
                // When the text contains SUBSTIT, true is passed as candidatesInLeftHalfOnly to
                // both label searches.
                bool isSubstit = invDoc.TextUpperCase.Contains("SUBSTIT");
                if (NotaFiscal(candidateList, invDoc, "VALOR DO ICMS", 3, 0.15, 80, false, isSubstit)) return;
                if (NotaFiscal(candidateList, invDoc, "VALOR ICMS", 3, 0.15, 80, false, isSubstit)) return;

                if (invDoc.TextUpperCase.Contains("ICMS"))
                {
                    // Each matching candidate gains 0.6 on top of its existing weight,
                    // independently of the others.
                    for (int i = 0; i < candidateList.Count; i++)
                    {
                        ICandidate candidate = candidateList[i];
                        var ctx = new CandidateContext(this.ctx, candidate, workdoc);
                        if (ctx.WordBeforeCandidate1 != null && ctx.WordBeforeCandidate1.Matches("ICMS"))
                        {
                            candidate.Weight += 0.6;
                        }


                    }
                }
            }

        }
    }
}
