/*
 * Scores every candidate for the tax-amount field after evaluation by raising or lowering its
 * Weight according to the words around it, the text of its line and its place on the page.
 * PostEvaluate first drops candidates from backing sheets and tries the NotaFiscal shortcut, which
 * may end the run early. Otherwise, for each candidate it builds a CandidateContext, cleans the
 * text and runs the checks in a fixed order. Because many rules assign a weight outright rather
 * than adding to it, a later check can override an earlier one. The value 0.1 acts as a rejection
 * mark: the language-specific checks return at once when a candidate already holds exactly 0.1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Invoices.Util;
using ICAL.Framework.Util;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// Post-evaluate handler for the tax amount field; ctx, the NotaFiscal helper, AdjustWeights
    /// and IsNotAmountCandidate come from the FieldPostEvaluateEventHandler base.
    /// </summary>
    public class AmountTaxPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        /// <summary>
        /// Built once per handler from the project's currency lookup and reused for every
        /// candidate, so it holds no per-document state of its own.
        /// </summary>
        private CandidateCleaner candidateCleaner;
        public AmountTaxPostEvaluate(ProjectContext ctx) : base(ctx)
        {
            candidateCleaner = new CandidateCleaner(ctx.CurrencyLookup);
        }

        /// <summary>
        /// The scoring works in place on the candidates' Weight values; nothing is returned, and
        /// the final ranking is left to AdjustWeights at the end.
        /// </summary>
        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // Runs before any scoring so that removed candidates never reach the weight rules or
            // the taxArray pairing below.
            RemoveCandidatesFromBackingSheets(workdoc, candidateList);
            InvoiceDocument doc = new InvoiceDocument(ctx, workdoc);
            // For NotaFiscal documents the more specific label "VALOR TOTAL DO IPI" is tried
            // first. Only if that call returns false is "VALOR DO IPI" tried, and either success
            // skips all the generic scoring below.
            if (doc.Conditions.NotaFiscal)
            {
                if (this.NotaFiscal(candidateList, doc, "VALOR TOTAL DO IPI", 4, 0.15, 80, false, false))
                {
                    return;
                }
                if (this.NotaFiscal(candidateList, doc, "VALOR DO IPI", 3, 0.15, 80, false, false))
                {
                    return;
                }
            }
            // Collects candidates that follow an "OF/VON/AUS/... + tax word" phrase in
            // CheckWordsBefore; it is only read after the loop, when it holds exactly two entries.
            List<ICandidate> taxArray = new List<ICandidate>();
            for (int i = 0; i <= candidateList.Count - 1; i++)
            {
                ICandidate candidate = candidateList[i];
                // The settings are rebuilt for each candidate and pair each dotted abbreviation
                // with its compact form, for example I.V.A. with IVA, which is the form the
                // Matches lists below test for.
                CandidateContextSettings ccSettings = new CandidateContextSettings(new PreservingSequenceSettings[]{
                    new PreservingSequenceSettings { Pattern="H.S.T.", Result="HST"},new PreservingSequenceSettings { Pattern="I.V.A.", Result="IVA" },
                    new PreservingSequenceSettings { Pattern="T.V.A.", Result="TVA" }});
                CandidateContext cc = new CandidateContext(ctx, candidate, workdoc, ccSettings);
                // A trailing apostrophe is cut off the candidate itself, not just a copy, before
                // cleaning, so every later check sees the shortened text.
                if (candidate.Text.EndsWith("'"))
                    candidate.Remove(candidate.Text.Length - 1, 1);
                // candidateTxt is a local cleaned copy used only by the decimal padding step and
                // by CheckLineText; the other checks read candidate.Text directly.
                string candidateTxt = candidateCleaner.PreCleanAmount(workdoc, candidate);
                InsertMissingDecimal(candidate, workdoc);
                CheckWordsBefore(candidate, cc, taxArray);
                CheckWordsAbove1(candidate, cc);
                // A candidate followed by exactly the word BNP is rejected outright, whatever the
                // earlier checks gave it.
                if ((cc.WordFollowingCandidate != null) && (cc.WordFollowingCandidate.Text == "BNP"))
                    candidate.Weight = 0.1;
                // Each language check below returns early on a candidate already at exactly 0.1,
                // so the earlier rejections stick. All of them share the same cc, so any change
                // one makes to the context is seen by those after it.
                CheckHunSlov(candidate, workdoc, cc);
                CheckGreek(candidate, workdoc, cc);
                CheckTurkish(candidate, workdoc, cc);
                CheckNordics(candidate, workdoc, cc);
                CheckRussian(candidate, workdoc, cc);
                // The weight is captured just before CheckCJKT so that the next step can tell
                // whether that check raised it.
                double curWeight = candidate.Weight;
                CheckCJKT(candidate, workdoc, cc);
                // When CheckCJKT raised the weight and the cleaned text is a bare whole number,
                // ".00" is appended to the local copy. For example "500" becomes "500.00", which
                // has length 6 and so escapes the length-under-4 rejection in CheckLineText.
                if ((curWeight < candidate.Weight) && 
                    (!candidateTxt.Contains(".")) && (!candidateTxt.Contains(",")) && 
                    (StringUtils.IsNumeric(candidateTxt, false)))
                {
                    candidateTxt = candidateTxt + ".00";
                }
                CheckWordsAbove2(candidate, cc);
                CheckLineText(candidate, cc, doc, candidateTxt);
                // A first-page candidate whose Top lies in the top fifth of the image is set to
                // 0.11, which overrides every boost above. With an image height of 3300 the limit
                // is 660. The image is only checked when GetImage returns one.
                if (workdoc.GetImage(candidate.PageIndex) != null)
                    if ((candidate.PageIndex == 0) && (candidate.Top < (workdoc.GetImage(candidate.PageIndex).Height / 5)))
                        candidate.Weight = 0.11;
            }
            // When exactly two "of tax" candidates were found, the one further left loses 0.3, so
            // the right-hand one ranks higher. Equal Left values leave both unchanged, and any
            // count other than two is ignored.
            if (taxArray.Count == 2)
            {
                if (taxArray[0].Left < taxArray[1].Left)
                    taxArray[0].Weight = taxArray[0].Weight - 0.3;
                else if (taxArray[1].Left < taxArray[0].Left)
                    taxArray[1].Weight = taxArray[1].Weight - 0.3;
            }

            // Final normalisation by the base class with these fixed thresholds; it runs after
            // every per-candidate rule and after the pairing step.
            AdjustWeights(candidateList, 0.5, 0.8, 0.1);
        }

        /// <summary>
        /// Examines up to four words before the candidate (WordBeforeCandidate1 nearest, then
        /// further back) in two separate else-if chains. Effects of both chains add up, and the
        /// RETE test at the end overrides both. With no preceding word, nothing here changes.
        /// </summary>
        private void CheckWordsBefore(ICandidate candidate, CandidateContext cc, List<ICandidate> taxArray)
        {
            if (cc.WordBeforeCandidate1 == null)
                return;

            // Labels for subtotals, freight, dates, bank codes and similar amounts mark the
            // candidate as not a tax value by assigning 0.1 outright.
            if (cc.WordBeforeCandidate1.Matches(
                    "SUBTOTAL", "DUE", "FREIGHT", "SHIPPING", "HANDLING", "CHARGES", "CHG",
                    "DELIVERY", "SURCHARGE", "TRANS", "BLZ", "ENDSUMME", "ZWISCHENSUMME",
                    "DATE", "COSTS", "CHARGE"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("WARENWERT", "BRUTTOBETRAG", "RECHNUNGSBETRAG",
            "BRUTTO", "ENDBETRAG", "UBERTRAG", "IMPONIBILE", "EXPEDITION", "UREN",
            "KILOMETER", "RECHNUNGSNETTOBETRAG", "RECHNUNGSBRUTTOBETRAG", "UEBERTRAG"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("NETTO"))
            {
                // "NETTO" rejects the candidate (0.2) unless it is part of "MWST AUF NETTO" or
                // "MEHRWERTSTEUER AUF NETTO". "AUF NETTO" with no third word also keeps the
                // weight.
                if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("AUF")))
                {
                    if ((cc.WordBeforeCandidate3 != null) && (!cc.WordBeforeCandidate3.Matches("MWST", "MEHRWERTSTEUER")))
                        candidate.Weight = 0.2;
                }
                else
                    candidate.Weight = 0.2;
            }
            else if (cc.WordBeforeCandidate1.Matches("FREIGHT", "SHIPPING", "SUBTOTAL", "SUB", "QUOTATION", "DUE", "NUMBER", "HANDLING", "RETENTION", "PACKING", "CARRIAGE", "BRUTTOSUMME", "STK"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("AVRUNDNING", "FAKTURERINGSAVGIFT", "PST", "QST", "TVP", "TVQ", "DISCOUNT", "BOX", "IRPF", "FEE", "DESCUENTO", "SONDERKOSTEN", "RUSTKOSTEN"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("ZALOHOU", "NETTOSUMME", "EA", "VERPACKUNGSKOSTEN", "SEITE", "KONTO", "BLZ", "TOTAALBEDRAG", "FRACHT", "VERPACKUNG", "POSITIONEN", "ZAPLACENO"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("POSITIONS", "WEIGHT", "PFLICHTIG", "LASTEN", "VERZ", "FAX", "TEL", "TELEFON", "TELEFAX", "PHONE", "TELEPHONE", "FACSIMILIE", "NO", "HDLG"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("NETTOBETRAG"))
            {
                candidate.Weight -= 0.5;
            }
            else if (cc.WordBeforeCandidate1.Matches("TAX", "VAT", "MWST", "IVA", "MEHRWERTSTEUER", "UMSATZSTEUER", "BTW", "UMSATSSTEUER", "TVA", "IMPOSTA", "PDV", "GST", "TAXES", "BTW", "MOMS", "DPH", "PVN", "PVM", "AFA", "KDV", "HST", "TPS", "TVH", "DDV", "MVA", "STEUER"))
            {
                candidate.Weight += 0.1;
                if (cc.WordBeforeCandidate2 != null)
                {
                    if (cc.WordBeforeCandidate2.Matches("TOTAL", "SALES", "SALE", "TOTALE", "TOTALS", "MONTANT", "OUTPUT", "TOTAAL", "CELKEM", "SUMA", "TOPLAM", "ZNESEK", "IMPORTE", "TOT", "SUM"))
                    {
                        // An inclusive/exclusive qualifier before the total word means the line is
                        // a gross or net total, not the tax itself, so the candidate is rejected.
                        if ((cc.WordBeforeCandidate3 != null) && (cc.WordBeforeCandidate3.Matches("EXCLUDING", "INCLUDING", "INC", "EXC", "EXCL", "INCL", "OHNE", "MIT", "INKLUSIV", "EXCLUSIV", "INKL", "VOR", "EXKL", "SANS", "AVEC", "BREZ")))
                        {
                            candidate.Weight = 0.1;
                        }
                        else if ((cc.WordBeforeCandidate3 != null) && (cc.WordBeforeCandidate3.Matches("HORS", "EX", "INCLUS", "INCLUSIEF", "EKSKL", "EXCLUSIEF", "ZONDER", "VCETNE", "BEZ", "SU", "BE", "AR", "WITHOUT", "FORE")))
                        {
                            candidate.Weight = 0.1;
                        }
                        else if ((cc.WordBeforeCandidate3 != null) && (cc.WordBeforeCandidate3.Matches("PROVINCIAL")))
                        {
                            // Only the exact phrase "PROVINCIAL SALES TAX" is rejected; other
                            // PROVINCIAL combinations keep just the +0.1.
                            if (cc.WordBeforeCandidate1.Matches("TAX") && cc.WordBeforeCandidate2.Matches("SALES"))
                                candidate.Weight = 0.1;
                        }
                        else
                        {
                            // A plain total of tax gets +0.5, and +0.3 more when the line without
                            // spaces contains TOTALDELATVA, giving +0.9 in all with the first
                            // +0.1.
                            candidate.Weight += 0.5;
                            if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("TOTALDELATVA"))
                                candidate.Weight += 0.3;
                        }
                    }
                    else if (cc.WordBeforeCandidate2.Matches("DATA", "FAKTURA"))
                    {
                        candidate.Weight = 0.1;
                    }
                    else if (cc.WordBeforeCandidate2.Matches("SERVICES"))
                    {
                        if (cc.WordBeforeCandidate1.Matches("TAX") &&
                            cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("GOODSANDSERVICESTAX"))
                            candidate.Weight += 0.5;
                    }
                    else if (cc.WordBeforeCandidate2.Matches("GST"))
                    {
                        if (cc.WordBeforeCandidate1.Matches("HST"))
                        {
                            candidate.Weight += 0.3;
                        }
                    }
                    else if (cc.WordBeforeCandidate2.Matches("PST"))
                    {
                        candidate.Weight = 0.1;
                    }
                    else if (cc.WordBeforeCandidate2.Matches("TPS"))
                    {
                        // Lowers "TPS GST" amounts that sit far to the right of the label. For
                        // example, a label at Left 400 with Width 200 ends at 600; a candidate at
                        // Left 2300 is 1700 away, more than 1500, so it loses 0.3.
                        if (cc.WordBeforeCandidate1.Matches("GST") &&
                            (Math.Abs(candidate.Left - (cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width)) > 1500))
                            candidate.Weight -= 0.3;
                    }
                    else if (cc.WordBeforeCandidate2.Matches("STATE", "LOCAL", "UK"))
                    {
                        candidate.Weight += 0.2;
                    }
                    else if (cc.WordBeforeCandidate2.Matches("EXCLUDING", "INCLUDING", "INC", "EXC", "EXCL", "INCL", "OHNE", "MIT", "INKLUSIV", "EXCLUSIV", "INKL", "VOR", "EXKL", "SANS",
                        "FORE", "AFTER", "AVEC", "HORS", "EX", "INCLUS", "INCLUSIEF", "EKSKL", "EXCLUSIEF", "ZONDER", "VCETNE", "BEZ", "BREZ", "CU", "FARA",
                        "VOOR", "EXEL", "INKLUSIVE"))
                    {
                        // A qualifier directly before the tax word rejects the candidate only when
                        // a third word exists and is not EXPRESS; with no third word the +0.1
                        // stands.
                        if ((cc.WordBeforeCandidate3 != null) && (!cc.WordBeforeCandidate3.Matches("EXPRESS")))
                            candidate.Weight = 0.1;
                    }
                    else if (cc.WordBeforeCandidate2.Matches("PLUS", "ADD", "ZUZUGL"))
                    {
                        candidate.Weight += 0.3;
                    }
                    else if ((cc.WordBeforeCandidate2.Matches("CODE")) && (cc.WordBeforeCandidate3 != null) && (cc.WordBeforeCandidate3.Matches("TVA")) && (cc.WordBeforeCandidate4 == null))
                    {
                        candidate.Weight += 0.3;
                    }
                }
                else
                    candidate.Weight += 0.4;
            }

            // With the TAX/BreakOutHSTForCanada setting on (off by default), HST that is not
            // preceded by GST is rejected. This runs after the first chain, so it replaces the
            // boosts that chain gave HST.
            if ((ctx.Settings.GetBooleanSetting("TAX", "BreakOutHSTForCanada", false)) && cc.WordBeforeCandidate1.Matches("HST"))
            {
                if ((cc.WordBeforeCandidate2==null) || !cc.WordBeforeCandidate2.Matches("GST"))
                    candidate.Weight = 0.1;
            }

            // Second chain, independent of the first; here the nearest word is a total or amount
            // label and the tax word sits further back. "TAX TOTAL 12.00", for instance, reaches
            // the TOTAL branch with +0.8.
            if (cc.WordBeforeCandidate1.Matches("STATE"))
            {
                if ((cc.WordBeforeCandidate2!=null) && cc.WordBeforeCandidate2.Matches("TAXES", "TAX"))
                    candidate.Weight += 0.2;
            }
            else if (cc.WordBeforeCandidate1.Matches("REVENUE"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("OF")
                    && (cc.WordBeforeCandidate3!=null) && cc.WordBeforeCandidate3.Matches("TAX"))
                    candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Matches("AMOUNT", "BEDRAG"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("TAX", "VAT", "TVA", "IVA", "GST", "BTW"))
                    candidate.Weight += 0.5;
                else if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("THIS"))
                    candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("TOTAL", "TOTALE", "TOTAAL", "CELKEM", "SUMA"))
            {
                // "TAX TOTAL" and similar earn +0.8, but "PRO" before them resets to 0.1. A bare
                // "TOTAL" with nothing before it loses 0.1.
                if ((cc.WordBeforeCandidate2!=null) && cc.WordBeforeCandidate2.Matches("TAX", "VAT", "TVA", "IVA", "GST", "BTW", "DPH", "PVM", "PVN", "HST", "TPS", "TVH", "MVA"))
                {
                    candidate.Weight += 0.8;
                    if ((cc.WordBeforeCandidate3 != null) && (cc.WordBeforeCandidate3.Matches("PRO")))
                        candidate.Weight = 0.1;
                }
                else if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("INVOICE", "SUB", "ORDER", "GOODS"))
                    candidate.Weight = 0.1;
                else if (cc.WordBeforeCandidate2 == null)
                    candidate.Weight -= 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("VALUE"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("GOODS"))
                    candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("GRAVADAS"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("VENTAS"))
                    candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Matches("ITEMS"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("OF") 
                    && (cc.WordBeforeCandidate3!=null) && cc.WordBeforeCandidate3.Matches("VALUE"))
                    candidate.Weight += 0.4;
            }
            else if (cc.WordBeforeCandidate1.Matches("INVOICE"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("TOTAL"))
                    candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("STATE"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("TAXES"))
                    candidate.Weight += 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("REPERCUTIDO"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("IVA"))
                    candidate.Weight += 0.6;
            }
            else if (cc.WordBeforeCandidate1.Matches("ZACKROUHLENO", "ZAOKROUHLENO", "ZAOKROUHLENI"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("CASTKA"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("DPH"))
                    candidate.Weight += 0.4;
            }
            else if (cc.WordBeforeCandidate1.Matches("POINT"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("TAX"))
                    candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("IMPUESTO"))
            {
                candidate.Weight += 0.2;
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("IMPORTE"))
                    candidate.Weight += 0.2;
            }
            else if (cc.WordBeforeCandidate1.Matches("TO"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("APPLIED"))
                    candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("BETRAG", "SUMME"))
            {
                // "NETTO BETRAG" or "TOTAL SUMME" is rejected, a MWST amount label gains 0.5, and
                // a bare BETRAG/SUMME with nothing before it loses 0.2.
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("NETTO", "TOTAL"))
                    candidate.Weight = 0.1;
                else if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("MWST", "STEUERSATZ"))
                    candidate.Weight += 0.5;
                else if (cc.WordBeforeCandidate2 == null)
                    candidate.Weight -= 0.2;
            }
            else if (cc.WordBeforeCandidate1.Matches("PAYER"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("NET"))
                    candidate.Weight -= 0.2;
            }
            else if (cc.WordBeforeCandidate1.Matches("SUMMA"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("KM"))
                    candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Matches("AL"))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("IVA")
                    && (cc.WordBeforeCandidate3!=null) && (cc.WordBeforeCandidate3.Text == ""))
                    candidate.Weight += 0.4;
            }
            else if (cc.WordBeforeCandidate1.Matches("KAIBEMAKS", "MWSTBETRAG"))
                candidate.Weight += 0.6;
            else if (cc.WordBeforeCandidate1.Matches("OF", "VON", "AUS", "AUF", "AF", "OVER"))
            {
                // Only this branch feeds taxArray, so a candidate joins the pairing step in
                // PostEvaluate only when a tax word precedes OF/VON/AUS/AUF/AF/OVER.
                if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("TAX", "VAT", "MWST", "IVA", "MEHRWERTSTEUER",
                        "UMSATZSTEUER", "UST", "TVA", "GST", "MOMS", "BTW")))
                {
                    candidate.Weight += 0.5;
                    taxArray.Add(candidate);
                }
            }

            // Tested last and on raw Text with a case-sensitive prefix, so any preceding word
            // starting with RETE overrides every adjustment made above.
            if (cc.WordBeforeCandidate1.Text.StartsWith("RETE"))
                candidate.Weight = 0.1;
        }

        /// <summary>
        /// Runs before the language checks and looks at the word or words above the candidate,
        /// mostly Nordic tax headings; it only adds to the weight and never rejects.
        /// </summary>
        private void CheckWordsAbove1(ICandidate candidate, CandidateContext cc)
        {
            if (cc.WordAboveCandidate1 == null)
                return;

            if (cc.WordAboveCandidate1.Matches("ALV", "ALVSUMMA", "ALVOPPUSUMMA"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordAboveCandidate1.Matches("MOMSBELOPP", "MERVARDESSKATT", "SUMMOMS", "MOMSTOTALT", "MOMSUNDERLAG", "MOMSINGARMED", "MOMSBERAKNADPA"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordAboveCandidate1.Matches("VATAMOUNT", "MOMSIALT"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordAboveCandidate1.Matches("MERVERDIAVGIFT", "MVABELOP"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordAboveCandidate1.Matches("MOMS"))
            {
                candidate.Weight += 0.1;
                // "MOMS" above gives +0.1, rising to +0.3 when KR is the second word above.
                if ((cc.WordAboveCandidate2 != null) && cc.WordAboveCandidate2.Matches("KR"))
                {
                    candidate.Weight += 0.2;
                }
            }
            else if ((cc.WordAboveCandidate1.Matches("MVA")) && (cc.WordAboveCandidate2 != null) && cc.WordAboveCandidate2.Matches("BELOP"))
            {
                candidate.Weight += 0.3;
            }
        }

        /// <summary>
        /// Runs after the language checks, so its 0.1 assignments override boosts from them.
        /// Several branches compare Text exactly rather than through Matches.
        /// </summary>
        private void CheckWordsAbove2(ICandidate candidate, CandidateContext cc)
        {
            if (cc.WordAboveCandidate1 == null)
                return;

            // A UNIT heading above marks a unit-price column, so the candidate is rejected.
            if (cc.WordAboveCandidate1.Text == "UNIT")
                candidate.Weight = 0.1;
            else if (cc.WordAboveCandidate1.Text == "SALES")
            {
                if ((cc.WordAboveCandidate2 != null) && (cc.WordAboveCandidate2.Text == "TAX"))
                    candidate.Weight += 0.3;
            }
            else if (cc.WordAboveCandidate1.Text == "TAX")
            {
                if ((cc.WordAboveCandidate2 != null) && (cc.WordAboveCandidate2.Text == "AMOUNT"))
                    candidate.Weight += 0.3;
                else if ((cc.WordAboveCandidate2 == null) && cc.CandidateLineTextAbove.Replace(" ", "").ToUpper().Contains("TOTALTAX"))
                    candidate.Weight += 0.3;
            }
            else if (cc.WordAboveCandidate1.Matches("SALESTAX", "MWST"))
            {
                candidate.Weight += 0.2;
                // MWST FREI above means tax-free, so the +0.2 just added is replaced by 0.1.
                if ((cc.WordAboveCandidate2 != null) && (cc.WordAboveCandidate2.Text == "FREI"))
                    candidate.Weight = 0.1;
            }
            else if (cc.WordAboveCandidate1.Matches("BEDRAG"))
            {
                if ((cc.WordAboveCandidate2 != null) && (cc.WordAboveCandidate2.Text == "BTW"))
                    candidate.Weight += 0.3;
            }
            else if (cc.WordAboveCandidate1.Matches("BTW"))
            {
                if ((cc.WordAboveCandidate2 != null) && (cc.WordAboveCandidate2.Text == "BEDRAG"))
                    candidate.Weight += 0.2;
            }
            else if (cc.WordAboveCandidate1.Matches("IVA", "TVA", "MOMS", "MOMSKR"))
            {
                // These single tax words only count when nothing else is above them.
                if (cc.WordAboveCandidate2 == null)
                    candidate.Weight += 0.2;
            }
            else if (cc.WordAboveCandidate1.Matches("MONTANT"))
            {
                if ((cc.WordAboveCandidate2 != null) && (cc.WordAboveCandidate2.Matches("TVA", "TAXES")))
                    candidate.Weight += 0.3;
            }
            else if (cc.WordAboveCandidate1.Matches("MOMSBELOB", "MOMSBELEB"))
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordAboveCandidate1.Matches("GST"))
            {
                if ((cc.WordAboveCandidate2 != null) && (cc.WordAboveCandidate2.Matches("AMOUNT")))
                    candidate.Weight += 0.4;
            }
            else if (cc.WordAboveCandidate1.Matches("IMPUESTO"))
                candidate.Weight += 0.2;
            else if (cc.WordAboveCandidate1.Matches("IMPORTE") && (cc.WordAboveCandidate2 != null) && cc.WordAboveCandidate2.Matches("IMPUESTO"))
                candidate.Weight += 0.4;
            else if (cc.WordAboveCandidate1 != null && (cc.WordAboveCandidate2 != null) && (cc.WordAboveCandidate2.Matches("SALES")) &&
                (cc.WordAboveCandidate3 != null) && (cc.WordAboveCandidate3.Matches("TAX")))
                candidate.Weight += 0.3;
        }

        /// <summary>
        /// Line-level rules, run last in the loop. They work on the line text with spaces, dots and
        /// colons removed. Several rules assign 0.1 outright and so override any boost gained
        /// earlier for the candidate.
        /// </summary>
        private void CheckLineText(ICandidate candidate, CandidateContext cc, InvoiceDocument doc, string candidateTxt)
        {
            string lineTxt = cc.CandidateLineText.Replace(" ", "").Replace(".", "").Replace(":", "");
            if (lineTxt.ToUpper().Contains("CHARGETOSHIP"))
                candidate.Weight = 0.1;
            else if (lineTxt.ToUpper().Contains("TOTALGSTAPPLICABLE"))
                candidate.Weight += 0.2;

            // The SALESTAX test compares the line as is, without upper-casing, and the image is
            // only used when GetImage returns one.
            if (doc.Workdoc.GetImage(candidate.PageIndex) != null)
            {
                if (lineTxt.Contains("SALESTAX"))
                {
                    // Boosts sales tax amounts in the right half of the page. For example, with a
                    // width of 2550 the candidate's Left must exceed 1275.
                    if (candidate.Left > (doc.Workdoc.GetImage(candidate.PageIndex).Width / 2))
                        candidate.Weight += 0.4;
                }
            }

            // TOTALHST only boosts candidates not already rejected down to 0.1 or less.
            if (candidate.Weight>0.1)
            {
                if (lineTxt.ToUpper().Contains("TOTALHST"))
                    candidate.Weight += 0.4;
            }

            // Percent values are rejected. For example, candidate "19" on a line that compacts to
            // "MWST19%" matches "19%".
            if (candidate.Text.Contains("%") || lineTxt.Contains(candidate.Text.Replace(".", "") + "%"))
                candidate.Weight = 0.1;
            // Very short texts that the base class judges not to be amounts are rejected, except
            // on Japanese or Korean documents.
            if (candidateTxt.Length < 4 && IsNotAmountCandidate(candidateTxt) && !doc.Japanese && !doc.Korean)
                candidate.Weight = 0.1;
            if (candidate.Text == "o.o." || candidate.Text == "01" || candidate.Text.StartsWith("o.oo"))
                candidate.Weight = 0.1;
            // Rejects a single-dot number with more than three characters after the dot. For
            // example "12.3456" has its dot at 2 and length 7, and 2 < 3 is true, so it is
            // rejected; "12.345" gives 2 < 2, false, and is kept.
            if (candidateTxt.LastIndexOf(".") == candidateTxt.IndexOf(".") && candidateTxt.Contains(".") && candidateTxt.IndexOf(".") < candidateTxt.Length - 4)
                candidate.Weight = 0.1;
            // The next three tests reject a candidate whose digits, with dots removed, directly
            // follow a tax number or rate label in the line, such as "VAT@20" for candidate "20".
            if (lineTxt.Contains("TVAN°" + candidate.Text.Replace(".", "")))
                candidate.Weight = 0.1;
            if (lineTxt.Contains("NTVA" + candidate.Text.Replace(".", "")))
                candidate.Weight = 0.1;
            if (lineTxt.Contains("VAT@" + candidate.Text.Replace(".", "")))
                candidate.Weight = 0.1;
            // Applied regardless of the current weight, so even a rejected 0.1 candidate rises to
            // 0.4.
            if (lineTxt.ToUpper().Contains("CANADIANHST"))
                candidate.Weight += 0.3;
        }

        /// <summary>
        /// Hungarian and Slovak tax labels before or above the candidate each add 0.5; the before
        /// and above checks are separate, so both can apply.
        /// </summary>
        private void CheckHunSlov(ICandidate candidate, IWorkdoc doc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1)
                return;
            // A preceding FT is stepped over with ShiftWordsBefore. Because cc is shared, the
            // Greek, Turkish, Nordic, Russian and CJKT checks that follow also work on the shifted
            // words.
            if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Text == "FT"))
                cc.ShiftWordsBefore();

            if (cc.WordBeforeCandidate1 != null)
            {
                if (cc.WordBeforeCandidate1.Matches("AFAOSSZEGE", "AZAFAOSSZEGE", "ATHARITOTTAFAOSSZEGE", "AFAOSSZEG", "AFAMERTEKE", "ALTALANOSFORGALMIADO", "FORGALMIADO", "AFAERTEKE"))
                {
                    candidate.Weight += 0.5;
                }
                else if (cc.WordBeforeCandidate1.Matches("OSSZEGE", "OSSZEG", "MERTEKE", "ERTEKE"))
                {
                    if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Text == "AFA"))
                        candidate.Weight += 0.5;
                }
                else if (cc.WordBeforeCandidate1.Matches("AFA"))
                {
                    if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Text == "OSSZES"))
                        candidate.Weight += 0.5;
                }
                else if (cc.WordBeforeCandidate1.Matches("DANZPRIDANEJHODNOTY"))
                {
                    candidate.Weight += 0.5;
                }
            }
            if (cc.WordAboveCandidate1 != null)
            {
                if (cc.WordAboveCandidate1.Matches("AFAOSSZEGE", "AZAFAOSSZEGE", "ATHARITOTTAFAOSSZEGE", "AFAOSSZEG", "AFAMERTEKE", "ALTALANOSFORGALMIADO", "FORGALMIADO", "AFAERTEKE"))
                {
                    candidate.Weight += 0.5;
                }
                else if (cc.WordAboveCandidate1.Matches("OSSZEGE", "OSSZEG", "MERTEKE", "ERTEKE"))
                {
                    if ((cc.WordAboveCandidate2 != null) && (cc.WordAboveCandidate2.Text == "AFA"))
                        candidate.Weight += 0.5;
                }
                else if (cc.WordAboveCandidate1.Text == "DANZPRIDANEJHODNOTY")
                {
                    candidate.Weight += 0.5;
                }
            }
        }

        /// <summary>
        /// FPA before the candidate gives +0.7 with a total word before it, 0.1 when preceded by
        /// PRO, and +0.4 otherwise, including when nothing precedes it.
        /// </summary>
        private void CheckGreek(ICandidate candidate, IWorkdoc doc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1)
                return;
            if (cc.WordBeforeCandidate1 != null && (cc.WordBeforeCandidate1.Matches("FPA")))
            {
                if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("ASIA", "SUNOLO", "AXIA")))
                    candidate.Weight += 0.7;
                else
                {
                    if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("PRO")))
                        candidate.Weight = 0.1;
                    else
                        candidate.Weight += 0.4;
                }
            }
        }

        /// <summary>
        /// VERGI/VERGISI add 0.5; TUTARI or TOPLAMI count only when KDV precedes them, and then add
        /// 0.8.
        /// </summary>
        private void CheckTurkish(ICandidate candidate, IWorkdoc doc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1)
                return;
            if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("VERGI", "VERGISI")))
                candidate.Weight += 0.5;
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("TUTARI", "TOPLAMI"))
                && (cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("KDV")))
                candidate.Weight += 0.8;
        }

        /// <summary>
        /// Finnish, Swedish and Norwegian tax labels, each needing the nearest preceding word. Only
        /// the first matching branch applies.
        /// </summary>
        private void CheckNordics(ICandidate candidate, IWorkdoc doc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1)
                return;

            if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("ALV", "ALVSUMMA", "ALVOPPUSUMMA", "ALVOSUUS", "ARVONLISAVERO")))
            {
                candidate.Weight += 0.5;
                // ILMAN or SIS before the ALV label replaces the +0.5 just added with 0.1.
                if ((cc.WordBeforeCandidate2!=null) && cc.WordBeforeCandidate2.Matches("ILMAN","SIS"))
                    candidate.Weight = 0.1;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("YHTEENSA")) 
                && (cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("ALV")))
                candidate.Weight += 0.5;
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("SUMMA"))
                && (cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("ALV")))
                candidate.Weight += 0.5;
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("OSUUS"))
                && (cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("ALV")))
                candidate.Weight += 0.4;
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("MOMSBELOPP", "MERVARDESSKATT", "SUMMOMS", "MOMSTOTALT", "MOMSUNDERLAG", "MOMSINGARMED", "MOMSBERAKNADPA")))
            {
                candidate.Weight += 0.5;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("VATAMOUNT", "MOMSIALT")))
            {
                candidate.Weight += 0.5;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("MERVERDIAVGIFT", "MVABELOP", "MVABELP", "MVABETEP")))
            {
                candidate.Weight += 0.5;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("SENAST")))
                candidate.Weight = 0.1;
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("FSG"))
                && (cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("MOMS")))
                candidate.Weight += 0.5;
        }

        /// <summary>
        /// Russian and Bulgarian labels in transliterated form; OSNOVA rejects, while the others
        /// add between 0.3 and 0.8.
        /// </summary>
        private void CheckRussian(ICandidate candidate, IWorkdoc doc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1)
                return;
            if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("NDS")))
            {
                if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("CISLE", "ITOGO")))
                    candidate.Weight += 0.8;
                else
                    candidate.Weight += 0.3;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("DDS")))
            {
                candidate.Weight += 0.3;
                // DDS with nothing before it earns +0.5 in all, while VKL before it replaces the
                // +0.3 with 0.1.
                if (cc.WordBeforeCandidate2 == null)
                    candidate.Weight += 0.2;
                else if (cc.WordBeforeCandidate2.Matches("VKL"))
                    candidate.Weight = 0.1;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("BANJKA")))
            {
                if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("NA"))
                    && (cc.WordBeforeCandidate3 != null) && (cc.WordBeforeCandidate3.Matches("RAZMER")))
                    candidate.Weight += 0.8;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("LEVA")))
            {
                if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("DDS")))
                    candidate.Weight += 0.8;
                else if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("SDELKATA")))
                    candidate.Weight = 0.1;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("DANJKA", "DDSSTAVKA")))
                candidate.Weight += 0.5;
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("STAVKA")))
                candidate.Weight += 0.4;
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("OSNOVA")))
                candidate.Weight = 0.1;
        }

        /// <summary>
        /// Three independent groups of checks on the preceding words, so one candidate can collect
        /// boosts from each. The nested branch needs four words in a fixed order for its +0.7.
        /// PostEvaluate compares the weight before and after this call to decide on the ".00"
        /// padding.
        /// </summary>
        private void CheckCJKT(ICandidate candidate, IWorkdoc doc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1)
                return;
            if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("UUUUFFFFUUUUBBBB")))
                candidate.Weight += 0.5;
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("PPPPRRRRFFFFCCCC")))
            {
                if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("UUUUFFFFUUUUBBBB")))
                    candidate.Weight += 0.5;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("XXXXRRRRUUUUBBBB", "PPPPRRRRFFFFCCCC")))
            {
                if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("UUUUFFFFUUUUBBBB")))
                    candidate.Weight += 0.5;
                else if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("TTTTFFFFDDDDCCCC")))
                    if ((cc.WordBeforeCandidate3 != null) && (cc.WordBeforeCandidate3.Matches("UUUUFFFFUUUUBBBB")))
                        candidate.Weight += 0.5;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("CCCCHHHHAAAACCCC")))
            {
                if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("KKKKVVVVFFFFBBBB")))
                    if ((cc.WordBeforeCandidate3 != null) && (cc.WordBeforeCandidate3.Matches("XXXXRRRRUUUUBBBB")))
                        if ((cc.WordBeforeCandidate4 != null) && (cc.WordBeforeCandidate4.Matches("UUUUFFFFUUUUBBBB")))
                            candidate.Weight += 0.7;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("CCCCPPPPSSSSDDDD")))
            {
                if ((cc.WordBeforeCandidate2 != null) && (cc.WordBeforeCandidate2.Matches("XXXXRRRRUUUUBBBB")))
                    candidate.Weight += 0.5;
            }
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("LLLLSSSSCCCCCCCC", "OOOOUUUUMMMMBBBB", "WWWWOOOOCCCCCCCC", "ZZZZVVVVJJJJBBBB")))
                candidate.Weight = 0.1;

            // Second independent group: the first word adds 0.5 alone, and the second word adds
            // 0.7 only when it is followed by the first word.
            if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("MMMMEEEEVVVVCCCC")))
                candidate.Weight += 0.5;
            else if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("LLLLTTTTWWWWCCCC")))
            {
                if ((cc.WordBeforeCandidate2 != null) && cc.WordBeforeCandidate2.Matches("MMMMEEEEVVVVCCCC"))
                    candidate.Weight += 0.7;
            }

            // Final independent check that adds 0.5 regardless of what the groups above did.
            if ((cc.WordBeforeCandidate1 != null) && (cc.WordBeforeCandidate1.Matches("PHPHSIIAELKHFPHEPHIVM")))
                candidate.Weight += 0.5;
        }
    }
}
