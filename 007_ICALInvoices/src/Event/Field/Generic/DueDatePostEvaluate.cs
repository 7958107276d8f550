/*
 * Re-scores the due-date candidates that an earlier evaluator produced for an invoice. For each
 * candidate PostEvaluate first calls CheckForLongDate with a shared InvoiceDocument, then strips a
 * few leading words from a local copy of the text, formats it with DateUtils and tests whether the
 * result is a date. A candidate that fails gets the weight 0.1 and is skipped; one that passes
 * goes to CheckForDueDate, which adds weight for label words before, above and after it and cuts a
 * known prefix off the candidate's own text. AdjustWeights is called once on the whole list at the
 * end.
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
    /// Event Handler to adjust and verify the results of the standard due date evaluator for invoices
    /// </summary>
    public class DueDatePostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ctx">The common project context that holds references to all major resources and settings</param>
        public DueDatePostEvaluate(ProjectContext ctx) : base(ctx) { }

        /// <summary>
        /// Post evaluates the results of the standard due date evaluator for invoices
        /// </summary>
        /// <param name="workdoc">The document being processed</param>
        /// <param name="candidateList">The results of the standard due date evaluation</param>
        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // Built once per list and handed to CheckForLongDate for every candidate.
            InvoiceDocument invoiceDocument = new InvoiceDocument(this.ctx, workdoc);

            // Process the candidate list from left to right
            for (int i = 0; i < candidateList.Count; i++)
            {
                // Candidates are changed in place by index; the loop neither removes nor reorders
                // them.
                ICandidate candidate = candidateList[i];

                // Check for long dates first
                this.CheckForLongDate(invoiceDocument, candidate);

                // Read after CheckForLongDate has run, so the local copy reflects the candidate as
                // that call left it.
                string text = candidate.Text;

                // Remove leading text so the candidate text can be converted correctly
                text = text.ToUpper().RemoveLeading(true, "ISTAM", "FALLIGAM", "FÄLLIGAM", "BISZUM");

                // Convert the text to a DateTime in the source locale and save the SQL format so it can be matched for verification

                DateUtils dateUtils = new DateUtils(this.ctx.Settings);
                // FormatDate gets the fixed code "SE" and the project's IsVerifier flag; its
                // result is only used for the validity test below.
                text = dateUtils.FormatDate(text, "SE", this.ctx.ProjectData.IsVerifier);

                // Reject if not a valid date
                if (!dateUtils.IsDate(text, false, true))
                {
                    // The rejection mark; continue skips CheckForDueDate, so label words cannot
                    // raise a candidate that is not a date.
                    candidate.Weight = 0.1;
                    continue;
                }

                // Only candidates that passed the date test reach here; a new CandidateContext is
                // built inside for each one.
                this.CheckForDueDate(workdoc, candidate);
            }

            // Called once after the loop with the same fixed values 0.7, 0.8 and 0.1 that the
            // delivery-note handler uses.
            this.AdjustWeights(candidateList, 0.7, 0.8, 0.1);

            return;
        }

        /// <summary>
        /// Adds weight from four independent checks that stack: the first matching label before the
        /// candidate, the first matching label above it, FALLIG following it, and a FALLIGAM
        /// prefix. For example a candidate at 0.2 with DUE and DATE before it (0.5 + 0.2) and
        /// FALLIG after it (0.6) ends at 1.5; nothing here caps the sum.
        /// </summary>
        private void CheckForDueDate(IWorkdoc workdoc, ICandidate candidate)
        {
            // Adjust candidate weight according to surrounding words
            CandidateContext cc = new CandidateContext(ctx, candidate, workdoc);
            // Called before any neighbouring word is read, so every lookup below sees the context
            // as AdjustForDate leaves it.
            cc.AdjustForDate();

            // Assigned only at the end, from the candidate's current text.
            string texttag;

            if (cc.WordBeforeCandidate1 != null)
            {
                // Presence flags guard each access to the second and third words; no fourth word
                // is consulted in this method.
                bool HasWordBeforeCandidate2 = cc.WordBeforeCandidate2 != null;
                bool HasWordBeforeCandidate3 = cc.WordBeforeCandidate3 != null;

                if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Matches("DATE", "DATO", "DATA") && cc.WordBeforeCandidate2.Matches("DUE", "PAYMENT", "FORFALLS", "FORFALDS"))
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (cc.WordBeforeCandidate1.Text == "DUE")
                {
                    // Exact Text comparison here rather than Matches; DUE alone gives 0.5, and DUE
                    // with DATE or PAYMENT as WordBeforeCandidate2 gives 0.7 in all.
                    candidate.Weight = candidate.Weight + 0.5;
                    if (HasWordBeforeCandidate2)
                    {
                        if (cc.WordBeforeCandidate2.Matches("DATE", "PAYMENT"))
                        {
                            candidate.Weight = candidate.Weight + 0.2;
                        }
                    }
                }
                else if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Text == "DATUM")
                {
                    // FALLIG or FAELLIG as second word adds 0.7; otherwise the three-word form
                    // with ZU as second and FALLIG or FAELLIG as third gives the same 0.7.
                    if (cc.WordBeforeCandidate2.Matches("FALLIG", "FAELLIG"))
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                    else if (HasWordBeforeCandidate3)
                    {
                        if (cc.WordBeforeCandidate2.Text == "ZU")
                        {
                            if (cc.WordBeforeCandidate3.Matches("FALLIG", "FAELLIG"))
                            {
                                candidate.Weight = candidate.Weight + 0.7;
                            }
                        }
                    }
                }
                else if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Text == "WITHIN")
                {
                    // WITHIN needs DUE as second word; without it this branch is still the one
                    // taken and adds nothing.
                    if (cc.WordBeforeCandidate2.Text == "DUE")
                    {
                        candidate.Weight = candidate.Weight + 0.5;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("SPATESTENS", "SPAETESTENS"))
                {
                    candidate.Weight = candidate.Weight + 0.5;
                    // SPATESTENS alone adds 0.5; with BIS and ZAHLBAR as second and third words
                    // the total is 0.7.
                    if (HasWordBeforeCandidate2 && HasWordBeforeCandidate3)
                    {
                        if (cc.WordBeforeCandidate2.Text == "BIS" && cc.WordBeforeCandidate3.Text == "ZAHLBAR")
                        {
                            candidate.Weight = candidate.Weight + 0.2;
                        }
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("FALLIGKEIT", "FAELLIGKEIT", "FAILIGKEIT"))
                {
                    candidate.Weight = candidate.Weight + 0.5;
                }
                else if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Text == "AM")
                {
                    // AM with FALLIG or SPATESTENS adds 0.5, while AM, IST and FAELLIGKEIT or
                    // FALLIGKEIT across three words adds 0.7.
                    if (cc.WordBeforeCandidate2.Matches("FALLIG", "SPATESTENS", "SPAETESTENS"))
                    {
                        candidate.Weight = candidate.Weight + 0.5;
                    }
                    else if (HasWordBeforeCandidate3)
                    {
                        if (cc.WordBeforeCandidate2.Text == "IST" && cc.WordBeforeCandidate3.Matches("FAELLIGKEIT", "FALLIGKEIT"))
                        {
                            candidate.Weight = candidate.Weight + 0.7;
                        }
                    }
                }
                else if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Text == "BIS" && cc.WordBeforeCandidate2.Matches("ZAHLBAR", "NETTO", "ZAHLUNG", "ZAHLUNGEN"))
                {
                    // BIS alone earns nothing; it needs ZAHLBAR, NETTO, ZAHLUNG or ZAHLUNGEN as
                    // second word.
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (cc.WordBeforeCandidate1.Text == "NETTO")
                {
                    // NETTO as WordBeforeCandidate1 adds 0.5 on its own, without any further word.
                    candidate.Weight = candidate.Weight + 0.5;
                }
                else if (cc.WordBeforeCandidate1.Matches("FORFALLSDATO", "DUEDATE", "FORFALL",
                                                        "ERAPAIVA", "DATEDUE", // fi
                                                        "ECHEANCE", "DECHEANCE", "ECH", "REGLEMENT",
                                                        "SCADENZA", "SCADENZE", // it
                                                        "FORFALLODATUM", "FORFALLODAG", "ERAPVM", "NETTOERAPAIVA", "FORFDATO", "BETALINGSFRIST", "NETTOERAPVM", "ERAPV",
                                                        "VENCIMENTO", "VENCIMIENTO", // es, pt
                                                        "BETALINGSTERMIJN",
                                                        "ZAHLUNGSDATUM", // de
                                                        "FORFALDSDATO", "FALLIGKEITSDATUM", "VERVALDATUM", "PLATNEDO", "PTATNEDO", "SPLATNOSTI", "VENCE", "ERAPAIVAMAARA",
                                                        "ZAHLUNGSZIEL", // de
                                                        "FALLIGKEITSTERMIN", "FALLDATUM",
                                                        "VERFALLSTAG", "INVOICEDUEDATE",
                                                        "WMNKHRBKAMHND", "WMNTIIFKHRBKAMHND", "RBSUEPHLND", "WMNKHRBKAMPHND", "WMNKHRBTAMPHNT"))
                {
                    // Single words that name the due date by themselves earn 0.7 with no neighbour
                    // needed.
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (cc.WordBeforeCandidate1.Matches("NETTOPAIVA", "BEFORE"))
                {
                    candidate.Weight = candidate.Weight + 0.6;
                }
                else if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Text == "AU" && cc.WordBeforeCandidate2.Matches("VIREMENT", "ECHEANCE"))
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordBeforeCandidate2 && HasWordBeforeCandidate3 && cc.WordBeforeCandidate1.Text == "TILLHANDA" && cc.WordBeforeCandidate2.Text == "OSS" && cc.WordBeforeCandidate3.Text == "BETALNING")
                {
                    // All three words must equal their literals exactly, compared through Text.
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Text == "SENEST" && cc.WordBeforeCandidate2.Text == "BETALES")
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Matches("BY", "VOOR", "DO") && cc.WordBeforeCandidate2.Matches("DUE", "BETALEN", "PLATNE", "PTATNE"))
                {
                    // BY, VOOR or DO needs DUE, BETALEN, PLATNE or PTATNE as second word; either
                    // word alone gives nothing in this branch.
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (cc.WordBeforeCandidate1.Matches("PLATNOSCI", "PTATNOSCI", "PTATN", "PLATN", "PAYMENT", "ZAPLATY", "ZAPTATY"))
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Matches("NETTOBETRAG", "RECHNUNGSBETRAG") && cc.WordBeforeCandidate2.Text == "FALLIGKEITSDATUM")
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordBeforeCandidate2 && HasWordBeforeCandidate3 && cc.WordBeforeCandidate1.Text == "ZUM" && cc.WordBeforeCandidate2.Text == "BIS")
                {
                    // ZUM and BIS as the first two words need a third: ZAHLBAR, RECHNUNGSBETRAG,
                    // SPATESTENS, SPAETESTENS, BEZAHLEN or KONTO add 0.7, TAGE only 0.5, anything
                    // else nothing.
                    if (cc.WordBeforeCandidate3.Matches("ZAHLBAR", "RECHNUNGSBETRAG", "SPATESTENS", "SPAETESTENS", "BEZAHLEN", "KONTO"))
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                    else if (cc.WordBeforeCandidate3.Text == "TAGE")
                    {
                        candidate.Weight = candidate.Weight + 0.5;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("MATURITY", "DELINQUENT"))
                {
                    candidate.Weight = candidate.Weight + 0.5;
                }
                else if (cc.WordBeforeCandidate1.Text == "ZAHLBAR")
                {
                    // ZAHLBAR alone as WordBeforeCandidate1 adds 0.6, less than the 0.7 for the
                    // ZUM BIS ZAHLBAR chain.
                    candidate.Weight = candidate.Weight + 0.6;
                }
                else if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Text == "FATTURA" && cc.WordBeforeCandidate2.Text == "SCADENZA") // it
                {
                    candidate.Weight = candidate.Weight + 0.6;
                }
                else if (HasWordBeforeCandidate2 && HasWordBeforeCandidate3 && cc.WordBeforeCandidate1.Text == "DNIA" && cc.WordBeforeCandidate2.Text == "DO" && cc.WordBeforeCandidate3.Text == "PLATNOSCI") // polish
                {
                    candidate.Weight = candidate.Weight + 0.6;
                }
                else if (HasWordBeforeCandidate2 && HasWordBeforeCandidate3 && cc.WordBeforeCandidate1.Text == "IIIIWWWWDDDDBBBB" && cc.WordBeforeCandidate2.Text == "HHHHPPPPMMMMBBBB" && cc.WordBeforeCandidate3.Text == "KKKKRRRRVVVVBBBB")
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordBeforeCandidate2 && cc.WordBeforeCandidate1.Matches("HHHHPPPPMMMMBBBB", "AAAAYYYYEEEECCCC"))
                {
                    // The three-word chain is tried before the two-word one; both add 0.7.
                    if (HasWordBeforeCandidate3 && cc.WordBeforeCandidate2.Text == "JJJJBBBBNNNNBBBB" && cc.WordBeforeCandidate3.Text == "FFFFGGGGLLLLBBBB")
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                    else if (cc.WordBeforeCandidate2.Text == "FFFFGGGGLLLLBBBB")
                    {
                        candidate.Weight = candidate.Weight + 0.7;
                    }
                }
            }

            // Check above candidate
            if (cc.WordAboveCandidate1 != null)
            {
                // Only the second word above is looked up; unlike the before-checks there is no
                // third.
                bool HasWordAboveCandidate2 = cc.WordAboveCandidate2 != null;

                // First matching branch only; boosts run from 0.5 for FALLIG alone to 0.7 for the
                // named due-date labels.
                if (cc.WordAboveCandidate1.Matches("FORFALLSDATO", "FORFALL",
                                                                      "ERAPAIVA", "ECHEANCE",
                                                                      "SCADENZA", "SCADENZE", // it
                                                                      "FORFALLODATUM", "FORFALLODAG", "NETTOERAPAIVA", "ERAPVM",
                                                                      "FALLDATUM", "WMNKHRBKAMHND", "WMNTIIFKHRBKAMHND", "BETALINGSFRIST",
                                                                      "VENCIMENTO", "VENCIMIENTO", // es, pt
                                                                      "FALLIGKEITSDATUM", "VERVALDATUM", "NETTOERAPVM", "VENCE", "FALLIGKEITSDATUM",
                                                                      "FALLIGKELTSDATUM", "ZAHLUNGSTERMIN", "FALLIGKEITSTERMIN", "WMNKHRBTAMPHNT"))
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordAboveCandidate2 && cc.WordAboveCandidate1.Text == "LASKUN" && cc.WordAboveCandidate2.Text == "ERAPAIVA") // fi
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordAboveCandidate2 && cc.WordAboveCandidate1.Text == "FECHA" && cc.WordAboveCandidate2.Matches("VENCIMENTO", "VENCIMIENTO", "VENCE")) // es
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordAboveCandidate2 && cc.WordAboveCandidate1.Matches("DATE", "DATA") && cc.WordAboveCandidate2.Matches("DECHEANCE", "ECHEANCE", "REGLEMENT", "VENC")) // fr, it
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordAboveCandidate2 && cc.WordAboveCandidate1.Matches("PAIEMENT", "PAYMENT") && cc.WordAboveCandidate2.Matches("DATE", "DUE"))
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordAboveCandidate2 && cc.WordAboveCandidate1.Matches("DUE", "DAE") && cc.WordAboveCandidate2.Matches("DATE", "DATA"))
                {
                    candidate.Weight = candidate.Weight + 0.7;
                }
                else if (HasWordAboveCandidate2 && cc.WordAboveCandidate1.Text == "NET" && cc.WordAboveCandidate2.Text == "DUE")
                {
                    candidate.Weight = candidate.Weight + 0.6;
                }
                else if (HasWordAboveCandidate2 && cc.WordAboveCandidate1.Text == "INVOICE" && cc.WordAboveCandidate2.Text == "DUE")
                {
                    candidate.Weight = candidate.Weight + 0.6;
                }
                else if (cc.WordAboveCandidate1.Text == "FALLIG")
                {
                    // FALLIG above adds 0.5, less than the 0.6 it earns when it follows the
                    // candidate.
                    candidate.Weight = candidate.Weight + 0.5;
                }
            }

            // Independent of the before and above checks, so FALLIG after the candidate adds 0.6
            // on top of any label bonus.
            if (cc.WordFollowingCandidate != null)
            {
                if (cc.WordFollowingCandidate.Text == "FALLIG")
                {
                    candidate.Weight = candidate.Weight + 0.6;
                }
            }

            // The prefixes are checked in the original text, which never got the cleaning done in
            // PostEvaluate. Only FALLIGAM earns a bonus, because it already says "due on". The
            // spelling with an umlaut is handled the same way.
            texttag = candidate.Text.ToUpper();
            // At most one prefix is cut, using the lengths of the literals: 5 for ISTAM, 6 for
            // BISZUM and 8 for either FALLIGAM spelling, so a text of FALLIGAM followed by the
            // date keeps just the date.
            if (texttag.Left(5) == "ISTAM")
            {
                candidate.Remove(0, 5);
            }
            else if (texttag.Left(6) == "BISZUM")
            {
                candidate.Remove(0, 6);
            }
            else if (texttag.Left(8) == "FALLIGAM" || texttag.Left(8) == "FÄLLIGAM")
            {
                candidate.Remove(0, 8);
                candidate.Weight = candidate.Weight + 0.7;
            }
        }
    }
}
