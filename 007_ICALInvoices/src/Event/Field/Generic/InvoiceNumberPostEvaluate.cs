/*
 * Re-scores and trims the invoice-number candidates of a workdoc after evaluation, by looking at
 * each candidate's text and at the words around it on the page. PostEvaluate copies the candidate
 * list and sorts it into reading order. It repairs each candidate (joining following words,
 * rewriting "RL" endings), and a candidate that passes a relevance gate then gets a
 * CandidateContext of neighbouring words. That context goes to label handlers and region checks
 * which add to, subtract from, or overwrite Weight and strip label text through CandidateCleaner.
 * A weight of exactly 0.1 serves as a rejection mark that the seven region checks test before
 * doing anything, so the call order in PostEvaluate decides which rules can still act. The
 * dateUtils and dateWords fields serve all candidates, and wordBeforCand carries state from one
 * candidate to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Invoices.Util;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// Post-evaluate handler for the invoice number field; it changes candidates in place and
    /// returns nothing, so all of its effect is on each candidate's Weight and text.
    /// </summary>
    public class InvoiceNumberPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        
        #region *** Members ***

        /// <summary>
        /// Built once in the constructor from the project settings and shared by every date test in
        /// this class: the gate checks, the "LE" prefix check, the "DATUM NUMBER" branch and the
        /// stop test in ExtendCandidate.
        /// </summary>
        private DateUtils dateUtils;
        /// <summary>
        /// Upper-case words that stop ExtendCandidate: when the next word on the page, upper-cased,
        /// is one of these, it is not appended to the candidate.
        /// </summary>
        private HashSet<string> dateWords = new HashSet<string> {"DEL", "DU", "VON", "VOM", "KD", "OBER"};

        #endregion

        #region *** Constructors ***

        /// <summary>
        /// Initializes a new instance of the <see cref="InvoiceNumberPostEvaluate"/> class.
        /// </summary>
        /// <param name="ctx">The ctx.</param>
        public InvoiceNumberPostEvaluate(ProjectContext ctx) : base(ctx)
        {
            // DateUtils depends only on ctx.Settings, so one instance per handler is enough and no
            // per-document state is held here.
            this.dateUtils = new DateUtils(ctx.Settings);
        }

        #endregion

        #region *** Methods ***

        /// <summary>
        /// Posts the evaluate.
        /// </summary>
        /// <param name="workdoc">The workdoc.</param>
        /// <param name="candidateList">The candidate list.</param>
        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // One InvoiceDocument per call wraps the workdoc and supplies the average font size,
            // the "InvoiceNoTag" candidate list and the document Conditions flags (Yen,
            // NotaFiscal, Bulgarian) and the Chinese flag read by the helpers below.
            InvoiceDocument invDoc = new InvoiceDocument(ctx, workdoc);
            // Read once and passed into CheckCandidateText, where a candidate shorter than 60% of
            // this size loses 0.2.
            double avgFontSize = invDoc.AvgFontSize;
            // The list of label candidates for the invoice number tag; it can be null, which is
            // why the closest-candidate lookup below is guarded.
            ICandidateList invNoTag = invDoc.GetCandidateList("InvoiceNoTag", true);
            ICandidate invNoTagClosesCand = null;

            if (invNoTag != null) 
            {
                // Inherited helper that picks the candidate nearest to one of the tag candidates,
                // given the two numeric bounds and the flag; it may return null when none
                // qualifies.
                invNoTagClosesCand = GetCandidateClosestToTag(invNoTag, candidateList, 320, 175, false);
            }

            if (invNoTagClosesCand != null)
            {
                // This +0.4 is applied before the loop, so every later rule for that candidate
                // starts from the raised weight; it can lift a weak candidate over the 0.0735 gate
                // below.
                invNoTagClosesCand.Weight += 0.4;
            }

            // Kept across loop iterations and never reset: it holds the info from the most recent
            // successful ExtendCandidate call, whether for this candidate or an earlier one in
            // reading order.
            OCRWordInfo wordBeforCand = null;
            // The copy lets the candidates be sorted without reordering the caller's
            // candidateList; the ICandidate objects themselves are shared, so weight and text
            // changes still reach the list.
            List<ICandidate> candidates = new List<ICandidate>();

            for (int i = 0; i < candidateList.Count; i++)
            {
                candidates.Add(candidateList[i]);
            }

            candidates.Sort((c1, c2) =>
                            {
                                if (c1.PageIndex != c2.PageIndex)
                                {
                                    return c1.PageIndex.CompareTo(c2.PageIndex);
                                }

                                int lineIndex1 = c1.WordCount > 0 ? c1.GetWord(0).LineIndex : -1;
                                int lineIndex2 = c2.WordCount > 0 ? c2.GetWord(0).LineIndex : -1; 

                                if (lineIndex1 != lineIndex2)
                                {
                                    return lineIndex1.CompareTo(lineIndex2);
                                }

                                return c1.Left.CompareTo(c2.Left);
                            });

            // Reading order matters here because wordBeforCand, set while handling one candidate,
            // is used to reject later candidates that start inside the extended text.
            for (int i = 0; i < candidates.Count; i++)
            {
                ICandidate candidate = candidates[i];
                // Runs before extension, so the eight-character tests in CheckForChineseInvoices
                // see the candidate as evaluated, not after extra words are appended.
                CheckForChineseInvoices(candidate, workdoc, invDoc);

                // May append following words to the candidate; the returned info is non-null only
                // when at least one word was appended.
                OCRWordInfo wordAfterCand = ExtendCandidate(candidate, workdoc);
                bool isExtendedCandidate = (wordAfterCand != null);

                if (wordAfterCand != null)
                {
                    // Only a successful extension replaces the stored info; a failed one keeps the
                    // value from an earlier candidate.
                    wordBeforCand = wordAfterCand;
                }

                // Rewrites "RL" endings and joins a following "RI"/"RL" word; it runs for every
                // candidate, before the gate.
                HandleRICandidates(candidate, workdoc);
                
                if (candidate.Text.Left(1) == "$")
                {
                    // A leading "$" drops the weight to 0.01, below the 0.0735 gate threshold, so
                    // such a candidate gets the detailed checks only if one of the other gate
                    // conditions holds.
                    candidate.Weight = 0.01;
                }

                // The line text is looked up only when the first word's ID is above zero;
                // otherwise it is null and all the line keyword tests in the gate are skipped.
                string candidateLine = candidate.GetWordID(0) > 0 ? workdoc.GetTextLine(candidate.GetWord(0).LineIndex).Text.ToUpper() : null;

                // Gate for the detailed scoring: weight above 0.0735, a "/" in the text, one of
                // the listed keywords (or the keyword string) in the candidate's upper-cased line,
                // or a "NO", "N." or "FACTURE" prefix. A candidate that fails the gate keeps its
                // weight and only reaches the user exit below.
                if (candidate.Weight > 0.0735
                    || candidate.Text.Contains("/") 
                    || (candidateLine != null
                        && (candidateLine.Contains("INVOICE")
                            || candidateLine.Contains("NUMERO")
                            || candidateLine.Contains("FACTU")
                            || candidateLine.Contains("FAKTU")
                            || candidateLine.Contains("BELEG")
                            || candidateLine.Contains("RECH")
                            || candidateLine.Contains("SCET")
                            || candidateLine.Contains("WWWWHHHHNNNNCCCC")))
                    || candidate.Text.Left(2).ToUpper() == "NO"
                    || candidate.Text.Left(2).ToUpper() == "N."
                    || candidate.Text.Left(7).ToUpper() == "FACTURE")
                {
                    // Every CandidateContext in this class is built with this same
                    // preserving-sequence setting, so neighbour words are tokenised the same way
                    // in each handler.
                    CandidateContextSettings settings = new CandidateContextSettings( new PreservingSequenceSettings{Pattern = "H.S.T.", Result = "HST"});
                    // The context is built once, before the text cleanups below; later changes to
                    // candidate text do not refresh the neighbour words cc already holds.
                    CandidateContext cc = new CandidateContext(ctx, candidate, workdoc, settings);

                    // When the line mentions "INV" and the last word is "OF", the last two
                    // characters of the text are removed; the WordCount test guards GetWord on an
                    // empty candidate.
                    if (candidate.WordCount > 0 && cc.CandidateLineText.Contains("INV") && candidate.GetWord(candidate.WordCount-1).Text.ToUpper() == "OF")
                    {
                        candidate.Remove(candidate.Text.Length - 2, 2);
                    }

                    // A two-word candidate whose first word is alphabetic and longer than four
                    // characters and whose second is all digits is cut to the digits. Example:
                    // "INVOICE" + "4711" becomes "4711", and "INVOICE" is pushed into cc as a word
                    // before the candidate, so the label handlers treat it as the label.
                    if (candidate.WordCount == 2)
                    {
                        IWord firstWord = candidate.GetWord(0);
                        IWord secondWord = candidate.GetWord(1);
                        if (firstWord.Text.Length > 4 && StringUtils.IsAlpha(firstWord.Text) && StringUtils.IsDigits(secondWord.Text))
                        {
                            candidate.Text = secondWord.Text;
                            cc.PushWordBefore(new OCRWordInfo(firstWord, firstWord.Text.ToUpper()));
                        }
                    }

                    // Handle Swedish invoice numbers
                    HandleSwedishInvoiceNumbers(candidate, workdoc, cc);

                    // These flags are taken once here; HandleWordsBeforeCandidate may change the
                    // text of the words before (blanking or renaming them) but not whether they
                    // exist.
                    bool hasWordBeforeCandidate = cc.WordBeforeCandidate1 != null;
                    bool hasWordAboveCandidate = cc.WordAboveCandidate1 != null;
                    bool hasWordFollowingCandidate = cc.WordFollowingCandidate != null;

                    if (hasWordBeforeCandidate)
                    {
                        // Also normalises cc's before-words through cleanWordsBeforeCandidate, and
                        // every later check in this iteration sees the changed texts.
                        HandleWordsBeforeCandidate(candidate, workdoc, cc, isExtendedCandidate, invDoc);
                    }

                    // Each of the seven region checks returns at once when the weight is exactly
                    // 0.1, so a rejection by an earlier one (or by the label handlers above) stops
                    // the rest. The handlers above and below never make that test.
                    CheckBaltics(candidate, workdoc, cc);
                    CheckNordics(candidate, workdoc, cc);
                    CheckHungarianAndSlovakian(candidate, workdoc, cc);
                    CheckGreek(candidate, workdoc, cc);
                    CheckTurkish(candidate, workdoc, cc);
                    CheckRussian(candidate, workdoc, cc);
                    CheckCJKT(candidate, workdoc, cc, invDoc);
                    if (hasWordAboveCandidate)
                    {
                        // Called after the region checks, so a region rejection can still be
                        // raised again by the additive rules in the above-word handlers.
                        HandleWordsAboveCandidate(candidate, workdoc, cc, isExtendedCandidate, invDoc);
                    }

                    // A BLZ or BIC word directly after the candidate, starting less than 100 px
                    // past the candidate's right edge, marks the value as rejected. Example:
                    // candidate Left 400 Width 200 rejects when that word's Left is below 700.
                    if (hasWordFollowingCandidate && cc.WordFollowingCandidate.Matches("BLZ", "BIC") && candidate.Left + candidate.Width + 100 > cc.WordFollowingCandidate.Left)
                    {
                        candidate.Weight = 0.1;
                    }

                    string upperCandidateText = candidate.Text.ToUpper();
                    // Rejects text that DateUtils accepts as a date, text containing "DAY" but not
                    // "DAYS", and any text containing "BOX".
                    if (this.dateUtils.IsDate(candidate.Text, false, true) || (upperCandidateText.Contains("DAY") && !upperCandidateText.Contains("DAYS")) || upperCandidateText.Contains("BOX"))
                    {
                        candidate.Weight = 0.1;
                    }

                    // Avoid dates
                    if (candidate.Text.Length == 3 && candidate.Text.Substring(1, 1) == "/" && StringUtils.Right(candidate.Text, 1).IsNumeric())
                    {
                        // Example: "3/5" has length 3 with "/" in the middle and a numeric last
                        // character, so it is rejected as a short date-like value.
                        candidate.Weight = 0.1;
                    }

                    // Date-shaped text of at most ten characters with exactly two "/" or two "-"
                    // separators loses 0.4. The 0.4 is given back only when the last four
                    // characters parse as a number above the current year plus two, which a real
                    // date year would not exceed.
                    if (dateUtils.IsDateCore(candidate.Text) && HasTwoSeparators(candidate.Text) && candidate.Text.Length <= 10)
                    {
                        candidate.Weight -= 0.4;
                        if (StringUtils.Right(candidate.Text, 4).IsNumeric())
                        {
                            if (StringUtils.Right(candidate.Text, 4).IsNumeric())
                            {
                                if (int.Parse(StringUtils.Right(candidate.Text, 4)) > DateTime.Now.Year+2)
                                {
                                    candidate.Weight += 0.4;
                                }
                            }
                            else if(StringUtils.Right(candidate.Text, 3).IsNumeric())
                            {
                                candidate.Weight += 0.4;
                            }
                        }
                        
                    }

                    // Runs for every gated candidate whatever its weight; it strips label text and
                    // applies a long list of text-based boosts and rejections.
                    CheckCandidateText(candidate, workdoc, cc, invDoc, avgFontSize);

                    // Handle extended candidate in all languages
                    if (wordBeforCand != null
                        && wordBeforCand.WordCount == 1
                        && candidate.PageIndex == wordBeforCand.PageIndex
                        && candidate.Left > wordBeforCand.Left && candidate.Left < wordBeforCand.Left + wordBeforCand.Width
                        && (Math.Abs(candidate.Top - wordBeforCand.Top) <= 10))
                    {
                        // The stored info carries the extended candidate's own box (Left, Width,
                        // Top), so any candidate on the same page that starts strictly inside that
                        // box horizontally and within 10 px vertically is rejected. The extended
                        // candidate itself has equal Left, fails the strict test and is not
                        // rejected by its own info.
                        candidate.Weight = 0.1;
                    }

                    // Avoid too many alphas in candidate
                    if (candidate.Weight > 0.4 && candidate.Text.Length > 4)
                    {
                        // Counted only for candidates already above 0.4 and longer than four
                        // characters; characters that are neither digits nor letters count for
                        // neither side. Example: "ABCDE12" has 5 letters and 2 digits and loses
                        // 0.3.
                        int digitsCount = 0;
                        int alphasCount = 0;
                        foreach (char c in candidate.Text)
                        {
                            if (StringUtils.IsNumeric(c.ToString()))
                            {
                                digitsCount++;
                            }
                            else if (StringUtils.IsAlpha(c.ToString()))
                            {
                                alphasCount++;
                            }
                        }

                        if (alphasCount > digitsCount)
                        {
                            candidate.Weight -= 0.3;
                        }
                    }
                }

                if (UserExits.ValueCheck != null)
                {
                    // The user exit is called for every candidate, gated or not, after all
                    // built-in scoring, with the InvoiceNumber field, the workdoc and the
                    // candidate.
                    UserExits.ValueCheck(workdoc.GetField("InvoiceNumber"), workdoc, candidate);
                }
            }
        }

        /// <summary>
        /// Keyword scoring on the words before and above the candidate and on the candidate line.
        /// In the before chain WordBeforeCandidate1 is the nearest word and each higher number lies
        /// one word further back, so multi-word labels are matched from the candidate outward.
        /// </summary>
        private void CheckCJKT(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc, InvoiceDocument invDoc)
        {
            // Exact equality works because rejections assign 0.1 directly; a weight that only
            // reaches 0.1 through arithmetic does not stop this check.
            if (candidate.Weight == 0.1)
            {
                return;
            }
            bool haveBefore1 = cc.WordBeforeCandidate1 != null;
            bool haveBefore2 = cc.WordBeforeCandidate2 != null;
            bool haveBefore3 = cc.WordBeforeCandidate3 != null;
            bool haveBefore4 = cc.WordBeforeCandidate4 != null;
            
            bool haveAbove1 = (cc.WordAboveCandidate1 != null);
            bool haveAbove2 = (cc.WordAboveCandidate2 != null);
            bool haveAbove3 = (cc.WordAboveCandidate3 != null);

            // True when the context has a text line above the candidate; it guards the Contains
            // call on CandidateLineTextAbove.
            bool haveCana = (cc.CandidateLineTextAbove != null);
            // The before chain is an else-if ladder on the nearest word: only the first branch
            // whose nearest-word test matches runs, even when its inner tests then fail.
            if (haveBefore1)
            {
                if (cc.WordBeforeCandidate1.Text == "TTTTUUUUFFFFBBBB")
                {
                    // The two-word match adds 0.2, and the third word then either rejects (first
                    // group) or adds 0.5 more (second group), with a fourth-word match able to
                    // reject that again.
                    if (haveBefore2 && cc.WordBeforeCandidate2.Text == "CCCCMMMMSSSSBBBB")
                    {
                        candidate.Weight += 0.2;
                        if (haveBefore3)
                        {
                            if (cc.WordBeforeCandidate3.Matches("IIIITTTTDDDDCCCC", "RRRRLLLLMMMMBBBB", "FFFFMMMMAAAACCCC", "EEEECCCCOOOOBBBB", "ZZZZVVVVJJJJBBBB"))
                            {
                                candidate.Weight = 0.1;
                            }
                            else if (cc.WordBeforeCandidate3.Matches("WWWWZZZZMMMMBBBB", "YYYYZZZZOOOOBBBB", "IIIIGGGGPPPPBBBB", "KKKKYYYYRRRRBBBB"))
                            {
                                candidate.Weight += 0.5;
                                if (haveBefore4)
                                {
                                    if (cc.WordBeforeCandidate4.Matches("YYYYIIIIVVVVBBBB", "OOOOWWWWSSSSBBBB"))
                                    {
                                        candidate.Weight = 0.1;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("NO", "MO"))
                {
                    // After a "NO"/"MO" label, the second word decides: +0.7, +0.7 only with a
                    // matching third word, or a rejection.
                    if (haveBefore2)
                    {
                        if (cc.WordBeforeCandidate2.Text == "WWWWZZZZMMMMBBBB")
                        {
                            candidate.Weight += 0.7;
                        }
                        else if (cc.WordBeforeCandidate2.Text == "YYYYZZZZOOOOBBBB")
                        {
                            if(haveBefore3)
                            {
                                if(cc.WordBeforeCandidate3.Text == "PPPPOOOOAAAACCCC")
                                {
                                    candidate.Weight += 0.7;    
                                }
                            }
                        }
                        else if (cc.WordBeforeCandidate2.Text == "YYYYIIIIVVVVBBBB")
                        {
                            candidate.Weight = 0.1;
                        }
                        else if (cc.WordBeforeCandidate2.Text == "RRRRLLLLMMMMBBBB")
                        {
                            if (haveBefore3 && cc.WordBeforeCandidate3.Text == "IIIIGGGGPPPPBBBB")
                            {
                                candidate.Weight = 0.1;
                            }
                        }
                    }
                }
                else if(cc.WordBeforeCandidate1.Matches("PPPPRRRRFFFFCCCC", "TTTTWWWWDDDDBBBB"))
                {
                    // Rejects after these two labels unless the exact three-word stack above plus
                    // the line-above text is present; that same stack earns +0.7 in the above
                    // block further down.
                    if (!(haveAbove1 && cc.WordAboveCandidate1.Text == "PPPPOOOOAAAACCCC"
                          && (haveAbove2 && cc.WordAboveCandidate2.Text == "YYYYZZZZOOOOBBBB"
                              && (haveAbove3 && cc.WordAboveCandidate3.Text == "CCCCMMMMSSSSBBBB"
                                  && (haveCana && cc.CandidateLineTextAbove.Contains("TTTTUUUUFFFFBBBB"))))))
                    {
                        candidate.Weight = 0.1;
                    }
                }
                else if (cc.WordBeforeCandidate1.Text == "WWWWZZZZMMMMBBBB")
                {
                    candidate.Weight += 0.3;
                }

                else if (cc.WordBeforeCandidate1.Text == "YYYYZZZZOOOOBBBB")
                {
                    if(haveBefore2 && cc.WordBeforeCandidate2.Text == "PPPPOOOOAAAACCCC")
                    {
                        candidate.Weight += 0.3;
                    }
                }
                else if (cc.WordBeforeCandidate1.Text == "BBBBXXXXYYYYBBBB")
                {
                    if (haveBefore2 && cc.WordBeforeCandidate2.Text == "SSSSRRRRVVVVBBBB" && haveBefore3 &&
                        cc.WordBeforeCandidate2.Text != "" && haveBefore4 && cc.WordBeforeCandidate4.Text == "OOOOJJJJBBBBCCCC")
                    {
                        candidate.Weight += 0.7;
                    }
                }
                else if (cc.WordBeforeCandidate1.Text == "KKKKZZZZTTTTBBBB")
                {
                    if (haveBefore2 && cc.WordBeforeCandidate2.Text == "HHHHTTTTFFFFBBBB")
                    {
                        candidate.Weight += 0.4;
                    }
                }

                else if (cc.WordBeforeCandidate1.Text == "AAAARRRRLLLLBBBB")
                {
                    candidate.Weight += 0.4;
                }
                else if (cc.WordBeforeCandidate1.Text == "BBBBYYYYAAAACCCC")
                {
                    if (haveBefore2 && cc.WordBeforeCandidate2.Text == "RRRRAAAAFFFFBBBB" && haveBefore3 &&
                        cc.WordBeforeCandidate3.Text == "YYYYPPPPOOOOBBBB")
                    {
                        candidate.Weight += 0.4;
                    }
                }

                else if (cc.WordBeforeCandidate1.Text == "OOOOPPPPWWWWBBBB")
                {
                    if (haveBefore2 && cc.WordBeforeCandidate2.Text == "KKKKZZZZTTTTBBBB" && haveBefore3 &&
                        cc.WordBeforeCandidate3.Text == "HHHHTTTTFFFFBBBB")
                    {
                        candidate.Weight += 0.4;
                    }
                }
                else if (cc.WordBeforeCandidate1.Text == "UUUUFFFFUUUUBBBB")
                {
                    if (haveBefore2 && cc.WordBeforeCandidate2.Text == "ZZZZVVVVEEEEBBBB")
                    {
                        if (haveBefore3 && cc.WordBeforeCandidate3.Text == "ZZZZTTTTFFFFBBBB")
                        {
                            candidate.Weight += 0.4;
                        }
                    }
                    else if (haveBefore2 && cc.WordBeforeCandidate2.Text == "AAAAKKKKEEEEBBBB")
                    {
                        if (haveBefore3 && cc.WordBeforeCandidate3.Text == "OOOOOOOOHHHHBBBB")
                        {
                            candidate.Weight += 0.4;
                        }
                    }
                }
                else if (cc.WordBeforeCandidate1.Text == "PPPPLLLLTTTTBBBB")
                {
                    if (haveBefore2 && cc.WordBeforeCandidate2.Text == "TTTTUUUUFFFFBBBB" && haveBefore3 && 
                        cc.WordBeforeCandidate3.Text == "KKKKZZZZTTTTBBBB")
                    {
                        candidate.Weight += 0.4;
                    }
                }
                else if (cc.WordBeforeCandidate1.Text == "SO")
                {
                    // "SO" before the candidate with "MAU" or "MLU" before that rejects it.
                    if (haveBefore2 && cc.WordBeforeCandidate2.Matches("MAU", "MLU"))
                    {
                        candidate.Weight = 0.1;
                    }
                }
                else if(cc.WordBeforeCandidate1.Matches("ELKHT", "ELKHTII", "ELKHTIIF"))
                {
                    // The three label spellings are matched whole; the single longer label on the
                    // next branch earns +0.8.
                    candidate.Weight += 0.5;
                }
                else if(cc.WordBeforeCandidate1.Text == "AIBAECHLNGHFLELKHTIIF")
                {
                    candidate.Weight += 0.8;
                }
                else if(cc.WordBeforeCandidate1.Matches("WMNTIIF", "NAKORNPATHOM","CHAMNWNECHIN"))
                {
                    candidate.Weight = 0.1;
                }
                else if (  (cc.WordBeforeCandidate1.Text.StartsWith("ELKHPRACH")
                            || (haveAbove1 && cc.WordAboveCandidate1.Text.StartsWith("ELKHPRACH"))
                            || (cc.WordBeforeCandidate1.Text.StartsWith("ELCHPRACH"))
                            || (haveAbove1 && cc.WordAboveCandidate1.Text.StartsWith("ELCHPRACH"))
                            || (cc.WordBeforeCandidate1.Text.StartsWith("ERPIIBRACH"))
                            || (haveAbove1 && cc.WordAboveCandidate1.Text.StartsWith("ERPIIBRACH"))
                            || (cc.WordBeforeCandidate1.Text.StartsWith("ELKHTIIFPRACH"))
                            || (haveAbove1 && cc.WordAboveCandidate1.Text.StartsWith("ELKHTIIFPRACH"))))
                {
                    candidate.Weight = 0.1;
                }
                else if (cc.WordBeforeCandidate1.Text == "GGGGDDDDDDDDDDDD")
                {
                    // A four-level chain: the third word decides between rejection, +0.5, or +0.4
                    // when a fourth label also matches and the candidate text is longer than ten
                    // characters.
                    if(haveBefore2 && cc.WordBeforeCandidate2.Text == "IIIIKKKKTTTTCCCC")
                    {
                        if(haveBefore3)
                        {
                            if(cc.WordBeforeCandidate3.Text == "HHHHVVVVRRRRCCCC")
                            {
                                candidate.Weight = 0.1;
                            }
                            else if(cc.WordBeforeCandidate3.Text == "KKKKDDDDVVVVCCCC")
                            {
                                candidate.Weight += 0.5;
                            }
                            else if(cc.WordBeforeCandidate3.Text == "AAAAOOOOXXXXCCCC")
                            {
                                if(haveBefore4 && cc.WordBeforeCandidate4.Text == "HHHHTTTTVVVVCCCC" && candidate.Text.Length > 10)
                                {
                                    candidate.Weight += 0.4;
                                }
                            }
                        }
                    }
                }
                else if (cc.WordBeforeCandidate1.Text == "NNNNQQQQSSSSCCCC")
                {
                    if (haveBefore2 && cc.WordBeforeCandidate2.Text == "MMMMMMMMZZZZCCCC" && haveBefore3 &&
                        cc.WordBeforeCandidate3.Text == "SSSSNNNNRRRRCCCC" && haveBefore4 && cc.WordBeforeCandidate4.Text == "WWWWHHHHNNNNCCCC")
                    {
                        candidate.Weight += 0.5;
                    }
                }
            }

            // The above block runs on its own, after the before chain, and does not test for 0.1,
            // so it can add to a weight the before chain has just set to 0.1.
            if (haveAbove1)
            {
                if (cc.WordAboveCandidate1.Text == "PPPPOOOOAAAACCCC")
                {
                    if (haveAbove2 && cc.WordAboveCandidate2.Text == "YYYYZZZZOOOOBBBB")
                    {
                        if (haveAbove3 && cc.WordAboveCandidate3.Text == "CCCCMMMMSSSSBBBB")
                        {
                            if (haveCana && cc.CandidateLineTextAbove.Contains("TTTTUUUUFFFFBBBB"))
                            {
                                candidate.Weight += 0.7;
                            }
                        }
                    }
                }
                else if (cc.WordAboveCandidate1.Matches("CHAMNWNENGIN", "CHAMNWNECHIN"))
                {
                    candidate.Weight = 0.1;
                }
                else if (cc.WordAboveCandidate1.Matches("ELKHT", "ELKHTII", "ELKHTIIF"))
                {
                    candidate.Weight += 0.5;
                }
            }

            // Spaces are removed and the line upper-cased so that the four-part label matches even
            // when OCR splits or spaces it differently.
            if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("YYYYZZZZOOOOBBBBWWWWZZZZMMMMBBBBCCCCMMMMSSSSBBBBTTTTUUUUFFFFBBBB"))
            {
                candidate.Weight += 0.3;
            }

            // The longer literal is tested first; the shorter one is a prefix of it, so testing
            // the shorter first would leave the remaining characters behind in the candidate.
            if (candidate.Text.Contains("เลขที่"))
            {
                candidate.Weight += 0.2;
                CandidateCleaner.RemoveStringFromCandidate(candidate, "เลขที่");
                return;
            }

            if (candidate.Text.Contains("เลขท"))
            {
                candidate.Weight += 0.2;
                CandidateCleaner.RemoveStringFromCandidate(candidate, "เลขท");
                return;
            }
        }
        /// <summary>
        /// Scores transliterated labels before the candidate and strips an "OT" tail from the text;
        /// each rule keys on the exact upper-case word text.
        /// </summary>
        private void CheckRussian(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1)
            {
                return;
            }
            
            bool haveBefore2 = cc.WordBeforeCandidate2 != null;
            
            if (cc.WordBeforeCandidate1 != null)
            {
                if (cc.WordBeforeCandidate1.Text == "AKT")
                {
                    // After "AKT", the candidate text followed directly by "OT" in the spaceless
                    // line adds 0.5.
                    if (cc.CandidateLineText.Replace(" ", "").Contains(candidate.Text + "OT"))
                    {
                        candidate.Weight += 0.5;
                    }
                }
                else if (cc.WordBeforeCandidate1.Text=="DOG" && haveBefore2 && cc.WordBeforeCandidate2.Text=="PO")
                {
                    candidate.Weight = 0.1;
                }
                else if(cc.WordBeforeCandidate1.Text=="FAKTURA")
                {
                    if (haveBefore2 && cc.WordBeforeCandidate2.Text == "SCET")
                    {
                        candidate.Weight += 0.5;
                    }
                    else if (haveBefore2 && cc.WordBeforeCandidate2.Text == "ET" && cc.CandidateLineText.Replace(" ", "").Replace("-", "").Contains("SCETFA"))
                    {
                        candidate.Weight += 0.5;
                    }
                    // Independent of the second-word checks: a FAKTURA label ending less than 100
                    // px before the candidate adds 0.2. Example: label Left 100 Width 150 gives a
                    // bonus when the candidate Left is below 350.
                    if (candidate.Left - (cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width) < 100)
                    {
                        candidate.Weight += 0.2;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("OT", "REKLAMA"))
                {
                    candidate.Weight = 0.1;
                }
                else if(cc.WordBeforeCandidate1.Matches("NO", "NOMER"))
                {
                    if (cc.WordBeforeCandidate2 != null)
                    {
                        // The second word before a "NO"/"NOMER" label decides: identifier-type
                        // words reject, "SCET" adds 0.6 (undone to 0.1 by a third word "KORR"),
                        // and "AKT" adds 0.25.
                        if (cc.WordBeforeCandidate2.Matches("IDENT", "RIO", "ORDERI", "DDS"))
                        {
                            candidate.Weight = 0.1;
                        }
                        else if (cc.WordBeforeCandidate2.Text == "SCET")
                        {
                            candidate.Weight += 0.6;
                            if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Text == "KORR")
                            {
                                candidate.Weight = 0.1;
                            }
                        }
                        else if (cc.WordBeforeCandidate2.Text == "AKT")
                        {
                            candidate.Weight += 0.25;
                        }
                    }
                    // "NOMER" before and "DATA" right after the candidate add 0.2 on top of the
                    // second-word result.
                    if (cc.WordBeforeCandidate1.Text == "NOMER" && cc.WordFollowingCandidate != null && cc.WordFollowingCandidate.Text == "DATA")
                    {
                        candidate.Weight += 0.2;
                    }
                }
            }

            if (StringUtils.Left(candidate.Text, 2).ToUpper() == "OT")
            {
                // A candidate starting with "OT" is rejected; otherwise an "OT" found past the
                // first character cuts the text from its last occurrence to the end. Example:
                // "12345OT01" has its last "OT" at index 5 and becomes "12345".
                candidate.Weight = 0.1;
            }
            else if (candidate.Text.ToUpper().IndexOf("OT") > 0)
            {
                int pos = candidate.Text.ToUpper().LastIndexOf("OT");
                candidate.Remove(pos, candidate.Text.Length - pos);
            }

            // Text starting with "STR." is rejected; this runs after the OT cut, so it sees the
            // shortened text.
            if (StringUtils.Left(candidate.Text, 4).ToUpper() == "STR.")
            {
                candidate.Weight = 0.1;
            }
        }

        private void CheckTurkish(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1)
            {
                return;
            }
            
            // Looked up once; every use of WordBeforeCandidate2 below is guarded by it.
            bool haveBefore2 = cc.WordBeforeCandidate2 != null;

            if (cc.WordBeforeCandidate1 != null)
            {
                // TR 101 - NO., SIRA, SERI:A should have high weight; NUMARASI not; it doesn't match "num*"
                if (cc.WordBeforeCandidate1.Text == "NO" && haveBefore2
                    && cc.WordBeforeCandidate2.Matches("SIRA", "REFERANS", "FATURA"))
                {
                    candidate.Weight += 0.5;
                }
                else if (cc.WordBeforeCandidate1.Matches("SIRANO", "SERIBSIRANO", "SIRAN"))
                {
                    candidate.Weight += 0.5;
                }
                else if (cc.WordBeforeCandidate1.Text == "NUMARASI")
                {
                    candidate.Weight = 0.1;
                }
                else
                {
                    // Prefix tests allow OCR endings: a nearest word starting "SIRA" with a
                    // previous word starting "SERI" or "SERL" adds 0.5.
                    if (haveBefore2 && StringUtils.Left(cc.WordBeforeCandidate1.Text, 4) == "SIRA"
                        && (StringUtils.Left(cc.WordBeforeCandidate2.Text, 4) =="SERI"
                            || StringUtils.Left(cc.WordBeforeCandidate2.Text, 4) == "SERL"))
                    {
                       candidate.Weight += 0.5;
                    }
                    else if (StringUtils.Left(cc.WordBeforeCandidate1.Text, 4) == "SERI"
                             && StringUtils.Right(cc.WordBeforeCandidate1.Text, 6) == "SIRANO")
                    {
                        candidate.Weight += 0.5;
                    }
                    else if (haveBefore2 && cc.WordBeforeCandidate2.Text == "SERIBSIRA")
                    {
                        candidate.Weight += 0.4;
                    }
                }
            }
            
            // Runs whatever the before-word result was, so a candidate with the merged label in
            // its own text gets +0.8 and the label is passed to the cleaner, and this can stack
            // with a +0.5 from above.
            if (candidate.Text.ToUpper().Contains("SIRANO"))
            {
                candidate.Weight += 0.8;
                CandidateCleaner.RemoveStringFromCandidate(candidate, "SIRANO");
            }
        }

        private void CheckGreek(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            // Needs a word before the candidate; without one nothing here applies.
            if (candidate.Weight == 0.1 || cc.WordBeforeCandidate1 == null)
            {
                return;
            }

            if (cc.WordBeforeCandidate1.Matches("ARMAE", "AFM", "DOY"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("ARIWMOS", "ARITHMHSH", "ARITHMHSHSTOIXEIOY"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Matches("STOIXEIOY", "TIMOΛΟΓΙΟΥ", "ΠΑΡΑΣΤΑΤΙΚΟΥ", "ΠΑΡΑΣΤΑΤΙΚΟ"))
            {
                // With no second word, the label alone earns +0.5 and the method stops.
                if(cc.WordBeforeCandidate2 == null)
                {
                    candidate.Weight += 0.5;
                    return;
                }
                // A second word with empty text also counts; words are blanked by the RECHNUNG
                // join in cleanWordsBeforeCandidate, which runs earlier on the same context.
                if (cc.WordBeforeCandidate2.Matches("ΑΡΙΘΜΗΣΗ", "ΑΡΙΘΜΟΣ", "ΑΡΘ") || cc.WordBeforeCandidate2.Text=="")
                {
                    candidate.Weight += 0.5;
                }
            }
        }

        private void CheckHungarianAndSlovakian(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1)
            {
                return;
            }
            // Word before candidate checks
            if (cc.WordBeforeCandidate1 != null)
            {
                // Whole-word labels that already name the number field add 0.5 without looking
                // further back.
                if (cc.WordBeforeCandidate1.Matches("BIZONYLATSZAM", "PENZUGYIBIZONYLATSZAM", "HOKOZISZAMLASZAM", "RESZSZAMLASZAM", "ASZAMLASZAM", "ASZAMLASZAMA", "ABIZONYLATSZAM", "ASZAMLASORSZAMA", "SZAMLASORSZAMA", "SORSZAM", "ABIZONYLATSZAMA", "HATAROZATSZAM"))
                {
                    candidate.Weight += 0.5;
                }
                else if (cc.WordBeforeCandidate1.Matches("SORSZAMA", "SZAMA", "SZAM", "BIZONYLAT"))
                {
                    // Generic number words need a second word before them: "SZAMLA" or any word
                    // starting "SZ" and ending "LA" adds 0.5; a missing or different word rejects.
                    if (cc.WordBeforeCandidate2 == null)
                    {
                        candidate.Weight = 0.1;
                    }
                    else if (cc.WordBeforeCandidate2.Text == "SZAMLA")
                    {
                        candidate.Weight += 0.5;
                    }
                    else if (StringUtils.Left(cc.WordBeforeCandidate2.Text, 2) == "SZ" && StringUtils.Right(cc.WordBeforeCandidate2.Text, 2) == "LA")
                    {
                        candidate.Weight += 0.5;
                    }
                    else
                    {
                        candidate.Weight = 0.1;
                    }
                }
                else if (cc.WordBeforeCandidate1.Text == "SZAMLA")
                {
                    candidate.Weight += 0.2;
                    // A blanked or empty second word adds a further 0.1 on top of the 0.2.
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Text == "")
                    {
                        candidate.Weight += 0.1;
                    }
                }
                else if ((cc.WordBeforeCandidate1.Text == "SZAMLASZAM"))
                {
                    candidate.Weight += 0.4;
                    // The same label is rejected when "BANK" appears on the candidate line or the
                    // lines just above or below; the null checks cover a missing neighbouring
                    // line.
                    if (cc.CandidateLineText.Contains("BANK") || (cc.CandidateLineTextAbove != null && cc.CandidateLineTextAbove.Contains("BANK")) || (cc.CandidateLineTextBelow != null && cc.CandidateLineTextBelow.Contains("BANK")))
                    {
                        candidate.Weight = 0.1;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("VARIABILNYSYMBOL", "CISLOFAKTURY", "DANOVYDOKLAD"))
                {
                    candidate.Weight += 0.5;
                }
                else if (cc.WordBeforeCandidate1.Matches("BANKSZAMLA", "ADOSZAM", "ADOSZAMA", "ESEDEKESSEG", "DATUMA", "FELTETEL"))
                {
                    candidate.Weight = 0.1;
                }
            }

            // Word above candidate checks
            if (cc.WordAboveCandidate1 != null)
            {
                if (cc.WordAboveCandidate1.Matches("BIZONYLATSZAM", "PENZUGYIBIZONYLATSZAM", "HOKOZISZAMLASZAM", "RESZSZAMLASZAM", "ASZAMLASZAM", "ASZAMLASZAMA", "ABIZONYLATSZAM", "ASZAMLASORSZAMA", "SZAMLASORSZAMA", "SORSZAM", "ABIZONYLATSZAMA", "HATAROZATSZAM"))
                {
                    candidate.Weight += 0.5;
                }
                else if (cc.WordAboveCandidate1.Text == "SORSZAMA" && cc.WordAboveCandidate2 != null)
                {
                    if (cc.WordAboveCandidate2.Text == "SZAMLA")
                    {
                        candidate.Weight += 0.5;
                    }
                    else if (cc.WordAboveCandidate2.Text == "" && cc.CandidateLineTextAbove != null && cc.CandidateLineTextAbove.ToUpper().Contains("KELTE"))
                    {
                        candidate.Weight += 0.3;
                    }
                }
                else if ((cc.WordAboveCandidate1.Text == "SZAMLASZAM")) 
                {
                   candidate.Weight += 0.4;
                   if (cc.CandidateLineText.Contains("BANK") || (cc.CandidateLineTextAbove != null && cc.CandidateLineTextAbove.Contains("BANK")) || (cc.CandidateLineTextBelow != null && cc.CandidateLineTextBelow.Contains("BANK")))
                   {
                       candidate.Weight = 0.1;
                   }
                }
                else if (cc.WordAboveCandidate1.Matches("SZAMLA", "BIZONYLAT") && cc.WordAboveCandidate2 != null)
                {
                    if (cc.WordAboveCandidate2.Matches("SZAMA", "SZSMA"))
                    {
                        candidate.Weight += 0.5;
                    }
                    else if (cc.WordAboveCandidate2.Text == "KELTE")
                    {
                        candidate.Weight = 0.1;
                    }
                }
                else if (cc.WordAboveCandidate1.Matches("VARIABILNYSYMBOL", "CISLOFAKTURY", "DANOVYDOKLAD"))
                {
                    candidate.Weight += 0.5;    
                }
            }

            // Check for pages 2 and more
            if (candidate.Text.Contains("EREDETI") || candidate.Text.Contains("PELDANY"))
            {
                candidate.Weight = 0.1;
            }
        }

        /// <summary>
        /// Scores labels before and above the candidate; the above-word block is reached only when
        /// a word above exists.
        /// </summary>
        private void CheckNordics(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1)
            {
                return;
            }

            // Word before candidate checks
            if (cc.WordBeforeCandidate1 != null)
            {
                // One whole-word list of combined labels gives +0.5; shorter labels on the next
                // branches give smaller bonuses.
                if (cc.WordBeforeCandidate1.Matches("HYVITYS", "HYVITYSNRO", "HYVITYSLASKUNNRO", "HYVITYSLASKUNNUMERO", "HYVITYSNUMERO", "HYVITYSVIITE", "AISAKIRJANRO", "AISAKIRJANUMERO", "AISAKIRJAVIITE", "LASKUNNRO", "LASKUNUMERO", "LASKUVIITE","LASKUNRO"))
                {
                    candidate.Weight += 0.5;
                }
                else if(cc.WordBeforeCandidate1.Text == "LASKU")
                {
                    candidate.Weight += 0.3;
                }
                else if(cc.WordBeforeCandidate1.Text == "HYVITYSLASKU")
                {
                    candidate.Weight += 0.2;
                }
                else if (cc.WordBeforeCandidate1.Matches("NUMERO", "NR", "NRO") && cc.WordBeforeCandidate2 != null)
                {
                    if (cc.WordBeforeCandidate2.Text == "HYVITYSLASKU")
                    {
                        candidate.Weight += 0.5;
                    }
                    else if(cc.WordBeforeCandidate2.Matches("LASKUN", "LASKU"))
                    {
                        candidate.Weight += 0.8;
                    }
                    else if (cc.WordBeforeCandidate2.Matches("TILAUKSEN", "LILAUKSEN") && cc.WordBeforeCandidate3 != null 
                        && cc.WordBeforeCandidate3.Text == "LASKUN")
                    {
                        candidate.Weight += 0.8;
                    }
                }
                else if(cc.WordBeforeCandidate1.Matches("ASIAKASNUMERO", "ASIAKASNRO"))
                {
                    candidate.Weight = 0.1;
                }
                else if(cc.WordBeforeCandidate1.Matches("FAKTNRKUNDNR", "FAKTTURA", "FAKTTURANR"))
                {
                    candidate.Weight += 0.5;
                }
                else if(cc.WordBeforeCandidate1.Matches("DEBITNOTANUMMER", "FAKTNUMMER", "SALGFAKTURA", "DEBITNOTANR", "CREDITNOTENO", "CREDITMEMONR", "REGNINGSNUMMER", "REGNINGSNR", "KREDITNOTANR"))
                {
                    candidate.Weight += 0.5;
                }
                else if(cc.WordBeforeCandidate1.Text == "FAKTNO")
                {
                    candidate.Weight += 0.5;
                }
                else if(cc.WordBeforeCandidate1.Text == "ORDRENR")
                {
                    candidate.Weight = 0.1;
                }
            }
            // Without a word above, the above-word rules are skipped; the before-word result
            // stands.
            if (cc.WordAboveCandidate1 == null)
            {
                return;
            }

            if (cc.WordAboveCandidate1.Matches("HYVITYS", "HYVITYSNRO", "HYVITYSLASKUNNRO", "HYVITYSLASKUNNUMERO", "HYVITYSNUMERO", "HYVITYSVIITE", "AISAKIRJANRO", "AISAKIRJANUMERO", "AISAKIRJAVIITE", "LASKUNNRO", "LASKUNUMERO", "LASKUVIITE"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordAboveCandidate1.Text == "LASKU")
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordAboveCandidate1.Text == "LASKUN" && cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("NRO", "NO"))
            {
                candidate.Weight += 0.5;
            }
            else if(cc.WordAboveCandidate1.Text == "SIVU")
            {
                // A page label above lowers the weight by 0.2 instead of rejecting.
                candidate.Weight -= 0.2;
            }
            else if (cc.WordAboveCandidate1.Matches("FAKTNRKUNDNR", "FAKTTURA", "FAKTTURANR"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordAboveCandidate1.Matches("DEBITNOTANUMMER", "FAKTNUMMER", "SALGFAKTURA", "DEBITNOTANR", "CREDITNOTENO", "CREDITMEMONR", "REGNINGSNUMMER", "REGNINGSNR", "KREDITNOTANR"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordAboveCandidate1.Text == "FAKTNO")
            {
                candidate.Weight += 0.2;
            }
            else if (cc.WordAboveCandidate1.Text == "ORDRENR")
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordAboveCandidate1.Text == "FAKT" && cc.WordAboveCandidate2 != null 
                && cc.WordAboveCandidate2.Matches("NR", "MR", "NO"))
            {
                candidate.Weight += 0.5;
            }
        }

        /// <summary>
        /// Before-word scoring only; returns early when rejected or when no word precedes the
        /// candidate.
        /// </summary>
        private void CheckBaltics(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            if (candidate.Weight == 0.1 || cc.WordBeforeCandidate1 == null)
            {
                return;
            }
            // before candidate checks
            if (cc.WordBeforeCandidate1.Matches("DOKUMNTONUMERIS", "DOKNUMERIS", "SASKAITOSNUMERIS", "SASKAITOSFAKTUROSNUMERIS", "PVMSASKAITOSFAKTUROSNUMERIS", "PVMSASKFAKTNR", "PVMSASKAITAFAKTURA", "SASKAITA", "SASKAITAFAKTURA"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Matches("KREDITE", "KREDITREKNANR", "KREDITREKINANUMURS", "KREDITREKINAATAUKSME", "DOKNR", "DOKNUMURS", "DOKUMENTANR", "DOKUMENTANUMRS", "DOKUMENTAATSAUKSME", "REKINANR", "REKINANUMURS", "REKINANORADE", "NORADE"))
            {
                candidate.Weight += 0.5;
            }
            else if(cc.WordBeforeCandidate1.Text == "ARVENR")
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Text == "NR" && cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Text == "SAATELEHT" 
                && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Text == "ARVE")
            {
                candidate.Weight += 0.5;
            }
        }

        /// <summary>
        /// Text-based scoring and cleanup. A first else-if ladder finds at most one label inside
        /// the text, scores it and passes it to the cleaner. Fixed tests then run in order on the
        /// updated text, with candidateBeforeCleanup refreshed at set points. A rule placed before
        /// a refresh sees older text than one placed after it.
        /// </summary>
        private void CheckCandidateText(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc, InvoiceDocument invDoc, double averageFontSize)
        {
            // Snapshot of the text as it came in; the LeftMatches tests and a few Contains tests
            // read this snapshot, while RemoveIfContains reads the live text.
            string candidateBeforeCleanup = candidate.Text.ToUpper();
            if (LeftMatches(candidateBeforeCleanup, "PONO"))
            {
                candidate.Weight = 0.1;
            }
            else if (LeftMatches(candidateBeforeCleanup, "FAKTURA") && cc.WordBeforeCandidate1 != null && cc.WordBeforeCandidate1.Text == "ERSETZT")
            {
                candidate.Weight = 0.1;
            }
            else if (LeftMatches(candidateBeforeCleanup, "INVOICEDAT"))
            {
                candidate.Weight = 0.1;
            }
            else if (RemoveIfContains(candidate, "TAXINVOICENO"))
            {
                candidate.Weight += 0.8;
            }
            else if (RemoveIfContains(candidate, "TAXINVOICE"))
            {
                candidate.Weight += 0.4;
            }
            else if (RemoveIfContains(candidate, "DEBITNOTENO"))
            {
                candidate.Weight += 0.4;
            }
            else if (RemoveIfContains(candidate, "INVOICENO"))
            {
                candidate.Weight += 0.8;
            }
            else if (RemoveIfContains(candidate, "FAKTURAVATNR"))
            {
                candidate.Weight += 1;
            }
            else if (RemoveIfContains(candidate, "DEVENTANO"))
            {
                candidate.Weight += 0.6;
            }
            else if (RemoveIfContains(candidate, "FAKTURAVAT"))
            {
                candidate.Weight += 0.6;
            }
            else if (RemoveIfContains(candidate, "FAKTURAC."))
            {
                candidate.Weight += 0.6;
            }
            else if (RemoveIfContains(candidate, "FAKTURA-NR"))
            {
                candidate.Weight += 0.6;
            }
            else if (RemoveIfContains(candidate, "FAKTURANR"))
            {
                candidate.Weight += 0.6;
            }
            else if (RemoveIfContains(candidate, "SCET-FAKTURA"))
            {
                candidate.Weight += 0.6;
            }
            else if (RemoveIfContains(candidate, "FACTUURNUMMER"))
            {
                candidate.Weight += 0.6;
            }
            else if (RemoveIfContains(candidate, "SCETFAKTURA"))
            {
                candidate.Weight += 0.6;  
            }
            else if (RemoveIfContains(candidate, "REKINSNR"))
            {
                candidate.Weight += 0.6;
            }
            else if (RemoveIfContains(candidate, "ARVENR"))
            {
                candidate.Weight += 0.6;
            }
            else if (RemoveIfContains(candidate, "INV.NO"))
            {
                candidate.Weight += 0.8;
            }
            else if (RemoveIfContains(candidate, "INVNO"))
            {
                candidate.Weight += 0.8;
            }
            else if (RemoveIfContains(candidate, "INVOICEN°"))
            {
                candidate.Weight += 0.8;
            }
            else if (RemoveIfContains(candidate, "INVOICE"))
            {
                candidate.Weight += 0.3;
                // After the bare "INVOICE" label, text longer than four characters adds 0.3 if
                // numeric, else 0.1.
                if (candidate.Text.Length > 4)
                {
                    if (StringUtils.IsNumeric(candidate.Text))
                    {
                        candidate.Weight += 0.3;
                    }
                    else
                    {
                        candidate.Weight += 0.1;    
                    }
                }
            }
            else if (RemoveIfContains(candidate, "FACTURENR"))
            {
                candidate.Weight += 0.8;  
            }
            else if (RemoveIfContains(candidate, "NRFACTURII"))
            {
                candidate.Weight += 0.8;
            }
            else if (RemoveIfContains(candidate, "FACTURENO"))
            {
                candidate.Weight += 0.8;
            }
            else if (RemoveIfContains(candidate, "FACTUREN"))
            {
                candidate.Weight += 0.3;
            }
            else if (RemoveIfContains(candidate, "FACTURAN"))
            {
                candidate.Weight += 0.3;
                // A single character left after the label takes back 0.2 of the 0.3.
                if (candidate.Text.Length == 1)
                {
                    candidate.Weight -= 0.2;
                }
            }
            else if (RemoveIfContains(candidate, "DOKLADC."))
            {
                candidate.Weight += 0.3;
            }
            else if (candidateBeforeCleanup.Contains("FACTUUR"))
            {
                candidate.Weight += 0.3;
                // Numeric test on the text with the label replaced and trimmed, done before the
                // cleaner runs, adds 0.2 more.
                if (StringUtils.IsNumeric(candidate.Text.Replace("FACTUUR", "").Trim()))
                {
                    candidate.Weight += 0.2;
                }
                CandidateCleaner.RemoveStringFromCandidate(candidate, "FACTUUR");
            }
            else if (candidateBeforeCleanup.Contains("FACTURASEDE") && !candidateBeforeCleanup.Contains("DAFACTURA"))
            {
                candidate.Weight += 0.3;
                CandidateCleaner.RemoveStringFromCandidate(candidate, "FACTURASEDE");
            }
            else if (candidateBeforeCleanup.Contains("FACTURA") && !candidateBeforeCleanup.Contains("DAFACTURA"))
            {
                candidate.Weight += 0.3;
                CandidateCleaner.RemoveStringFromCandidate(candidate, "FACTURA");
            }
            else if (RemoveIfContains(candidate, "FACTURE"))
            {
                candidate.Weight += 0.3;
            }
            else if (RemoveIfContains(candidate, "FATTURAN"))
            {
                candidate.Weight += 0.5;
            }
            else if (candidate.Weight != 0.1 && RemoveIfContains(candidate, "FATTURA"))
            {
                candidate.Weight += 0.3;
            }
            else if (RemoveIfContains(candidate, "FAKTURA"))
            {
                candidate.Weight += 0.3;
            }
            else if (RemoveIfContains(candidate, "FATURA"))
            {
                candidate.Weight += 0.3;
            }
            else if (RemoveIfContains(candidate, "GKDNNR"))
            {
                candidate.Weight += 0.3;
            }
            else if (candidateBeforeCleanup.Contains("LASKUNPVM"))
            {
                candidate.Weight = 0.1;
            }
            else if (RemoveIfContains(candidate, "LASKUNNUMERO"))
            {
                candidate.Weight += 0.6;
            }
            else if (RemoveIfContains(candidate, "LASKUNNR"))
            {
                candidate.Weight += 0.4;
            }
            else if (RemoveIfContains(candidate, "LASKU"))
            {
                candidate.Weight += 0.3;
            }
            else if (RemoveIfContains(candidate, "NO."))
            {
                candidate.Weight += 0.05;
                // With the Yen condition, a "NO." label in the top third of the page adds 0.4
                // more. Example: page height 3300 gives the bonus for Top below 1100.
                if (invDoc.Conditions.Yen && candidate.Top < workdoc.GetImage(candidate.PageIndex).Height / 3)
                {
                    candidate.Weight += 0.4;
                }
            }
            else if (RemoveIfContains(candidate, "NUMBER"))
            {
                candidate.Weight += 0.05;
            }
            else if (RemoveIfContains(candidate, "NUMERO"))
            {
                candidate.Weight += 0.05;
            }
            else if (LeftMatches(candidateBeforeCleanup, "NUM"))
            {
                candidate.Weight += 0.05;
                // The "NUM" and "NRO" prefixes are removed by position, three characters from the
                // start, not through the cleaner.
                candidate.Remove(0, 3);
            }
            else if(LeftMatches(candidateBeforeCleanup, "NRO"))
            {
                candidate.Weight += 0.05;
                candidate.Remove(0, 3);
            }
            else if (RemoveIfContains(candidate, "RECHNUNGNR"))
            {
                candidate.Weight += 0.7;
            }
            else if(RemoveIfContains(candidate, "GUTSCHRIFTNR"))
            {
                candidate.Weight += 1;
            }
            else if(RemoveIfContains(candidate, "RECHNUNANR."))
            {
                candidate.Weight += 0.5;
            }
            else if(RemoveIfContains(candidate, "RECHNUNGSNR"))
            {
                candidate.Weight += 0.7;
            }
            else if (RemoveIfContains(candidate, "RECHNUNGNR"))
            {
                candidate.Weight += 0.7;
            }
            else if (RemoveIfContains(candidate, "RECHNUNGMR"))
            {
                candidate.Weight += 0.5;
            }
            else if(candidate.Text.StartsWith("RECHNUNG"))
            {
                candidate.Weight += 0.5;
                CandidateCleaner.RemoveStringFromCandidate(candidate, "RECHNUNG");
            }
            else if (candidate.Text.StartsWith("URNR."))
            {
                candidate.Weight += 0.5;
                CandidateCleaner.RemoveStringFromCandidate(candidate, "URNR.");
            }
            else if (RemoveIfContains(candidate, "RECHNURIG"))
            {
                candidate.Weight += 0.5;
            }
            else if (RemoveIfContains(candidate, "RECHNG"))
            {
                candidate.Weight += 0.5;
            }
            else if (RemoveIfContains(candidate, "BELEG-NR"))
            {
                candidate.Weight += 0.3;
            }
            else if (RemoveIfContains(candidate, "BELEGNR"))
            {
                candidate.Weight += 0.3;
            }
            else if (RemoveIfContains(candidate, "RG.NR"))
            {
                candidate.Weight += 0.3;
            }
            else if (RemoveIfContains(candidate, "FAKTURAVATNR"))
            {
                candidate.Weight += 0.5;
            }
            else if (RemoveIfContains(candidate, "RICEVUTAN"))
            {
                candidate.Weight += 0.3;
            }

            // A trailing "DATE" in the snapshot is passed to the cleaner; "DATUM" is cut by
            // position only when the text is longer than seven characters.
            if (StringUtils.Right(candidateBeforeCleanup, 4) == "DATE")
            {
                CandidateCleaner.RemoveStringFromCandidate(candidate, "DATE");
            }
            
            if (candidate.Text.Length > 7
                && StringUtils.Right(candidate.Text, 5) == "DATUM")
            {
                candidate.Remove(candidate.Text.Length - 5, 5);
            }
            // Refresh after the suffix cleanup: any "DATE" still in the text rejects the
            // candidate.
            candidateBeforeCleanup = candidate.Text.ToUpper();
            if (candidateBeforeCleanup.Contains("DATE"))
            {
                candidate.Weight = 0.1;
            }
            // A ten-digit numeric text starting with "45" loses 0.2.
            if (StringUtils.Left(candidateBeforeCleanup, 2) == "45" && candidateBeforeCleanup.Length == 10 && StringUtils.IsNumeric(candidate.Text))
            {
                candidate.Weight -= 0.2;
            }

            // The text is reduced through FormatTextToAZ09; a one-character result or the literal
            // "1VIA" rejects it.
            string formatedText = StringUtils.FormatTextToAZ09(candidate.Text);
            if (formatedText.Length == 1 || formatedText == "1VIA")
            {
                candidate.Weight = 0.1;
            }

            if (StringUtils.Right(candidate.Text, 4).ToUpper() == "ENUW")
            {
                CandidateCleaner.RemoveStringFromCandidate(candidate, "ENUW");
            }
            // Refreshed after the "ENUW" cleanup. The stop words are substring tests, so any text
            // containing them is rejected; "TEL" also catches "HOTEL".
            candidateBeforeCleanup = candidate.Text.ToUpper();
            if (candidateBeforeCleanup.Contains("SUITE") || candidateBeforeCleanup.Contains("SEPTEMBER") ||
                candidateBeforeCleanup.Contains("OKTOBER") || candidateBeforeCleanup.Contains("OCTOB") ||
                candidateBeforeCleanup.Contains("AUGUST") || candidateBeforeCleanup.Contains("APRIL") ||
                candidateBeforeCleanup.Contains("MARCH") || candidateBeforeCleanup.Contains("JANUARY") ||
                candidateBeforeCleanup.Contains("KONIG") || candidateBeforeCleanup.Contains("JUNE") ||
                candidateBeforeCleanup.Contains("JUNI") || candidateBeforeCleanup.Contains("JULI") ||
                candidateBeforeCleanup.Contains("JULY") || candidateBeforeCleanup.Contains("FEBRUARY") ||
                candidateBeforeCleanup.Contains("DECEMBER") || candidateBeforeCleanup.Contains("DEZEMBRO") ||
                candidateBeforeCleanup.Contains("NOVEMBER") || candidateBeforeCleanup.Contains("MERIEUX") ||
                candidateBeforeCleanup.Contains("PAYER") || candidateBeforeCleanup.Contains("FAX") ||
                candidateBeforeCleanup.Contains("BITTE") || candidateBeforeCleanup.Contains("THROUGH") ||
                candidateBeforeCleanup.Contains("WARSZAWA") || candidateBeforeCleanup.Contains("SERIE") ||
                candidateBeforeCleanup.Contains("STRA") || candidateBeforeCleanup.Contains("SAIDA") ||
                candidateBeforeCleanup.Contains("CLIENT") || candidateBeforeCleanup.Contains("RECHNUNG") ||
                candidateBeforeCleanup.Contains("BERLIN") || candidateBeforeCleanup.Contains("CEDEX") ||
                candidateBeforeCleanup.Contains("JAHR") || candidateBeforeCleanup.Contains("LIEFER") ||
                candidateBeforeCleanup.Contains("JOBNO") || candidateBeforeCleanup.Contains("CHAMBRE") ||
                candidateBeforeCleanup.Contains("KUNDE") || candidateBeforeCleanup.Contains("SKAGORAS") ||
                candidateBeforeCleanup.Contains("COLUMBIA") || candidateBeforeCleanup.Contains("SAUSIO") ||
                candidateBeforeCleanup.Contains("SKONT") || candidateBeforeCleanup.Contains("REFEREN") ||
                candidateBeforeCleanup.Contains("NUMMER") || candidateBeforeCleanup.Contains("SCADENTA") ||
                candidateBeforeCleanup.Contains("RECIB") || candidateBeforeCleanup.Contains("POSTBUS") ||
                candidateBeforeCleanup.Contains("SERVICE") || candidateBeforeCleanup.Contains("ORDER") ||
                candidateBeforeCleanup.Contains("NOTVA") || candidateBeforeCleanup.Contains("BRUTTO") ||
                candidateBeforeCleanup.Contains("UMSCHL") || candidateBeforeCleanup.Contains("AUFTRAG") ||
                candidateBeforeCleanup.Contains("RUEDE") || candidateBeforeCleanup.Contains("STEUER") ||
                candidateBeforeCleanup.Contains("DELIVERY") || candidateBeforeCleanup.Contains("ISO900") ||
                candidateBeforeCleanup.Contains("INAL") || candidateBeforeCleanup.Contains("MILANO") ||
                candidateBeforeCleanup.Contains("BLZ1/") || candidateBeforeCleanup.Contains("WITHIN") ||
                candidateBeforeCleanup.Contains("BIZ.1/") || candidateBeforeCleanup.Contains("ERLENGRUND") ||
                candidateBeforeCleanup.Contains("TEIL") || candidateBeforeCleanup.Contains("ARTICLE") ||
                candidateBeforeCleanup.Contains("BLZ.1/") || candidateBeforeCleanup.Contains("TEL") ||
                (StringUtils.Left(candidateBeforeCleanup, 4) == "SIDE"))
            {
                candidate.Weight = 0.1;
            }

            // The three-character prefix keeps the original case while the four-character one is
            // upper-cased, so "tva" does not match "TVA".
            string candidateStart3 = StringUtils.Left(candidate.Text, 3);
            string candidateStart4 = StringUtils.Left(candidate.Text, 4).ToUpper();
            if (candidateStart3 == "TVA" || candidateStart3 == "VOM" || candidateStart3 == "ZUR" || candidateStart4 == "FON+" || candidateStart4 == "SIVU")
            {
                candidate.Weight = 0.1;
            }

            if (candidate.Text.Length > 4)
            {
                // && binds tighter than ||, so this rejects text ending in the four-digit literal
                // and starting "OCT", or text ending "PERM" regardless of its start.
                if (StringUtils.Right(candidate.Text, 4) == "2008" && candidateStart3.ToUpper() == "OCT" ||
                    StringUtils.Right(candidate.Text, 4).ToUpper() == "PERM")
                {
                    candidate.Weight = 0.1;
                }
            }

            // Single characters lose 0.2 here on top of any earlier single-character penalty.
            if (candidate.Text.Length == 1)
            {
                candidate.Weight -= 0.2;
            }

            // Example: an average font size of 20 penalises candidates less than 12 px tall.
            if (averageFontSize * 0.6 > candidate.Height)
            {
                candidate.Weight -= 0.2;
            }

    		// Spaces and colons are removed once; the parenthesis, "CA" and label-prefix tests
    		// below reuse this line text.
    		string candidateLineText = cc.CandidateLineText.Replace(" ", "").Replace(":", "");
            // Example: line "Ref: (12345)" becomes "Ref(12345)", which contains "(12345)", so
            // candidate "12345" is rejected.
            if (candidateLineText.Contains("(" + candidate.Text + ")"))
            {
                candidate.Weight = 0.1;
            }

            // "IV" followed by digits, ignoring slashes, adds 0.1. Example: "IV12/345" leaves
            // "12345", which is numeric.
            if (candidate.Text.Length > 4 && StringUtils.Left(candidate.Text, 2) == "IV" && StringUtils.IsNumeric(candidate.Text.Substring(2).Replace("/", "")))
            {
                candidate.Weight += 0.1;
            }

            if (candidateLineText.Contains("CA" + candidate.Text))
    		{
        		candidate.Weight = 0.1;
    		}

            if (cc.WordFollowingCandidate != null && StringUtils.Left(cc.WordFollowingCandidate.Text, 7) == "CASTELL")
            {
                candidate.Weight = 0.1;
            }

		    candidateBeforeCleanup = candidate.Text.ToUpper();
    		// A "DU" prefix is rejected only when the line also mentions FACTURE (or the OCR
    		// spelling FFLCTURE).
    		if (StringUtils.Left(candidateBeforeCleanup, 2).ToUpper() == "DU")
    		{
        		if (candidateLineText.ToUpper().Contains("FACTURE") || candidateLineText.ToUpper().Contains("FFLCTURE"))
        		{
            		candidate.Weight = 0.1;
        		}
    		}

    		// A label followed directly by the candidate on the cleaned line adds 0.3; the last
    		// pattern ("FACTURE" + text) covers the others with no sign between them.
    		if (candidateLineText.Contains("FACTUREN°" + candidate.Text) || candidateLineText.Contains("FAKTURA#" + candidate.Text) || candidateLineText.Contains("FACTUREN*" + candidate.Text) || candidateLineText.Contains("FACTURE" + candidate.Text))
			{
    			candidate.Weight += 0.3;
			}

    		if (candidateBeforeCleanup == "N0" || candidateBeforeCleanup == "P/0NO")
    		{
        		candidate.Weight = 0.1;
    		}

    		if (candidateBeforeCleanup.Contains("QUOTING") || candidateBeforeCleanup.Contains("FAX") ||
        		candidateBeforeCleanup.Contains("LONDON") || candidateBeforeCleanup.Contains("RCODE"))
    		{
        		candidate.Weight = 0.1;
    		}

    		// "NR" inside the text but not at its start costs 0.5. Example: "4711NR" is penalised,
    		// "NR4711" is not.
    		if (candidateBeforeCleanup.Contains("NR") && StringUtils.Left(candidateBeforeCleanup, 2) != "NR")
    		{
        		candidate.Weight -= 0.5;
    		}
    		
    		// The generic tokens go to the cleaner only after all the scoring above, so the tests
    		// above still saw them in the text.
    		CandidateCleaner.RemoveStringFromCandidate(candidate, "NUMBER");
            CandidateCleaner.RemoveStringFromCandidate(candidate, "NO");
            CandidateCleaner.RemoveStringFromCandidate(candidate, "VOM");
            CandidateCleaner.RemoveStringFromCandidate(candidate, "VORN");
            CandidateCleaner.RemoveStringFromCandidate(candidate, "PHILIP");
            
            // This test must run before "NR" is passed to the cleaner on the next step, because it
            // looks for the "NR" prefix.
            if (StringUtils.Left(candidate.Text, 2).ToUpper() == "NR" && cc.WordAboveCandidate1 != null && cc.WordAboveCandidate1.Text == "KREDITFAKTURA")
            {
                candidate.Weight += 2;
            }

            CandidateCleaner.RemoveStringFromCandidate(candidate, "NR");
			
			if (StringUtils.Left(candidate.Text, 4) == "PER9")
			{
    			candidate.Weight = 0.1;
			}
			// Refreshed again after the token cleanup; page, date, city and receipt words found
			// now reject the candidate.
			candidateBeforeCleanup = candidate.Text.ToUpper();
			if (candidateBeforeCleanup.Contains("PAG") || candidateBeforeCleanup.Contains("DATUM") || candidateBeforeCleanup.Contains("SEITE") || candidateBeforeCleanup.Contains("STADT") || candidateBeforeCleanup.Contains("RECEIVED"))
			{
    			candidate.Weight = 0.1;
			}

            if (candidate.Text.Length > 2 && StringUtils.Left(candidateBeforeCleanup, 2) == "LE")
            {
                // "LE" followed by a date rejects the candidate; DateUtils tests the text after
                // the first two characters.
                if (dateUtils.IsDate(StringUtils.Right(candidate.Text, candidate.Text.Length - 2), false, true))
                {
                    candidate.Weight = 0.1;
                }
            }

            if (StringUtils.Left(candidate.Text, 3) == "0P/")
            {
                // A leading "0P/" gets its first character replaced by the letter "O".
                candidate.Substitute(0, 1, "O");
            }

            // Suffix cuts use the length of the snapshot taken after the token cleanup.
            if (StringUtils.Right(candidateBeforeCleanup, 4) == "DATA")
            {
                candidate.Remove(candidateBeforeCleanup.Length - 4, 4);
            }
            else if (StringUtils.Right(candidateBeforeCleanup, 5) == "ADRES")
            {
                candidate.Remove(candidateBeforeCleanup.Length - 5, 5);
            }

            if (candidate.Text.Length > 4)
            {
                if (StringUtils.Right(candidate.Text, 3) == "AUF" || StringUtils.Right(candidate.Text, 3) == "BEI")
                {
                    candidate.Remove(candidate.Text.Length - 3, 3);
                }
            }

            if (candidate.Text.Length > 4 && StringUtils.Left(candidate.Text, 3) == "VAT")
            {
                candidate.Remove(0, 3);
            }

            // With the NotaFiscal condition, an "N." prefix adds 0.5 and is removed, with 0.3 more
            // when an above word matches the listed spellings.
            if (invDoc.Conditions.NotaFiscal && StringUtils.Left(candidate.Text, 2).ToUpper() == "N.")
            {
                candidate.Weight += 0.5;
                candidate.Remove(0, 2);
                if((cc.WordAboveCandidate1 != null && (cc.WordAboveCandidate1.Text == "SALDA" || cc.WordAboveCandidate1.Text == "SAIDA")) || 
                    (cc.WordAboveCandidate2 != null && (cc.WordAboveCandidate2.Text == "SAIDA" || cc.WordAboveCandidate2.Text == "SAIDA")))
                {
                    candidate.Weight += 0.3;
                }
            }

            // Specific checks for Bulgarian documents
            if (invDoc.Conditions.Bulgarian)
            {
                HandleBulgarianDocuments(candidate);
            }
        }

        /// <summary>
        /// Favours candidates that hold a run of exactly ten digits at the end (unless the text
        /// starts "BG") or at the start. Example: "INV1234567890" ends in ten digits while its last
        /// eleven characters are not all numeric, so it gets +0.4 and the method returns.
        /// </summary>
        private void HandleBulgarianDocuments(ICandidate candidate)
        {
            // Texts under ten characters cannot hold the ten-digit run and are left alone.
            if (candidate.Text.Length < 10)
            {
                return;
            }
            if (StringUtils.Left(candidate.Text, 2) != "BG" && StringUtils.IsNumeric(StringUtils.Right(candidate.Text, 10)))
            {
                // Eleven trailing digits mean the run is longer than ten, so the end test gives no
                // bonus and the start test runs instead.
                if (!(candidate.Text.Length > 10 && StringUtils.IsNumeric(StringUtils.Right(candidate.Text, 11))))
                {
                    candidate.Weight += 0.4;
                    return;
                }
            }

            // Example: "12345678901" fails the end test (eleven trailing digits) and also fails
            // here because its first eleven characters are numeric, so it gets no bonus.
            if (StringUtils.IsNumeric(StringUtils.Left(candidate.Text, 10)))
            {
                if (!(candidate.Text.Length > 10 && StringUtils.IsNumeric(StringUtils.Left(candidate.Text, 11))))
                {
                    candidate.Weight += 0.4;
                }
            }
        }

        /// <summary>
        /// Case-insensitive on the candidate side only: the text is upper-cased while the match is
        /// used as given, and every caller passes an upper-case label. Returns true whenever the
        /// label was found and handed to the cleaner.
        /// </summary>
        private bool RemoveIfContains(ICandidate candidate, string match)
        {
            if (candidate.Text.ToUpper().Contains(match))
            {
                CandidateCleaner.RemoveStringFromCandidate(candidate, match);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the first match.Length characters of text with match; callers pass an
        /// upper-cased text, so this acts as an upper-case prefix test.
        /// </summary>
        private bool LeftMatches(string text, string match)
        {
            return StringUtils.Left(text, match.Length) == match;
        }

        /// <summary>
        /// True for exactly two "/" or exactly two "-"; mixed separators such as "AB/CD-EF" do not
        /// count. Example: "AB/CD/EF" qualifies.
        /// </summary>
        private bool HasTwoSeparators(string date)
        {
            return (date.Count(f => f == '/') == 2 || date.Count(f => f == '-') == 2);
        }

        /// <summary>
        /// Two independent ladders on the nearest word above: the first handles number labels,
        /// rejections and fixed boosts, the second handles invoice words and label pairs, so one
        /// above word can be scored by both.
        /// </summary>
        private void HandleWordsAboveCandidate(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc, bool isExtendedCandidate, InvoiceDocument invDoc)
        {
            if (cc.WordAboveCandidate1.Matches("NUMBER", "NUMMER", "NUMERO", "NUM", "NUMER", "NUMERO", "NUMAR", "NO", "NRO", "NURNBER"))
            {
                // Number words such as "NO" go here first and can then also reach the "NO" branch
                // of the second ladder.
                HandleNumberWordAboveCandidate(candidate, workdoc, cc);
            }
            else if(cc.WordAboveCandidate1.Matches("ACCOUNT", "ORDER", "DELIVERY", "DELNOTE", 
                "SHIPPINGDATE", "SALESMAN", "CEP", "CHANTIER", "KOLICESTVO", "KUNDNUMMER", "RECHNUNGSSUMME", "BESTELL", "STEUERNUMMER", "KUNDENNUMMER", 
                "DEBITOREN", "KUNDE"))
            {
                candidate.Weight = 0.1;
            }
            else if(cc.WordAboveCandidate1.Text == "CUSTOMER")
            {
                // A CUSTOMER label above rejects the candidate unless the word directly before it
                // is "NO" or "NUMBER".
                if (cc.WordBeforeCandidate1 == null || !cc.WordBeforeCandidate1.Matches("NO", "NUMBER"))
                {
                    candidate.Weight = 0.1;
                }
            }
            else if(cc.WordAboveCandidate1.Text == "CORPORATE" && cc.WordAboveCandidate2 != null 
                && cc.WordAboveCandidate2.Text == "INVOICE")
            {
                CandidateContextSettings settings = new CandidateContextSettings(new PreservingSequenceSettings { Pattern = "H.S.T.", Result = "HST" });
                // A second context is built around the INVOICE word above, to check that "NO"
                // follows it on its own line.
                CandidateContext context = new CandidateContext(ctx, cc.WordAboveCandidate2, workdoc, settings);
                if (context != null && context.WordFollowingCandidate != null && context.WordFollowingCandidate.Text == "NO")
                {
                    candidate.Weight += 0.4;
                }
            }
            else if (cc.WordAboveCandidate1.Matches("END", "DUE", "SHIPPING", "BEGIN") && cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("DATE", "DATO", "DATUM", "DATA"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordAboveCandidate1.Text == "OUR" && cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Text == "ORDER")
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordAboveCandidate1.Text == "NF")
            {
                candidate.Weight += 0.1;
            }
            else if(cc.WordAboveCandidate1.Matches("INVOICENUMBER", "FACTNR", "INVNO", "INVNUMBER", 
                "INVOICENO", "INVOICENR", "NUMFACTURE", "NRFACTURA", "GUTSCHRIFTSNUMMER", "BELEGNUMMER", "BELAGNUMMER", 
                "RECHMR", "RECHNR", "SAMMELRECHNUNG", "RECHNUNGSNUMMER", "GUTSCHRIFTSNR"))
            {
                candidate.Weight += 0.3;
            }
            else if(cc.WordAboveCandidate1.Text == "INVN")
            {
                candidate.Weight += 0.2;
            }
            else if (cc.WordAboveCandidate1.Text == "DEBIT" && cc.WordAboveCandidate2!=null
                     && cc.WordAboveCandidate2.Text == "NOTE" && (cc.WordBeforeCandidate1 == null || cc.WordBeforeCandidate1.Text =="" ))
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordAboveCandidate1.Text == "CREDITNOTA")
            {
                candidate.Weight += 0.1;
            }
            // Second ladder; it runs even when the first one rejected or boosted the candidate.
            if (cc.WordAboveCandidate1.Matches("INVOICE", "INV", "RECHNUNG", "BELEG", "FACTURE", "FATTURA", "FACTUUR", "FACTURA", "FAKTURA", "DOCUMENTO", "DOCURNENTO", "FATURA", "RECHRIUNGS", "DOCUMENT", "FACTURAL", "NVOICE", "INVOKE", "FAK", "FAKT", "RECHN", "RECHNUNQ", "RECHNUNGS", "RECHNURIG", "RECHNURIGS", "DOKUMENT", "GUTSCHRIFT", "GUTSCHRIFTS", "RE", "RECHNUN", "RG"))
            {
                HandleInvoiceWordAboveCandidate(candidate, workdoc, cc);
            }
            else if(cc.WordAboveCandidate1.Text == "NR" && cc.WordAboveCandidate2 != null)
            {
                if(cc.WordAboveCandidate2.Matches("FAKTURY", "RE"))
                {
                    candidate.Weight += 0.3;
                }
                else if(cc.WordAboveCandidate2.Text == "CLIENT")
                {
                    candidate.Weight = 0.1;
                }
            }
            else if (cc.WordAboveCandidate1.Text == "NO" && cc.WordAboveCandidate2 != null)
            {
                if (cc.WordAboveCandidate2.Text == "DOCUMENT")
                {
                    candidate.Weight += 0.2;
                }
                else if (cc.WordAboveCandidate2.Text == "FACTURE")
                {
                    // Sets the weight to 0.3 outright, replacing whatever the earlier rules
                    // produced.
                    candidate.Weight = 0.3;
                }
            }
            else if (cc.WordAboveCandidate1.Text == "VOTRE")
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordAboveCandidate1.Text == "MEMONO" && workdoc.Text.ToUpper().Contains("CREDIT"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordAboveCandidate1.Text == "IHRE")
            {
                candidate.Weight -= 0.3;
            }
            else if(cc.WordAboveCandidate1.Text == "COMMERCIAL")
            {
                if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Text == "INVOICE")
                {
                    candidate.Weight += 0.2;    
                }
                else
                {
                    
                    CandidateContextSettings settings = new CandidateContextSettings(new PreservingSequenceSettings { Pattern = "H.S.T.", Result = "HST" });
                    // With no INVOICE word above COMMERCIAL, a context around COMMERCIAL checks
                    // whether INVOICE follows it on the same line.
                    CandidateContext context = new CandidateContext(ctx, cc.WordAboveCandidate1, workdoc, settings);
                    if (context.WordFollowingCandidate != null && context.WordFollowingCandidate.Text == "INVOICE")
                    {
                        candidate.Weight += 0.2;
                    }
                }
            }
            else if (cc.WordAboveCandidate1.Matches("PAGE", "PAG"))
            {
                candidate.Weight -= 0.1;
            }
            else if (cc.WordAboveCandidate1.Text.Contains("OICE") && cc.WordAboveCandidate2 != null
                     && cc.WordAboveCandidate2.Matches("NUMBER", "NO"))
            {
                candidate.Weight += 0.3;
            }
        }

        /// <summary>
        /// Scores a candidate that has an invoice word directly above it. It starts with +0.21,
        /// uses the next word above to refine or reject, then rewards tight column alignment.
        /// </summary>
        private void HandleInvoiceWordAboveCandidate(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            candidate.Weight += 0.21;
            if (cc.WordAboveCandidate2 != null)
            {
                if (cc.WordAboveCandidate2.Matches("NUMBER", "NO", "NR", "NUMERO", "NURMERO", "NU"))
                {
                    // The +0.3 is skipped only when the word before the candidate is "AUFTRAG".
                    if(cc.WordBeforeCandidate1 == null || (cc.WordBeforeCandidate1 != null && cc.WordBeforeCandidate1.Text != "AUFTRAG"))
                    {
                        candidate.Weight += 0.3;
                    }   
                }
                else if (cc.WordAboveCandidate2.Matches("DATE", "DATO", "AMOUNT", "TOTAL", "DATUM"))
                {
                    candidate.Weight = 0.1;
                }
                else if (cc.WordAboveCandidate1.Text == "RECHNUNGS" && cc.WordAboveCandidate2.Text == "GUTSCHRIFTENNUMMER")
                {
                    candidate.Weight += 0.3;
                }
                else if (StringUtils.Left(candidate.Text, 2).ToUpper() == "NO")
                {
                    candidate.Weight += 0.2;
                    CandidateCleaner.RemoveStringFromCandidate(candidate, "NO");
                }
            }
            else
            {
                // An invoice word with nothing above it adds 0.05.
                candidate.Weight += 0.05;
            }

            if (cc.WordAboveCandidate1.Text == "FACTURE" && StringUtils.Left(candidate.Text, 2).ToUpper() == "FR")
            {
                // Takes back exactly the base +0.21 for FACTURE above an "FR"-prefixed candidate.
                candidate.Weight -= 0.21;
            }
            // Left edges within 5 px and candidate top within 25 px of the label's bottom earn
            // +0.2. Example: label Left 400, Top 1000, Height 30 accepts candidates with Left
            // 395..405 and Top 1005..1055.
            if (Math.Abs(candidate.Left - cc.WordAboveCandidate1.Left) <= 5 
                && Math.Abs(candidate.Top - (cc.WordAboveCandidate1.Top + cc.WordAboveCandidate1.Height)) <= 25)
            {
                candidate.Weight += 0.2;
            }

            if (cc.WordAboveCandidate1.Text == "FATTURA")
            {
                CandidateContextSettings settings = new CandidateContextSettings(new PreservingSequenceSettings{Pattern = "H.S.T.", Result = "HST"});
                // A context around the FATTURA label reveals whether "TOTALE" precedes it, which
                // marks a totals label and rejects the candidate.
                CandidateContext fatturaCC = new CandidateContext(ctx, cc.WordAboveCandidate1, workdoc, settings);
                if (fatturaCC.WordBeforeCandidate1 != null && fatturaCC.WordBeforeCandidate1.Text == "TOTALE")
                {
                    candidate.Weight = 0.1;
                }
            }
        }

        /// <summary>
        /// Scores a candidate under a number label. The line above is read with spaces removed, and
        /// a second context around that label looks for an invoice word stacked above it.
        /// </summary>
        private void HandleNumberWordAboveCandidate(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            bool haveAbove2 = (cc.WordAboveCandidate2 != null);
            candidate.Weight += 0.1;
            // No null check: this handler relies on the line above existing whenever a word above
            // was found.
            string candidateAboveText = cc.CandidateLineTextAbove.Replace(" ", "");
            if (candidateAboveText.Contains("DOCUMENTONUMERO"))
            {
                candidate.Weight += 0.3;
            }
            if (cc.WordAboveCandidate1.Text == "NUMERO" & haveAbove2 && cc.WordAboveCandidate2.Text == "NUMBER")
            {
                candidate.Weight += 0.2;
            }
            if (cc.WordAboveCandidate1.Matches("NUMERO", "NUMBER", "NUMMER", "NO", "NURNBER"))
            {
                // Header-row patterns (number next to date or "DEL"/"DU") add 0.2 unless the row
                // reads "ORDERDATE". In the distance test IndexOf returns -1 when "NUMERO" is
                // missing. Example: "NUMBERINVOICEDATE" has DATE at 13, and 13 - (-1) = 14 < 20
                // qualifies.
                if (candidateAboveText.Contains("NUMERODEL") 
                    || candidateAboveText.Contains("NUMERODATE") || candidateAboveText.Contains("NUMERODATA") || candidateAboveText.Replace("/", "").Replace("*", "").Contains("NUMEROFECHA") || candidateAboveText.Contains("NUMMERDATUM") || candidateAboveText.Contains("NUMBERDATE") 
                    || candidateAboveText.Contains("NODU") || candidateAboveText.Contains("NUMERODU") 
                    || (candidateAboveText.Contains("DATE") && candidateAboveText.IndexOf("DATE") - candidateAboveText.IndexOf("NUMERO") < 20))
                {
                    if (!candidateAboveText.Contains("ORDERDATE"))
                    {
                        candidate.Weight += 0.2;
                    }
                }
            }
            
            CandidateContextSettings settings = new CandidateContextSettings(new PreservingSequenceSettings { Pattern = "H.S.T.", Result = "HST" });
            // Context built around the number label itself, so aboveCC.WordAboveCandidate1 is the
            // word two levels above the candidate.
            CandidateContext aboveCC = new CandidateContext(ctx, cc.WordAboveCandidate1, workdoc, settings);
            if (aboveCC.WordAboveCandidate1 != null)
            {
                if (aboveCC.WordAboveCandidate1.Matches("FACTURE", "RECHNUNG", "FATTURA", "FACTUUR", "FACTURA", "FAKTURA", "INVOICE", "LASKU", "KREDITNOTA", "CREDITNOTA", "GUTSCHRIFT"))
                {
                    // An invoice word two levels up adds 0.2 when nothing (or an empty word)
                    // precedes the candidate, else 0.1.
                    if (cc.WordBeforeCandidate1 == null || cc.WordBeforeCandidate1.Text == "")
                    {
                        candidate.Weight += 0.2;
                    }
                    else
                    {
                        candidate.Weight += 0.1;
                    }

                    // A further 0.1 when all three stack in one column: left edges within 5 px,
                    // label gap at most 75 px, label-to-candidate gap at most 25 px.
                    if (aboveCC.WordAboveCandidate1 != null && Math.Abs(aboveCC.WordAboveCandidate1.Left - cc.WordAboveCandidate1.Left) <= 5 && Math.Abs(aboveCC.WordAboveCandidate1.Top + aboveCC.WordAboveCandidate1.Height - cc.WordAboveCandidate1.Top) <= 75 && Math.Abs(cc.WordAboveCandidate1.Left - candidate.Left) <= 5 && Math.Abs(cc.WordAboveCandidate1.Top + cc.WordAboveCandidate1.Height - candidate.Top) <= 25)
                    {
                        candidate.Weight += 0.1;
                    }
                }
                else if (aboveCC.WordAboveCandidate1.Matches("KUNDEN", "LIEFERSCHEIN"))
                {
                    candidate.Weight -= 0.2;
                }
            }
            // "INVOICE" ending within 50 px of where the number label starts on its own line adds
            // 0.3, for "INVOICE NUMBER" split across words.
            if (aboveCC.WordBeforeCandidate1 != null && aboveCC.WordBeforeCandidate1.Text == "INVOICE" && Math.Abs(cc.WordAboveCandidate1.Left - (aboveCC.WordBeforeCandidate1.Left + aboveCC.WordBeforeCandidate1.Width)) <= 50)
            {
                candidate.Weight += 0.3;
            }

            // The second word above refines the result: tax or account words reject, date and
            // document words add 0.2.
            if (cc.WordAboveCandidate2 != null)
            {
                if (cc.WordAboveCandidate2.Matches("TVA", "COMPTE"))
                {
                    candidate.Weight = 0.1;
                }
                else if (cc.WordAboveCandidate2.Matches("DATE", "NOTA", "FACTURA", "FACT", "DOCUMENT", "DOCUMENTO", "FACTURE", "FACTURAL", "PIECE"))
                {
                    candidate.Weight += 0.2;
                }
            }
        }

        /// <summary>
        /// Dispatches on the nearest word before the candidate through one long else-if ladder, so
        /// only the first matching branch scores. The words are normalised first and the changes
        /// stay in cc for the rest of this candidate's checks.
        /// </summary>
        private void HandleWordsBeforeCandidate(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc, bool isExtendedCandidate, InvoiceDocument invDoc)
        {
            // Must run first: it maps OCR variants to "NUMERO" and joins a split "RECHNUNG", and
            // the ladder below tests the joined texts.
            cleanWordsBeforeCandidate(cc);

            bool haveBefore2 = cc.WordBeforeCandidate2 != null;
            bool haveBefore3 = cc.WordBeforeCandidate3 != null;

            // Number words delegate to a handler that looks one or two words further back to learn
            // what kind of number is meant.
            if (cc.WordBeforeCandidate1.Matches("NUMBER", "NO", "MO", "NR", "NUMMER", "NUMERO", "NUMÉRO", "ID", "NUMER", "NUMAR", "NRO", "NBR", "NOMER", "NUM", "NB", "NU"))
            {
                HandleNumberWordBeforeCandidate(candidate, workdoc, cc, isExtendedCandidate, invDoc);
            }
            else if (cc.WordBeforeCandidate1.Matches("INVOICE", "FAKTURA", "FAKTUUR", "FACTUUR", "RECHNUNG", "FACTURE", "FACTURA", "FATTURA", "FAKTURY", "DOCUMENTO","DOKUMENTO", "TEILRECHNUNG", "VOTREFACTURE", "REKINA", "REKINS", "FATURA", "FACTURII", "RACUN", "DOCUMENT", "FACTVRE", "DEFACTURE",
                "RECHNIMG", "REKENING", "NVOICE", "RECHNUNA", "AUSGANGSRECHNUNG", "MODELLRECHNUNG", "RECHNURIG", "RECHNUNQ", "SEMINARGEBUHRENRECHNUNG", "RECHNUNC", "REOHNUNG", "FCTURA", "RECHRIUNGS"))
            {
                HandleInvoiceWordBeforeCandidate(candidate, workdoc, cc);
            }
            else if (cc.WordBeforeCandidate1.Text == "NOTE")
            {
                HandleNoteWordBeforeCandidate(candidate, workdoc, cc);
            }
            else if (cc.WordBeforeCandidate1.Text == "UNS" && haveBefore2 && cc.WordBeforeCandidate2.Text == "BEI" && haveBefore3 && cc.WordBeforeCandidate3.Text == "KONTO")
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Text == "VENTA" && haveBefore2 && cc.WordBeforeCandidate2.Text == "FACTURA")
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordBeforeCandidate1.Matches("ST", "BR", "BROJ") && haveBefore2 && cc.WordBeforeCandidate2.Text == "RACUN")
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Text == "FISCALE" && haveBefore2 && cc.WordBeforeCandidate2.Text == "CODICE")
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Text == "DEBOURS" && haveBefore2 && cc.WordBeforeCandidate2.Text == "NOTE")
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordBeforeCandidate1.Matches("NOTACREDITO", "GUTSCHRIFT", "GUTSCHRIFTSNUMMER", "GUTSCHRIFTNUMMER"))
            {
                candidate.Weight += 0.3;
            }
            else if(cc.WordBeforeCandidate1.Text == "CREDITNUMBER")
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordBeforeCandidate1.Text == "IT" && haveBefore2 && cc.WordBeforeCandidate2.Text == "IVA")
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Text == "ENTRADA")
            {
                candidate.Weight += 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("CREDITO", "DEBITO") && haveBefore2)
            {
                if (cc.WordBeforeCandidate2.Text == "NOTA" || (cc.WordBeforeCandidate2.Matches("DE", "DI") && haveBefore3 && cc.WordBeforeCandidate3.Text == "NOTA"))
                {
                    candidate.Weight += 0.4;
                }
            }
            else if (cc.WordBeforeCandidate1.Text == "VENDITA" && haveBefore2)
            {
                if (cc.WordBeforeCandidate2.Text == "FATTURA" || (cc.WordBeforeCandidate2.Text == "DI" && haveBefore3 && cc.WordBeforeCandidate3.Text == "FATTURA"))
                {
                    candidate.Weight += 0.3;
                }
            }
            else if (cc.WordBeforeCandidate1.Text == "DFC")
            {
                candidate.Weight -= 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("JJJJBBBBNNNNBBBB", "AAAAUUUUJJJJBBBB", "MMMMAAAANNNNBBBB"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("REF", "REFERENCE") && haveBefore2)
            {
                if (cc.WordBeforeCandidate2.Matches("BILL", "INVOICE", "INV", "NOTRE", "OUR"))
                {
                    candidate.Weight += 0.3;
                }
                else if (cc.WordBeforeCandidate2.Matches("YOUR", "VOTRE"))
                {
                    candidate.Weight = 0.1;
                }
            }
            else if (cc.WordBeforeCandidate1.Text == "DEFATURE")
            {
                candidate.Weight += 0.3;
                if (haveBefore2 && cc.WordBeforeCandidate2.Text == "DATE")
                {
                    candidate.Weight = 0.1;
                }
            }
            else if (cc.WordBeforeCandidate1.Text == "FACTURACION" && haveBefore2
                && cc.WordBeforeCandidate2.Matches("NO", "NODE", "NUMERO", "NUM", "NBR"))
            {
                candidate.Weight += 0.8;
            }
            else if (cc.WordBeforeCandidate1.Text == "FACT" && haveBefore2 && (cc.WordBeforeCandidate2.Text == "NO"
                     || cc.CandidateLineText.Replace(" ", "").Contains("N°FACT")))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Text == "CLIENT")
            {
                if (haveBefore2 && cc.WordBeforeCandidate2.Text == "FACTURE")
                {
                    candidate.Weight += 0.5;   
                }
                else
                {
                    candidate.Weight = 0.1;    
                }
            }
            else if (cc.WordBeforeCandidate1.Text == "REFERTE" && haveBefore2 && cc.WordBeforeCandidate2.Text == "ONZE")
            {
                candidate.Weight += 0.2;
            }
            else if (cc.WordBeforeCandidate1.Text == "THE" && haveBefore2 && cc.WordBeforeCandidate2.Text == "PRINTED")
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordBeforeCandidate1.Matches("RECHNUNGSNUMMER", "FACTUURNUMMER", "RECHNUNGNUMMER", "RECHNUNGSNR", "FACTUURNR", "RECHNR", "RGNR", "RECHNGNUMMER", "RECHNNR", "FACTUUMUMMER", "RECHNUNGSNUMMEN", "RECHRIUNGSNUMMER", "RECHNNUMMER", "RECHNUNNR"))
            {
                candidate.Weight += 0.8;
            }
            else if (cc.WordBeforeCandidate1.Matches("INVOICENUMBER", "INVOICENO", "FATTURANO", "FAKTURANR", "FACTNR", "FAKTUURNUMMER", "FAKTURANUMMER", "NOTANUMMER", "FAKTNR", "FAKTM"))
            {
                candidate.Weight += 0.6;
            }
            else if (cc.WordBeforeCandidate1.Matches("LNVOICENUMBER", "LNVOICENO", "VARIABSYMBOL", "DOCUMNO", "NRFACTURII", "RACUNST", "FACTURENO", "FAKTUURNR", "FACTUUMR", "FAKTUUMR", "RECHNUNGNR"))
            {
                candidate.Weight += 0.6;
            }
            else if (cc.WordBeforeCandidate1.Matches("FACTURAN", "FACTURAM", "FACTUREN", "FACTURANO", "BELEGRIUMMER"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Text == "FATTURAN")
            {
                candidate.Weight += 0.6;
                if(cc.CandidateLineText.Replace(" ", "").Contains(candidate.Text + "EURO"))
                {
                    candidate.Weight -= 0.4;
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("REKENINGNR", "REKNR"))
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordBeforeCandidate1.Matches("ATF", "ACCOUNT", "TEL", "FAX", "KTO", "BLZ", "STEUERNUMMER", "AGENCE",
             "CLIÉNT", "LIVRAISONS", "MOTIF", "SALES", "ACC", "ACCT", "PARTY", "BESTELLUNG", "ISO", "STEUERNR", "LIEFERANTNR", "ABN") ||
         cc.WordBeforeCandidate1.Matches("ACE", "KONTO", "TELEFON", "TELEFAX", "TELEPHONE", "TVA", "IVA", "BTW", "SPRZEDAZY", "COMMANDE",
             "PHONE", "MOBILE", "SWIFT", "IBAN", "BOX", "FACSIMILE", "SEITE", "AUFTRAGSNUMMER", "AUFTRAG") ||
         cc.WordBeforeCandidate1.Matches("BANKKONTO", "FORFALDSDATO", "CVR", "CVRNR", "TLFNR",
             "KUNDENR", "TELF", "KLANTENSERVICE", "KLANTNUMMER", "POSTBUS", "PRINTDATUM", "DEBITEURNUMMER", "KUNDENAUFTRAGS", "LIEFERANTENNUMMER") ||
         cc.WordBeforeCandidate1.Matches("KLANTREKENING", "DENREG", "OBJEDNAVKA", "DIC", "ICO", "ODBERATELE",
             "FAKSS", "TELEFONS", "PO", "SALESMAN", "SAC", "SEGURANCA", "KLANTNR", "LIEFERSCHEIN", "STR", "STRASSE", "STRABE", "WEG") ||
         cc.WordBeforeCandidate1.Matches("NUMERACAO", "NUMERAQAO", "CCM", "CEP", "MUNICIPAL",
             "MUNIC", "INSCMUNIC", "EMISSAO", "CIF", "ORDER", "PAGE", "KODAS", "ADRESAS", "COMPTE", "PROJEKT", "KUNDENNUMMER", "BESTELLNUMMER", "INDEX") ||
         cc.WordBeforeCandidate1.Matches("TTC", "UI", "REG", "BIZ", "PONR", "CHAMBRE", "BLN",
             "ADRESSE", "CDE", "FAKS", "CUSTOMER", "GENERALE", "CENERALE", "KDNR", "ARR", "AND", "TELEFONO", "TELFONO", "TEFONO", "KUNDE", "POSTF") ||
         cc.WordBeforeCandidate1.Matches("NEDERLAND", "BIC", "TERMS",
             "CLIENTE", "CONTRIBUINTE", "SCADENZA", "AU", "SIRET", "SIREN", "AGENTE", "AGENTS", "AGENTA", "ZEICHEN", "ZERTIFIZIERT", "BESTELLNR", "IDNR", "KUNDENNR", "VD") ||
         cc.WordBeforeCandidate1.Matches("PH", "TX", "CA", "FL", "VA", "NV", "NY", "NJ", "IL", "MI", "GA",
             "OK", "ACH", "FEDWIRE", "BANGKOK", "PRINTED", "CALIFORNIA"))
            {
                // The reject list applies only when the candidate starts within 500 px of the
                // label's right edge. Example: label Left 100 Width 80 rejects candidates with
                // Left below 680; farther candidates keep their weight.
                if (candidate.Left < cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 500)
                {
                    candidate.Weight = 0.1;
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("DEBETNOTA", "HONORARNOTE", "CREDITNOTA", "KREDITNOTA", "CREDITFACTUUR"))
            {
                candidate.Weight += 0.2;
            }
            else if (cc.WordBeforeCandidate1.Matches("GUTSCHRIFTNUMMER", "GUTSCHRIFTSNUMMER"))
            {
                candidate.Weight += 1;    
            }
            else if(cc.WordBeforeCandidate1.Text == "PO" && cc.CandidateLineText.Replace(" ", "").Replace(":", "").Contains("PO" +candidate.Text))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Text == "VAT" && haveBefore2 && cc.WordBeforeCandidate2.Text == "FAKTURA")
            {
                candidate.Weight += 0.4;
                // A VAT FAKTURA label adds 0.4, and 0.2 more when ExtendCandidate appended words
                // to this candidate.
                if (isExtendedCandidate)
                {
                    candidate.Weight += 0.2;
                }
            }
            else if (cc.WordBeforeCandidate1.Text == "CODE" && haveBefore2
                     && cc.WordBeforeCandidate2.Matches("TAX", "TVA", "MWST", "CUSTOMER", "CUST", "ACC", "ACCOUNT", "ACCT"))
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Matches("INVOICENO", "NUMFATT", "NUMFART", "RICEVN"))
            {
                candidate.Weight += 0.4;
            }
            else if (cc.WordBeforeCandidate1.Text == "RICEV")
            {
                if (cc.CandidateLineText.Replace(" ", "").Contains("RICEVN"))
                {
                    candidate.Weight += 0.4;
                }
                else
                {
                    candidate.Weight += 0.3;
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("BETALINGSKENMERK", "DECLARATIE", "VOORSCHOTKENMERK"))
            {
                candidate.Weight += 0.25;
            }
            else if (cc.WordBeforeCandidate1.Text == "BELEG")
            {
                candidate.Weight += 0.25;
            }
            else if (cc.WordBeforeCandidate1.Matches("BELEGNUMMER", "BELEGNR"))
            {
                candidate.Weight += 0.6;
                // After a BELEGNUMMER/BELEGNR label, "IHRE" before it rejects, and a candidate
                // more than 700 px past the label's right edge loses 0.5.
                if (haveBefore2 && cc.WordBeforeCandidate2.Text == "IHRE")
                {
                    candidate.Weight = 0.1;    
                }
                else if (candidate.Left > cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 700)
                {
                    candidate.Weight -= 0.5;
                }
            }
            else if (cc.WordBeforeCandidate1.Text == "FACTUURCODE")
            {
                candidate.Weight += 0.4;
            }
            else if (cc.WordBeforeCandidate1.Text == "VORGANGNR")
            {
                candidate.Weight += 0.25;
            }
            else if (cc.WordBeforeCandidate1.Text == "DOKLAD")
            {
                if (haveBefore2 && cc.WordBeforeCandidate2.Text == "DANOVY")
                {
                    candidate.Weight += 0.5;
                    if (haveBefore3 && cc.WordBeforeCandidate3.Text == "FAKTURA")
                    {
                        candidate.Weight += 0.3;
                    }
                }
                else if (StringUtils.FormatTextToAZ09(cc.CandidateLineText).ToUpper().Contains("DOKLADC"))
                {
                    candidate.Weight += 0.3;
                }
            }
            else if (cc.WordBeforeCandidate1.Text == "PAGO" && haveBefore2)
            {
                // The second word's first four letters are tested to accept both spellings
                // "NOTI..." and "NTIF...".
                string candidateStart4 = StringUtils.Left(cc.WordBeforeCandidate2.Text, 4);
                if (candidateStart4 == "NOTI" || candidateStart4 == "NTIF")
                {
                    candidate.Weight += 0.3;
                }
            }
            else if (cc.WordBeforeCandidate1.Matches("TECH", "TCH") && cc.CandidateLineText.Contains("FAKT") && cc.CandidateLineText.Contains("NR"))
            {
                candidate.Weight += 0.4;
            }
            else if (cc.WordBeforeCandidate1.Matches("FATT", "FART") && haveBefore2 && cc.WordBeforeCandidate2.Text == "NUM")
            {
                candidate.Weight += 0.4;
            }
            else if (cc.WordBeforeCandidate1.Text == "ARR" && haveBefore2 && cc.WordBeforeCandidate2.Text == "PROT")
            {
                candidate.Weight = 0.1;
            }
            else if (cc.WordBeforeCandidate1.Text == "DOKLADU" && haveBefore2 && cc.WordBeforeCandidate2.Text == "CISLO")
            {
                // The bonus is withheld when an InvoiceNoTag label contains "VARIAB".
                if (!HasVariabInInvoiceNoTag(invDoc))
                {
                    candidate.Weight += 0.3;    
                }
            }
            else if (cc.WordBeforeCandidate1.Text == "FISCAL" && haveBefore2 && cc.WordBeforeCandidate2.Text == "NO" && haveBefore3 && cc.WordBeforeCandidate3.Matches("DOCUMENTO", "DOCUMEHTO"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Text == "COPY" && haveBefore2 && cc.WordBeforeCandidate2.Text == "INVOICE")
            {
                candidate.Weight += 0.2;
            }
            else if (cc.WordBeforeCandidate1.Text == "PIECE" && haveBefore2 && cc.WordBeforeCandidate2.Matches("REFERENCE", "NO"))
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate1.Matches("DATE", "FECHA", "DATUM"))
            {
                // Date labels delegate to a handler that decides from the words further back
                // whether the value sits in a number column or a date column.
                HandleDateWordBeforeCandidate(candidate, workdoc, cc);
            }
            else if (cc.WordBeforeCandidate1.Text == "CISLO")
            {
                // Operator grouping: +0.6 when a FAKTURA/DOKLAD second word appears with no VARIAB
                // tag, or, independently, when FAKTURA is anywhere on the spaceless line.
                if ((haveBefore2 && (cc.WordBeforeCandidate2.Matches("FAKTURA", "DOKLAD") && !HasVariabInInvoiceNoTag(invDoc))) || cc.CandidateLineText.Replace(" ","").Contains("FAKTURA"))
                {
                    candidate.Weight += 0.6;
                }
            }
            else if (cc.WordBeforeCandidate1.Text == "SYMBOL" && haveBefore2 && cc.WordBeforeCandidate2.Matches("VARIABILNO", "VARIAB", "VARIABILNI"))
            {
                candidate.Weight += 0.8;
            }
            else if (cc.WordBeforeCandidate1.Text == "VORGANG" && haveBefore2 && cc.WordBeforeCandidate2.Text == "UNSER")
            {
                candidate.Weight += 0.35;
            }
            else
            {
                // Fallback for words not matched above: a word containing both "INV" and "NO", or
                // starting "RECHNUNGSNUM", adds 0.5.
                if(cc.WordBeforeCandidate1.Text.Contains("NO") && cc.WordBeforeCandidate1.Text.Contains("INV"))
                {
                    candidate.Weight += 0.5;
                }
                else if (StringUtils.Left(cc.WordBeforeCandidate1.Text,12) == "RECHNUNGSNUM")
                {
                    candidate.Weight += 0.5;
                }
                // Independently of the bonus, a word longer than five characters ending in "STR"
                // or "STRABE" rejects the candidate.
                if (cc.WordBeforeCandidate1.Text.Length > 5)
                {
                    if (StringUtils.Right(cc.WordBeforeCandidate1.Text, 3) == "STR" || StringUtils.Right(cc.WordBeforeCandidate1.Text, 6) == "STRABE")
                    {
                        candidate.Weight = 0.1;
                    }
                }
            }
        }

        /// <summary>
        /// Edits the texts of cc's before-words in place, so every later check on this context sees
        /// the normalised words.
        /// </summary>
        private void cleanWordsBeforeCandidate(CandidateContext cc)
        {
            // words that should be matched but are not recognized properly by OCR
            if (cc.WordBeforeCandidate1.Matches("JNUMERO", "NDMERO", "NURMERO", "UUUUGGGGAAAAAAAA", "NRJ", "NUMRAER"))
            {
                cc.WordBeforeCandidate1.Text = "NUMERO";
            }

            // join RECHNUNG in one word
            if (cc.WordBeforeCandidate1.Text != "RECHNUNG")
            {
                if (cc.WordBeforeCandidate2 != null)
                {
                    string text = (cc.WordBeforeCandidate2.Text + cc.WordBeforeCandidate1.Text).Replace(" ", "");
                    if (text == "RECHNUNG")
                    {
                        cc.WordBeforeCandidate1.Text = "RECHNUNG";
                        cc.WordBeforeCandidate2.Text = "";
                    } 
                }
            }
            else
            {
                // When the nearest word already is "RECHNUNG", the same join is tried one step
                // further back, on the second and third words.
                if (cc.WordBeforeCandidate2 != null)
                {
                    if (cc.WordBeforeCandidate2.Text != "RECHNUNG" && cc.WordBeforeCandidate3 != null)
                    {
                        string text = (cc.WordBeforeCandidate3.Text + cc.WordBeforeCandidate2.Text).Replace(" ", "");
                        if (text == "RECHNUNG")
                        {
                            cc.WordBeforeCandidate2.Text = "RECHNUNG";
                            cc.WordBeforeCandidate3.Text = "";
                        }   
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the InvoiceNoTag list again on each call and returns true as soon as one tag
        /// text contains "VARIAB"; a null list gives false.
        /// </summary>
        private bool HasVariabInInvoiceNoTag(InvoiceDocument invDoc)
        {
            ICandidateList invNoTagList = invDoc.GetCandidateList("InvoiceNoTag", true);
            if (invNoTagList == null)
            {
                return false;
            }

            for (int i = 0; i < invNoTagList.Count; i++)
            {
                if (invNoTagList[i].Text.Contains("VARIAB"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A date label is directly before the candidate. With no word before the label the
        /// candidate is rejected; otherwise the word before the date label decides.
        /// </summary>
        private void HandleDateWordBeforeCandidate(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            if (cc.WordBeforeCandidate2 != null)
            {
                if (cc.WordBeforeCandidate2.Matches("AUFTRAGSNUMMER", "AUFTRAGSNR", "LIEFERSCHEINNR"))
                {
                    candidate.Weight = 0.1;
                }
                else if (cc.WordBeforeCandidate2.Matches("NUMERO", "NUMBER", "NO", "NR", "NUMMER"))
                {
                    // In a header such as "INVOICE NO DATE 4711", the number word before DATE adds
                    // 0.3 when the candidate starts within 200 px of the DATE label's right edge,
                    // and "INVOICE" before that adds 0.6 more.
                    if (candidate.Left < cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 200)
                    {
                        candidate.Weight += 0.3;
                    }

                    if (cc.WordBeforeCandidate3 != null)
                    {
                        if (cc.WordBeforeCandidate3.Matches("DOCUMENT", "INVOICE", "INV"))
                        {
                            candidate.Weight += 0.6;
                        }
                        else if (cc.WordBeforeCandidate3.Matches("ORDER", "PO", "COMMANDE", "DELIVERY", "PEDIDO", "ENTREGA","DISPATCH","DESPATCH"))
                        {
                            candidate.Weight = 0.1;
                        }
                        else if (cc.WordBeforeCandidate3.Text == "NOTE" && cc.WordBeforeCandidate4 != null 
                            && cc.WordBeforeCandidate4.Matches("DELIVERY", "DISPATCH", "DESPATCH"))
                        {
                            candidate.Weight = 0.1;
                        }
                    }
                    
                }
                else if (cc.WordBeforeCandidate2.Matches("BELEGNR", "RECHNUNGSNUMMER", "RECHNR", "BELEGNUMMER", "BELEGNRV") && candidate.Left < cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 200)
                {
                    candidate.Weight += 0.6;
                }
                else if (cc.WordBeforeCandidate2.Matches("FACTURE", "DOCUMENT") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Text == "NO"
                    && cc.WordBeforeCandidate1.Left < cc.WordBeforeCandidate2.Left + cc.WordBeforeCandidate2.Width + 100 && candidate.Left < cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 200)
                {
                    candidate.Weight += 0.6;
                }
            }
            else
            {
                candidate.Weight = 0.1;
            }
        }

        /// <summary>
        /// A NOTE label before the candidate scores by the word before it: credit or debit +0.3,
        /// fee +0.15, "DEL..." rejects; no word before leaves the weight as it is.
        /// </summary>
        private void HandleNoteWordBeforeCandidate(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            if (cc.WordBeforeCandidate2 != null)
            {
                if (cc.WordBeforeCandidate2.Matches("CREDIT", "DEBIT"))
                {
                    candidate.Weight += 0.3;
                }
                else if(cc.WordBeforeCandidate2.Text == "FEE")
                {
                    candidate.Weight += 0.15;
                }
                else if(StringUtils.Left(cc.WordBeforeCandidate2.Text.ToUpper(), 3) == "DEL")
                {
                    candidate.Weight = 0.1;
                }
            }
        }

        /// <summary>
        /// Scores a candidate preceded by an invoice word. It handles an "NR" prefix kept inside
        /// the candidate first, then position and the word before the label.
        /// </summary>
        private void HandleInvoiceWordBeforeCandidate(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            string candidateUpper = candidate.Text.ToUpper();
            // The spaceless upper-case line is used for the "GUTSCHRIFTZUUNSER", "#" and
            // label-plus-value tests.
            string candidateLineText = cc.CandidateLineText.Replace(" ", "").ToUpper();

            // "Invoice Nr. 000.126.024" - skip the "Nr." part
            if (StringUtils.Left(candidateUpper, 2) == "NR")
            {
                candidate.Weight += 0.5;
                if (StringUtils.Left(candidateUpper, 3) == "NR.")
                {
                    // Example: "NR.4711" loses its first three characters and "NR4711" its first
                    // two.
                    candidate.Remove(0, 3);
                }
                else
                {
                    candidate.Remove(0, 2);
                }
                if (candidateLineText.Contains("GUTSCHRIFTZUUNSER"))
                {
                    // 430_GU_Gutschriftsnummern_ID.tif not properly recognized like this: Gutschrift zu unserer Rechnungs Nr.: 5176399738030255
                    candidate.Weight = 0.1;
                }
            }
            else
            {
                if (candidate.Left > cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 700)
                {
                    // Right alligned invoice numbers
                    candidate.Weight -= 0.5;
                }
                else
                {
                    // Within 700 px of the label: +0.2, then the word before the label adds,
                    // rejects or, when missing, allows the line-pattern bonus.
                    candidate.Weight += 0.2;
                    if (cc.WordBeforeCandidate2 != null)
                    {
                        if (cc.WordBeforeCandidate2.Matches("NR", "NO", "CISLO", "NUMERO", "SASKAITA", "NUMAR", "NUM"))
                        {
                            candidate.Weight += 0.4;
                        }
                        else if (cc.WordBeforeCandidate2.Matches("BRUT", "NET", "FECHA", "ERSETZT", "FROM", "TOTAL"))
                        {
                            candidate.Weight = 0.1;
                        }
                        else if (cc.WordBeforeCandidate2.Text == "DE")
                        {
                            candidate.Weight += 0.2;
                            if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Text == "DATE")
                            {
                                candidate.Weight = 0.1;
                            }
                        }
                        else if(cc.WordBeforeCandidate2.Matches("VOTRE", "UW", "IHRE"))
                        {
                            candidate.Weight += 0.2;
                            if (cc.WordBeforeCandidate1.Text == "DOCUMENT")
                            {
                                // for EPOC docs
                                candidate.Weight = 0.1;
                            }

                        }
                        else if (cc.WordBeforeCandidate2.Text == "NA")
                        {
                            candidate.Weight += 0.1;
                        }
                        else
                        {
                            // case: "INVOICE NR. 2711517008  PAGE 1 OF 1 COPY"
                            if (StringUtils.Left(candidateUpper, 2) == "NR" || StringUtils.Left(candidateUpper, 2) == "NO")
                            {
                                candidate.Weight += 0.3;
                            }
                            if (cc.WordFollowingCandidate != null && cc.WordFollowingCandidate.Text == "DATA")
                            {
                                candidate.Weight += 0.2;
                            }
                        }
                    }
                    else
                    {
                        candidate.Weight += 0.2;
                        // Example: "INVOICE: 4711" becomes "INVOICE:4711", and with the colon
                        // removed it contains "INVOICE" + "4711", giving +0.5.
                        if (candidateLineText.Contains(cc.WordBeforeCandidate1.Text + "#"))
                        {
                            candidate.Weight += 0.5;
                        }
                        else if (candidateLineText.Replace(":", "").Contains(cc.WordBeforeCandidate1.Text + candidateUpper))
                        {
                            candidate.Weight += 0.5;
                        }
                    }
                    // A NUMERO word above adds 0.2 in every non-distant case.
                    if (cc.WordAboveCandidate1 != null && cc.WordAboveCandidate1.Text == "NUMERO")
                    {
                        candidate.Weight += 0.2;
                    }
                }
            }
        }

        /// <summary>
        /// Scores a candidate directly after a number word. The word before that number word names
        /// the kind of number; unrecognised or missing cases fall back to the exceptions handler.
        /// </summary>
        private void HandleNumberWordBeforeCandidate(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc, bool isExtendedCandidate, InvoiceDocument invDocument)
        {
            // Every number word except "ID" adds 0.1 up front.
            if (cc.WordBeforeCandidate1.Text != "ID")
            {
                candidate.Weight += 0.1;
            }

            if (cc.WordBeforeCandidate2 == null)
            {
                HandleNumberWordBeforeCandidateExceptions(candidate, workdoc, cc, invDocument);
                return;
            }

            bool haveBefore3 = cc.WordBeforeCandidate3 != null;
            bool haveBefore4 = cc.WordBeforeCandidate4 != null;

            // IN0400 number slightly after date
            if (cc.WordBeforeCandidate2.Text == "DATUM" && cc.WordBeforeCandidate1.Text == "NUMBER")
            {
                // The text is first normalised by DateUtils.FormatDate with the "SE" option and
                // the verifier flag; a value that still passes as a date is rejected, otherwise it
                // earns +0.3.
                string formatedDate = dateUtils.FormatDate(candidate.Text, "SE", ctx.ProjectData.IsVerifier);
                if (dateUtils.IsDate(formatedDate, false, true))
                {
                    candidate.Weight = 0.1;
                }
                else
                {
                    candidate.Weight += 0.3;
                }
            }
            else if (cc.WordBeforeCandidate2.Matches("INVOICE", "INV", "RECHNUNG", "FAKTURA", "FAKTUUR", "FACTUUR", "RECHNUNGS", "RECHN", "RG", "RE", "FACTURE", "RECHNG", "RECHNGS", "RECBN", "RECHNIING", "REKINA", "FACTU", "FAGTURE", "FFLCTURE", "NVOICE", "ACTURE", "RECHRIUNG", "RECHNUNQ", "RECHNURIG", "RECHNURIGS", "REDLINING", "REOHNUNG", "FACLURA"))
            {
                // An invoice word before the number word adds 0.8, then the third word can reject
                // (renewal, cancelled, "ZUR"/"FOR") or cut 0.3. A candidate more than 500 px to
                // the right loses 0.5.
                candidate.Weight += 0.8;
                if (haveBefore3)
                {
                    if (cc.WordBeforeCandidate3.Text == "SCET")
                    {
                        candidate.Weight -= 0.3;
                    }
                    else if(cc.WordBeforeCandidate3.Text == "RENEWAL")
                    {
                        candidate.Weight = 0.1;
                    }
                    else  if (haveBefore4 &&cc.WordBeforeCandidate4.Text == "ANNULE" && cc.WordBeforeCandidate3.Text == "NOTRE")
                    {
                        candidate.Weight = 0.1;
                    }
                    else if (cc.WordBeforeCandidate3.Matches("ZUR", "FOR"))
                    {
                        candidate.Weight = 0.1;
                    }
                    else if (haveBefore4 &&cc.WordBeforeCandidate4.Text == "YARD" && cc.WordBeforeCandidate3.Text == "TIRE")
                    {
                        candidate.Weight = 0.1;
                    }
                    else if (candidate.Left > cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 500)
                    {
                        candidate.Weight -= 0.5;
                    }
                }
                else if (candidate.Left > cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 500)
                {
                    candidate.Weight -= 0.5;
                }

                if (StringUtils.Left(candidate.Text.ToUpper(), 3) == "REF")
                {
                    candidate.Weight = 0.1;
                }
                // A trailing "DATED" is cut by position when the text is longer than five
                // characters.
                if (candidate.Text.Length > 5 && StringUtils.Right(candidate.Text.ToUpper(), 5) == "DATED")
                {
                    candidate.Remove(candidate.Text.Length - 5, 5);
                }
            }
            else if (cc.WordBeforeCandidate2.Matches("FACTURA", "FATTURA", "DOCUMENTO", "RECHNG", "ERELOONNOTA", "OICE", "VOICE", "DOCUMENT", "DOC", "UNVOICE", "INVOKE"))
            {
                candidate.Weight += 0.8;
                // These document words add 0.8, with 0.3 taken back when the candidate starts more
                // than 100 px past the number word.
                if(candidate.Left > cc.WordBeforeCandidate1.Left +  cc.WordBeforeCandidate1.Width+ 100)
                {
                    candidate.Weight -= 0.3;
                }
            }
            else if (haveBefore3 && cc.WordBeforeCandidate3.Text == "FACTURE" && cc.WordBeforeCandidate2.Text == "DACOMPTE")
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate2.Matches("RETINA", "INVOCE", "ARVE", "DOCUM", "LASKUN", "FACT"))
            {
                candidate.Weight += 0.8;
            }
            else if(cc.WordBeforeCandidate2.Matches("CREDITNOTA","KREDITNOTA", "GUTSCHRIFT", "GUTSCHRIFTS"))
            {
                candidate.Weight += 1;
            }
            else if(cc.WordBeforeCandidate2.Matches("BELEG","BEL"))
            {
                candidate.Weight += 0.4;
            }
            else if (cc.WordBeforeCandidate2.Matches("BOLLETTA", "HONORARNOTE", "REFERENZ"))
            {
                candidate.Weight += 0.3;
                if (haveBefore3 && cc.WordBeforeCandidate3.Text == "IHRE")
                {
                    candidate.Weight = 0.1;
                }
            }
            else if (cc.WordBeforeCandidate2.Text == "NOTE" && haveBefore3 && cc.WordBeforeCandidate3.Matches("CREDIT", "DEBIT"))
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordBeforeCandidate2.Text == "VENTA")
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordBeforeCandidate2.Text == "CLIENT" && haveBefore3)
            {
                if (cc.WordBeforeCandidate3.Text == "FACTURE")
                {
                    candidate.Weight += 0.5;
                }
                else
                {
                    candidate.Weight = 0.1;
                }
            }
            else if (cc.WordBeforeCandidate2.Matches("FISCALA", "VENTA") && haveBefore3 && cc.WordBeforeCandidate3.Text == "FACTURA")
            {
                candidate.Weight += 0.5;
            }
            else if (cc.WordBeforeCandidate2.Text == "PAGO" && haveBefore3
                     && (StringUtils.Left(cc.WordBeforeCandidate3.Text, 4) == "NOTI" || StringUtils.Left(cc.WordBeforeCandidate3.Text, 4) == "NTIF"))
            {
                candidate.Weight += 0.3;
            }
            else if (cc.WordBeforeCandidate2.Text == "CREDIT")
            {
                candidate.Weight += 0.15;
            }
            else if (cc.WordBeforeCandidate2.Matches("CREDITO", "ACCREDITO"))
            {
                string candidateLineText = cc.CandidateLineText.Replace(" ", "");
                if (candidateLineText.Contains("NOTADICREDITO") || candidateLineText.Contains("ΝΟΤΑDICREDITO") || candidateLineText.Contains("NOTAACCREDITO"))
                {
                    candidate.Weight += 0.5;
                }
            }
            else if (cc.WordBeforeCandidate2.Matches("ORDER", "CUSTOMER", "CUST", "ACCOUNT", "ACC", "ACCT", "KONTO", "LS", "BESTELL", "REG", "REGIST",
                                 "ID", "KUNDEN", "STEUER", "KUND", "TARIF", "AT", "IDENT", "LDENT", "AUFTRAG", "AUFTRAGS") ||
                     cc.WordBeforeCandidate2.Matches("REGULIERER", "COMANDE", "TEL", "FAX", "TELEPHONE", "FACSIMILIE", "FACSIMILE", "MOBILE",
                                 "TVA", "IVA", "TAX", "MWST", "GST", "PST", "PROJEKT", "LIEFERSCHEIN", "UST", "USTID", "USTLD") ||
                     cc.WordBeforeCandidate2.Matches("LIEF", "MATERIAL", "IBAN", "CVR", "KLANT", "ZIRO", "KLIENTA",
                                 "LIRO", "KLIENDI", "USA", "COV", "BTW", "QST", "HST", "BL", "DIAN", "AC", "KUNDENAUFTRAGS", "WBS", "APPLICATION") ||
                     cc.WordBeforeCandidate2.Matches("COMANDE", "COMMANDE", "POS", "ENGLAND", "COMPTE", "JOB", "MACHTIGING", "CHANTIER", "DDS",
                                 "IDENTIFIKACIONEN", "POREDEN", "PO", "OBJEKT", "LIEFERANTEN", "LIEFERKUNDEN") ||
                     cc.WordBeforeCandidate2.Matches("COMPANY", "HAARLEM", "PHONE", "DELIVERY", "KD", "BIN",
                                 "VERSION", "TRACKING", "REGISTERED", "KUNDE", "ID", "LD", "BESTELLUNG", "SPK"))
            {
                // The reject list applies only to a compact label: candidate within 600 px of the
                // number word, and number word within 200 px of the second word's right edge.
                // Example: tightly spaced "CUSTOMER NO 12345" is rejected.
                if (candidate.Left < cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 600)
                {
                    if (cc.WordBeforeCandidate1.Left < cc.WordBeforeCandidate2.Left+cc.WordBeforeCandidate2.Width+200)
                    {
                        candidate.Weight = 0.1;
                    }
                }
            }
            else if (cc.WordBeforeCandidate2.Matches("REKENING", "DHONORAIRES", "BILL"))
            {
                candidate.Weight += 0.2;
            }
            else if (cc.WordBeforeCandidate2.Matches("TECH", "TCH") && cc.CandidateLineText.Contains("FAKT"))
            {
                candidate.Weight += 0.4;
            }
            else if (cc.WordBeforeCandidate2.Matches("RECIBO", "RECIB"))
            {
                candidate.Weight += 0.2;
                if (haveBefore3 && cc.WordBeforeCandidate3.Text == "FACTURA")
                {
                    candidate.Weight += 0.2;
                }
            }
            else if (cc.WordBeforeCandidate2.Matches("VAT", "VA"))
            {
                // VAT before the number word counts only with FAKTURA before it (+0.6, +0.2 more
                // if extended); otherwise the candidate is rejected.
                if (haveBefore3 && cc.WordBeforeCandidate3.Text == "FAKTURA")
                {
                    candidate.Weight += 0.6;
                    if (isExtendedCandidate)
                    {
                        candidate.Weight += 0.2;
                    }
                }
                else
                {
                    candidate.Weight = 0.1;
                }
            }
            else
            {
                HandleNumberWordBeforeCandidateExceptions(candidate, workdoc, cc, invDocument);
            }
        }

        /// <summary>
        /// Fallback scoring for a number word whose context matched no specific rule. It checks for
        /// a "RECH..." word before, then for line patterns, then for invoice words above the
        /// candidate or above the number word.
        /// </summary>
        private void HandleNumberWordBeforeCandidateExceptions(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc, InvoiceDocument invDocument)
        {
            // This Yen bonus is applied before, and stacks with, the results of the ladder below.
            if (cc.WordBeforeCandidate1.Text == "NO" && invDocument.Conditions.Yen)
            {
                candidate.Weight += 0.3;
            }
            bool haveWordBeforeBefore = cc.WordBeforeCandidate2 != null;
            string candidateLineText = cc.CandidateLineText.Replace(" ", "").ToUpper();
            // A second word starting "RECH" and at most ten characters long adds 0.8, less 0.5
            // when the candidate is more than 500 px past the number word.
            if (haveWordBeforeBefore && StringUtils.Left(cc.WordBeforeCandidate2.Text, 4) == "RECH" && cc.WordBeforeCandidate2.Text.Length <= 10)
            {
                candidate.Weight += 0.8;
                if (candidate.Left > cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 500)
                {
                    candidate.Weight -= 0.5;
                }
            }
            else
            {
                // && binds tighter than ||: the line above being exactly "INVOICE", or the line
                // above containing "SERIA" with a "NUMAR" label, adds 0.3.
                if (cc.CandidateLineTextAbove != null
                    && (cc.CandidateLineTextAbove == "INVOICE" || cc.CandidateLineTextAbove.Contains("SERIA") && cc.WordBeforeCandidate1.Text == "NUMAR"))
                {
                    candidate.Weight += 0.3;
                }
                else if (candidateLineText.Contains("FACTURAFISCALA"))
                {
                    candidate.Weight += 0.4;
                }
                else if(candidateLineText.Contains("FATTURANO"))
                {
                    candidate.Weight += 0.1;
                }
                else if (candidateLineText.Contains("RECHNUNGNR"))
                {
                    candidate.Weight += 0.2;
                }
                else if (candidateLineText.Contains("RECHNUNGNUMMER"))
                {
                    candidate.Weight += 0.25;
                }
                else if (cc.CandidateLineTextBelow != null && cc.CandidateLineTextBelow.Contains("DATE"))
                {
                    candidate.Weight += 0.15;
                }
                else if (cc.WordAboveCandidate1 != null && cc.WordAboveCandidate1.Matches("INVOICE", "FACTURE", "RECHNUNG", "FATTURA", "FAKTURA", "FACTUUR", "FAKTUUR", "FACTURA", "LASKU", "RECNNUNG","GUTSCHRIFT"))
                {
                    candidate.Weight += 0.15;
                }
                else
                {
                    CandidateContextSettings settings = new CandidateContextSettings(new PreservingSequenceSettings { Pattern = "H.S.T.", Result = "HST" });
                    // Last resort: a context around the number word finds what stands above it, so
                    // a label stacked over the number word can still count.
                    CandidateContext context = new CandidateContext(ctx, cc.WordBeforeCandidate1, workdoc, settings);
                    bool haveAboveAbove = context.WordAboveCandidate1 != null;
                    if (haveAboveAbove && context.WordAboveCandidate1.Matches("INVOICE", "FACTURE", "RECHNUNG", "FATTURA", "FAKTURA", "FACTUUR", "FAKTUUR", "FACTURA", "LASKU", "CREDITNOTA", "KREDITNOTA", "RECNNUNG","RECHNUNE", "RECHNUNQ"))
                    {
                        candidate.Weight += 0.2;
                    }
                    else if (haveAboveAbove && context.WordAboveCandidate1.Text == "LIEFERSCHEIN")
                    {
                        candidate.Weight = 0.1;
                    }
                    else if (haveAboveAbove && context.WordAboveCandidate1.Text == "COMMERCIAL" && context.WordFollowingCandidate != null && context.WordFollowingCandidate.Text == "INVOICE")
                    {
                        candidate.Weight += 0.2;
                    }
                    else if (haveAboveAbove && context.WordAboveCandidate1.Text == "")
                    {
                        if (StringUtils.Left(cc.CandidateLineText.Replace(" ", "").ToUpper(), 7) == "FATTURA")
                        {
                            candidate.Weight += 0.2;
                        }
                        if (cc.WordFollowingCandidate != null && cc.WordFollowingCandidate.Text == "DEL" && cc.WordBeforeCandidate2 != null 
                            && cc.WordBeforeCandidate2.Text == "")
                        {
                            candidate.Weight += 0.2;
                        }
                        if (cc.WordBeforeCandidate1.Text == "MO")
                        {
                            candidate.Weight = 0.1;     
                        }
                    }
                    else if(cc.WordBeforeCandidate1.Text == "MO")
                    {
                        candidate.Weight = 0.1;
                    }
                }
            }
        }

        /// <summary>
        /// Applies to documents flagged Chinese by InvoiceDocument or classed "INVOICE_CN". An
        /// eight-digit numeric candidate in the top half of the page gets +0.3, then is rejected
        /// when its line shows it as the second of two eight-digit numbers joined by one character.
        /// </summary>
        private void CheckForChineseInvoices(ICandidate candidate, IWorkdoc workdoc, InvoiceDocument invDoc)
        {
            // The null check comes first, so a document without a class name counts only through
            // the InvoiceDocument flag.
            bool isChineseDocClass = (workdoc.DocClassName != null && workdoc.DocClassName.ToUpper() == "INVOICE_CN");
            if (invDoc.Chinese | isChineseDocClass)
            {
                if (candidate.Text.Length == 8)
                {
                    // Example: on an image 3000 px high, the top-half test passes for Top below
                    // 1500.
                    if (StringUtils.IsNumeric(candidate.Text) && candidate.Top < workdoc.GetImage(candidate.PageIndex).Height / 2)
                    {
                        candidate.Weight += 0.3;
                        int lineIndex = candidate.GetWord(0).LineIndex;
                        ITextBlock line = workdoc.GetTextLine(lineIndex);
                        if (candidate.WordCount > 0 && line.WordCount > 2)
                        {
                            // Scans the line from the third word on for the candidate's text and
                            // tests the two words before each hit: an eight-digit word, then a
                            // one-character word. Example: "12345678 - 87654321" rejects
                            // "87654321".
                            for (int i = 2; i < line.WordCount; i++)
                            {
                                if (candidate.Text == line.GetWord(i).Text)
                                {
                                    string word = line.GetWord(i - 2).Text;
                                    if (word.Length == 8 && StringUtils.IsDigits(word) && workdoc.GetWord(line.GetWordID(i - 1)).Text.Length == 1)
                                    {
                                        candidate.Weight = 0.1;
                                    }
                                }
                            }
                        }
                    }
                } 
                else if (isChineseDocClass)
                {
                    candidate.Weight -= 0.3;
                }
            }
        }

        /// <summary>
        /// Appends following document words to a multi-word candidate that looks cut short. Returns
        /// the info of the last append, carrying the appended word's text but the box of the
        /// candidate after that append, or null when nothing was appended.
        /// </summary>
        internal OCRWordInfo ExtendCandidate(ICandidate candidate, IWorkdoc workdoc)
        {
            OCRWordInfo wordAfterCand = null;
            // Half the height of the page image; the top-half test is part of every extension
            // path.
            bool isTopSide = candidate.Top < workdoc.GetImage(candidate.PageIndex).Height / 2;
            bool hasSeparator = candidate.Text.Contains("/") || candidate.Text.Contains("-");

            // A candidate with no "/" or "-" that also lies in the lower half cannot be extended,
            // so it is ruled out early.
            if(!hasSeparator && !isTopSide)
            {
                return null;
            }

            // Marks a candidate already ending on the document's last word, since no following
            // word could be fetched.
            bool isLastWord = candidate.GetWordID(candidate.WordCount - 1) >= workdoc.WordCount - 1;
            bool isFirstWord = candidate.GetWordID(candidate.WordCount - 1) == 0;

            // for "RI" and "RL" cases
            bool plusTwo = hasSeparator && candidate.WordCount == 5 && !isLastWord && !isFirstWord
                 && candidate.GetWord(4).Left > candidate.GetWord(3).Left && isTopSide;

            // For current invoice candidate: 100 FKM - 1Z5735430301805320  we know this is a candidate (no watchlist)
            // For NordicsTestSuite, 483_NO_Sidetall_AA.tif 6160900639 when no watchlist; inv no is 616090, extended from 6160900 to 616090,
            bool plusOneTwo = candidate.WordCount > 2
                && (candidate.Text.Contains("/") || candidate.Text.Contains("-")) && (new HashSet<string>(){"RECH", "FACT", "INVO"}).Contains(StringUtils.Left(candidate.Text, 4).ToUpper())
                && isTopSide
                && candidate.GetWord(candidate.WordCount - 1).Left > candidate.GetWord(candidate.WordCount - 2).Left;
            
            // Both eligibility patterns need a separator and the top half: exactly five words with
            // the last right of the fourth, or more than two words starting with RECH/FACT/INVO
            // with the last right of the previous.
            if (!plusTwo && !plusOneTwo)
            {
                return null;
            }
            
            IWord wordA = candidate.GetWord(candidate.WordCount-1);
            // The next word is fetched by the word ID following the candidate's last word, so
            // "next" means next in OCR word order, not geometric order.
            IWord wordB = workdoc.GetWord(candidate.GetWordID(candidate.WordCount - 1)+1);
            string wordBUpper = wordB.Text.ToUpper();
            // Keeps appending while the next word is on the same page, to the right, and starts
            // less than 50 px after the current last word ends. Example: last word Left 100 Width
            // 60 accepts Left from 101 to 209. A date word, a dateWords entry or a letters-only
            // word longer than four characters stops it.
            while(wordA.PageIndex == wordB.PageIndex && wordA.Left < wordB.Left 
                && wordB.Left - (wordA.Left + wordA.Width) < 50
                && !dateWords.Contains(wordBUpper)
                && !(StringUtils.IsAlpha(wordB.Text) && wordB.Text.Length > 4) && !dateUtils.IsDate(wordB.Text, false, true))
            {
                // In 479_DK_TECdoc_AA.tif/371_DK_Fakturanummer_ID.tif we have this order: (LB-09-2372) 120963) /Invoice no. 120963. If we want to reach invoice no, we pass the [ after ")", but not
                // another n with a "[" at the beginning
                if ((plusTwo && Math.Abs(wordA.Top - wordB.Top) >= 30) || (plusOneTwo && (wordB.Text.Contains("[") || Math.Abs(wordA.Top - wordB.Top) >= 25)))
                {
                    break;
                }
                // AppendWord grows the candidate; the info object is then refilled from the grown
                // candidate's geometry, which the reading-order check in PostEvaluate uses.
                candidate.AppendWord(wordB);
                wordAfterCand = new OCRWordInfo();
                wordAfterCand.Text = wordB.Text;
                wordAfterCand.WordCount = 1;
                wordAfterCand.PageIndex = candidate.PageIndex;
                wordAfterCand.Left = candidate.Left;
                wordAfterCand.Width = candidate.Width;
                wordAfterCand.Height = candidate.Height;
                wordAfterCand.Top = candidate.Top;
                // Stops once the document's last word has been appended, so the next fetch never
                // looks past the end.
                if (candidate.GetWordID(candidate.WordCount - 1) == workdoc.WordCount - 1)
                {
                    break;
                }
                wordA = candidate.GetWord(candidate.WordCount - 1);
                wordB = workdoc.GetWord(candidate.GetWordID(candidate.WordCount - 1) + 1);
                wordBUpper = wordB.Text.ToUpper();
            }
            return wordAfterCand;
        }

        /// <summary>
        /// Repairs candidates whose final "I" was read as "L" in an "RL"/"RI" ending, either inside
        /// one word or as a separate short word after a number.
        /// </summary>
        private void HandleRICandidates(ICandidate candidate, IWorkdoc workdoc)
        {
            if (candidate.WordCount == 0)
            {
                return;
            }

            if (candidate.WordCount == 1)
            {
                if (candidate.GetWordID(0) > 0)
                {
                    // That means that we have two words: "Racknrshnungrnr BS-12-Ol oi" (009_NO_Fakturanummer_TD.tif, invoice number must be 463025RI). "463025RI" -> "463025", "RI" -> "l";
                    // Hyphen might be unrecognized "Kundenranr.: 4000Q1295/RJ.:700229/12,2008" in 009_NO_Fakturanummer_LW.tif. 4000Q1295 coming from Round 1
                    string candidateLine = workdoc.GetTextLine(candidate.GetWord(0).LineIndex).Text.Replace(" ", "").ToUpper();
                    string candidateUpper = candidate.Text.ToUpper();
                    // Tests the spaceless upper-case line for the text followed directly by "RI"
                    // or "RL", which shows whether such a word follows the candidate.
                    if (candidateLine.Contains(candidateUpper + "RI") || candidateLine.Contains(candidateUpper + "RL"))
                    {
                        CandidateContextSettings settings = new CandidateContextSettings(new PreservingSequenceSettings { Pattern = "H.S.T.", Result = "HST" });
                        CandidateContext cc = new CandidateContext(ctx, candidate, workdoc, settings);
                        OCRWordInfo wordAfter = cc.WordFollowingCandidate;
                        if (wordAfter != null && (wordAfter.Text == "RI" || wordAfter.Text == "RL"))
                        {
                            // The following "RI"/"RL" word is appended, its last character dropped
                            // and "I" inserted at the end, so the joined text ends in "RI"
                            // whichever form OCR produced; the method returns even when no such
                            // word follows.
                            candidate.AppendWord(workdoc.GetWord(wordAfter.WordID));
                            candidate.Remove(candidate.Text.Length - 1, 1);
                            candidate.Insert(candidate.Text.Length, "I");
                        }
                        return;
                    }

                    // A single word of digits ending "RL" is rewritten to end "RI". Example:
                    // "12345RL" becomes "12345RI".
                    if (candidate.Text.Length > 2 && StringUtils.Right(candidate.Text, 2) == "RL" && StringUtils.IsNumeric(StringUtils.Left(candidate.Text, candidate.Text.Length - 2)))
                    {
                        candidate.Remove(candidate.Text.Length - 1, 1);
                        candidate.Insert(candidate.Text.Length, "I");
                    }
                } 
            }
            else if (candidate.WordCount == 2)
            {
                string wordBefore = candidate.GetWord(0).Text.ToUpper();
                string wordAfter = candidate.GetWord(1).Text.ToUpper();

                // Two-word candidates are repaired only when both word IDs are above zero.
                if (candidate.GetWordID(0) > 0 && candidate.GetWordID(1) > 0)
                {
                    if (StringUtils.IsNumeric(wordBefore) && wordAfter == "RL")
                    {
                        candidate.Remove(candidate.Text.Length - 1, 1);
                        candidate.Insert(candidate.Text.Length, "I");
                    }
                    else if(StringUtils.IsNumeric(wordAfter) && wordBefore == "RL")
                    {
                        // For "RL" followed by a number, the character at index 1 of the joined
                        // text (the "L") is replaced by "I".
                        candidate.Remove(1, 1);
                        candidate.Insert(1, "I");
                    }
                }
            }
        }

        /// <summary>
        /// Joins a two-character label-like value such as "F1" that the line shows followed by ":"
        /// with the next two words on its line, so the value and what follows form one candidate.
        /// </summary>
        private void HandleSwedishInvoiceNumbers(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
        {
            if (candidate.Text.Length == 2 && candidate.WordCount == 1 
                && StringUtils.Left(candidate.Text,1) == "F" 
                && StringUtils.Right(candidate.Text,1).IsNumeric()
                && (cc.CandidateLineText.Replace(" ", "").Contains(candidate.Text+":")))
            {
                int lineIndex = candidate.GetWord(0).LineIndex;
                ITextBlock line = workdoc.GetTextLine(lineIndex);
                // The loop stops two words before the line end, so the two appended words at i + 1
                // and i + 2 always exist; a candidate among the last two words is left unchanged.
                for (int i = 0; i < line.WordCount - 2; i++)
                {
                    if (line.GetWordID(i) == candidate.GetWordID(0))
                    {
                        candidate.AppendWord(line.GetWord(i + 1));
                        candidate.AppendWord(line.GetWord(i + 2));
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
