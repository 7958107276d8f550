/*
 * Scores each candidate in the list as a freight or shipping charge amount, and also records which
 * candidates look like provincial or harmonized sales tax, a discount, withholding tax or ISR
 * retention. The FreightTag candidate bonus comes first. Each candidate then has to pass a
 * percentage test and an amount-format test, or it gets weight 0.1. Candidates that pass are
 * scored from the words to their left, the word above and their line text: additive bonuses stack,
 * while assignments of 0.1 overwrite whatever was reached. The recorded indices go into the shared
 * per-document data, which AmountDiscountPostEvaluate reads, and AdjustWeights runs once at the
 * end.
 */
using System.Collections.Generic;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// More details in user guide.
    /// </summary>
    /// <remarks>
    /// Meaning of the L1, L2, etc. constants:
    ///
    /// <list type="bullet">1
    /// <item>L1: one candidate to the left.</item>
    /// <item>L2: two candidates to the left.</item>
    /// <item>L3: three candidates to the left, etc.</item>
    /// <item>You can also use R: to the right, A: above (in same column), B: below.</item>
    /// <item>Constants can be added: i.e. D = L1 + A: left above (diagonally).</item>
    /// </list>
    ///
    /// Meaning of the weight increments:
    ///
    /// <list type="bullet">
    /// <item>Weight increment between 0.0000 and 0.4999 never causes an adoption of a candidate.</item>
    /// <item>Weight increment of 0.5000 or larger can be sufficient for a candidate adoption, assuming that no other
    /// candidates score 0.5000 or higher.</item>
    /// <item>Weight increment of 1.000 is sufficient for a candidate adoption, unless two or more candidates score
    /// 1.0000 or higher. If that is the case, a multiple candidate conflict is recorded in the log.</item>
    /// </list>
    /// </remarks>
    public class AmountFreightPrepaidPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        /// <summary>
        /// Built once in the constructor from ctx.CurrencyLookup and reused for each candidate. Its
        /// PreCleanAmount output, not candidate.Text, is what the amount-format test and the
        /// dot-position check examine.
        /// </summary>
        private readonly CandidateCleaner candidateCleaner;

        public AmountFreightPrepaidPostEvaluate(ProjectContext ctx) : base(ctx)
        {
            candidateCleaner = new CandidateCleaner(ctx.CurrencyLookup);
        }

        /********************************************************************************************************
         * Called once of each candidate list.
         *******************************************************************************************************/

        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // Runs before anything reads the list, so the loop below, and every index stored into
            // the document data, refers to the list as it stands after this call.
            RemoveCandidatesFromBackingSheets(workdoc, candidateList);

            var invoiceDocument = new InvoiceDocument(ctx, workdoc);
            var candidateListFreightTag = invoiceDocument.GetCandidateList("FreightTag");
            // Picks at most one candidate in relation to the FreightTag candidates, with 320 and
            // 175 passed as given. Its +0.6 is applied before the loop, so later additions stack
            // on it, but any later assignment of 0.1 to that candidate wipes it out.
            var bestCandidateFreightTag = GetCandidateClosestToTag(candidateListFreightTag, candidateList, 320, 175);

            if (bestCandidateFreightTag != null)
            {
                bestCandidateFreightTag.Weight += 0.6;
            }

            // Used only in the DEL branch below, to turn a fixed tolerance of 5 into the page's
            // vertical units.
            var candidateComparator = new PositionComparator(workdoc);

            for (var idx = 0; idx < candidateList.Count; idx++)
            {
                var candidate = candidateList[idx];
                var cleaned = candidateCleaner.PreCleanAmount(workdoc, candidate);
                // isValid only becomes false through the percentage test just below.
                var isValid = true;

                // Candidates with no words skip the percentage test and stay valid.
                if (candidate.WordCount > 0)
                {
                    var lineIndex = candidate.GetWord(0).LineIndex;
                    // Searches the text line of the candidate's first word for the candidate text
                    // followed directly by a percent sign, in upper case and with all spaces
                    // removed from the line. Example: the line 'Fee 5.00 %' becomes 'FEE5.00%',
                    // which contains '5.00%' for candidate '5.00', so the candidate is treated as
                    // a rate. A line index of -1 skips the test. Spaces are removed from the line
                    // only, not from candidate.Text.
                    var adjlLineIsFeeses = lineIndex > -1
                                           && workdoc.GetTextLine(lineIndex)
                                                     .Text.ToUpper()
                                                     .Replace(" ", "")
                                                     .Contains(candidate.Text.ToUpper() + "%");
                    // A percentage hit does not remove the candidate; it ends with weight 0.1
                    // through the outer else at the end of the loop.
                    if (adjlLineIsFeeses)
                    {
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    // && binds tighter than ||. A candidate therefore passes if
                    // AmountUtils.IsAmount accepts it, or if it has exactly one comma, that comma
                    // is followed by exactly three characters, and the text without the comma is
                    // numeric. Example: '1,250' has its only comma at index 1 = 5 - 4 and '1250'
                    // is numeric, so it passes. '12,50' has its comma at index 2, not 1, so only
                    // IsAmount can let it through.
                    if (AmountUtils.IsAmount(cleaned)
                        || cleaned.Contains(",") && cleaned.IndexOf(",") == cleaned.LastIndexOf(",")
                        && cleaned.IndexOf(",") == cleaned.Length - 4 && cleaned.Replace(",", "").IsNumeric())
                    {

                        /****************************************************************************************
                         * - Normalize blown-up or mutilated tax terms so that the next looks for that
                         *   detect these terms 
                         ***************************************************************************************/

                        var candidateContextSettings = new CandidateContextSettings(
                            new[]
                            {
                                new PreservingSequenceSettings()
                                {
                                    Pattern = "H.S.T.",
                                    Result = "HST"
                                }
                            });

                        // Built per candidate with the H.S.T. to HST pair. HST is then tested only
                        // in the CandidateIdxHST checks further down.
                        var candidateContext = new CandidateContext(ctx, candidate, workdoc, candidateContextSettings);

                        /********************************************************
                         * Increase weight if a preceding constitutes
                         *  "FREIGHT", "SHIPPING", or "DELIVERY".
                         *******************************************************/

                        var hashSet = new HashSet<string>
                        {
                            "FREIGHT", "SHIPPING", "DELIVERY", "FRACHT", "TRANSPORTKOSTEN", "FRACHTKOSTEN", "VRACHT",
                            "PORTOVERP", "VERSANDKOSTEN", "TRANSPORTO", "CARRIAGE", "TRASPORTO", "TRANSPORT", "FRAGT",
                            "PORTOKOSTEN", "VERZENDING", "TRANSPORTA", "SZALLITASIKOLTSEG", "SZALLITASIKTG",
                            "SZALLITASIDIJ", "DOPRAVA", "FRAGTOMKOSTNINGER", "LEVERINGSOMKOSTNINGER",
                            "TRANSPORTOMKOSTNINGER", "FRAGTEMBAL", "LAIVAUS", "TRANSPORTOISLAIDOS", "TRANSPORTAS",
                            "PRITATYMOMOKESTIS", "PRISTATYMAS", "TRANSPORTAVIMAS", "KULJETUS", "KULJETUSVELOITUS",
                            "KULJETUSKULU", "TOIMITUS", "VIESTI", "RAHTI", "RAHTIVELOITUS", "RAHTIKULU", "PAKKAUS",
                            "PARVADASANA", "PARVADASANASMAKSA", "PARVADASANASIZMAKSAS", "PIEGADE", "KRAVASPAVADZIME",
                            "KRAVA", "KRAVASCENA", "KRAVASIZMAKSAS", "IESANOSANA", "TRANSPORTESANA",
                            "SHIPPINGHANDLING", "METAFOR", "METAFORIKA", "UCRETI", "NAVLUN", "ORDINO", "KURIER",
                            "LIVRAISON", "FREIGHTCOSTS", "LEVERANSAVGIFT", "TRANSPORTE", "SPEDIZIONE", "FRAKT",
                            "VERSAND", "VERSANDSPESEN"
                        };

                        // Only the first branch of this else-if chain whose WordBeforeCandidate1
                        // test matches is taken, so branch order decides which rule applies. Word
                        // 1 is the word nearest on the left and word 2 the one before it. In
                        // 'SHIPPING CHARGES 12.00', word 1 is CHARGES and word 2 is SHIPPING, so
                        // the CHARGES branch adds +0.7. A word from the set here earns +0.7 on its
                        // own.
                        if (candidateContext.WordBeforeCandidate1 != null
                            && candidateContext.WordBeforeCandidate1.Matches(hashSet))
                        {
                            candidate.Weight += 0.7;

                            // OUTGOING as the second word adds only a small +0.1 on top. TIMED,
                            // MENSUEL, DATE or BON in the else-if replace the whole weight with
                            // 0.1 instead.
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches(
                                    "OUTGOING"))
                            {
                                candidate.Weight += 0.1;
                            }
                            else if (candidateContext.WordBeforeCandidate2 != null
                                     && candidateContext.WordBeforeCandidate2.Matches(
                                         "TIMED", "MENSUEL", "DATE", "BON"))
                            {
                                candidate.Weight = 0.1;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("HANDLING"))
                        {
                            // HANDLING alone earns +0.7, but MATERIAL or TIMED before it turns the
                            // result into 0.1.
                            candidate.Weight += 0.7;

                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("MATERIAL", "TIMED"))
                            {
                                candidate.Weight = 0.1;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("EXPEDITION"))
                        {
                            // Same pattern for EXPEDITION, with GROSS or NET before it forcing
                            // 0.1.
                            candidate.Weight += 0.7;

                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("GROSS", "NET"))
                            {
                                candidate.Weight = 0.1;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("PORTO"))
                        {
                            // PORTO counts only when it is the sole word found to the left, giving
                            // +0.5. With any word before it, the branch still ends the chain and
                            // adds nothing.
                            if (candidateContext.WordBeforeCandidate2 == null)
                            {
                                candidate.Weight += 0.5;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("HNDLG", "HDLG"))
                        {
                            // HNDLG and HDLG score only when preceded by FRT or SHIP; otherwise
                            // the chain stops here with no change.
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("FRT", "SHIP"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("CHARGES", "CHARGE", "COST",
                                     "COSTS", "TOTAL", "AMOUNT"))
                        {
                            // These generic cost words need a qualifying word before them.
                            // Freight-like words give +0.7, INVOICE or TAX force 0.1, and DEL
                            // gives +0.7 subject to the height check. Anything else leaves the
                            // weight unchanged.
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("FREIGHT", "SHIPPING", "REIGHT",
                                    "HANDLING", "DELIVERY", "TRANSPORTATION", "TRANSPORT"))
                            {
                                candidate.Weight += 0.7;
                            }
                            else if (candidateContext.WordBeforeCandidate2 != null
                                     && candidateContext.WordBeforeCandidate2.Matches("INVOICE", "TAX"))
                            {
                                candidate.Weight = 0.1;
                            }
                            else if (candidateContext.WordBeforeCandidate2 != null
                                     && candidateContext.WordBeforeCandidate2.Matches("DEL"))
                            {
                                candidate.Weight += 0.7;

                                var pageIndex = candidate.PageIndex;
                                // ConvertY maps the fixed value 5, for this candidate's page, into
                                // the units that the word heights below are compared in.
                                var allowedVerticalTolerance = candidateComparator.ConvertY(pageIndex, 5);

                                // If the cost word is taller than the DEL word by more than the
                                // tolerance, the +0.7 is replaced by 0.1. Example: CHARGES height
                                // 30, DEL height 20 and tolerance 4 give 30 > 24, so the weight
                                // becomes 0.1; with a DEL height of 28 the weight stays.
                                if (candidateContext.WordBeforeCandidate1.Height >
                                    candidateContext.WordBeforeCandidate2.Height + allowedVerticalTolerance)
                                {
                                    candidate.Weight = 0.1;
                                }
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("POSTAGE"))
                        {
                            // POSTAGE needs no second word and adds +0.6.
                            candidate.Weight += 0.6;
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("EXPENSE"))
                        {
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("UPS"))
                            {
                                candidate.Weight += 0.6;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("PACKING"))
                        {
                            // PACKING scores only when CandidateLineTextAbove contains CARRIAGE; a
                            // null value there means no change.
                            if (candidateContext.CandidateLineTextAbove != null
                                && candidateContext.CandidateLineTextAbove.Contains("CARRIAGE"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("APPLIED"))
                        {
                            // Needs the three words SHIPPING CHARGES APPLIED, in that order, to
                            // the left of the amount.
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("CHARGES")
                                && candidateContext.WordBeforeCandidate3 != null
                                && candidateContext.WordBeforeCandidate3.Matches("SHIPPING"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("UPS"))
                        {
                            // Like PORTO, UPS scores only as the sole left word, but with +0.7.
                            if (candidateContext.WordBeforeCandidate2 == null)
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("SUBTOTAL"))
                        {
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("SHIPPING"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("DEXPEDITION"))
                        {
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("FRAIS"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("TAX"))
                        {
                            // TAX as the nearest left word sets 0.1 in this chain. The VERZEND,
                            // word-above and line-phrase bonuses below can still raise it again.
                            candidate.Weight = 0.1;
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("PORT"))
                        {
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("FRAIS"))
                            {
                                candidate.Weight += 0.7;
                            }
                            else if (candidateContext.WordBeforeCandidate2 == null)
                            {
                                // PORT scores +0.7 after FRAIS, +0.5 when it is the only left
                                // word, and nothing otherwise.
                                candidate.Weight += 0.5;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("NET"))
                        {
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("CARRIAGE"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("PIF"))
                        {
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("TOTAL"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("HAND"))
                        {
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("SHIP"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("PAKALPOJUMI"))
                        {
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("TRANSPORTA"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("KONSIMENTO", "GUMRUKLEME"))
                        {
                            if (candidateContext.WordBeforeCandidate2 != null
                                && candidateContext.WordBeforeCandidate2.Matches("YURTDISI"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                        else if (candidateContext.WordBeforeCandidate1 != null
                                 && candidateContext.WordBeforeCandidate1.Matches("IMBALLO")
                                 && candidateContext.CandidateLineText != null
                                 && candidateContext.CandidateLineText.ToUpper().Replace(" ", "").Contains("SPESEDI"))
                        {
                            // IMBALLO needs the candidate's line, uppercased and without spaces,
                            // to contain SPESEDI; the line is null-checked only in this branch.
                            candidate.Weight += 0.7;
                        }

                        // Runs outside the chain, so it stacks with any branch above. A second
                        // left word of VERZEND gives +0.6, which is turned into 0.1 if the third
                        // left word is INCLUSIEF.
                        if (candidateContext.WordBeforeCandidate2 != null
                            && candidateContext.WordBeforeCandidate2.Matches("VERZEND"))
                        {
                            candidate.Weight += 0.6;

                            if (candidateContext.WordBeforeCandidate3 != null
                                    && candidateContext.WordBeforeCandidate3.Matches("INCLUSIEF"))
                            {
                                candidate.Weight = 0.1;
                            }
                        }

                        // The word above adds on top of the left-word scoring. For example, left
                        // word FREIGHT (+0.7) with TRANSPORT above (+0.7) raises the weight by 1.4
                        // in total.
                        if (candidateContext.WordAboveCandidate1 != null
                            && candidateContext.WordAboveCandidate1.Matches("TRANSPORT", "FRAGT", "FRAKT"))
                        {
                            candidate.Weight += 0.7;
                        }
                        else if (candidateContext.WordAboveCandidate1 != null
                                 && candidateContext.WordAboveCandidate1.Matches("PORTES", "PORTO", "VERSAND"))
                        {
                            candidate.Weight += 0.5;
                        }

                        // Sets 0.1 when the cleaned text has more than two characters after its
                        // last dot. Example: '12.500' has its last dot at index 2, and 2 < 6 - 3,
                        // so the weight becomes 0.1. '12.50' gives 2 < 2, which is false, and
                        // '1,250.00' gives 5 < 5, also false, so both keep their weight.
                        if (cleaned.Contains(".") && cleaned.LastIndexOf(".") < (cleaned.Length - 3))
                        {
                            candidate.Weight = 0.1;
                        }

                        // Holds the candidate line uppercased with spaces removed. It is reused by
                        // the discount phrase check below and reassigned before the withholding
                        // checks.
                        var candidateLineTextWithLowerCase = candidateContext.CandidateLineText.Replace(" ", "").ToUpper();

                        // Phrase bonus from the whole line, independent of word order. It can lift
                        // a weight that was set to 0.1 above, including by the dot check. Because
                        // && binds tighter than ||, the last group means FREIGHT together with
                        // CUSTOMS, or PACKAGINGANDHANDLING alone.
                        if (candidateLineTextWithLowerCase.Contains("FREIGHTANDHANDLING")
                            || candidateLineTextWithLowerCase.Contains("S&H")
                            || candidateLineTextWithLowerCase.Contains("PORTETEMBALLAGE")
                            || candidateLineTextWithLowerCase.Contains("CHARGETOSHIP")
                            || candidateLineTextWithLowerCase.Contains("TRANSPORTCOSTS")
                            || candidateLineTextWithLowerCase.Contains("SHIPPING/")
                            || candidateLineTextWithLowerCase.Contains("TRANSPORTAPAKAL")
                            || candidateLineTextWithLowerCase.Contains("TRANSPORTUNDVERSICHERUNG")
                            || candidateLineTextWithLowerCase.Contains("FREIGHT/TRANSPORT")
                            || (candidateLineTextWithLowerCase.Contains("FREIGHT")
                                && candidateLineTextWithLowerCase.Contains("CUSTOMS")
                                || candidateLineTextWithLowerCase.Contains("PACKAGINGANDHANDLING")))
                        {
                            candidate.Weight += 0.7;
                        }

                        // From here on the 0.1 assignments are final for the loop. An amount
                        // followed by PER, or SKONTO on either side, ends at 0.1 whatever was
                        // added before, including the FreightTag bonus.
                        if (candidateContext.WordFollowingCandidate != null
                            && candidateContext.WordFollowingCandidate.Matches("PER"))
                        {
                            candidate.Weight = 0.1;
                        }

                        if (candidateContext.WordBeforeCandidate1 != null
                            && candidateContext.WordBeforeCandidate1.Matches(
                                "SKONTO"))
                        {
                            candidate.Weight = 0.1;
                        }

                        if (candidateContext.WordFollowingCandidate != null
                            && candidateContext.WordFollowingCandidate.Matches(
                                "SKONTO"))
                        {
                            candidate.Weight = 0.1;
                        }

                        // Only candidates above 0.1 get a nudge that grows with Left: a Left of
                        // 1500 adds 0.015. Of two candidates with equal weight, the one with the
                        // larger Left therefore scores higher, while a candidate at exactly 0.1
                        // keeps that value.
                        if (candidate.Weight > 0.1)
                        {
                            candidate.Weight = candidate.Weight + (candidate.Left / 100000f);
                        }

                        // The indices set below are positions in this candidateList. They are
                        // written for every candidate that passed the format test, whatever its
                        // weight, and a later candidate in list order overwrites an earlier one's
                        // index. AmountDiscountPostEvaluate uses CandidateIdxAmountDiscount only
                        // when it is within its own list and that list's count equals the
                        // AmountFreightPrepaidAndAdded count. It can therefore pick up an index
                        // from this pass only if this handler has already run on the document.
                        var documentData = ctx.GetDocumentData(workdoc);

                    /* ***********************************************
                     * 1. Who is who indicators.
                     * ********************************************** */

                    if (candidateContext.WordBeforeCandidate1 != null
                        && candidateContext.WordBeforeCandidate1.Matches("AMOUNT", "TOTAL", "TAX"))
                    {
                        // Despite the lower indentation, these checks are still inside the
                        // amount-format branch. PST is recorded for labels such as 'PST AMOUNT' or
                        // 'QST TOTAL', where the tax code is the second word to the left.
                        if (candidateContext.WordBeforeCandidate2 != null &&
                            candidateContext.WordBeforeCandidate2.Matches("PST", "QST", "TVP", "TVQ"))
                        {
                            documentData.CandidateIdxPST = idx;
                        }
                        else if (candidateContext.WordBeforeCandidate2 != null && 
                            candidateContext.WordBeforeCandidate2.Matches("SALES")
                                 && candidateContext.WordBeforeCandidate1.Matches("TAX")
                                 && candidateContext.WordBeforeCandidate3 != null
                                 && candidateContext.WordBeforeCandidate3.Matches("PROVINCIAL"))
                        {
                            // 'PROVINCIAL SALES TAX' also counts. The repeated TAX test narrows
                            // word 1 from AMOUNT, TOTAL or TAX to TAX alone.
                            documentData.CandidateIdxPST = idx;
                        }
                    }
                    else if (candidateContext.WordBeforeCandidate1 != null
                             && candidateContext.WordBeforeCandidate1.Matches("PST", "QST", "TVP", "TVQ"))
                    {
                        // A bare PST, QST, TVP or TVQ directly before the amount is enough.
                        documentData.CandidateIdxPST = idx;
                    }


                    if (candidateContext.WordBeforeCandidate1 != null
                        && candidateContext.WordBeforeCandidate1.Matches("AMOUNT", "TOTAL", "TAX"))
                    {
                        if (candidateContext.WordBeforeCandidate2 != null &&
                            candidateContext.WordBeforeCandidate2.Matches("HST"))
                        {
                            // HST follows the same pattern as PST, with 'HARMONISED SALES TAX' or
                            // 'HARMONIZED SALES TAX' as the spelled-out form.
                            documentData.CandidateIdxHST = idx;
                        }
                        else if (candidateContext.WordBeforeCandidate2 != null &&
                             candidateContext.WordBeforeCandidate2.Matches("SALES")
                                 && candidateContext.WordBeforeCandidate1.Matches("TAX")
                                 && candidateContext.WordBeforeCandidate3 != null
                                 && candidateContext.WordBeforeCandidate3.Matches("HARMONISED", "HARMONIZED"))
                        {
                            documentData.CandidateIdxHST = idx;
                        }
                    }
                    else if (candidateContext.WordBeforeCandidate1 != null
                             && candidateContext.WordBeforeCandidate1.Matches("HST"))
                    {
                        documentData.CandidateIdxHST = idx;
                    }

                    if (candidateContext.WordBeforeCandidate1 != null
                        && candidateContext.WordBeforeCandidate1.Matches("DISCOUNT", "RABATT", "DESCMERC",
                            "POPUST", "KORTING", "DESCUENTO"))
                    {
                        // Discount labels record the index first and may then cancel it. A cancel
                        // sets -1, which also clears an index stored by an earlier candidate.
                        // AmountDiscountPostEvaluate ignores -1 because it requires an index above
                        // -1.
                        documentData.CandidateIdxAmountDiscount = idx;

                        if (candidateContext.WordFollowingCandidate != null
                            && candidateContext.WordFollowingCandidate.Matches("IF"))
                        {
                            // An amount followed by IF, as in 'DISCOUNT 5.00 IF ...', resets the
                            // index to -1.
                            documentData.CandidateIdxAmountDiscount = -1;
                        }

                        if (candidateContext.WordBeforeCandidate2 != null
                            && candidateContext.WordBeforeCandidate2.Matches("WITHOUT", "OHNE", "SANS"))
                        {
                            // WITHOUT, OHNE or SANS two words back, as in 'WITHOUT DISCOUNT 5.00',
                            // resets it as well.
                            documentData.CandidateIdxAmountDiscount = -1;
                        }
                    }
                    else if (candidateContext.WordBeforeCandidate1 != null
                             && candidateContext.WordBeforeCandidate1.Matches("REDUCTIONS")
                             && candidateContext.WordBeforeCandidate2 != null
                             && candidateContext.WordBeforeCandidate2.Matches("TOTAL"))
                    {
                        // Matches 'TOTAL REDUCTIONS' before the amount; this branch has no reset.
                        documentData.CandidateIdxAmountDiscount = idx;
                    }

                    // This line-text test is separate from the checks above, so it sets the
                    // discount index even after a -1 reset for the same candidate.
                    if (candidateLineTextWithLowerCase.Contains("VOORSCHOTVOORDITITEM"))
                    {
                        documentData.CandidateIdxAmountDiscount = idx;
                    }

                    // Reassigned through StringUtils.FormatTextToAZ09 before the withholding
                    // phrases are searched, so only the checks from here on see the reformatted
                    // text.
                    candidateLineTextWithLowerCase = StringUtils.FormatTextToAZ09(candidateLineTextWithLowerCase);

                    // Any of these phrases anywhere in the line marks withholding tax. RETENCION
                    // counts only when ISR is absent from the line.
                    if (candidateLineTextWithLowerCase.Contains("RITDACCONTO")
                        || (candidateLineTextWithLowerCase.Contains("RETENCION")
                            && !candidateLineTextWithLowerCase.Contains("ISR"))
                        || candidateLineTextWithLowerCase.Contains("RITENUTADACCONTO"))
                    {
                        documentData.CandidateIdxAmountWithholdingTax = idx;
                    }

                    // A left word longer than six characters that starts with RETEFU, such as
                    // RETEFUENTE, marks withholding tax. RETEFU alone, at length 6, does not.
                    if (candidateContext.WordBeforeCandidate1 != null
                        && candidateContext.WordBeforeCandidate1.Text.Length > 6
                        && candidateContext.WordBeforeCandidate1.Text.StartsWith("RETEFU"))
                    {
                        documentData.CandidateIdxAmountWithholdingTax = idx;
                    }

                    if (candidateContext.WordBeforeCandidate1 != null
                        // ReSharper disable once StringLiteralTypo
                        && candidateContext.WordBeforeCandidate1.Matches("FEDERAIS", "FEDERALS"))
                    {
                        if (candidateContext.WordBeforeCandidate2 != null
                            // ReSharper disable once StringLiteralTypo
                            && candidateContext.WordBeforeCandidate2.Matches("RETENCOES", "RETENQOES", "RETENGOES"))
                        {
                            // Any of the three listed spellings of the second word before FEDERAIS
                            // or FEDERALS records withholding tax.
                            documentData.CandidateIdxAmountWithholdingTax = idx;
                        }
                    }
                    else if (candidateContext.WordBeforeCandidate1 != null
                        && candidateContext.WordBeforeCandidate1.Matches("IRPF"))
                    {
                        if (candidateContext.WordBeforeCandidate2 != null
                            && candidateContext.WordBeforeCandidate2.Matches("RET", "RETENCION", "RETENTION"))
                        {
                            // IRPF needs RET, RETENCION or RETENTION as the second word; IRPF
                            // alone records nothing.
                            documentData.CandidateIdxAmountWithholdingTax = idx;
                        }
                    }
                    else if (candidateContext.WordBeforeCandidate1 != null
                        && candidateContext.WordBeforeCandidate1.Matches(
                            "RETENCIN", "RETENCION", "RETENCIDN"))
                    {
                        // The RETENCION variants need some word before them other than CON or ISR.
                        // As the sole left word they record nothing, and 'ISR RETENCION' is left
                        // to the ISR block below.
                        if (candidateContext.WordBeforeCandidate2 != null &&
                            !candidateContext.WordBeforeCandidate2.Matches("CON", "ISR"))
                        {
                            documentData.CandidateIdxAmountWithholdingTax = idx;
                        }
                    }
                    else if (candidateContext.WordBeforeCandidate1 != null
                        && candidateContext.WordBeforeCandidate1.Matches("IVA")
                        && candidateContext.WordBeforeCandidate2 != null
                        && candidateContext.WordBeforeCandidate2.Matches("RETENCION"))
                    {
                        // 'RETENCION IVA' before the amount records withholding tax.
                        documentData.CandidateIdxAmountWithholdingTax = idx;
                    }

                    if (candidateContext.WordBeforeCandidate1 != null
                        && candidateContext.WordBeforeCandidate1.Matches("ISR"))
                    {
                        // Records ISR retention for 'RETENCION ISR', and in the else-if for 'ISR
                        // RETENCION', 'RETENCION RETENCION' or 'RETENTION RETENCION', with
                        // RETENCION nearest to the amount.
                        if (candidateContext.WordBeforeCandidate2 != null
                            && candidateContext.WordBeforeCandidate2.Matches("RETENCION"))
                        {
                            documentData.CandidateIdxISRRetention = idx;
                        }
                    }
                    else if (candidateContext.WordBeforeCandidate1 != null
                        && candidateContext.WordBeforeCandidate1.Matches("RETENCION")
                        && candidateContext.WordBeforeCandidate2 != null
                        && candidateContext.WordBeforeCandidate2.Matches("ISR", "RETENCION", "RETENTION"))
                    {
                        documentData.CandidateIdxISRRetention = idx;
                    }
                    }
                    else
                    {
                        // The candidate failed the amount-format test, so it gets weight 0.1 with
                        // no context scoring and no index recording.
                        candidate.Weight = 0.1;
                    }
                }
                else
                {
                    // Percentage candidates get the same 0.1 and also skip every index update.
                    candidate.Weight = 0.1;
                }
            }

            // Runs once on the whole list after every candidate has its weight, with the same
            // three arguments that AmountDiscountPostEvaluate passes.
            AdjustWeights(candidateList, 0.5, 0.8, 0.1);
        }
    }
}
