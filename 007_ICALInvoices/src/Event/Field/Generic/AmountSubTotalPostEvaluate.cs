/*
 * Re-weights the candidate values for an invoice subtotal by reading the words around each one.
 * After RemoveCandidatesFromBackingSheets runs, PostEvaluate tries a set of fixed nota fiscal
 * labels through NotaFiscal and stops at the first that reports success. Otherwise each candidate
 * gets its own CandidateContext, and a fixed sequence of checks changes its weight in place: the
 * label before it, further label sets, the label above it, a unit after it, its whole line, and
 * finally amount tests. A weight of exactly 0.1 is the demoted value that the later label-set
 * checks skip. Candidates labelled taxable and non-taxable are collected so that a single pair can
 * be summed into the document data's AggregateSubTotal, and AdjustWeights runs last over the whole
 * list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Numbers;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// Post-evaluation handler that works on weights the candidates already carry. It adds bonuses
    /// for labels that read as a net or pre-tax sum, and it resets to 0.1 for labels that point to
    /// other amounts. Every check method mutates the candidate in place and returns nothing, so the
    /// order in which PostEvaluate calls them decides which adjustment wins.
    /// </summary>
    public class AmountSubTotalPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        /// <summary>
        /// Created once per handler and reused for every candidate; PostEvaluate asks it for each
        /// candidate's pre-cleaned amount text before any weighting happens.
        /// </summary>
        private readonly CandidateCleaner candidateCleaner;

        /// <summary>
        /// The same context is handed to the base class, and its currency lookup feeds the cleaner,
        /// so ctx.CurrencyLookup must be usable when the handler is constructed.
        /// </summary>
        public AmountSubTotalPostEvaluate(ProjectContext ctx)
            : base(ctx)
        {
            candidateCleaner = new CandidateCleaner(ctx.CurrencyLookup);
        }

        /// <summary>
        /// Entry point for one document. It mutates the weights of the candidates in candidateList
        /// and may write AggregateSubTotal into the document data. It returns early, leaving all
        /// per-candidate scoring undone, when one of the conditional nota fiscal labels is handled.
        /// </summary>
        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // Runs before the document wrapper is built and before any scoring, so every later
            // step sees the list as this call leaves it.
            RemoveCandidatesFromBackingSheets(workdoc, candidateList);

            // The wrapper supplies the Conditions tested next and the workdoc Id used by the
            // parsing settings further down.
            var doc = new InvoiceDocument(ctx, workdoc);

            // With no conditions the conditional nota fiscal labels are not tried at all, and the
            // method goes straight to the BASE DE CALCULO attempt and the general scoring.
            if (doc.Conditions != null)
            {
                if (doc.Conditions.NotaFiscal)
                {
                    // The labels are tried in this fixed order, and the first call that returns
                    // true ends PostEvaluate, so the loop, the taxable sum and AdjustWeights are
                    // all skipped for that document. A new label must be placed where its priority
                    // among the others is wanted.
                    if (this.NotaFiscal(candidateList, doc, "VALOR TOTAL DOS PRODUTOS", 4, 0.1, 80))
                        return;
                    if (this.NotaFiscal(candidateList, doc, "VALOR TOTAL DE PRODUTOS", 4, 0.1, 80))
                        return;
                    if (this.NotaFiscal(candidateList, doc, "VALOR TOTAL DOS SERVICOS", 4, 0.1, 80))
                        return;
                    if (this.NotaFiscal(candidateList, doc, "VALOR TOTAL DO SERVICO", 4, 0.1, 80))
                        return;
                    if (this.NotaFiscal(candidateList, doc, "VALOR DOS SERVICOS", 3, 0.1, 80))
                        return;
                    if (this.NotaFiscal(candidateList, doc, "VALOR DOS PRODOTOS", 4, 0.1, 80))
                        return;
                }
            }
            // This attempt runs whether or not the conditions flag a nota fiscal. Its return value
            // is not checked, so the scoring below continues after it either way.
            this.NotaFiscal(candidateList, doc, "BASE DE CALCULO", 3, 0.1, 80);     //- Brazil

            // Filled only by the SOUMIS and IMPONIBILE branch of CheckWordsBefore: a label whose
            // third word back is NON goes to nonTaxable, any other goes to taxable. Both lists
            // exist for this call only.
            List<ICandidate> taxable = new List<ICandidate>();
            List<ICandidate> nonTaxable = new List<ICandidate>();

            // The loop indexes the list directly, so it covers every candidate left after the
            // earlier removal step. Each candidate is scored independently of the others.
            for (var x = 0; x < candidateList.Count; x++)
            {
                ICandidate c = candidateList[x];
                // Saved before any check, so the tie-breaker at the end of the loop can tell
                // whether this pass raised the weight.
                double origWeight = c.Weight;
                // A fresh context is built per candidate, and checks may change its words
                // (CheckHunSlov rewrites the words before the candidate), so nothing carries over
                // between candidates. The settings pair the pattern H.S.T. with the result HST,
                // the form the tax word lists in CheckWordsBefore test for.
                CandidateContext cc = new CandidateContext(ctx, c, workdoc, new CandidateContextSettings(new[] { new PreservingSequenceSettings { Pattern = "H.S.T.", Result = "HST" } }));

                // Captured before InsertMissingDecimal runs. The non-amount and zero tests at the
                // end of the loop look at this text, not at the candidate as later changed.
                string amt = candidateCleaner.PreCleanAmount(workdoc, c);

                this.InsertMissingDecimal(c, workdoc);

                // The order of these calls matters. CheckWordsBefore runs first and may set the
                // weight to 0.1, and each check from CheckBaltics to CheckCJKT returns at once
                // when the weight is exactly 0.1, so a reset here shuts all six out.
                // CheckWordsAbove has no such guard and can still add to a reset weight. For
                // example, a candidate after FREIGHT is set to 0.1 here, and the six checks that
                // follow leave it alone.
                CheckWordsBefore(c, cc, taxable, nonTaxable);
                CheckBaltics(c, workdoc, cc);
                CheckNordics(c, workdoc, cc);
                CheckHunSlov(c, workdoc, cc);
                CheckTurkish(c, workdoc, cc);
                CheckRussian(c, workdoc, cc);
                CheckCJKT(c, workdoc, cc);
                CheckWordsAbove(c, cc, workdoc);

                // A KG right after the value marks it as a weight. This reset overrides every
                // bonus given so far, though CheckLineText can still add to it.
                if (cc.WordFollowingCandidate != null && cc.WordFollowingCandidate.Matches("KG"))
                {
                    c.Weight = 0.1;
                }

                // Runs after the KG test and has no 0.1 guard, so its line-text bonuses apply to
                // reset candidates too.
                CheckLineText(c, cc);

                // These two tests come last, so a value that is not an amount, or whose
                // pre-cleaned text is numeric and equal to zero, ends at 0.1 whatever the label
                // checks added.
                if (IsNotAmountCandidate(amt))
                {
                    c.Weight = 0.1;
                }
                else if (StringUtils.IsNumeric(amt, false) && StringUtils.ToDouble(amt, false) == 0.00)
                {
                    c.Weight = 0.1;
                }

                // Tie-breaker for strong candidates whose weight rose in this pass: Left divided
                // by ten thousand is added, favouring values further right. For example, two
                // candidates both at 0.9 with Left 1200 and 300 end at 1.02 and 0.93. A candidate
                // whose weight did not rise above its starting value gets nothing, even when it is
                // above 0.4.
                if (c.Weight > 0.4 && c.Weight > origWeight) c.Weight += c.Left / 10000f;
            }

            // The aggregate is computed only when exactly one taxable and exactly one non-taxable
            // candidate were labelled. With none, or with two or more of either kind, nothing is
            // written.
            if (taxable.Count == 1 && nonTaxable.Count == 1)
            {
                // Both texts are parsed with general number settings tied to this workdoc's Id,
                // not with the candidate cleaner used in the loop.
                Amount ta = AmountUtils.Parse(taxable[0].Text, new NumberParsingSettings(ParserType.GeneralNumbers, doc.Workdoc.Id));
                Amount nta = AmountUtils.Parse(nonTaxable[0].Text, new NumberParsingSettings(ParserType.GeneralNumbers, doc.Workdoc.Id));

                // A failed parse, or a value of zero or less on either side, leaves
                // AggregateSubTotal untouched.
                if (ta.HasValue && nta.HasValue && ta.Value > 0 && nta.Value > 0)
                {
                    // The sum is formatted with the invariant culture and two decimals; for
                    // example, 100.5 and 20 give 120.50. The # placeholder drops a leading zero,
                    // so a sum of 0.3 and 0.2 is written as .50.
                    ctx.GetDocumentData(workdoc).AggregateSubTotal = (ta.Value + nta.Value).ToString("#.00", CultureInfo.InvariantCulture);
                }
            }

            // Runs once after every candidate has been scored, so it sees the final weights,
            // including the position tie-breaker.
            AdjustWeights(candidateList, 0.5, 0.8, 0.1);
        }


        /// <summary>
        /// Scores a candidate by the words to its left, read outward: WordBeforeCandidate1 is the
        /// nearest word, and 2, 3 and 4 lie further back. The branches form one long else-if chain
        /// on the nearest word, so only the first matching label is acted on, and inside a branch
        /// the further words refine the change. Each change either adds to the current weight or
        /// resets it to 0.1. Nothing follows the chain, so every return only ends the method early.
        /// </summary>
        private void CheckWordsBefore(ICandidate candidate, CandidateContext cc, List<ICandidate> taxable, List<ICandidate> nonTaxable)
        {

            // Without a word to the left there is nothing to score, and the weight stays as it
            // came in.
            if (cc.WordBeforeCandidate1 == null) return;
            else if (cc.WordBeforeCandidate1.Matches("SUBTOTAL", "BRUTTOBETRAG", "NETTORECHNUNGSSUMME", "NETTOSUMME", "NETTOAUFTRAGSWERT", "ZWISCHENTOTAL","NETTOWARENWERT","POSITIONSSUMME","RECHUNGSNETTOBETRAG"))
            {
                // A direct subtotal label adds +0.5 to the incoming weight; for example, 0.3
                // becomes 0.8.
                candidate.Weight += 0.5;
                // ITEM or SHIPPING in front of the label undoes the bonus, but only when the
                // nearest word's text is exactly SUBTOTAL. The other labels in this list keep
                // their +0.5 in the same position.
                if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ITEM", "SHIPPING") && cc.WordBeforeCandidate1.Text.Equals("SUBTOTAL"))
                {
                    candidate.Weight = 0.1;
                    return;
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("WARENWERT", "HT", "SUBTOTAAL", "MONTANTHT", "NETTOBETRAG", "OSNOVA", "SKUPAJ", "BASISBEDRAG", "IMPOSABLE", "NETTOWERT", "HTVA"))
            {
                // Labels in this set score +0.5 without looking at the further words.
                candidate.Weight += 0.5;
                return;
            }
            else
                if (cc.WordBeforeCandidate1.Matches("TAXABLE", "ZAKLAD"))
                {
                    // The first +0.2 stays even when no further word matches. TOTAL TAXABLE or
                    // TOTAL NON TAXABLE bring the gain to +0.5.
                    candidate.Weight += 0.2;
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TOTAL"))
                    {
                        candidate.Weight += 0.3;
                        return;
                    }
                    else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("NON") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("TOTAL"))
                    {
                        candidate.Weight += 0.3;
                        return;
                    }
                }
                else
                    if (cc.WordBeforeCandidate1.Matches("FREIGHT", "ISS", "IRRF", "COFINS", "FEBRUARY", "KURS", "IBAN"))
                    {
                        // These labels name other amounts, so the weight is reset whatever it was
                        // before, rather than lowered by a fixed step.
                        candidate.Weight = 0.1;
                        return;
                    }
                    else
                        if (cc.WordBeforeCandidate1.Matches("TAX", "VAT", "MWST", "IVA", "MEHRWERTSTEUER", "UMSATZSTEUER", "BTW", "UMSATSSTEUER", "TVA", "IMPOSTA", "PDV",
                            "GST", "TAXES", "BTW", "MOMS", "DPH", "PVN", "PVM", "ΦΠΑ", "KDV", "HST", "TPS", "TVH", "TVP", "TVQ", "DDV", "MVA"))
                        {
                            // A tax word as the nearest label scores only when an exclusion word
                            // precedes it. EXCL VAT adds +0.5, and a SUM before that adds +0.2
                            // more, +0.7 in all.
                            if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("EXCLUDING", "EXC", "EXCL", "EXKLUSIV", "EXKL", "OHNE", "SANS", "HORS", "VOR", "EX", "BEFORE", "EKSKL", "ZONDER", "BEZ", "BE", "WITHOUT", "BREZ", "FARA", "VOOR", "EXEL", "ZZGL", "EKS", "FORE", "FÖRE"))
                            {
                                candidate.Weight += 0.5;
                                if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("SUM"))
                                {
                                    candidate.Weight += 0.2;
                                    return;
                                }
                            }
                            else
                                if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("SOUMIS", "IMPONIBILE"))
                                {
                                    // A tax word preceded by SOUMIS or IMPONIBILE adds +0.3 and
                                    // also records the candidate for the taxable sum in
                                    // PostEvaluate. NON SOUMIS TVA goes to nonTaxable, and SOUMIS
                                    // TVA goes to taxable.
                                    candidate.Weight += 0.3;
                                    if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("NON"))
                                    {
                                        nonTaxable.Add(candidate);
                                        return;
                                    }
                                    else
                                    {
                                        taxable.Add(candidate);
                                        return;
                                    }
                                }
                                else
                                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("CODE"))
                                    {
                                        // Under CODE, only the full sequence SOUMIS TVA CODE
                                        // before the tax word adds +0.3. Any other CODE label
                                        // leaves the weight unchanged instead of falling through
                                        // to the reset below.
                                        if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("TVA") && cc.WordBeforeCandidate4 != null && cc.WordBeforeCandidate4.Matches("SOUMIS"))
                                        {
                                            candidate.Weight += 0.3;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Any other tax word resets to 0.1, including one with no
                                        // word before it at all. A lone VAT directly before the
                                        // value therefore counts against the candidate.
                                        candidate.Weight = 0.1;
                                        return;
                                    }

                        }
                        else if (cc.WordBeforeCandidate1.Matches("IMPONIBILE", "IMPONIBLE"))
                        {
                            // IMPONIBILE alone adds +0.5, and BASE IMPONIBILE adds +0.3 more, +0.8
                            // in all.
                            candidate.Weight += 0.5;
                            if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("BASE"))
                            {
                                candidate.Weight += 0.3;
                                return;
                            }
                        }
                        else
                            if (cc.WordBeforeCandidate1.Matches("COUNTYTAX", "STATETAX", "TELEPHONE", "FACSIMILIE", "FAX", "TEL", "RETENCION", "RETENCIN", "RETENCIDN", "DAY", "DAG", "KG", "GEWICHT", "UEBERTRAG", "UBERTRAG"))
                            {
                                // Tax-office, phone, fax, day and weight labels reset to 0.1, so
                                // numbers next to them cannot compete.
                                candidate.Weight = 0.1;
                                return;
                            }
                            else
                                if (cc.WordBeforeCandidate1.Matches("ARTICOLI", "ARTICLES"))
                                {
                                    // ARTICOLI or ARTICLES count only after TOTALE or TOTAL; alone
                                    // they leave the weight as is.
                                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TOTALE", "TOTAL"))
                                    {
                                        candidate.Weight += 0.4;
                                        return;
                                    }
                                }
                                else
                                    if (cc.WordBeforeCandidate1.Matches("TAXIBILA", "NETAXIBILA"))
                                    {
                                        // Either label needs SUMA before it to score +0.3.
                                        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("SUMA"))
                                        {
                                            candidate.Weight += 0.3;
                                            return;
                                        }
                                    }
                                    else
                                        if (cc.WordBeforeCandidate1.Matches("AMOUNT")) //English
                                        {
                                            // AMOUNT alone scores nothing. SALES AMOUNT and its
                                            // siblings add +0.5, SUB TOTAL AMOUNT adds +0.5, and
                                            // NET AMOUNT adds +0.3. TOTAL AMOUNT without SUB
                                            // leaves the weight unchanged.
                                            if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("SALES", "SALE", "MERCHANDISE"))
                                            {
                                                candidate.Weight += 0.5;
                                                return;
                                            }
                                            else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TOTAL"))
                                            {
                                                if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("SUB"))
                                                {
                                                    candidate.Weight += 0.5;
                                                    return;
                                                }
                                            }
                                            else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("NET"))
                                            {
                                                candidate.Weight += 0.3;
                                                return;
                                            }
                                        }
                                        else
                                            if (cc.WordBeforeCandidate1.Matches("SALES"))
                                            {
                                                // Only NET SALES scores here, for +0.3.
                                                if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("NET"))
                                                {
                                                    candidate.Weight += 0.3;
                                                    return;
                                                }
                                            }
                                            else
                                                if (cc.WordBeforeCandidate1.Matches("WAREN"))
                                                {
                                                    // Only SUMME WAREN scores, for +0.4.
                                                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("SUMME"))
                                                    {
                                                        candidate.Weight += 0.4;
                                                        return;
                                                    }
                                                }
                                                else
                                                    if (cc.WordBeforeCandidate1.Matches("MERCHANDISE"))
                                                    {
                                                        // MERCHANDISE alone adds a small +0.15, whatever
                                                        // precedes it.
                                                        candidate.Weight += 0.15;
                                                        return;
                                                    }
                                                    else
                                                        if (cc.WordBeforeCandidate1.Matches("PRODUITS"))
                                                        {
                                                            // PRODUITS scores +0.3 only when HT precedes it.
                                                            if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("HT"))
                                                            {
                                                                candidate.Weight += 0.3;
                                                                return;
                                                            }
                                                        }
                                                        else
                                                            if (cc.WordBeforeCandidate1.Matches("TOTAL", "TOTALS", "OTAL", "TOTAAL"))
                                                            {
                                                                // Every TOTAL label first gets +0.1, and the further
                                                                // word decides the rest. SUB TOTAL reaches +0.6,
                                                                // GOODS TOTAL or NET TOTAL reaches +0.3, and a tax
                                                                // word such as VAT TOTAL resets to 0.1. Any other
                                                                // word keeps the +0.1.
                                                                candidate.Weight += 0.1;
                                                                if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("SUB", "SOUS"))
                                                                {
                                                                    candidate.Weight += 0.5;
                                                                    return;
                                                                }
                                                                else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("MERCHANDISE", "GOODS", "LINES", "LINE", "ITEMS", "TAXABLE", "ITEM", "NET"))
                                                                {
                                                                    candidate.Weight += 0.2;
                                                                    return;
                                                                }
                                                                else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TAX", "VAT", "MWST", "IVA", "MEHRWERTSTEUER", "UMSATZSTEUER", "BTW", "UMSATSSTEUER", "TVA", "IMPOSTA", "PDV",
                                                                    "GST", "TAXES", "BTW", "MOMS", "DPH", "PVN", "PVM", "HST", "TPS", "TVH", "QST", "TVP", "TVQ", "PST", "MVA"))
                                                                {
                                                                    candidate.Weight = 0.1;
                                                                    return;
                                                                }
                                                            }
                                                            else if (cc.WordBeforeCandidate1.Matches("INTERMEDIAIRE", "INTERMEDIATE", "MERCADORIA"))
                                                            {
                                                                // Needs TOTAL or MONTANT before it to add +0.4.
                                                                if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TOTAL", "MONTANT"))
                                                                {
                                                                    candidate.Weight += 0.4;
                                                                    return;
                                                                }
                                                            }
                                                            else
                                                                if (cc.WordBeforeCandidate1.Matches("VARUVARDE"))
                                                                {
                                                                    // Scores +0.3 without checking further words. The
                                                                    // same word is also in a CheckNordics list that adds
                                                                    // +0.5, so a candidate after it gains +0.8 overall.
                                                                    candidate.Weight += 0.3;
                                                                    return;
                                                                }
                                                                else
                                                                    if (cc.WordBeforeCandidate1.Matches("PRICE"))
                                                                    {
                                                                        // TOTAL ITEM PRICE or TOTAL ITEMS PRICE adds +0.2;
                                                                        // PRICE alone is ignored.
                                                                        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ITEM", "ITEMS") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("TOTAL"))
                                                                        {
                                                                            candidate.Weight += 0.2;
                                                                            return;
                                                                        }
                                                                    }
                                                                    else if (cc.WordBeforeCandidate1.Matches("NETTO"))
                                                                    {
                                                                        // NETTO scores only with one of these words before
                                                                        // it, and then adds +0.6, as in GESAMT NETTO.
                                                                        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("KWOTA", "GESAMT", "TOTAAL", "TOTAL", "TOTALE", "BETRAG", "BEDRAG"))
                                                                        {
                                                                            candidate.Weight += 0.6;
                                                                            return;
                                                                        }
                                                                    }
                                                                    else
                                                                        if (cc.WordBeforeCandidate1.Matches("BASE"))   //Italian - Tax Base
                                                                        {
                                                                            // BASE alone adds +0.1. A BASE followed by
                                                                            // IMPONIBILE is caught by the IMPONIBILE branch
                                                                            // instead, where it is worth +0.8.
                                                                            candidate.Weight += 0.1;
                                                                            return;
                                                                        }
                                                                        else
                                                                            if (cc.WordBeforeCandidate1.Matches("OGOLEN", "OGDIEM"))
                                                                            {
                                                                                // Both words need NETTO before them to add +0.4.
                                                                                if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("NETTO"))
                                                                                {
                                                                                    candidate.Weight += 0.4;
                                                                                    return;
                                                                                }
                                                                            }
                                                                            else
                                                                                if (cc.WordBeforeCandidate1.Matches("PRODUCT", "WAARDE", "PARZIALE"))
                                                                                {
                                                                                    // These need TOTAL, TOTALE or TOT before them to add
                                                                                    // +0.2.
                                                                                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TOTAL", "TOTALE", "TOT"))
                                                                                    {
                                                                                        candidate.Weight += 0.2;
                                                                                        return;
                                                                                    }
                                                                                }
                                                                                else
                                                                                    if (cc.WordBeforeCandidate1.Matches("CHARGES"))
                                                                                    {
                                                                                        // A shipping, delivery or freight charge resets to
                                                                                        // 0.1, while TOTAL CHARGES adds +0.4. Any other
                                                                                        // CHARGES label is left alone.
                                                                                        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("SHIPPING", "DELIVERY", "FREIGHT"))
                                                                                        {
                                                                                            candidate.Weight = 0.1;
                                                                                            return;
                                                                                        }
                                                                                        else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TOTAL"))
                                                                                        {
                                                                                            candidate.Weight += 0.4;
                                                                                            return;
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                        if (cc.WordBeforeCandidate1.Matches("DEBITOS"))
                                                                                        {
                                                                                            // Only TOTAL DEBITOS scores, for +0.4.
                                                                                            if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TOTAL"))
                                                                                            {
                                                                                                candidate.Weight += 0.4;
                                                                                                return;
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                            if (cc.WordBeforeCandidate1.Matches("SUMMA"))
                                                                                            {
                                                                                                // SUMMA adds +0.2 whatever precedes it. CheckNordics
                                                                                                // adds a further +0.6 when VEROTON precedes it.
                                                                                                candidate.Weight += 0.2;
                                                                                                return;
                                                                                            }
                                                                                            else
                                                                                                if (cc.WordBeforeCandidate1.Matches("BEDRAG", "ERTEK", "BETRAG"))
                                                                                                {
                                                                                                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("NETTO"))
                                                                                                    {
                                                                                                        // NETTO BEDRAG and its siblings add +0.7, the
                                                                                                        // largest single step in this chain after the +1 for
                                                                                                        // VALOR DOS SERVICOS.
                                                                                                        candidate.Weight += 0.7;
                                                                                                        return;
                                                                                                    }
                                                                                                }
                                                                                                else
                                                                                                    if (cc.WordBeforeCandidate1.Matches("WARENWERT"))
                                                                                                    {
                                                                                                        candidate.Weight += 0.3;
                                                                                                        return;
                                                                                                    }
                                                                                                    else
                                                                                                        if (cc.WordBeforeCandidate1.Matches("BASIS"))
                                                                                                        {
                                                                                                            // BASIS adds +0.2, and BELASTB before it adds +0.2
                                                                                                            // more.
                                                                                                            candidate.Weight += 0.2;
                                                                                                            if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("BELASTB")) //German Basisbelastbar
                                                                                                            {
                                                                                                                candidate.Weight += 0.2;
                                                                                                                return;
                                                                                                            }
                                                                                                        }
                                                                                                        else
                                                                                                            if (cc.WordBeforeCandidate1.Matches("SUM", "SUMME"))
                                                                                                            {
                                                                                                                // SUM or SUMME counts only when it is the sole word
                                                                                                                // found to the left. A SUM with any word before it,
                                                                                                                // such as TAX SUM, leaves the weight unchanged.
                                                                                                                if (cc.WordBeforeCandidate2 == null) //No second word before candidate
                                                                                                                {
                                                                                                                    candidate.Weight += 0.3;
                                                                                                                    return;
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                                if (cc.WordBeforeCandidate1.Matches("POSITIONEN", "POSITIONER", "POSITIONS", "ITEMS", "POSICIONES"))
                                                                                                                {
                                                                                                                    // Item-count labels score +0.6 when a sum word
                                                                                                                    // precedes them, as in TOTAL ITEMS, or in the
                                                                                                                    // three-word form SOMME DES POSITIONS.
                                                                                                                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("GESAMTSUMME", "SUMME", "SUM", "TOTAL", "GESAMTWERT"))
                                                                                                                    {
                                                                                                                        candidate.Weight += 0.6;
                                                                                                                        return;
                                                                                                                    }
                                                                                                                    else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("DES") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("SOMME"))
                                                                                                                    {
                                                                                                                        candidate.Weight += 0.6;
                                                                                                                        return;
                                                                                                                    }
                                                                                                                }
                                                                                                                else
                                                                                                                    if (cc.WordBeforeCandidate1.Matches("CONCEPTO"))
                                                                                                                    {
                                                                                                                        // Only TOTAL CONCEPTO scores, for +0.3.
                                                                                                                        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TOTAL"))
                                                                                                                        {
                                                                                                                            candidate.Weight += 0.3;
                                                                                                                            return;
                                                                                                                        }
                                                                                                                    }
                                                                                                                    else
                                                                                                                        if (cc.WordBeforeCandidate1.Matches("GESAMT"))
                                                                                                                        {
                                                                                                                            // Only NETTOWERT GESAMT scores, for +0.4.
                                                                                                                            if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("NETTOWERT"))
                                                                                                                            {
                                                                                                                                candidate.Weight += 0.4;
                                                                                                                                return;
                                                                                                                            }
                                                                                                                        }
                                                                                                                        else
                                                                                                                            if (cc.WordBeforeCandidate1.Matches("EXCLUDED"))
                                                                                                                            {
                                                                                                                                // Needs the full phrase TOTAL VAT EXCLUDED to add
                                                                                                                                // +0.3.
                                                                                                                                if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("VAT") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("TOTAL"))
                                                                                                                                {
                                                                                                                                    candidate.Weight += 0.3;
                                                                                                                                    return;
                                                                                                                                }
                                                                                                                            }
                                                                                                                            else
                                                                                                                                if (cc.WordBeforeCandidate1.Matches("NETO"))
                                                                                                                                {
                                                                                                                                    // A NETO preceded by one of these words resets to
                                                                                                                                    // 0.1. Any other NETO is left unchanged here, and
                                                                                                                                    // CheckBaltics then adds +0.5 for it because it is
                                                                                                                                    // not at 0.1.
                                                                                                                                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("VENCIMENTO", "VENCIMIENTO"))
                                                                                                                                    {
                                                                                                                                        candidate.Weight = 0.1;
                                                                                                                                        return;
                                                                                                                                    }
                                                                                                                                }
                                                                                                                                else
                                                                                                                                    if (cc.WordBeforeCandidate1.Matches("SERVICOS", "SERVIQOS", "SERVIGOS"))
                                                                                                                                    {
                                                                                                                                        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("DOS")
                                                                                                                                                && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("VALOR"))
                                                                                                                                        {
                                                                                                                                            // The phrase VALOR DOS SERVICOS adds a full +1. That
                                                                                                                                            // alone lifts a candidate past the 0.4 bar of the
                                                                                                                                            // position tie-breaker in PostEvaluate.
                                                                                                                                            candidate.Weight += 1;
                                                                                                                                            return;
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                    else
                                                                                                                                        if (cc.WordBeforeCandidate1.Matches("PRESTADOS"))
                                                                                                                                        {
                                                                                                                                            if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("SERVICOS", "SERVIQOS"))
                                                                                                                                            {
                                                                                                                                                // SERVICOS PRESTADOS adds +0.6.
                                                                                                                                                candidate.Weight += 0.6;
                                                                                                                                                return;
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                        else
                                                                                                                                            if (cc.WordBeforeCandidate1.Matches("ZWISCHENSUMME"))
                                                                                                                                            {
                                                                                                                                                // Adds +0.2 without looking at further words.
                                                                                                                                                candidate.Weight += 0.2;
                                                                                                                                                return;
                                                                                                                                            }
                                                                                                                                            else
                                                                                                                                                if (cc.WordBeforeCandidate1.Matches("NET", "NETT"))
                                                                                                                                                {
                                                                                                                                                    // NET starts at +0.3. CARRIAGE, EACH, POIDS or KG
                                                                                                                                                    // before it reset to 0.1, and TOTAL NET or GESAMT
                                                                                                                                                    // NET reach +0.5.
                                                                                                                                                    candidate.Weight += 0.3;
                                                                                                                                                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("CARRIAGE", "EACH", "POIDS", "KG"))
                                                                                                                                                    {
                                                                                                                                                        candidate.Weight = 0.1;
                                                                                                                                                        return;
                                                                                                                                                    }
                                                                                                                                                    else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TOTAL", "GESAMT"))
                                                                                                                                                    {
                                                                                                                                                        candidate.Weight += 0.2;
                                                                                                                                                        return;
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                                else
                                                                                                                                                    if (cc.WordBeforeCandidate1.Matches("VALUE"))
                                                                                                                                                    {
                                                                                                                                                        // VALUE needs NET or GOODS before it for +0.2. A
                                                                                                                                                        // third word ITEM takes 0.1 back, so ITEM NET VALUE
                                                                                                                                                        // nets +0.1. No third word adds 0.1 more, so NET
                                                                                                                                                        // VALUE alone nets +0.3. Any other third word keeps
                                                                                                                                                        // the +0.2.
                                                                                                                                                        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("NET", "GOODS"))
                                                                                                                                                        {
                                                                                                                                                            candidate.Weight += 0.2;
                                                                                                                                                            if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("ITEM"))
                                                                                                                                                            {
                                                                                                                                                                candidate.Weight -= 0.1;
                                                                                                                                                                return;
                                                                                                                                                            }
                                                                                                                                                            else if (cc.WordBeforeCandidate3 == null)
                                                                                                                                                            {
                                                                                                                                                                candidate.Weight += 0.1;
                                                                                                                                                                return;
                                                                                                                                                            }
                                                                                                                                                        }
                                                                                                                                                    }
                                                                                                                                                    else
                                                                                                                                                        if (cc.WordBeforeCandidate1.Matches("GOODS")) //English - Value of Goods
                                                                                                                                                        {
                                                                                                                                                            // GOODS counts only in VALUE OF GOODS, for +0.2.
                                                                                                                                                            if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("OF") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("VALUE"))
                                                                                                                                                            {
                                                                                                                                                                candidate.Weight += 0.2;
                                                                                                                                                                return;
                                                                                                                                                            }
                                                                                                                                                        }
                                                                                                                                                        else
                                                                                                                                                            if (cc.WordBeforeCandidate1.Matches("ZACKROUHLENO", "ZAOKROUHLENO", "ZAOKROUHLENI", "HEURES", "REFNR"))
                                                                                                                                                            {
                                                                                                                                                                // These labels reset to 0.1 with no further check.
                                                                                                                                                                candidate.Weight = 0.1;
                                                                                                                                                                return;
                                                                                                                                                            }
                                                                                                                                                            else
                                                                                                                                                                if (cc.WordBeforeCandidate1.Matches("POSTES", "LIGNES")) //French - no. d'article, lignes de poste
                                                                                                                                                                {
                                                                                                                                                                    // TOTAL POSTES adds +0.4, and TOTAL DES POSTES adds
                                                                                                                                                                    // the same; any other POSTES or LIGNES label is left
                                                                                                                                                                    // alone.
                                                                                                                                                                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TOTAL"))
                                                                                                                                                                    {
                                                                                                                                                                        candidate.Weight += 0.4;
                                                                                                                                                                        return;
                                                                                                                                                                    }
                                                                                                                                                                    else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("DES") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("TOTAL"))
                                                                                                                                                                    {
                                                                                                                                                                        candidate.Weight += 0.4;
                                                                                                                                                                    }
                                                                                                                                                                }
            //Otherwise, no change
        }

        /// <summary>
        /// Scores a candidate by the words above it in the layout, with WordAboveCandidate1 the
        /// nearest, in the same pattern as CheckWordsBefore: one else-if chain on the nearest word,
        /// with additions or a reset to 0.1. It runs after the label-set checks and has no 0.1
        /// guard, so a bonus here can lift a reset candidate back up. For example, 0.1 plus 0.5
        /// under SUBTOTAL gives 0.6.
        /// </summary>
        private void CheckWordsAbove(ICandidate candidate, CandidateContext cc, IWorkdoc workdoc)
        {
            // No word above means no change.
            if (cc.WordAboveCandidate1 == null)
                return;

            // Headers like these add +0.5 and end the check.
            if (cc.WordAboveCandidate1.Matches("SUBTOTAL", "NETTOBETRAG", "WARENWERT", "NETTOWARENWERT", "POSITIONSUMME", "VERKOOPSALDO", "NETTOWERT"))
            {
                candidate.Weight += 0.5;
                return;
            }
            else if (cc.WordAboveCandidate1.Matches("MERCHANDISE", "MARCHANDISES", "IMPONIBILE", "IMPONIIBILE"))
            {
                candidate.Weight += 0.3;
                return;
            }
            else if (cc.WordAboveCandidate1.Matches("NETTO"))
            {
                // Width of the page image the candidate sits on. It is -1 when the workdoc has no
                // image for that page, and the test below then gives no bonus.
                int workdocWidth = workdoc.GetImage(candidate.PageIndex) != null ? workdoc.GetImage(candidate.PageIndex).Width : -1;
                // Integer arithmetic: for a width of 1000 the limit is 2000 / 3 = 666. A candidate
                // at Left 666 or more gets nothing from a NETTO header; only those in the left two
                // thirds are raised.
                if (workdocWidth > 0 && candidate.Left < workdocWidth * 2 / 3)
                {
                    candidate.Weight += 0.2;
                    // A NETTO header with nothing above it, or with an empty word above it, adds
                    // 0.1 more, +0.3 in all.
                    if (cc.WordAboveCandidate2 == null || (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches(string.Empty))) //No words above candidate or empty value
                    {
                        candidate.Weight += 0.1;
                        return;
                    }
                }
            }
            else if (cc.WordAboveCandidate1.Matches("NET"))
            {
                // NET needs AMOUNT as the next word up for +0.2, and PAYER there resets to 0.1.
                if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("AMOUNT"))
                {
                    candidate.Weight += 0.2;
                    return;
                }
                else if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("PAYER"))
                {
                    candidate.Weight = 0.1;
                    return;
                }
            }
            else if (cc.WordAboveCandidate1.Matches("EXCLUDING", "EXCL"))
            {
                // EXCLUDING or EXCL adds +0.3 when VAT, TAX or MOMS is the next word up.
                if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("VAT", "TAX", "MOMS"))
                {
                    candidate.Weight += 0.3;
                    return;
                }
            }
            else if (cc.WordAboveCandidate1.Matches("MONTANT", "TOTAL"))
            {
                // MONTANT or TOTAL adds +0.2 with HT or HORS as the next word up and resets to 0.1
                // with TTC. Otherwise the weight does not change.
                if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("HT", "HORS"))
                {
                    candidate.Weight += 0.2;
                    return;
                }
                else if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("TTC"))
                {
                    candidate.Weight = 0.1;
                    return;
                }
            }
            else if (cc.WordAboveCandidate1.Matches("MONTANTHT"))
            {
                // The joined form adds +0.2 without checking further words.
                candidate.Weight += 0.2;
                return;
            }
            else if (cc.WordAboveCandidate1.Matches("EXKL"))
            {
                // EXKL needs MOMS as the next word up for +0.2.
                if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("MOMS"))
                {
                    candidate.Weight += 0.2;
                    return;
                }
            }
            else if (cc.WordAboveCandidate1.Matches("QUANTIDADE"))
            {
                // A QUANTIDADE header resets the value below it to 0.1.
                candidate.Weight = 0.1;
                return;
            }
            else if (cc.WordAboveCandidate1.Matches("TAXABLE"))
            {
                // TAXABLE adds +0.2, and SALES as the next word up adds +0.1 more.
                candidate.Weight += 0.2;
                if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("SALES"))
                {
                    candidate.Weight += 0.1;
                    return;
                }
            }
            else if (cc.WordAboveCandidate1.Matches("BASE"))
            {
                // BASE adds +0.1, and IMPONIBILE or IMPONIBLE as the next word up adds +0.3 more.
                // This is the last branch of the chain.
                candidate.Weight += 0.1;
                if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("IMPONIBILE", "IMPONIBLE"))
                {
                    candidate.Weight += 0.3;
                }
            }

            //Otherwise, no change
        }

        /// <summary>
        /// Looks for fixed phrases anywhere in the candidate's whole line, so labels split across
        /// several words can still be found. The line is normalised first and matched by substring.
        /// For example, Sub-total goods still matches TOTALGOODS, because only spaces, dots and
        /// commas are removed and the hyphen stays.
        /// </summary>
        private void CheckLineText(ICandidate candidate, CandidateContext cc)
        {
            // A candidate with no line text keeps its weight.
            if (string.IsNullOrEmpty(cc.CandidateLineText))
                return;

            // Spaces are removed before upper-casing, and dots and commas after it. For example,
            // Totaal excl. BTW becomes TOTAALEXCLBTW.
            string cleanLineText = cc.CandidateLineText.Replace(" ", string.Empty).ToUpper();
            cleanLineText = cleanLineText.Replace(".", string.Empty);
            cleanLineText = cleanLineText.Replace(",", string.Empty);

            // This bonus is separate from the chain below and applies only while the weight is
            // under 0.5, so it cannot push an already strong candidate further. A candidate at
            // 0.45 reaches 0.65.
            if (cleanLineText.Contains("TOTAALEXCLBTW") && candidate.Weight < 0.5)
            {
                candidate.Weight += 0.2;
            }

            // Only the first of these phrases found in the line scores, since the tests form an
            // else-if chain.
            if (cleanLineText.Contains("TOTALGOODS")) //English
            {
                candidate.Weight += 0.2;
                return;
            }
            else if (cleanLineText.Contains("TOTALOFINVOICELINES")) //English
            {
                // The longer phrases score +0.5, against +0.2 for TOTALGOODS. A line holding both
                // TOTALGOODS and one of them still gets only the +0.2, because TOTALGOODS is
                // tested first.
                candidate.Weight += 0.5;
                return;
            }

            else if (cleanLineText.Contains("SUBTOTALFORLINEITEMS"))
            {
                candidate.Weight += 0.5;
                return;
            }
            else if (cleanLineText.Contains("TOTALTOUSLESPOSTES"))
            {
                candidate.Weight += 0.5;
            }
        }

        /// <summary>
        /// Scores a further label set in two passes, first by the words before the candidate and
        /// then by the words above it. The before chain never returns, so a candidate can collect a
        /// bonus from each pass; for example, NETOSUMA both before and above adds +1.0. The line
        /// text is also searched, in its raw case, for two fixed phrases.
        /// </summary>
        private void CheckBaltics(ICandidate cndidate, IWorkdoc wdoc, CandidateContext cndcontext)
        {
            string cleanLtext = string.Empty;
            // Candidates already reset to exactly 0.1 are skipped, which keeps CheckWordsBefore's
            // resets in place. A null candidate passes this test, but every change below sits
            // inside a null check.
            if (cndidate != null && cndidate.Weight == 0.1)
            {
                return;
            }
            // Spaces are stripped but the case is kept, so the Contains tests below match only
            // upper-case line text.
            string LineText = cndcontext != null && !string.IsNullOrEmpty(cndcontext.CandidateLineText) ? cndcontext.CandidateLineText.Replace(" ", string.Empty) : string.Empty;
            // cleanLtext stays empty unless the line holds a hyphen, so the SUMMAKMTA test further
            // down can pass only on lines that had one. For example, SUMMA KM-TA becomes
            // SUMMAKMTA.
            if (!string.IsNullOrEmpty(LineText) && LineText.Contains("-"))
            {
                LineText = LineText.Replace("-", string.Empty);
                cleanLtext = LineText;
            }

            if (cndidate != null)
            {
                // Before-word chain: each label adds its step, and no branch returns, so control
                // always goes on to the line-text test and the above-word chain.
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("NETOSUMA"))
                {
                    cndidate.Weight += 0.5;
                }
                else
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("SUMA"))
                {
                    if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("NETO"))
                    {
                        cndidate.Weight += 0.5;
                    }
                }
                else
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("VISO"))
                {
                    cndidate.Weight += 0.3;
                }
                else
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("SUMABEPVM", "ISVISOBEPVM", "ISVISOLTL", "METOSUMA", "SUMALTL"))
                {
                    cndidate.Weight += 0.5;
                }
                else
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("PIRMSPVN", "NEIESKAITOTPVN", "NEISKPVN", "PRECES", "PRECESKOPA", "PRECUVERTIBA", "NETO", "NETOSUMMA", "STARPSUMMA"))
                {
                    cndidate.Weight += 0.5;
                }
                else
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("KOKKU"))
                {
                    cndidate.Weight += 0.5;
                }
                else
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("KAIBEMAKSUTA") && cndcontext.WordBeforeCandidate2 != null &&
                    cndcontext.WordBeforeCandidate2.Matches("SUMMA"))
                {
                    cndidate.Weight += 0.5;
                }

                // Adds +0.5 on top of any before-word bonus.
                if (cleanLtext.Contains("SUMMAKMTA") || cleanLtext.Contains("SUMMAEEKKMTA"))
                {
                    cndidate.Weight += 0.5;
                }

                // Above-word chain: it repeats the before-word labels except the KAIBEMAKSUTA
                // SUMMA pair. Each scoring branch ends the method, and SUMA above needs NETO as
                // the next word up.
                if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("NETOSUMA"))
                {
                    cndidate.Weight += 0.5;
                    return;
                }
                else
                    if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("SUMA"))
                    {
                        if (cndcontext.WordAboveCandidate2 != null && cndcontext.WordAboveCandidate2.Matches("NETO"))
                        {
                            cndidate.Weight += 0.5;
                            return;
                        }
                    }
                    else
                        if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("VISO"))
                        {
                            cndidate.Weight += 0.3;
                            return;
                        }
                        else
                            if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("SUMABEPVM", "ISVISOBEPVM", "ISVISOLTL", "METOSUMA", "SUMALTL"))
                            {
                                cndidate.Weight += 0.5;
                                return;
                            }
                            else
                                if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("PIRMSPVN", "NEIESKAITOTPVN", "NEISKPVN", "PRECES", "PRECESKOPA", "PRECUVERTIBA", "NETO", "NETOSUMMA", "STARPSUMMA"))
                                {
                                    cndidate.Weight += 0.5;
                                    return;
                                }
                                else
                                    if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("KOKKU"))
                                    {
                                        cndidate.Weight += 0.5;
                                        return;
                                    }
            }
        }

        /// <summary>
        /// Scores another label set in two passes, first by the words before the candidate and then
        /// by the words above it. The before pass never returns, and the above pass does not look
        /// at the weight again. A reset in the before pass, for example ALV without ILMAN, can
        /// therefore be followed by an above bonus.
        /// </summary>
        private void CheckNordics(ICandidate cndidate, IWorkdoc wdoc, CandidateContext cndcontext)
        {

            // Skips candidates already at exactly 0.1, like the other label-set checks.
            if (cndidate != null && cndidate.Weight == 0.1)
            {
                return;
            }

            // Labels in this set add +0.5 without looking at further words.
            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("ENNENALV", "EISISALLAALV", "EISISALV", "TAVARAT",
                "TAVAROIDENLOPPUSUMMA", "TAVAROIDENARVO", "NETTOSUMMA", "NETTOARVO", "VALISUMMA"))
            {
                cndidate.Weight += 0.5;
            }
            else
            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("ALV"))
            {
                // ALV counts only as ILMAN ALV, for +0.5; any other ALV label resets to 0.1.
                if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("ILMAN"))
                {
                    cndidate.Weight += 0.5;
                }
                else
                {
                    cndidate.Weight = 0.1;
                }
            }
            else
            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("MAKSUMUISTUTUSMAKSU"))
            {
                cndidate.Weight = 0.1;
            }
            else
            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("SUMMA", "YHTEENSA", "YHT"))
            {
                // SUMMA, YHTEENSA or YHT add +0.6 when VEROTON or VEROTON ARVO comes right before
                // them. Otherwise the weight does not change.
                if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("VEROTON"))
                {
                    cndidate.Weight += 0.6;
                }
                else
                    if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("ARVO")
                        && cndcontext.WordBeforeCandidate3 != null && cndcontext.WordBeforeCandidate3.Matches("VEROTON"))
                    {
                        cndidate.Weight += 0.6;
                    }
            }
            else
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("VEROTON"))
                {
                    // VEROTON adds +0.3, and YHTEENSA before it adds +0.3 more.
                    cndidate.Weight += 0.3;
                    if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("YHTEENSA"))
                    {
                        cndidate.Weight += 0.3;
                    }
                }
                else
                    if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("TOTALTEXKLMOMS", "TOTALTEXCLVAT", 
                        "MOMSPLIKTIGTBELOPP", "NETTOBELOPP", "VARUVARDE", "BELOPPEXKLMOMS", "SUMMEXKLMOMS", "MOMSGRUND", "BELOPPFOREMOMS",
                        "NETTOEXKLMOMS", "SUMMAMOMSPLIKTIGTBELOPP", "DELTOTAL", "DELSUMMA"))
                    {
                        // These labels add +0.5. VARUVARDE also earns +0.3 in CheckWordsBefore, so
                        // a candidate after it gains +0.8 overall.
                        cndidate.Weight += 0.5;
                    }
                    else
                        if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("TOTALT"))
                        {
                            // TOTALT adds +0.5, but MVA TOTALT is reset to 0.1.
                            cndidate.Weight += 0.5;
                            if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("MVA"))
                            {
                                cndidate.Weight = 0.1;
                            }
                        }
                        else
                            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("MOMSGRUNDANDE"))
                            {
                                // Adds +0.5, and BELOPP before it adds +0.2 more.
                                cndidate.Weight += 0.5;
                                if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("BELOPP"))
                                {
                                    cndidate.Weight += 0.2;
                                }
                            }
                            else
                                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("TOTALFORE"))
                                {
                                    // TOTALFORE needs MOMS before it for +0.2.
                                    if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("MOMS"))
                                    {
                                        cndidate.Weight += 0.2;
                                    }
                                }
                                else
                                    if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("SENAST"))
                                    {
                                        // Resets to 0.1, whatever precedes it.
                                        cndidate.Weight = 0.1;
                                    }
                                    else
                                        if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("VAREBELOB", "IALTEKSKLMOMS", "IALTEXCLMOMS",
                                            "MOMSPLBELOB", "MOMSPLIGTIG", "ORDRESALDO", "TOTALEKSKLMOMS", "EMOUNTEXCLUDINGVAT", "NETTOBELOB", "IALTTILGODE",
                                            "MOMSGRUNDLAG", "MOMSPLIGTIGTBELOB", "NVAREBELOBTOTAL", "BELOBEXCLMOMS"))
                                        {
                                            cndidate.Weight += 0.5;
                                        }
                                        else
                                            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("UDEN"))
                                            {
                                                if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("MOMS"))
                                                {
                                                    cndidate.Weight += 0.5;
                                                }
                                            }
                                            else
                                                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("NETTOSALG", "PLIKTIG", "EKSMVA",
                                                    "GRUNNLAG", "ERSKLMVA", "MVAAV", "NOKEKSMVA", "NTOBELOP", "NTOBELP", "NTEBETEP"))
                                                {
                                                    cndidate.Weight += 0.5;
                                                }
                                                else
                                                    if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("VARELINJER"))
                                                    {
                                                        // VARELINJER needs SUM before it for +0.5.
                                                        if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("SUM"))
                                                        {
                                                            cndidate.Weight += 0.5;
                                                        }

                                                    }

            // Above pass: it runs whatever the before pass did, and each branch that scores ends
            // the method.
            if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("ENNENALV", "EISISALLAALV", "EISISALV", "TAVARAT",
                "TAVAROIDENLOPPUSUMMA", "TAVAROIDENARVO", "NETTOSUMMA", "NETTOARVO", "VALISUMMA"))
            {
                cndidate.Weight += 0.5;
                return;
            }
            else
            if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("TOTALTEXKLMOMS", "TOTALTEXCLVAT", "MOMSPLIKTIGTBELOPP", "NETTOBELOPP",
                    "VARUVARDE", "BELOPPEXKLMOMS", "SUMMEXKLMOMS", "MOMSGRUND", "BELOPPFOREMOMS", "NETTOEXKLMOMS", "SUMMAMOMSPLIKTIGTBELOPP"))
            {
                cndidate.Weight += 0.5;
                return;
            }
            else
                if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("TOTALT"))
                {
                    cndidate.Weight += 0.5;
                    // With no second word above a TOTALT header, a candidate in the right third of
                    // the page is reset to 0.1 after its +0.5. On a page 2400 wide the limit is
                    // 1600, so Left 1800 is reset and Left 1200 keeps the bonus. A missing image
                    // gives -1 and skips the reset.
                    if (cndcontext.WordAboveCandidate2 == null) //No word above candidate
                    {
                        int wdFrWidth = wdoc.GetImage(cndidate.PageIndex) != null ? wdoc.GetImage(cndidate.PageIndex).Width : -1;
                        if (wdFrWidth > 0 && cndidate.Left > wdFrWidth * 2 / 3)
                        {
                            cndidate.Weight = 0.1;
                            return;
                        }
                    }
                }
                else
                    if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("SUMMA"))
                    {
                        // SUMMA above adds +0.3, against +0.5 for most labels in this pass.
                        cndidate.Weight += 0.3;
                        return;

                    }
                    else
                        if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("MOMSGRUNDANDE"))
                        {
                            // Adds +0.5, and BELOPP as the next word up adds +0.2 more.
                            cndidate.Weight += 0.5;
                            if (cndcontext.WordAboveCandidate2 != null && cndcontext.WordAboveCandidate2.Matches("BELOPP"))
                            {
                                cndidate.Weight += 0.2;
                                return;
                            }
                        }
                        else
                            if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("TOTALFORE"))
                            {
                                // TOTALFORE above needs MOMS as the next word up and then adds
                                // +0.5, more than the +0.2 the same pair earns before the
                                // candidate.
                                if (cndcontext.WordAboveCandidate2 != null && cndcontext.WordAboveCandidate2.Matches("MOMS"))
                                {
                                    cndidate.Weight += 0.5;
                                    return;
                                }
                            }
                            else
                                if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("VAREBELOB", "IALTEKSKLMOMS", "IALTEXCLMOMS", "MOMSPLBELOB", "MOMSPLIGTIG", "ORDRESALDO", "TOTALEKSKLMOMS", "EMOUNTEXCLUDINGVAT", "NETTOBELOB", "IALTTILGODE", "MOMSGRUNDLAG", "MOMSPLIGTIGTBELOB", "NVAREBELOBTOTAL", "BELOBEXCLMOMS"))
                                {
                                    cndidate.Weight += 0.5;
                                    return;
                                }
                                else
                                    if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("UDEN"))
                                    {
                                        if (cndcontext.WordAboveCandidate2 != null && cndcontext.WordAboveCandidate2.Matches("MOMS"))
                                        {
                                            cndidate.Weight += 0.5;
                                            return;
                                        }
                                    }
                                    else
                                        if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("NETTOSALG", "PLIKTIG", "EKSMVA", "GRUNNLAG", "ERSKLMVA", "MVAAV", "NOKEKSMVA"))
                                        {
                                            cndidate.Weight += 0.5;
                                            return;
                                        }
                                        else
                                            if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("MVA"))
                                            {
                                                // MVA above adds +0.3 when GRUNNLAG or GRLAG is the
                                                // next word up, or when the next two words up are GR
                                                // and LAG.
                                                if (cndcontext.WordAboveCandidate2 != null && cndcontext.WordAboveCandidate2.Matches("GRUNNLAG", "GRLAG"))
                                                {
                                                    cndidate.Weight += 0.3;
                                                    return;
                                                }
                                                else if (cndcontext.WordAboveCandidate2 != null && cndcontext.WordAboveCandidate2.Matches("GR") && cndcontext.WordAboveCandidate3 != null && cndcontext.WordAboveCandidate3.Matches("LAG"))
                                                {
                                                    cndidate.Weight += 0.3;
                                                    return;
                                                }
                                            }
        }

        /// <summary>
        /// Scores a further label set by the words before the candidate and then by the words above
        /// it. First it skips a nearest word FT, so that the label before it is tested.
        /// </summary>
        private void CheckHunSlov(ICandidate cndidate, IWorkdoc wdoc, CandidateContext cndcontext)
        {
            // Skips candidates already at exactly 0.1.
            if (cndidate != null && cndidate.Weight == 0.1)
            {
                return;
            }

            // 1 when the nearest word before the candidate is exactly FT, otherwise 0; it serves
            // only as a flag.
            int FtSpent = cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Text.Equals("FT") ? 1 : 0;
            // Shifts the words one place toward the candidate; this happens only when three words
            // exist. For example, NETTO OSSZEG FT becomes OSSZEG as the first word and NETTO as
            // the second, and the OSSZEG branch then scores +0.5. The third word keeps its text,
            // so it now equals the second. The change stays on cndcontext, so CheckTurkish,
            // CheckRussian and CheckCJKT see the shifted words for this candidate.
            if (FtSpent != 0 && cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate3 != null)
            {
                cndcontext.WordBeforeCandidate1.Text = cndcontext.WordBeforeCandidate2.Text;
                cndcontext.WordBeforeCandidate2.Text = cndcontext.WordBeforeCandidate3.Text;
            }
            //Before Candidates
            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("NETTOOSSZEG", "AFAALAP", "ALAP", "SZAMLAERTEKE",
                "SZAMLAERTEKAFANELKUL", "NETTOERTEK", "SZAMLAERTEK", "TETELOSSZEG")) //HUN
            {
                // Adds +0.5 without looking at further words.
                cndidate.Weight += 0.5;
            }
            else
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("OSSZEG", "OSSZESEN"))
                {
                    // OSSZEG or OSSZESEN resets to 0.1 after a gross word and adds +0.5 after a
                    // net word. Otherwise it leaves the weight as is.
                    if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("BRUTTO", "BRUTTB")) //Brutto, Bruttobetrag
                    {
                        cndidate.Weight = 0.1;
                    }
                    else
                        if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("NETTO", "NETTB")) //Nettoosszeg, Nettobetrag
                        {
                            cndidate.Weight += 0.5;
                        }
                }
                else
                    if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("ADOALAP"))
                    {
                        // ADOALAP adds +0.5 after OSSZES and resets to 0.1 after AFA.
                        if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("OSSZES")) //Hun - Osszes Adoalap
                        {
                            cndidate.Weight += 0.5;
                        }
                        else
                            if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("AFA"))
                            {
                                cndidate.Weight = 0.1;
                            }
                    }
                    else
                        if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("ZAKLAD", "SUMABEZDPH", "SPOLUBEZDPH")) //slovak - Zaklad
                        {
                            // ZAKLAD also earns +0.2 in CheckWordsBefore, or +0.5 with TOTAL
                            // before it, so the two bonuses add up.
                            cndidate.Weight += 0.5;
                        }

            //Words Above
            if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("NETTOOSSZEG", "AFAALAP", "ALAP", "SZAMLAERTEKE",
                "SZAMLAERTEKAFANELKUL", "NETTOERTEK")) //HUN
            {
                // Above pass with a shorter list than the before pass. Each match adds +0.5 and
                // ends the method.
                cndidate.Weight += 0.5;
                return;
            }
            else
                if (cndcontext != null && cndcontext.WordAboveCandidate1 != null && cndcontext.WordAboveCandidate1.Matches("ZAKLAD", "SUMABEZDPH", "SPOLUBEZDPH")) //slovak - Zaklad
                {
                    cndidate.Weight += 0.5;
                    return;
                }
        }

        /// <summary>
        /// Scores another label set by the words before the candidate only. It adds extra resets
        /// when the whole line holds GTOPLAM after FormatTextToAZ09, or when GENEL or KDV precedes
        /// TOPLAM.
        /// </summary>
        private void CheckTurkish(ICandidate cndidate, IWorkdoc wdoc, CandidateContext cndcontext)
        {
            if (cndidate != null && cndidate.Weight == 0.1)
            {
                return;
            }

            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("TOPLAM"))
            {
                // TOPLAM adds +0.5 first, and the two tests after it can each reset to 0.1. The
                // line-text test does not return, so the word test still runs, but it cannot undo
                // a reset.
                cndidate.Weight += 0.5;
                if (!string.IsNullOrEmpty(cndcontext.CandidateLineText) && StringUtils.FormatTextToAZ09(cndcontext.CandidateLineText).Contains("GTOPLAM"))
                {
                    cndidate.Weight = 0.1;
                }
                // GENEL TOPLAM or KDV TOPLAM throws away the +0.5 and resets to 0.1.
                if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("GENEL"))
                {
                    cndidate.Weight = 0.1;
                    return;
                }
                else if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("KDV"))
                {
                    cndidate.Weight = 0.1;
                    return;
                }
            }
            else
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("GENELTOPLAM", "GTOPLAM"))
                {
                    // The joined forms reset to 0.1 directly.
                    cndidate.Weight = 0.1;
                    return;
                }
                else
                    if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("MATRAH", "MATRAHI") && cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("KDV"))
                    {
                        // KDV MATRAH or KDV MATRAHI adds only +0.1.
                        cndidate.Weight += 0.1;
                        return;
                    }
                    else
                        if (cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("BEDELI") && cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("FATURA", "URUN", "ΜAL"))
                        {
                            // BEDELI after one of these words adds +0.1.
                            cndidate.Weight += 0.1;
                        }
        }

        /// <summary>
        /// Scores another label set by the words before the candidate; there is no above pass.
        /// </summary>
        private void CheckRussian(ICandidate cndidate, IWorkdoc wdoc, CandidateContext cndcontext)
        {
            if (cndidate != null && cndidate.Weight == 0.1)
            {
                return;
            }

            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("ITOGO"))
            {
                // Adds +0.5 without looking at further words.
                cndidate.Weight += 0.5;
                return;
            }
            else
                if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("NDS", "DDS"))
                {
                    // NDS or DDS counts only as BEZ NDS or BEZ DDS, for +0.35; any other use
                    // resets to 0.1.
                    if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("BEZ"))
                    {
                        cndidate.Weight += 0.35;
                        return;
                    }
                    else
                    {
                        cndidate.Weight = 0.1;
                        return;
                    }
                }
                else
                    if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("OBSO"))
                    {
                        // Adds +0.3 without looking at further words.
                        cndidate.Weight += 0.3;
                        return;
                    }
                    else
                        if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("OSNOV", "OSNOVA", "OPLATE"))
                        {
                            // Needs DAN or DANJCNA before it for +0.5. OSNOVA also earns +0.5 in
                            // CheckWordsBefore, so DAN OSNOVA gains +1.0 overall.
                            if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("DAN", "DANJCNA"))
                            {
                                cndidate.Weight += 0.5;
                                return;
                            }
                        }
                        else
                            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("LEVA"))
                            {
                                // Only SDELKATA LEVA scores, for +0.5.
                                if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("SDELKATA"))
                                {
                                    cndidate.Weight += 0.5;
                                }
                            }
        }

        /// <summary>
        /// Scores a fixed set of long tokens before the candidate. The nearest word must match one
        /// token and the second word selects a branch; some branches also need a third or fourth
        /// word. Matches add +0.5 and end the method, while one group of second words resets to
        /// 0.1.
        /// </summary>
        private void CheckCJKT(ICandidate cndidate, IWorkdoc wdoc, CandidateContext cndcontext)
        {
            if (cndidate != null && cndidate.Weight == 0.1)
            {
                return;
            }

            if (cndcontext != null && cndcontext.WordBeforeCandidate1 != null && cndcontext.WordBeforeCandidate1.Matches("PPPPRRRRFFFFCCCC"))
            {
                // The second word chooses the branch, and only the first matching branch is taken.
                if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("KKKKOOOODDDDBBBB"))
                {
                    cndidate.Weight += 0.5;
                    return;
                }
                else
                    if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("TTTTFFFFDDDDCCCC"))
                    {
                        // The third word decides here; the two-token alternative also needs a
                        // matching fourth word.
                        if (cndcontext.WordBeforeCandidate3 != null && cndcontext.WordBeforeCandidate3.Matches("FFFFAAAAKKKKBBBB", "CCCCHHHHAAAACCCC"))
                        {
                            cndidate.Weight += 0.5;
                            return;
                        }
                        else if (cndcontext.WordBeforeCandidate3 != null && cndcontext.WordBeforeCandidate3.Matches("YYYYZZZZOOOOBBBB") && cndcontext.WordBeforeCandidate4 != null && cndcontext.WordBeforeCandidate4.Matches("PPPPOOOOAAAACCCC"))
                        {
                            cndidate.Weight += 0.5;
                            return;
                        }
                    }
                    else
                    if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("CCCCHHHHAAAACCCC"))
                    {
                        // Needs the matching third word for +0.5.
                        if (cndcontext.WordBeforeCandidate3 != null && cndcontext.WordBeforeCandidate3.Matches("LLLLWWWWIIIIBBBB"))
                        {
                            cndidate.Weight += 0.5;
                            return;
                        }
                    }
                    else
                        if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("LLLLSSSSCCCCCCCC", "OOOOUUUUMMMMBBBB", "WWWWOOOOCCCCCCCC", "ZZZZVVVVJJJJBBBB"))
                        {
                            // These second words reset to 0.1 instead of scoring.
                            cndidate.Weight = 0.1;
                            return;
                        }
                        else
                            if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("LLLLTTTTWWWWCCCC"))
                            {
                                // Needs the matching third word for +0.5.
                                if (cndcontext.WordBeforeCandidate3 != null && cndcontext.WordBeforeCandidate3.Matches("OOOODDDDNNNNCCCC"))
                                {
                                    cndidate.Weight += 0.5;
                                    return;
                                }
                            }
                            else
                                if (cndcontext.WordBeforeCandidate2 != null && cndcontext.WordBeforeCandidate2.Matches("MOMASARAUULOLINGKHOKHWAISARAAASOSUANONUKHOKHWAISARAAA", "RPHKHPHKFONPHPHI"))
                                {
                                    // Either of these second words adds +0.5 with no further
                                    // check. A nearest-word match whose second word fits no branch
                                    // leaves the weight unchanged.
                                    cndidate.Weight += 0.5;
                                    return;
                                }
            }
        }
    }
}
