/*
 * Boosts payment reference candidates in two passes. The first pass looks at the last lines of the
 * first page for a line that starts with "#" and has a second word, and keeps that word's ID as a
 * boost spot. The second pass builds a CandidateContext for each candidate and adds weight for
 * reference labels just before or above it, for long numbers with certain prefixes, for sitting on
 * the boost spot, and for an IBAN label before it. The boosts add up, so one candidate can collect
 * several of them.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using System;

namespace ICAL.Invoices.Event.Field.Generic
{

    public class PaymentReferencePostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        public PaymentReferencePostEvaluate(ProjectContext ctx) : base(ctx)
        {

        }

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            //collect boost information from the last lines of the first page
            int maxLine = 0;
            // -1 stands for "no boost spot found"; the candidate loop only compares word IDs when
            // this is above -1.
            int boostWordId = -1;
            for (int lineIndex = workdoc.TextLineCount - 1; lineIndex > 0; --lineIndex)
            {
                if (workdoc.GetTextLine(lineIndex).PageIndex == 0)
                {
                    // maxLine counts the page-0 lines already checked and is tested before it is
                    // raised. It goes from 0 up to 6, so six lines are looked at and the seventh
                    // breaks the loop.
                    if (maxLine > 5)
                    {
                        break;
                    }
                    maxLine++;

                    // A qualifying line needs at least two words. The word at index 1, the one
                    // after the leading "#" token, becomes the boost spot, and the first such line
                    // found from the bottom wins.
                    if (workdoc.GetTextLine(lineIndex).Text.StartsWith("#") && workdoc.GetTextLine(lineIndex).WordCount > 1)
                    {
                        boostWordId = workdoc.GetTextLine(lineIndex).GetWordID(1);
                        break;
                    }
                }
            }

            for (int candidateIndex1 = 0; candidateIndex1 < candidateList.Count; candidateIndex1++)
            {
                ICandidate candidate1 = candidateList[candidateIndex1];

                CandidateContext info = new CandidateContext(ctx, candidate1, workdoc);

                if (info.WordBeforeCandidate1 != null)
                {
                    // This is an else-if chain, so the word before gives at most one of these
                    // boosts. The word-above, prefix, boost-spot and IBAN checks further down add
                    // on top of it.
                    if (info.WordBeforeCandidate1.Matches(new string[] { "KIDNR", "KID", "VIITENUMERO", "VIITERONUMERO", "KIDNUMMER", "VIITENUMEROA", "OCRNUMMER", "OCRNR", "PANKKIVIITE", "MAKSUVIITE", "VIITENRO" }))
                    {
                        candidate1.Weight = candidate1.Weight + 0.7;
                    }
                    else if (info.WordBeforeCandidate1.Matches(new string[] { "NR", "NUMERO", "NUMMER", "NRO", "REFERENS" }))
                    {
                        // A generic number word only counts when a reference label comes right
                        // before it. For example, "KID NR" before the candidate adds 0.7, while
                        // "NR" alone adds nothing.
                        if (info.WordBeforeCandidate2 != null && info.WordBeforeCandidate2.Matches(new string[] { "KID", "VIITE", "VIITERO", "OCR" }))
                        {
                            candidate1.Weight = candidate1.Weight + 0.7;
                        }
                    }
                    else if (info.WordBeforeCandidate1.Matches("VIITE"))
                    {
                        candidate1.Weight = candidate1.Weight + 0.5;
                    }
                    else if (info.WordBeforeCandidate1.Matches("VIITETTA") && info.WordBeforeCandidate2 != null && info.WordBeforeCandidate2.Matches("KAYTTAMAAN"))
                    {
                        candidate1.Weight = candidate1.Weight + 0.7;
                    }
                }
                if (info.WordAboveCandidate1 != null && info.WordAboveCandidate1.Matches(new string[] { "KID", "KIDNR", "VIITENUMERO", "KUNDEIDENTIFIKASJON", "PANKKIVIITE", "MAKSUVIITE", "VIITENRO", "OCRNUMMER" }))
                {
                    candidate1.Weight = candidate1.Weight + 0.7;
                }

                // Example: a 20-character text starting with 73 gets +0.5, while a 12-character
                // text with the same prefix gets nothing.
                if (candidate1.Text.StartsWith("71") || candidate1.Text.StartsWith("73") || candidate1.Text.StartsWith("75"))
                {
                    if (candidate1.Text.Length > 15)
                    { //long numbers with these prefixes get a boost
                        candidate1.Weight = candidate1.Weight + 0.5;
                    }
                }

                //boost again if the reference is found on the boosted spot
                if (candidate1.WordCount > 0 && boostWordId > -1)
                {
                    // Only the candidate's first word is compared with the boost spot.
                    if (candidate1.GetWordID(0) == boostWordId)
                    {
                        candidate1.Weight = candidate1.Weight + 0.5;
                    }
                }

                // This compares the text exactly, not through Matches as the label checks above
                // do.
                if (info.WordBeforeCandidate1 != null && info.WordBeforeCandidate1.Text == "IBAN")
                {
                    candidate1.Weight = candidate1.Weight + 0.1;
                }
            }
        }
    }
}
