/*
 * Rates IBAN candidates by the label words directly before or above each one, trims trailing
 * punctuation from their text and tries to select a matching BIC candidate. PostEvaluate walks the
 * IBAN candidates in list order, adds weight to any with a recognised label, then calls
 * EvaluateBic for that candidate. EvaluateBic looks for a labelled BIC candidate near that IBAN.
 * If it finds one, it selects it on the BIC field, and PostEvaluate then stops at once. Candidate
 * text of both IBAN and BIC candidates is changed in place.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Invoices.Util;
using System;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// Invoked initially for IBAN: evaluates correct IBAN candidate by rating via surrounding context. 
    /// </summary>
    public class IBANPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        /// <summary>
        /// Invoked initially for IBAN: evaluates correct IBAN candidate by rating via surrounding context. 
        /// </summary>
        /// <param name="ctx">context information / cannot be null</param>
        /// <exception cref="ArgumentNullException">ctx is null</exception>
        public IBANPostEvaluate(ProjectContext ctx)
            : base(ctx)
        {

        }

        /// <summary>
        /// Invoked after evaluation of candidates of "IBAN"
        /// </summary>
        /// <param name="workdoc">Working document</param>
        /// <param name="candidateList">Candidate list</param>
        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            InvoiceDocument doc = new InvoiceDocument(ctx, workdoc);

            // Candidates are visited in list order, so an earlier labelled IBAN whose BIC is found
            // ends the loop before later candidates are trimmed or weighted.
            for (int i = 0; i <= candidateList.Count - 1; i++)
            {
                bool validPattern = false;
                ICandidate cand = candidateList[i];

                CandidateContext candCtx = new CandidateContext(ctx, cand, workdoc);

                if (candCtx.WordBeforeCandidate1 != null)
                {
                    // The label may also be split into two words, such as "IBAN CODE", "IB AN" or
                    // "IBAN NR". The nearer word is WordBeforeCandidate1, so the second word is
                    // checked there first and the first word is checked in WordBeforeCandidate2.
                    if (candCtx.WordBeforeCandidate1.Matches("IBAN", "IBANNO", "IBANNR"))
                    {
                        validPattern = true;
                    }
                    else if (candCtx.WordBeforeCandidate1.Matches("CODE"))
                    {
                        if ((candCtx.WordBeforeCandidate2 != null && candCtx.WordBeforeCandidate2.Matches("IBAN")))
                        {
                            validPattern = true;
                        }
                    }
                    else if (candCtx.WordBeforeCandidate1.Matches("AN"))
                    {
                        if ((candCtx.WordBeforeCandidate2 != null && candCtx.WordBeforeCandidate2.Matches("IB")))
                        {
                            validPattern = true;
                        }
                    }
                    else if (candCtx.WordBeforeCandidate1.Matches("NR", "NO"))
                    {
                        if ((candCtx.WordBeforeCandidate2 != null && candCtx.WordBeforeCandidate2.Matches("IBAN")))
                        {
                            validPattern = true;
                        }
                    }
                }

                // The check of words above runs on its own, so a candidate labelled only by a
                // heading line above it can still count as valid.
                if (candCtx.WordAboveCandidate1 != null)
                {
                    if (candCtx.WordAboveCandidate1.Matches("IBAN"))
                    {
                        validPattern = true;
                    }
                    else if (candCtx.WordAboveCandidate1.Matches("INTERNATIONAL"))
                    {
                        if ((candCtx.WordAboveCandidate2 != null && candCtx.WordAboveCandidate2.Matches("BANK")))
                        {
                            validPattern = true;
                        }
                    }
                }

                // Only one trailing ".", ";", "," or "-" is dropped, and only when something stays
                // behind. For example, "DE12-" becomes "DE12", while a one-character text stays as
                // it is.
                if (cand.Text.Length > 1)
                {
                    if ((cand.Text.EndsWith(".") || cand.Text.EndsWith(";") || cand.Text.EndsWith(",") || cand.Text.EndsWith("-")))
                    {
                        cand.Text = cand.Text.Remove(cand.Text.Length - 1);
                    }
                }

                if (validPattern)
                {
                    // The 0.7 bonus is added once per candidate, even if both a label before it
                    // and a label above it match.
                    cand.Weight += 0.7;

                    // This runs after the first trim, so it drops a second trailing comma:
                    // "DE12,," becomes "DE12". A lone "," becomes empty text.
                    if (cand.Text.EndsWith(","))
                    {
                        cand.Text = cand.Text.Remove(cand.Text.Length - 1);
                    }

                    // Only candidates with a valid label reach the BIC search. A true result ends
                    // all IBAN processing.
                    if (EvaluateBic(doc, cand))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the BIC candidate list. Select matching candidate, if existing.
        /// </summary>
        /// <param name="doc">Invoice document</param>
        /// <param name="ibanCandidate">IBAN candidate</param>
        /// <returns><b>true</b>, if a valid BIC candidate is found and selected</returns>
        private bool EvaluateBic(InvoiceDocument doc, ICandidate ibanCandidate)
        {
            bool toReturn = false;
            // A null list makes the method return false, so the IBAN loop carries on with the next
            // candidate.
            ICandidateList candList = doc.GetCandidateList("BIC", true);
            if (candList == null)
                return toReturn;

            ICandidate bicCandidate = null;

            for (int i = 0; i <= candList.Count - 1; i++)
            {
                ICandidate bic = candList[i];

                // A BIC candidate must be on the IBAN's page, must not contain "SWIFT" in any
                // case, and must have a Top within 50 of the IBAN's. With the IBAN at Top 400, a
                // BIC at 440 passes and one at 460 does not.
                if ((bic.PageIndex == ibanCandidate.PageIndex) && (bic.Text.ToUpper().IndexOf("SWIFT") == -1) && (Math.Abs(bic.Top - ibanCandidate.Top) <= 50))
                {
                    CandidateContext bicCtx = new CandidateContext(ctx, bic, doc.Workdoc);

                    // The semicolon is removed before any label check, so a nearby BIC candidate
                    // keeps this change even if it is not selected.
                    if (bic.Text.EndsWith(";"))
                    {
                        bic.Text = bic.Text.Remove(bic.Text.Length - 1);
                    }

                    if (bicCtx.WordBeforeCandidate1 != null)
                    {
                        if (bicCtx.WordBeforeCandidate1.Matches("SWIFT", "BIC", "SWIFTCODE", "BICCODE", "SWIFTNR", "BICNR", "SWIFTNO", "SWIFTBIC"))
                        {
                            bicCandidate = bic;
                            break;
                        }
                        else if (bicCtx.WordBeforeCandidate1.Matches("CODE", "NR", "NUMBER", "NO") && bicCtx.WordBeforeCandidate2 != null && bicCtx.WordBeforeCandidate2.Matches("SWIFT", "BIC"))
                        {
                            bicCandidate = bic;
                            break;
                        }
                    }

                    // Labels above are tried only when no label before matched.
                    if (bicCtx.WordAboveCandidate1 != null && bicCtx.WordAboveCandidate1.Matches("SWIFT", "BIC", "SWIFTCODE", "BICCODE", "SWIFTNR", "BICNR", "SWIFTNO"))
                    {
                        bicCandidate = bic;
                        break;
                    }

                    // As a last option, text that starts with "BIC" in any case and is longer than
                    // four characters is taken as the BIC with that prefix cut off. For example,
                    // "BICABCDXX" becomes "ABCDXX", while "BICX" is left alone.
                    if (bic.Text.Length > 4 && bic.Text.ToUpper().StartsWith("BIC"))
                    {
                        bic.Text = bic.Text.Remove(0, 3);

                        bicCandidate = bic;
                        break;
                    }
                }
            }

            if (bicCandidate != null)
            {
                // Only the first BIC candidate that meets a rule is selected, because each match
                // breaks out of the loop.
                GetField(doc, "BIC").SelectCandidate(bicCandidate);
                toReturn = true;
            }

            return toReturn;
        }
    }
}
