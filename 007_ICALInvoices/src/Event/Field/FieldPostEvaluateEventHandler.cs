/*
 * Holds helpers that run after field candidates are evaluated. They trim, extend, boost and
 * rescale those candidates in place. One helper removes candidates lying on pages whose
 * orientation differs from page one. CheckForLongDate joins a year-like word with the words that
 * follow it on its line. NotaFiscal finds label words through FindMatchingWords and lets
 * GetCandidateClosestToTag pick the nearby value that gets a weight bonus. AdjustWeights is the
 * only method gated by the AdjustWeightsEnabled switch, and ctx is read only by NotaFiscal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Event.Field
{
    public class FieldPostEvaluateEventHandler : FieldEventHandler
    {
        /// <summary>
        /// When false, AdjustWeights changes nothing; it defaults to true.
        /// </summary>
        internal bool AdjustWeightsEnabled { get; set; } = true;

        public FieldPostEvaluateEventHandler(ProjectContext ctx) : base(ctx) { }

        /// <summary>
        /// Takes the first page after page one whose orientation flips as the start of the backing
        /// sheets. It removes every candidate on that page or any later page. A square first page
        /// counts as landscape, and a square later page never triggers. Example: portrait,
        /// portrait, landscape gives index 2, so candidates on pages 2 and 3 are removed.
        /// </summary>
        public static void RemoveCandidatesFromBackingSheets(IWorkdoc workdoc, ICandidateList candidates)
        {
            // With a single page there is nothing to compare against. With zero pages the loop
            // below does not run, so nothing is removed either.
            if (workdoc.PageCount == 1)
            {
                return;
            }

            bool pageOnePortrait = false;
            bool pageOneLandscape = false;
            int backingSheetIndex = -1;
            for (int i = 0; i < workdoc.PageCount; i++)
            {
                IDocPage docPage = workdoc.GetPage(i);
                if (i == 0)
                {
                    if (docPage.Height > docPage.Width)
                    {
                        pageOnePortrait = true;
                    }
                    else
                    {
                        pageOneLandscape = true;
                    }
                }
                else
                {
                    if ((pageOnePortrait && docPage.Height < docPage.Width) ||
                        (pageOneLandscape && docPage.Height > docPage.Width))
                    {
                        backingSheetIndex = i;
                        break;
                    }
                }
            }

            if (backingSheetIndex > -1)
            {
                // Indexes are collected from the end of the list and passed to Remove in one call.
                List<int> removableIndexes = new List<int>();
                for (int i = candidates.Count - 1; i >= 0; i--)
                {
                    if (candidates[i].PageIndex >= backingSheetIndex)
                    {
                        removableIndexes.Add(i);
                    }
                }
                if (removableIndexes.Count > 0)
                {
                    candidates.Remove(removableIndexes);
                }
            }
        }

        /// <summary>
        /// Extends a candidate that is a single four-digit numeric word starting with "20". It
        /// appends following words on the same text line while each is one of four fixed tokens or
        /// a numeric word under three characters. At most two such numeric words are taken, and
        /// appending stops at the first word that fits neither rule.
        /// </summary>
        protected void CheckForLongDate(InvoiceDocument doc, ICandidate candidate)
        {
            // -1 marks a candidate without words, and the check below then skips it.
            int? lineIndexNullable = candidate.WordCount > 0 ? candidate.GetWord(0).LineIndex : -1;
            int lineIndex = lineIndexNullable ?? -1;
            if (lineIndex != -1 &&
                candidate.Text.Length == 4 &&
                StringUtils.IsNumeric(candidate.Text) &&
                StringUtils.Left(candidate.Text, 2) == "20" &&
                candidate.WordCount == 1)
            {
                ITextBlock docLine = doc.Workdoc.GetTextLine(lineIndex);
                int wordID = candidate.GetWordID(0);
                int wordLineIndex = -1;
                // The search covers the whole line. wordLineIndex points at the word after the
                // year.
                for (int i = 0; i < docLine.WordCount; i++)
                {
                    if (docLine.GetWordID(i) == wordID)
                    {
                        wordLineIndex = i + 1;
                        break;
                    }
                }
                // Stays -1 when the candidate's word is not on its own line. If the word is last
                // on the line, the loop below does not run, but spaces are still stripped.
                if (wordLineIndex > -1)
                {
                    int appendCount = 0;

                    // Words up to and including the last word of the line may be appended.
                    for (int i = wordLineIndex; i < docLine.WordCount; i++)
                    {
                        IWord w = docLine.GetWord(i);
                        string upper = w.Text.ToUpper();
                        // appendCount <= 1 admits a short number only when fewer than two have
                        // been taken, so "2023 12 05" can absorb both numbers but not a third.
                        if (upper == "KKKKDDDDPPPPCCCC" || upper == "SSSSHHHHXXXXCCCC" ||
                            upper == "AAAAUUUUJJJJBBBB" || upper == "MMMMAAAANNNNBBBB" ||
                            (StringUtils.IsNumeric(w.Text) && w.Text.Length < 3 && appendCount <= 1))
                        {
                            candidate.AppendWord(docLine.GetWord(i));
                            if (StringUtils.IsNumeric(w.Text))
                            {
                                appendCount++;
                            }
                        }
                        else
                        {
                            // The 0.1 bonus applies only when at least one word was appended
                            // before the stop. Reaching the end of the line after appending gives
                            // no bonus.
                            if (i > wordLineIndex)
                            {
                                candidate.Weight += 0.1;
                            }
                            break;
                        }
                    }
                    // Runs even when nothing was appended, and turns a joined text such as "2023
                    // 12 05" into "20231205".
                    candidate.Text = candidate.Text.Replace(" ", "");
                }
            }
        }

        /// <summary>
        /// Virtual overload that supplies an empty TempCandidateList to collect the matched label
        /// words.
        /// </summary>
        protected virtual bool NotaFiscal(ICandidateList candidates, InvoiceDocument invDoc, string expression, int wordCount, double distance, int vertical, bool isList = false, bool candidatesInLeftHalfOnly = false)
        {
            ICandidateList notaCandidates = new TempCandidateList();
            return NotaFiscal(candidates, invDoc, notaCandidates, expression, wordCount, distance, vertical, isList, candidatesInLeftHalfOnly);
        }

        /// <summary>
        /// Matches expression against the document's words and keeps each hit as a one-word tag
        /// candidate, optionally only hits left of the page image's horizontal midpoint. It then
        /// adds 1 to the weight of the closest value candidate. The horizontal search range is
        /// fixed at 510, and vertical sets the vertical range. Returns true only when a candidate
        /// was boosted.
        /// </summary>
        protected bool NotaFiscal(ICandidateList candidates, InvoiceDocument invDoc, ICandidateList notaCandidates, string expression, int wordCount, double distance, int vertical, bool isList, bool candidatesInLeftHalfOnly = false)
        {
            // Without ComponentUtils the method returns false before any matching.
            if (ctx.ComponentUtils == null)
            {
                return false;
            }

            Stopwatch findMatchingWordsTimer = new Stopwatch();
            findMatchingWordsTimer.Start();
            List<WordMatch> getMatch = invDoc.FindMatchingWords(expression, wordCount, distance, isList, null, null);
            // Elapsed time is written to the console on every call.
            Console.WriteLine("FindMatchingWords took " + findMatchingWordsTimer.ElapsedMilliseconds + " ms");
            if (getMatch != null && getMatch.Count > 0)
            {
                for (int j = 0; j <= getMatch.Count - 1; j++)
                {
                    IWord wgk = invDoc.Workdoc.GetWord(getMatch[j].WordId);
                    if (candidatesInLeftHalfOnly == false ||
                        wgk.Left < invDoc.Workdoc.GetImage(wgk.PageIndex).Width / 2)
                    {
                        // Tags are appended to notaCandidates, so a list passed in with entries
                        // keeps them and they also act as tags.
                        notaCandidates.Add(new List<IWord>() { wgk });
                    }
                }
            }

            if (notaCandidates.Count > 0)
            {
                // distance is used only by FindMatchingWords, while the tag search uses the fixed
                // 510 range.
                ICandidate candidate2 = GetCandidateClosestToTag(notaCandidates, candidates, 510, vertical, true);
                if (candidate2 != null)
                {
                    candidate2.Weight += 1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the value candidate whose centre lies nearest to the centre of any tag, or null
        /// when either list is null or nothing qualifies. A value qualifies only on the tag's page
        /// and at most 15 units above the tag's top. Both its top and left must also lie within the
        /// given distances of the tag's. On the tag's exact top row it must sit to the right. With
        /// onlyIfTagLeft, its left edge may be at most 20 units left of the tag's.
        /// </summary>
        protected static ICandidate GetCandidateClosestToTag(ICandidateList tagCandidates, ICandidateList valueCandidates, int horizontalDist = 320, int verticalDist = 175, bool onlyIfTagLeft = false)
        {
            if (tagCandidates != null && valueCandidates != null)
            {
                int tagIndex;
                ICandidate candidate = null;
                long minDist = -1L;
                tagIndex = 0;
                while (tagIndex < tagCandidates.Count)
                {
                    int xCenterTag;
                    int yCenterTag;
                    ICandidate tagCan = tagCandidates[tagIndex];
                    // Centres are computed in decimal and then rounded to even, so Left 100 with
                    // Width 45 gives 122.5, which becomes 122.
                    xCenterTag = Convert.ToInt32(Math.Round((double)(tagCan.Left + (tagCan.Width / 2M))));
                    yCenterTag = Convert.ToInt32(Math.Round((double)(tagCan.Top + (tagCan.Height / 2M))));
                    for (int i = 0; i <= valueCandidates.Count - 1; i++)
                    {
                        ICandidate valueCan = valueCandidates[i];
                        if (((valueCan.PageIndex == tagCan.PageIndex) && (valueCan.Top >= (tagCan.Top - 15))) && (Math.Abs(tagCan.Top - valueCan.Top) < verticalDist))
                        {
                            int xCenterValue;
                            int yCenterValue;
                            int xDist;
                            int yDist;
                            long pyth;
                            if (Math.Abs(tagCan.Left - valueCan.Left) < horizontalDist && (!onlyIfTagLeft || (tagCan.Left - 20) < valueCan.Left) && (tagCan.Top != valueCan.Top || valueCan.Left - tagCan.Left > 0))
                            {
                                xCenterValue = Convert.ToInt32(Math.Round((double)(valueCan.Left + (valueCan.Width / 2M))));
                                yCenterValue = Convert.ToInt32(Math.Round((double)(valueCan.Top + (valueCan.Height / 2M))));
                                xDist = Math.Abs(xCenterTag - xCenterValue);
                                yDist = Math.Abs(yCenterTag - yCenterValue);
                                // Euclidean distance between centres, e.g. xDist 30 and yDist 40
                                // give 50.
                                pyth = (long)Math.Round(Math.Sqrt((double)(Math.Abs(xDist * xDist) + Math.Abs(yDist * yDist))));
                                // The strict < keeps the earliest candidate found when distances
                                // tie.
                                if ((minDist == -1L) || (pyth < minDist))
                                {
                                    minDist = pyth;
                                    candidate = valueCan;
                                }
                            }
                        }
                    }
                    tagIndex++;
                }
                return candidate;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True when the text has no '.', ',' or '$', so "12345" gives true and "12.50" gives
        /// false.
        /// </summary>
        protected bool IsNotAmountCandidate(string expression)
        {
            if (expression.Contains(".") || expression.Contains(",") || expression.Contains("$"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles a two-word candidate without '.', or a three-word one without '.' whose text
        /// ends in '-'. When both leading words are numeric and the second is longer than one
        /// character with no comma, '.' is inserted at the character position equal to the first
        /// word's length. Returns true only when that insert happens.
        /// </summary>
        protected bool InsertMissingDecimal(ICandidate candidate, IWorkdoc wdoc)
        {
            int wordCount = candidate.WordCount;
            if ((wordCount == 2 && !candidate.Text.Contains(".")) ||
                (wordCount == 3 && !candidate.Text.Contains(".") && candidate.Text.EndsWith("-")))
            {
                IWord word0 = candidate.GetWord(0);
                IWord word1 = candidate.GetWord(1);
                if (StringUtils.IsNumeric(word0.Text) &&
                    StringUtils.IsNumeric(word1.Text) &&
                    word1.Text.Length > 1 &&
                    word1.Text.IndexOf(',') < 0)
                {
                    candidate.Insert(word0.Text.Length, ".");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs only when enabled, with a non-empty list and 0 &lt; confidenceThreshold &lt;
        /// acceptThreshold. It first finds the highest and second-highest weights, both starting
        /// from 0.
        /// </summary>
        protected void AdjustWeights(ICandidateList candidateList, double confidenceThreshold, double acceptThreshold, double minDistance = 0.1)
        {
            if (AdjustWeightsEnabled && candidateList.Count > 0 && confidenceThreshold > 0 && confidenceThreshold < acceptThreshold)
            {
                double maxWeight = 0;
                double secondMaxWeight = 0;
                for (int i = 0; i < candidateList.Count; i++)
                {
                    // Because of >=, a tie for the top also sets secondMaxWeight to that value.
                    // For example, weights 0.8 and 0.8 give a gap of 0 and go to the else branch.
                    if (candidateList[i].Weight >= maxWeight)
                    {
                        secondMaxWeight = maxWeight;
                        maxWeight = candidateList[i].Weight;
                    }
                    else if (candidateList[i].Weight >= secondMaxWeight)
                    {
                        secondMaxWeight = candidateList[i].Weight;
                    }
                }

                // The leader is clear by at least minDistance.
                if (maxWeight - secondMaxWeight >= minDistance)
                {
                    if (maxWeight > acceptThreshold)
                    {
                        return;
                    }
                    // Scales every weight so the leader lands exactly on acceptThreshold. For
                    // example, a leader of 0.6 with accept 0.8 gives factor 1.333, so 0.6 becomes
                    // 0.8 and 0.45 becomes 0.6. A leader below confidenceThreshold or exactly at
                    // acceptThreshold is left alone.
                    if (maxWeight >= confidenceThreshold && maxWeight < acceptThreshold)
                    {
                        double factor = acceptThreshold / maxWeight;
                        for (int i = 0; i < candidateList.Count; i++)
                        {
                            candidateList[i].Weight = candidateList[i].Weight * factor;
                        }
                    }
                }
                else
                {
                    // With no clear leader, a top weight above acceptThreshold is pulled down to
                    // 0.1 below it. For example, accept 0.8 and max 0.9 give factor 0.7/0.9, so
                    // the leader ends at 0.7. Weights of 0.1 or less are not scaled.
                    if (maxWeight > acceptThreshold)
                    {
                        double factor = (acceptThreshold - 0.1) / maxWeight;
                        for (int i = 0; i < candidateList.Count; i++)
                        {
                            if (candidateList[i].Weight > 0.1)
                            {
                                candidateList[i].Weight = candidateList[i].Weight * factor;
                            }
                        }
                    }
                }
            }
        }
    }
}
