/*
 * Re-scores and cleans the delivery-note-number candidates that an earlier evaluator produced for
 * an invoice. PostEvaluate walks the list once and builds one CandidateContext per candidate.
 * CheckWordsBefore adds weight for label words before the candidate. Unless the weight is then
 * exactly 0.1, CheckWordsAbove adds weight for labels above it, and the candidate is marked 0.1
 * after BESTELLUNG, loses a trailing "-" or ",", is upper-cased, has an embedded LIEFERSCHEIN
 * stripped and is lowered if it reads as a date. The weight 0.1 acts as the rejection mark that
 * later steps test for, and AdjustWeights is called once on the whole list at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ICAL.ComponentAccess;

using ICAL.Invoices.Util;

using ICAL.Framework.Util;
using ICAL.Framework.Event.Field;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// Event Handler to adjust and verify the results of the standard delivery note evaluator for invoices
    /// </summary>
    public class DeliveryNotePostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        /// <summary>
        /// Built once from ctx.Settings in the constructor and reused for the date test of every
        /// candidate in every call to PostEvaluate.
        /// </summary>
        private DateUtils dateUtils;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ctx">The common project context that holds references to all major resources and settings</param>
        public DeliveryNotePostEvaluate(ProjectContext ctx)
            : base(ctx)
        {
            this.dateUtils = new DateUtils(ctx.Settings);
        }

        /// <summary>
        /// Post evaluates the results of the standard delivery note evaluator for invoices
        /// </summary>
        /// <param name="workdoc">The document being processed</param>
        /// <param name="candidateList">The results of the standard delivery note evaluator for invoices</param>
        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // Candidates are changed in place by index; nothing here removes or reorders list
            // entries, so Count stays the same through the loop.
            for (int i = 0; i < candidateList.Count; i++)
            {
                ICandidate candidate = candidateList[i];

                // One context per candidate, shared by both neighbour checks so the surrounding
                // words are looked up once.
                CandidateContext cc = new CandidateContext(this.ctx, candidate, workdoc);
                
                // Runs before the rejection test on purpose: it can set the weight to exactly 0.1
                // (for BIS or NETTO), and the test below then skips all further scoring and
                // cleaning for that candidate.
                this.CheckWordsBefore(candidate, cc);

                // Reject candidates that should not be delivery note numbers
                if (candidate.Weight != 0.1)
                {
                    // Label words above the candidate only count for candidates still in play;
                    // their boosts add to whatever CheckWordsBefore already gave.
                    this.CheckWordsAbove(candidate, cc, workdoc);

                    // Discard predetermined highly unlikely candidates
                    if (cc.WordBeforeCandidate1 != null && cc.WordBeforeCandidate1.Matches("BESTELLUNG"))
                    {
                        // Sets the rejection mark, overriding the boosts from both checks; the
                        // cleaning below still runs, and only a later LIEFERSCHEIN bonus could
                        // lift the weight back above 0.1.
                        candidate.Weight = 0.1;
                    }

                    // Remove special characters
                    if (candidate.Text.Right(1) == "-")
                    {
                        candidate.Remove(candidate.Text.Length - 1, 1);
                    }
                    else if (candidate.Text.Right(1) == ",")
                    {
                        candidate.Remove(candidate.Text.Length - 1, 1);
                    }

                    // Convert to upper case
                    candidate.ConvertToUpperCase();

                    // Adjust candidate text 
                    if (candidate.Text.Contains("LIEFERSCHEIN"))
                    {
                        // Upper-casing first means a lowercase "lieferschein" inside the text is
                        // found too; e.g. "Lieferschein4711" at weight 0.3 goes to 0.8 and is then
                        // passed to RemoveStringFromCandidate with that word.
                        candidate.Weight = candidate.Weight + 0.5;

                        CandidateCleaner.RemoveStringFromCandidate(candidate, "LIEFERSCHEIN");
                    }

                    // Penalize dates
                    if (candidate.Weight > 0.1)
                    {
                        // Only candidates above the rejection mark are tested; a candidate at 0.5
                        // whose text IsDate accepts ends at 0.4, so a date loses out to an
                        // otherwise equal non-date.
                        if (this.dateUtils.IsDate(candidate.Text, false, true))
                        {
                            candidate.Weight = candidate.Weight - 0.1;
                        }
                    }
                }
            }

            // Called once after the loop, on the whole list, with the fixed values 0.7, 0.8 and
            // 0.1; the method comes from FieldPostEvaluateEventHandler.
            this.AdjustWeights(candidateList, 0.7, 0.8, 0.1);

        }

        /// <summary>
        /// Adds weight from up to four label words before the candidate; only the first branch
        /// whose WordBeforeCandidate1 test succeeds is used, and each deeper word is checked for
        /// null first. Boosts are added, not capped, so together with the above-label bonus a
        /// weight can exceed 1, e.g. 0.2 + 0.7 + 0.6 gives 1.5.
        /// </summary>
        private void CheckWordsBefore(ICandidate candidate, CandidateContext cc)
        {
            // Adjust candidate weight according to surrounding words
            if (cc.WordBeforeCandidate1 == null) return;

            // Flags computed once so the nested branches can test presence before calling Matches
            // on a word that may be null.
            bool hasWordBeforeCandidate2 = cc.WordBeforeCandidate2 != null;
            bool hasWordBeforeCandidate3 = cc.WordBeforeCandidate3 != null;
            bool hasWordBeforeCandidate4 = cc.WordBeforeCandidate4 != null;

            // Generic number words alone give nothing; the weight only rises when
            // WordBeforeCandidate2 names a delivery-type document, e.g. NR as the first word and
            // LIEFERSCHEIN as the second adds 0.7, while BL or SHIP as the second adds 0.55.
            if (cc.WordBeforeCandidate1.Matches("NUMBER", "NO", "NR", "NUMMER", "NUM", "DOC"))
            {
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("DELIVERY", "DEL", "LIVRAISON", "ALBARAN", "ALBARSN", "LIEFERSCHEIN", "LIEFARSCHEIN", "LIEFERBELEG", "LS", "LFS", "LFSCH", "LF", "LLEFERSCHEIN", "LIEFERUNG", "UEFERSCHEIN", "LIEF", "LIEFERSCH", "LIEFERUNGS", "LIEFER"))
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                    else if (cc.WordBeforeCandidate2.Matches("BL", "SHIP"))
                    {
                        candidate.Weight = candidate.Weight + 0.55;
                    }
                    else if (cc.WordBeforeCandidate2.Matches("CLIENT"))
                    {
                        // CLIENT as second word needs LIVRAISON as third to earn 0.7; otherwise
                        // this branch adds nothing, and as it is an else-if no other rule is
                        // tried.
                        if (hasWordBeforeCandidate3)
                        {
                            if (cc.WordBeforeCandidate3.Matches("LIVRAISON"))
                            {
                                candidate.Weight = candidate.Weight + 0.7;
                            }
                        }
                    }
                    else if (cc.WordBeforeCandidate2.Matches("NOTE"))
                    {
                        if (hasWordBeforeCandidate3)
                        {
                            if (cc.WordBeforeCandidate3.Matches("DELIVERY", "DISPATCH", "DESPATCH", "DEL"))
                            {
                                candidate.Weight = candidate.Weight + 0.7;
                            }
                        }
                    }
                    else if (cc.WordBeforeCandidate2.Matches("ARBEITSBELEG"))
                    {
                        candidate.Weight = candidate.Weight + 0.5;
                    }
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("DELIVERY"))
            {
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("NO", "NR", "NBR"))
                    {
                        candidate.Weight = candidate.Weight + 0.7; 
                    }
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("BIS", "NETTO"))
            {
                // Rejection mark: PostEvaluate skips all further processing for a candidate whose
                // weight is exactly 0.1 after this call.
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("LIEFERUNG", "LEISTUNG"))
            {
                // The candidate must start less than 300 units right of the label's right edge:
                // label Left 1000 and Width 400 give an edge at 1400, so a candidate Left of 1650
                // earns 0.5 and one at 1750 earns nothing.
                if (candidate.Left < cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 300)
                {
                    candidate.Weight = candidate.Weight + 0.5;
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("LIEFERDATUM")) // de
            {
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("NR"))
                    {
                        if (hasWordBeforeCandidate3)
                        {
                            if (cc.WordBeforeCandidate3.Matches("LIEFERSCHEIN", "LIEFERSCHNR")) // de
                            {
                                candidate.Weight = candidate.Weight + 0.7;
                            }
                        }
                    }
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("FECHA", "DATE") && hasWordBeforeCandidate2) // es
            {
                if (cc.WordBeforeCandidate2.Matches("ALBARAN"))
                {
                    // Both distances are measured from a right edge: the candidate must lie within
                    // 200 units of WordBeforeCandidate1's edge and WordBeforeCandidate1 within 100
                    // units of WordBeforeCandidate2's edge, so all three words sit close together.
                    if (candidate.Left < cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 200)
                    {
                        if (cc.WordBeforeCandidate1.Left < cc.WordBeforeCandidate2.Left + cc.WordBeforeCandidate2.Width + 100)
                        {
                            candidate.Weight = candidate.Weight + 0.7;
                        }
                    }
                }
                else if (cc.WordBeforeCandidate2.Matches("NO"))
                {
                    if (hasWordBeforeCandidate3)
                    {
                        if (cc.WordBeforeCandidate3.Matches("NOTE"))
                        {
                            if (hasWordBeforeCandidate4)
                            {
                                // Needs the full chain of WordBeforeCandidate4 DISPATCH or
                                // DELIVERY, WordBeforeCandidate3 NOTE, WordBeforeCandidate2 NO and
                                // the date label, plus the 200-unit nearness, before adding 0.7.
                                if (cc.WordBeforeCandidate4.Matches("DISPATCH", "DELIVERY"))
                                {
                                    if (candidate.Left < cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 200)
                                    {
                                        candidate.Weight = candidate.Weight + 0.7;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (cc.WordBeforeCandidate2.Matches("DELIVERY"))
                {
                    if (hasWordBeforeCandidate3)
                    {
                        if (cc.WordBeforeCandidate3.Matches("NOTE"))
                        {
                            if (hasWordBeforeCandidate4)
                            {
                                if (cc.WordBeforeCandidate4.Matches("DELIVERY"))
                                {
                                    if (candidate.Left < cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 200)
                                    {
                                        // Here the spacing check is between WordBeforeCandidate2
                                        // and WordBeforeCandidate3, not between the first two
                                        // words as in the ALBARAN case.
                                        if (cc.WordBeforeCandidate2.Left < cc.WordBeforeCandidate3.Left + cc.WordBeforeCandidate3.Width + 100)
                                        {
                                            candidate.Weight = candidate.Weight + 0.7;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            else if (cc.WordBeforeCandidate1.Matches("DAT", "DATUM", "VOM")) // de
            {
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("NR"))
                    {
                        if (hasWordBeforeCandidate3)
                        {
                            if (cc.WordBeforeCandidate3.Matches("LFS", "LS", "LIEFERSCHEIN"))
                            {
                                candidate.Weight = candidate.Weight + 0.5;
                            }
                        }
                    }
                    else if (cc.WordBeforeCandidate2.Matches("LIEFERSCHEINNR", "UEFERSCHEINNR", "LIEFERSCHEIN", "LIEFERUNG", "LIEFERNUMMER")) // de+
                    {
                        candidate.Weight = candidate.Weight + 0.5;
                    }
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("FOURNISSEUR", "BON"))
            {
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("LIVRAISON"))
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("LIVRAISON", "LIVR", "LIV", "DEXPEDITION", "DEXP", "BOLLETTINO"))
            {
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("NO", "BON", "REFERENCE", "BULLETIN"))
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                }
                else
                {
                    // A LIVRAISON-style label with no second word earns 0.5; with a second word
                    // that is not NO, BON, REFERENCE or BULLETIN it earns nothing.
                    candidate.Weight = candidate.Weight + 0.5;
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("BL"))
            {
                // BL always earns 0.5, and CONCERNE as second word adds 0.05 more, 0.55 in all.
                candidate.Weight = candidate.Weight + 0.5;
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("CONCERNE"))
                    {
                        candidate.Weight = candidate.Weight + 0.05;
                    }
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("BLN", "LAHETE", "DESPACHO"))
            {
                candidate.Weight = candidate.Weight + 0.5;
            }

            else if (cc.WordBeforeCandidate1.Matches("CLIENT"))
            {
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("LIVRAISON"))
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("NOTE"))
            {
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("DELIVERY", "DEL", "DISPATCH", "DESPATCH"))
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                }
            }
            else if (cc.WordBeforeCandidate1.Matches(
                                "LEVERBON", "AFLVERINGSNOTA", // nl
                                "LIEFERSCHEIN", "LIEFERSCHEINNUMMER", "LIEFERSCHEINNR", // de
                                "DELIVERYNO", "DELNO", "DELIVERYNOTE", // en
                                "VERZENDNOTA", "LEVERANSNUMMER", "LEVERANSNR",
                                "TOIMITUSNUMERO", "TOIMITUSNRO", // fi
                                "LEVBEKRNO",
                                "PAKKSEDDEL", "PAKKSEDDELNR", // no
                                "LEVERINGSNUMMER",
                                "PAKBONNUMMER",
                                "LEVERINGSNR",
                                "TOIMITUSOSOITE", // fi
                                "LIEFSCHEINNR", "LSNR", "LFRNR", "LIEFERNR", "UEFERSCHEIN", "LSNUMMER", "LIEFERSCHNR", // de
                                "NROALBARAN")) // es
            {
                // Single-word labels that name the delivery-note number by themselves earn the
                // full 0.7 with no neighbouring word needed.
                candidate.Weight = candidate.Weight + 0.7;
            }
            else if (cc.WordBeforeCandidate1.Matches("LIEFERUNGSNR"))
            {
                candidate.Weight = candidate.Weight + 0.5;
            }
            else if (cc.WordBeforeCandidate1.Matches("DEALBARAN"))
            {
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("NO"))
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("ALBARAN", "ALBARSAN", "LEVERING", "TOIMITUS", "DDT", "BOLLA"))
            {
                candidate.Weight = candidate.Weight + 0.6;
            }
            else if (cc.WordBeforeCandidate1.Matches("DATUM"))
            {
                if (hasWordBeforeCandidate2)
                {
                    if (cc.WordBeforeCandidate2.Matches("LIEFERSCHEINNR")) // de+
                    {
                        // Strips spaces from the candidate's line and upper-cases it, then
                        // requires label and candidate text to appear joined: label DATUM and
                        // candidate 4711 need "DATUM4711" in that line, which holds only when
                        // nothing but spaces separates them.
                        if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains(cc.WordBeforeCandidate1.Text + candidate.Text)) // try to avoid the date being above the delivery note number
                        {
                            // The label must also start within 50 units of WordBeforeCandidate2's
                            // right edge; the bonus here is the smaller 0.3.
                            if (cc.WordBeforeCandidate1.Left < cc.WordBeforeCandidate2.Left + cc.WordBeforeCandidate2.Width + 50)
                            {
                                candidate.Weight = candidate.Weight + 0.3;
                            }
                        }
                    }
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("ALB", "LS") && !hasWordBeforeCandidate2)
            {
                candidate.Weight = candidate.Weight + 0.5;
            }
        }

        /// <summary>
        /// Adds weight for label words above the candidate, first matching branch only, with boosts
        /// of 0.5 or 0.6; returns unchanged when there is no word above.
        /// </summary>
        private void CheckWordsAbove(ICandidate candidate, CandidateContext cc, IWorkdoc workdoc)
        {
            // Adjust candidate weight according to surrounding words
            if (cc.WordAboveCandidate1 == null) return;

            bool hasWordAboveCandidate2 = cc.WordAboveCandidate2 != null;
            bool hasWordAboveCandidate3 = cc.WordAboveCandidate3 != null;

            if (cc.WordAboveCandidate1.Matches("BON"))
            {
                if (hasWordAboveCandidate2)
                {
                    if (cc.WordAboveCandidate2.Matches("LIVRAISON"))
                    {
                        candidate.Weight = candidate.Weight + 0.6;
                    }
                }
            }
            else if (cc.WordAboveCandidate1.Matches("BILL"))
            {
                if (hasWordAboveCandidate2)
                {
                    if (cc.WordAboveCandidate2.Matches("OF"))
                    {
                        if (hasWordAboveCandidate3)
                        {
                            // BILL, OF and LADING must fill WordAboveCandidate1 to 3 in that order
                            // to add 0.6.
                            if (cc.WordAboveCandidate3.Matches("LADING"))
                            {
                                candidate.Weight = candidate.Weight + 0.6;
                            }
                        }
                    }
                }
            }
            else if (cc.WordAboveCandidate1.Matches("BOL"))
            {
                candidate.Weight = candidate.Weight + 0.6;
            }
            else if (cc.WordAboveCandidate1.Matches("DELIVERY", "DISPATCH", "EXPEDITION", "DELY"))
            {
                // The two-word form is tried first; only if it fails is the label's own
                // neighbourhood searched.
                if (hasWordAboveCandidate2 && cc.WordAboveCandidate2.Matches("NOTE", "NO", "NUMBER"))
                {
                    candidate.Weight = candidate.Weight + 0.6;
                }
                else
                {
                    // A second context is built with the label word itself as its candidate, so
                    // its WordFollowingCandidate gives the word after the label; NUMBER, NO or
                    // NOTE there adds the same 0.6.
                    CandidateContext cc2 = new CandidateContext(ctx, cc.WordAboveCandidate1, workdoc);
                    if (cc2.WordFollowingCandidate != null)
                    {
                        if (cc2.WordFollowingCandidate.Matches("NUMBER", "NO", "NOTE"))
                        {
                            candidate.Weight = candidate.Weight + 0.6;
                        }
                    }
                }
            }
            else if (cc.WordAboveCandidate1.Matches("REFERENCE"))
            {
                if (hasWordAboveCandidate2)
                {
                    if (cc.WordAboveCandidate2.Matches("EXPEDITION"))
                    {
                        candidate.Weight = candidate.Weight + 0.6;
                    }
                }
            }
            else if (cc.WordAboveCandidate1.Matches("UNSERE") && hasWordAboveCandidate2) // de+
            {
                if (cc.WordAboveCandidate2.Matches("LIEFERSCHEIN", "LIEFERNUMMER", "LIEFERNR"))
                {
                    candidate.Weight = candidate.Weight + 0.6;
                }
            }
            else if (cc.WordAboveCandidate1.Matches("NO", "NR", "NUMERO"))
            {
                if (hasWordAboveCandidate2)
                {
                    if (cc.WordAboveCandidate2.Matches("ALBARAN", "ENTREGA", "LIEFERSCHEIN", "BOLLA"))
                    {
                        candidate.Weight = candidate.Weight + 0.6;
                    }
                }
            }
            else if (cc.WordAboveCandidate1.Matches("ALBARAN", "ALBANAN", "ALBANSN", "ALBRAN") || // es
                    cc.WordAboveCandidate1.Matches("LIEFERSCHEIN", "DELIVERYNOTE", "FOLGESEDDEL", "PAKKSEDDEL", "LIEFERSCHEINNUMMER", "LIEFERSCHEINNR", "LIEFERSCH", "LIEFERUNG", "UEFERSCHEIN", "LSNUMMER", "LIEFNR", "LIEFERSCHNR"))
            {
                // Either list is enough; these single labels earn 0.5, less than the two-word
                // forms above.
                candidate.Weight = candidate.Weight + 0.5;
            }
        }
    }
}
