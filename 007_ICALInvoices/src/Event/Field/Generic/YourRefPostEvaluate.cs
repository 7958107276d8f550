/*
 * Improves "your reference" candidates in three steps. First, a multi-word candidate whose text
 * has no spaces gets spaces put back at its word boundaries, working from the last word toward the
 * first. Next, weight is added when known reference labels appear just before or just above the
 * candidate. Last, a candidate whose own text begins like another label, or is INVOICE, CREDITNOTE
 * or contains ORDER, has its weight set to 0.1. This last step comes after the boosts, so it
 * overrides them.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Util;
using ICAL.Invoices.Util;
using System;

namespace ICAL.Invoices.Event.Field.Generic
{

    public class YourRefPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        public YourRefPostEvaluate(ProjectContext ctx) : base(ctx)
        {

        }

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            for (int candidateIndex = 0; candidateIndex < candidateList.Count; candidateIndex++)
            {
                ICandidate candidate = candidateList[candidateIndex];
                //we could have a candidate that is two words together with no space, like ER201806270255(left-over) The scan seems to not have found a space.
                //the candidates last characters sometimes could also overlap... i.e. ER201806270255(left-over), we could merge the overlaps and correct the weight
                if (candidate.WordCount > 1 && candidate.Text.IndexOf(' ') < 0)
                {
                    // Holds the length of the words counted so far from the end, plus one for each
                    // space inserted. Because of that, the text length minus this value gives the
                    // offset of the next word boundary.
                    int currentTextLength = 0;
                    // Word 0 needs no space in front of it, so the loop stops at word 1. Example:
                    // words "ER" and "2018" with text "ER2018" give a length of 4, which is less
                    // than 6, so a space goes in at 6 - 4 = 2, producing "ER 2018".
                    for (int wordIndex = candidate.WordCount - 1; wordIndex > 0; --wordIndex)
                    {
                        // Any exception from reading a word or inserting is swallowed, and the
                        // loop moves on to the next word.
                        try
                        {
                            var w2 = candidate.GetWord(wordIndex);
                            currentTextLength += w2.Text.Length;

                            //if the string contains pictograms, we need the exact number of characters
                            if (StringUtils.IsPictogram(w2.Text))
                            {
                                currentTextLength -= 15;
                            }

                            // Once the counted words cover the whole text, no insert happens. This
                            // keeps every insert position above zero.
                            if (currentTextLength < candidate.Text.Length)
                            {
                                ((ITextContainer)candidate).Insert(candidate.Text.Length - currentTextLength, " ");
                                // The inserted space makes the text one character longer, so the
                                // counter grows with it and later offsets stay measured from the
                                // new end.
                                currentTextLength++;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                CandidateContext info = new CandidateContext(ctx, candidate, workdoc);

                if (info.WordBeforeCandidate1 != null)
                {
                    // This is an else-if chain, so the word before gives at most one 0.7 boost;
                    // the words-above checks can still add 0.5 on top.
                    if (info.WordBeforeCandidate1.Matches(new string[] { "REFERENS", "REFERENCE", "REF" }))
                    {
                        if (info.WordBeforeCandidate2 != null && info.WordBeforeCandidate2.Matches(new string[] { "YOUR", "ER" }))
                        {
                            candidate.Weight = candidate.Weight + 0.7;
                        }
                    }
                    else if (info.WordBeforeCandidate1.Matches(new string[] { "VIITTEENNE", "ASAIKASVIITE", "TILAUSVIITTEENNE" }))
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                    else if (info.WordBeforeCandidate1.Matches(new string[] { "NR" }))
                    {
                        // The full label has to read IHRE, then REFERENZ, then NR directly before
                        // the candidate.
                        if (info.WordBeforeCandidate2 != null && info.WordBeforeCandidate2.Matches("REFERENZ") &&
                            info.WordBeforeCandidate3 != null && info.WordBeforeCandidate3.Matches("IHRE"))
                        {
                            candidate.Weight = candidate.Weight + 0.7;
                        }
                    }
                    else if (info.WordBeforeCandidate1.Matches(new string[] { "VIITENUMERO", "VIITE" })
                      && StringUtils.IsDigits(candidate.Text.Replace(" ", ""), 0, -1) == false)
                    {
                        // Under VIITENUMERO or VIITE, the boost only applies when the candidate
                        // text, with spaces removed, is not all digits.
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                }

                if (info.WordAboveCandidate1 != null)
                {
                    // Labels above give 0.5, less than the 0.7 for labels before. ER or YOUR above
                    // only counts when REFERENS, REFERENCE or REF sits above that word.
                    if (info.WordAboveCandidate1.Matches(new string[] { "ER", "YOUR" }))
                    {
                        if (info.WordAboveCandidate2 != null && info.WordAboveCandidate2.Matches(new string[] { "REFERENS", "REFERENCE", "REF" }))
                        {
                            candidate.Weight = candidate.Weight + 0.5;
                        }
                    }
                    else if (info.WordAboveCandidate1.Matches(new string[] { "ERREF", "VIITTEENNE", "ASAIKASVIITE" }))
                    {
                        candidate.Weight = candidate.Weight + 0.5;
                    }
                    else if (info.WordAboveCandidate1.Matches(new string[] { "TILAAJAN", "OSTAJAN" }))
                    {
                        if (info.WordAboveCandidate2 != null && info.WordAboveCandidate2.Matches("VIITE"))
                        {
                            candidate.Weight = candidate.Weight + 0.5;
                        }
                    }
                }

                //check also that the words don't match other labels
                if (candidate.Text.ToUpper().StartsWith("VIIT")
                    || candidate.Text.ToUpper().StartsWith("PANK") || candidate.Text.ToUpper().StartsWith("ASIAK")
                    || candidate.Text.ToUpper().StartsWith("MAKSU")
                    || candidate.Text.ToUpper().StartsWith("LASK") || candidate.Text.ToUpper().StartsWith("TILAU")
                    || candidate.Text.ToUpper().StartsWith("VIIV") || candidate.Text.ToUpper().StartsWith("CUSTOMER")
                    || candidate.Text.ToUpper().StartsWith("OUR")
                    )
                {
                    // This sets the weight rather than adding to it, so it cancels every boost
                    // given above. For example, a candidate reading "CUSTOMERNO" ends at 0.1
                    // however it was labelled.
                    candidate.Weight = 0.1;
                }

                if (candidate.Text == "INVOICE" || candidate.Text == "CREDITNOTE" || candidate.Text.ToUpper().Contains("ORDER"))
                {
                    // INVOICE and CREDITNOTE must match exactly, case included, while ORDER is
                    // found anywhere in the upper-cased text.
                    candidate.Weight = 0.1;
                }
            }
        }
    }
}
