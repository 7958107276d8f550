/*
 * Collects the words around an OCR candidate on a document page, so that callers can test it
 * against expected label words to its left, above it and right after it. Both constructors reduce
 * the candidate to an OCRWordInfo and hand it to Initialize. Initialize finds the candidate on its
 * text line and fills three things: the words before it, ordered nearest first; the following
 * word; and the aligned words from the nearest line above that has any. It also keeps the texts of
 * the candidate line and its neighbouring lines. All collected text is uppercased and may be
 * transliterated. The Matches methods, ShiftWordsBefore, PushWordBefore and AdjustForDate then
 * read or edit these lists after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICAL.Invoices.Data;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Util
{
    public class CandidateContext
    {

        /// <summary>
        /// Nearest word to the left of the candidate on its line, since wordsBeforeCandidate is
        /// filled right to left. Null when no word was collected.
        /// </summary>
        public OCRWordInfo WordBeforeCandidate1
        {
            get
            {
                return wordsBeforeCandidate.Count > 0 ? wordsBeforeCandidate[0] : null;
            }
        }
        public OCRWordInfo WordBeforeCandidate2
        {
            get
            {
                return wordsBeforeCandidate.Count > 1 ? wordsBeforeCandidate[1] : null;
            }
        }
        public OCRWordInfo WordBeforeCandidate3
        {
            get
            {
                return wordsBeforeCandidate.Count > 2 ? wordsBeforeCandidate[2] : null;
            }
        }
        public OCRWordInfo WordBeforeCandidate4
        {
            get
            {
                return wordsBeforeCandidate.Count > 3 ? wordsBeforeCandidate[3] : null;
            }
        }

        /// <summary>
        /// First collected word above the candidate. When a north-west word was added, it is that
        /// word rather than the one directly above.
        /// </summary>
        public OCRWordInfo WordAboveCandidate1
        {
            get
            {
                return wordsAboveCandidate.Count > 0 ? wordsAboveCandidate[0] : null;
            }
        }

        public OCRWordInfo WordAboveCandidate2
        {
            get
            {
                return wordsAboveCandidate.Count > 1 ? wordsAboveCandidate[1] : null;
            }
        }

        public OCRWordInfo WordAboveCandidate3
        {
            get
            {
                return wordsAboveCandidate.Count > 2 ? wordsAboveCandidate[2] : null;
            }
        }

        /// <summary>
        /// First word after the candidate's last word on the same line whose normalized text is
        /// non-empty. Null if there is none.
        /// </summary>
        public OCRWordInfo WordFollowingCandidate
        {
            get; private set;
        }
        public string CandidateLineText
        {
            get; private set;
        }
        /// <summary>
        /// Set from the line just before the candidate's line on the same page. It is replaced by
        /// the raw uppercased text of the line holding the first accepted word above, when one is
        /// found.
        /// </summary>
        public string CandidateLineTextAbove
        {
            get; private set;
        }
        public string CandidateLineTextBelow
        {
            get; private set;
        }

        /// <summary>
        /// Horizontal gap, in page coordinates, between an accepted word and the word to its left.
        /// A gap larger than this ends the leftward scan.
        /// </summary>
        private readonly int limitLeftDistance = 300;

        /// <summary>
        /// Ordered nearest first. Index 0 is the word closest to the candidate, and later entries
        /// lie further left.
        /// </summary>
        private List<OCRWordInfo> wordsBeforeCandidate = new List<OCRWordInfo>();
        private List<OCRWordInfo> wordsAboveCandidate = new List<OCRWordInfo>();
        /// <summary>
        /// True only when component utilities exist and the extraction phase has not already
        /// transliterated the text.
        /// </summary>
        private bool transliterationRequired;
        public CandidateContext(ProjectContext ctx, OCRWordInfo cndWord, IWorkdoc doc, CandidateContextSettings settings = null)
        {
            transliterationRequired = ctx.ComponentUtils != null && !ctx.ComponentUtils.TextIsTransliteratedInExtractionPhase;
            Initialize(ctx, cndWord, doc, settings ?? new CandidateContextSettings(new PreservingSequenceSettings[0]));
        }

        public CandidateContext(ProjectContext ctx, ICandidate candidate, IWorkdoc doc, CandidateContextSettings settings  = null)
        {
            // WordID and LineIndex start at -1 and are filled from the candidate's first word.
            // With a WordCount of 0 they stay -1, and Initialize then leaves the context empty.
            OCRWordInfo cndWord = new OCRWordInfo(-1, candidate.Left, candidate.Width, candidate.Top, candidate.Height, candidate.PageIndex, candidate.Text, candidate.WordCount, -1, 0.0, false); 
            transliterationRequired = ctx.ComponentUtils != null && !ctx.ComponentUtils.TextIsTransliteratedInExtractionPhase;
            if (candidate.WordCount > 0)
            {
                var word = candidate.GetWord(0);
                cndWord.WordID = word.ID;
                cndWord.LineIndex = word.LineIndex;
            }
            Initialize(ctx, cndWord, doc, settings ?? new CandidateContextSettings(new PreservingSequenceSettings[0]));
        }

        /// <summary>
        /// Returns the words that are skipped as context. The set is built once per document and
        /// cached on its document data. When keepAllWords is set, an empty set is returned and
        /// nothing is cached.
        /// </summary>
        private HashSet<string> GetForbiddenWords(ProjectContext ctx, IWorkdoc workdoc, bool keepAllWords)
        {
            HashSet<string> excluded = new HashSet<string>();

            if (!keepAllWords)
            {
                var docData = ctx.GetDocumentData(workdoc);
                if (docData.ForbiddenCandidateContextWords != null)
                {
                    return docData.ForbiddenCandidateContextWords;
                }
                // Fixed short tokens are combined with every currency ISO code and uppercased
                // alias from the currency lookup.
                excluded.Add("US");
                excluded.Add("IN");
                excluded.Add("EN");
                excluded.Add("EU");
                excluded.Add("FR");
                excluded.Add("DE");
                excluded.Add("USA");
                excluded.Add("NL");
                excluded.Add("LA");
                excluded.Add("ABC");
                excluded.Add("CH");
                excluded.Add("LE");
                excluded.Add("PT");
                excluded.Add("ON");
                excluded.Add("CA");
                excluded.Add("KR");
                excluded.Add("DA");
                excluded.Add("KC");
                excluded.Add("ES");
                excluded.Add("PPPPXXXXSSSSDDDD");
                excluded.Add("SSSSWWWWEEEEBBBB");
                excluded.Add("JJJJGGGGAAAAAAAA");
                excluded.Add("HHHHGGGGAAAAAAAA");
                excluded.Add("SSSSJJJJMMMMAAAA");
                foreach (var item in ctx.CurrencyLookup.GetCurrencies())
                {
                    excluded.Add(item.ISOCode);
                    if (item.Alias != null)
                    {
                        foreach (var alias in item.Alias)
                        {
                            excluded.Add(alias.ToUpper());
                        }
                    }
                }
                // Later contexts for the same document return this cached set at the early return
                // above.
                docData.ForbiddenCandidateContextWords = excluded;
            }
            return excluded;
        }


        /// <summary>
        /// Keeps letters, plus one optional extra character. For example, "N°." with '°' accepted
        /// gives "N°".
        /// </summary>
        private static string FilterAlpha(string str, char? acceptedNonLetter = null)
        {
            StringBuilder res = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                if (char.IsLetter(str[i]) || (acceptedNonLetter != null && str[i] == acceptedNonLetter))
                {
                    res.Append(str[i]);
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// Trims and uppercases the word. Unless non-alpha characters are kept, it also reduces the
        /// word to letters. "n°." becomes "N°" and then "NO". "12°C" becomes "C" once the degree
        /// sign is dropped.
        /// </summary>
        private static string FormatWord(string word, bool keepNonAlpha)
        {
            word = word.Trim().ToUpper();
            if (!keepNonAlpha)
            {
                word = FilterAlpha(word, '°');
                if (word == "N°")
                {
                    word = "NO";
                }
                word = word.Replace("°", "");
            }
            return word;
        }

        
        private string Transliterate(ProjectContext ctx, string str)
        {
            if (transliterationRequired && !string.IsNullOrEmpty(str))
            { 
            str = ctx.ComponentUtils.ApplyLanguageConversion(LanguageTranslationMode.Cyrillic, str, true);
            }
            return str;
        }

        private void Initialize(ProjectContext ctx, OCRWordInfo cndWord, IWorkdoc doc, CandidateContextSettings settings)
        {           

            // A candidate without words, or one not tied to a word and line, leaves all lists
            // empty and the line texts null.
            if (cndWord.WordCount==0 || cndWord.WordID < 0 || cndWord.LineIndex < 0)
            {
                return;
            }
            var excluded = GetForbiddenWords(ctx, doc, settings.KeepAllWords);

            // Lines are analyzed lazily, on the first context built for a document without lines.
            if (doc.TextLineCount == 0)
            {
                doc.AnalyzeLines();
            }

            int lineIndex = cndWord.LineIndex;
            ITextBlock candidateLine = doc.GetTextLine(lineIndex);
            CandidateLineText = Transliterate(ctx, candidateLine.Text.ToUpper());
            // The line below is recorded only when it exists and is on the same page.
            if (lineIndex < doc.TextLineCount - 1)
            {
                var lineBelow = doc.GetTextLine(lineIndex + 1);
                if (candidateLine.PageIndex == lineBelow.PageIndex) 
                { 
                    CandidateLineTextBelow = Transliterate(ctx, lineBelow.Text.ToUpper());
                }
            }
            if (lineIndex > 0)
            {
                var lineAbove = doc.GetTextLine(lineIndex - 1);
                if (lineAbove != null)
                {
                    if (candidateLine.PageIndex == lineAbove.PageIndex) { 
                        CandidateLineTextAbove = lineAbove.Text !=null ? Transliterate(ctx, lineAbove.Text.ToUpper()) : string.Empty;
                    }
                }
            }
            int wordIndex = -1;
            int limitRange = cndWord.Height;
            int left = cndWord.Left;
            int right = cndWord.Left + cndWord.Width; 
            int excludedCount = 0;

            // Walks the candidate line from its last word to its first. Words to the right of the
            // candidate are passed over while wordIndex is still -1. The candidate's first word
            // triggers the following-word and above-line searches. Every earlier word then feeds
            // wordsBeforeCandidate, nearest first.
            for (int i = candidateLine.WordCount - 1; i >= 0; i--)
            {
                
                if (candidateLine.GetWordID(i) == cndWord.WordID)
                {
                    wordIndex = i;
                    
                    // Starts just past the candidate's last word and stops at the first word with
                    // non-empty text after normalization.
                    for (int j = i + cndWord.WordCount; j < candidateLine.WordCount && (WordFollowingCandidate == null); j++)
                    {
                        var w = candidateLine.GetWord(j);
                        string txt = Transliterate(ctx, w.Text);
                        if (txt == "#")
                        {
                            txt = "NO";
                        }
                        if (!settings.KeepNonAlpha)
                        {
                            txt = FilterAlpha(txt);
                        }
                        if (txt.Length > 0)
                        {
                            WordFollowingCandidate = new OCRWordInfo(w, txt.ToUpper());
                        }
                    }
                    // Lines above are searched only down to five candidate heights up. For
                    // example, Top 1000 and Height 20 give limitTop 900, so a line whose bottom is
                    // above 900 ends the search.
                    int limitTop = Math.Max(0, cndWord.Top - 5 * limitRange);
                    bool alignWordFound = false;


                    // The search stops after the first line containing any horizontally aligned
                    // word, even if every aligned word there was rejected.
                    for (int lineAboveInd = lineIndex - 1; lineAboveInd >= 0 && !alignWordFound; lineAboveInd--)
                    {
                        ITextBlock lineAbove = doc.GetTextLine(lineAboveInd);

                        // The search also stops at a page change, so context never crosses pages.
                        if(lineAbove.PageIndex!= cndWord.PageIndex || lineAbove.Top + lineAbove.Height < limitTop)
                        {
                            break;
                        }


                        for (int wordAboveInd = 0; wordAboveInd < lineAbove.WordCount; wordAboveInd++)
                        {
                            IWord word = lineAbove.GetWord(wordAboveInd);
                            int leftWord = word.Left;
                            int rightWord = leftWord + word.Width;
                            // A word counts as aligned if it overlaps the candidate's left or
                            // right edge, lies inside it, or spans it. It also counts if it fits
                            // within the tolerance band. For example, left 100, right 200 and
                            // tolerance 10 accept a word from 95 to 205.
                            if ((rightWord > left && leftWord < left) || (rightWord < right && leftWord > left) || (leftWord < right && rightWord > right) || (leftWord < left && rightWord > right) 
                                || (leftWord > left - settings.AllowedHorizontalTolerance && rightWord < right + settings.AllowedHorizontalTolerance))
                            {
                                alignWordFound = true;
                                // The next word is passed so that a split "N" "°" can be read as
                                // "NO".
                                string text = NormalizeWordAbove(ctx, settings, word, wordAboveInd < lineAbove.WordCount-1 ? lineAbove.GetWord(wordAboveInd + 1) : null); 

                                // Single characters are rejected, except "%", as are forbidden
                                // words.
                                if ((text.Length > 1 || text=="%") && !excluded.Contains(text)) // ignore 'IN' as it may be the end of the key
                                {
                                    if (wordsAboveCandidate.Count == 0)
                                    {
                                        CandidateLineTextAbove = lineAbove.Text.ToUpper();
                                        // When enough settings allow it, a word just up and to the
                                        // left is added first. That word must end within 60 units
                                        // of the first aligned word, which itself must start at or
                                        // left of the candidate. The north-west word then takes
                                        // index 0.
                                        if (wordAboveInd > 0 && leftWord <= left && settings.CheckNorthWest)
                                        {
                                            IWord northWestWord = lineAbove.GetWord(wordAboveInd - 1);
                                            if (word.Left - (northWestWord.Left + northWestWord.Width) <= 60)
                                            {
                                                string northWestText = NormalizeWordAbove(ctx, settings, northWestWord, null);
                                                if (northWestText.Length>1 || northWestText=="%")
                                                {
                                                    if (!excluded.Contains(northWestText))
                                                    {
                                                        wordsAboveCandidate.Add(new OCRWordInfo(northWestWord, northWestText));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    wordsAboveCandidate.Add(new OCRWordInfo(word, text));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only words left of the candidate are considered here, because wordIndex
                    // stays -1 until the candidate is reached.
                    if (i < wordIndex)
                    {

                        IWord word = candidateLine.GetWord(i);

                        string txt = Transliterate(ctx, word.Text);
                        // Common number-sign variants ("N" followed by "°", "#", "N*", and a lone
                        // "N" at the start of the line) are normalized to "NO". Other words go
                        // through FormatWord.
                        if (txt == "°")
                        {
                            if (i>0 &&candidateLine.GetWord(i - 1).Text == "N")
                            {
                                txt = "NO";
                            }
                        }
                        else if (txt == "#")
                        {
                            txt = "NO";
                        }
                        else if (txt == "N*")
                        {
                            txt = "NO";
                        }
                        else if (txt == "N" && i==0)
                        {
                            txt = "NO";
                        }
                        else
                        {
                            txt = FormatWord(txt, settings.KeepNonAlpha);
                        }
                        // This call may move i leftward past the words of a matched multi-word
                        // sequence. The outer loop then continues from before them.
                        SearchPreservingSequence(settings.PreservingSequences, candidateLine, ref i, ref txt);

                        // An accepted word resets the run of excluded words. The scan stops once a
                        // large gap separates it from the word to its left.
                        if(txt!=null && txt.Length > 1 && !excluded.Contains(txt)) 
                        {
                            wordsBeforeCandidate.Add(new OCRWordInfo(word, txt));
                            excludedCount = 0;
                            if (i > 0)
                            {
                                IWord prevWord = candidateLine.GetWord(i - 1);
                                if((word.Left-(prevWord.Left + prevWord.Width)) > limitLeftDistance )
                                {
                                    break;
                                }
                            }
                        }
                        else if (txt!=null &&excluded.Contains(txt))
                        {
                            // More than seven forbidden words since the last accepted word end the
                            // leftward scan. Short words that are not forbidden leave the count
                            // unchanged.
                            excludedCount++;
                            if (excludedCount > 7)
                            {
                                break;
                            }
                        }

                    }

                }
                
            }

        }

        /// <summary>
        /// Uppercases the word and may transliterate it. Unless non-alpha characters are kept, it
        /// maps number-sign forms to "NO" and keeps only letters and "%". A lone "N" not followed
        /// by "°" stays as "N".
        /// </summary>
        private string NormalizeWordAbove(ProjectContext ctx,  CandidateContextSettings settings, IWord word, IWord nextWord)
        {
            string text = Transliterate(ctx, word.Text.Trim().ToUpper());
            if (!settings.KeepNonAlpha)
            {
                if (text == "N")
                {
                    if (nextWord !=null && nextWord.Text == "°")
                    {
                        text = "NO";
                    }
                }
                else if (text == "#")
                {
                    text = "NO";
                }
                else if (text == "N*")
                {
                    text = "NO";
                }
                else
                {
                    text = FilterAlpha(text, '%');
                }
            }
            return text;
        }



        private static HashSet<string> weekdays = new HashSet<string> { "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY", "SUNDAY" };
    
        /// <summary>
        /// Drops a leading weekday, so for a date candidate the label before the weekday becomes
        /// the nearest word.
        /// </summary>
        public void AdjustForDate()
        {
            if (wordsBeforeCandidate.Count > 0 && weekdays.Contains(wordsBeforeCandidate[0].Text))
            {
                wordsBeforeCandidate.RemoveAt(0);
            }

        }

        

        /// <summary>
        /// Arguments are given in reading order. The last set is checked against the nearest word.
        /// For example, MatchesBefore(A, B) tests wordsBeforeCandidate[1] against A and [0] against
        /// B.
        /// </summary>
        public bool MatchesBefore(params HashSet<string>[] words)
        {
            if (words.Length > wordsBeforeCandidate.Count)
            {
                return false; // Candidate does not have enough words
            }
            for (int i = 0; i < words.Length; i++)
            {
                if (!wordsBeforeCandidate[words.Length - i - 1].Matches(words[i]))
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Arguments are compared in collection order, starting with index 0, which may be the
        /// north-west word.
        /// </summary>
        public bool MatchesAbove(params HashSet<string>[] words)
        {
            if (words.Length > wordsAboveCandidate.Count)
            {
                return false; // Candidate does not have enough words above
            }
            for (int i = 0; i < words.Length; i++)
            {
                if (!wordsAboveCandidate[i].Matches(words[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public bool MatchesFollowing(HashSet<string> words)
        {
            return WordFollowingCandidate != null && words.Contains(WordFollowingCandidate.Text);
        }

        /// <summary>
        /// Removes the nearest word before the candidate, so every WordBeforeCandidate property
        /// shifts by one.
        /// </summary>
        public void ShiftWordsBefore()
        {
            if (wordsBeforeCandidate.Count > 0)
            {
                wordsBeforeCandidate.RemoveAt(0);
            }
        }

        public void PushWordBefore(OCRWordInfo word)
        {
            wordsBeforeCandidate.Insert(0, word);
        }

        /// <summary>
        /// Tries to read a multi-word sequence that ends at the current word. It tests the raw word
        /// texts, not the normalized ones. On a match, it moves the index to the first word of the
        /// sequence and replaces the text with the Result, or with the Pattern if Result is null.
        /// </summary>
        private static void SearchPreservingSequence(IEnumerable<PreservingSequenceSettings> sequences, ITextBlock candidateLine, ref int currenntInd, ref string wordText)
        {
            IWord currentWord = candidateLine.GetWord(currenntInd);
            foreach (PreservingSequenceSettings seqSettings in sequences)
            {
                string pattern = seqSettings.Pattern;
                string word = EliminatePunctuation(currentWord.Text, seqSettings.EliminatePunctuation);
                StringComparison comparison = seqSettings.IgnoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;

                // Only the last character is compared first, as a cheap check before words are
                // joined.
                if (!string.IsNullOrEmpty(word) && string.Compare(word, word.Length - 1, pattern, pattern.Length - 1, 1, comparison) == 0)
                {
                    string val = string.Empty;
                    // Joins word texts leftwards without spaces. For example, with pattern "ABC"
                    // and words "A" "BC", val is "BC", then "ABC", which matches.
                    for (int i = currenntInd; i >= 0; i--)
                    {
                        val = EliminatePunctuation(candidateLine.GetWord(i).Text, seqSettings.EliminatePunctuation) + val;
                        if (val.Length > pattern.Length)
                        {
                            break;
                        }
                        if (val.Length == pattern.Length)
                        {
                            if (val.Equals(pattern, seqSettings.IgnoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture))
                            {
                                // Pattern found
                                currenntInd = i;
                                wordText = seqSettings.Result ?? seqSettings.Pattern;
                                return; // we stop at the first pattern found
                            }
                        }
                        // Once the joined text is no longer a suffix of the pattern, the sequence
                        // cannot match.
                        if (!pattern.EndsWith(val, comparison))
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes '.', ',' and '_' before comparing with patterns.
        /// </summary>
        private static string EliminatePunctuation(string text, bool remove)
        {
            if (remove)
            {
                return text.Replace(".", "").Replace(",", "").Replace("_", "");
            }
            return text;
        }
    }

}
