/*
 * Finds single words, or runs of neighbouring words on a text line, whose text lies within a
 * relative edit distance of one or more search expressions. Expressions and words are normalized
 * the same way by FilterString: characters are upper-cased, ignore characters and whitespace are
 * dropped, and CharMapping is applied. FindMatchingWords then walks the lines in order and hands
 * each one to ExamineLine, which joins adjacent words and scores them with Distance. Normalized
 * lines are cached in _lines across calls, so an instance keeps state between searches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ICAL.ComponentAccess
{
	//--------------------------------------------
	// Core Levenshtein word matcher
	//--------------------------------------------
	public class LevenshteinMatcher
	{
		public Int32 MaxWordGap { get; set; } = 15;
		public Int32 MaxWordLen { get; set; } = 500;

		public List<WordMatch> FindMatchingWords(IWorkdoc doc, String expression, Int32 wordCount, Double distance,
														Boolean isList = false,
														String ignore = null,
														String separator = null,
														Int32 maxHits = Int32.MaxValue
		)
		{
			if (doc == null)
				throw new ArgumentException("Document must not be null", "doc");

			// A null or empty ignore string falls back to this default set, so ignoring cannot be
			// switched off by passing "".
			if (String.IsNullOrEmpty(ignore))
				ignore = ",.-/()[]";

			BitArray ignoreChars = new BitArray(UInt16.MaxValue);

			foreach (Char ch in ignore.ToCharArray())
			{
				ignoreChars.Set(ch, true);
			}

			var expressions = GetExpressions(expression, isList, ignoreChars, separator);
			var results = new List<WordMatch>();

			if (expressions.Count == 0)
				return results;

			// Treats MaxWordGap as millimetres and converts it to pixels: 15 mm at 300 dpi gives
			// 15 / 25.4 * 300 ≈ 177.
			Int32 wordGap = (Int32)(this.MaxWordGap / 25.4 * doc.GetImage(0).XResolution);
			Int32 numLines = doc.TextLineCount;
			// The cached lines are rebuilt if the document id, the line count or the ignore string
			// differs from the last call; otherwise the normalized words are reused.
			if ((doc.Id != _lastDocId) || (_lines == null) || (_lines.Length != doc.TextLineCount) ||
				(_lastIgnore != ignore))
			{
				_lines = new WordRef[doc.TextLineCount][];
				_lastDocId = doc.Id;
				_lastIgnore = ignore;
			}

			Int32 prevPage = 0;
			for (Int32 lineIdx = 0; lineIdx < numLines; lineIdx++)
			{
				var textLine = doc.GetTextLine(lineIdx);

				// The gap is recomputed only when the page changes, because resolution can differ
				// per page; prevPage starts at 0 to match the first computation.
				if (textLine.PageIndex != prevPage)
				{
					wordGap = (Int32)(this.MaxWordGap / 25.4 * doc.GetImage(textLine.PageIndex).XResolution);
					prevPage = textLine.PageIndex;
				}

				ExamineLine(doc, lineIdx, textLine, expressions, wordCount, distance, wordGap, ignoreChars, results);
				// The limit is checked only after a whole line, so a line's extra hits can push
				// the count past maxHits.
				if (results.Count >= maxHits)
					break;
			}

			return results;
		}

		private void ExamineLine(IWorkdoc doc, Int32 lineIdx, ITextBlock line, List<String> expressions, Int32 wordCount, Double maxDistance, Int32 maxWordGap, BitArray ignoreChars, List<WordMatch> results)
		{
			// Each line is built lazily on its first visit, keeping filtered text plus left and
			// right pixel edges for the gap test.
			if (_lines[lineIdx] == null)
			{
				Int32 numWords = line.WordCount;
				_lines[lineIdx] = new WordRef[numWords];

				for (Int32 wordIdx = 0; wordIdx < numWords; wordIdx++)
				{
					Int32 wordRef = line.GetWordID(wordIdx);
					// Negative IDs leave a null slot, which the matching loop below leaves out.
					if (wordRef > -1)
					{
						var wordInfo = doc.GetWord(wordRef);
						var wrd = FilterString(wordInfo.Text, ignoreChars);

						_lines[lineIdx][wordIdx] = new WordRef()
						{
							WordIdx = wordRef,
							Text = wrd,
							Left = wordInfo.Left,
							Right = wordInfo.Left + wordInfo.Width
						};
					}
				}
			}

			// Dropping the null slots means a run joins real words only.
			var words = Array.FindAll(_lines[lineIdx], w => w != null);
			foreach (var expression in expressions)
			{
				// Skips candidates whose length cannot match: for a 10-character expression and
				// 0.3, the result is round(3) + 1 = 4, so lengths 6 to 14 are scored.
				Int32 minCheckLength = (Int32)Math.Round(expression.Length * (maxDistance)) + 1;
				Int32 minLength = expression.Length - minCheckLength;
				Int32 maxLength = expression.Length + minCheckLength;
				var sb = new StringBuilder();

				//test each word
				for (Int32 idx = 0; idx < words.Length; idx++)
				{
					sb.Length = 0;
					WordMatch wordMatch = null;
					Int32 i = 0;
					Int32 lastLeft = 0;

					//possible multiword expression. Attach following words until a maximum word count is reached or the expression is found.
					do
					{
						// The run grows from word idx while there is no match, fewer than
						// wordCount words are joined, words remain, and the next word starts
						// within maxWordGap pixels of the previous word's right edge.
						sb.Append(words[idx + i].Text);
						lastLeft = words[idx + i].Right;

						if ((sb.Length >= minLength)
							&& (sb.Length <= maxLength))
						{
							Int32 dist = Distance(sb.ToString(), expression);
							// Normalized by the candidate's length: INVOCE against INVOICE gives 1
							// / 6 ≈ 0.17, which is within 0.3.
							float d = (float)dist / (float)sb.Length;
							if (d <= maxDistance)
							{
								// Reports the run's first word; setting wordMatch ends the run, so
								// each start word yields at most one hit per expression.
								wordMatch = new WordMatch()
								{
									WordId = words[idx].WordIdx,
									Text = sb.ToString()
								};

								results.Add(wordMatch);
							}
						}
						i++;
					} while ((wordMatch == null) && (i < wordCount) && ((idx + i) < words.Length) && (words[idx + i].Left <= lastLeft + maxWordGap));
				}
			}
		}

		/// <summary>
		/// Upper-cases before the ignore test, so ignore entries take effect only in upper-case
		/// form; output is capped at MaxWordLen - 1 characters, and a zero mapping entry keeps the
		/// character.
		/// </summary>
		private String FilterString(String str, BitArray ignoreChars)
		{
			StringBuilder sb = new StringBuilder();

			for (Int32 i = 0; i < str.Length; i++)
			{
				var ch = str[i];
				ch = Char.ToUpper(ch);

				if ((!ignoreChars.Get((Int32)ch)) &&
					(!Char.IsWhiteSpace(ch)) &&
					(sb.Length < this.MaxWordLen - 1))
				{
					char repCh = CharMapping.Mapping[ch];
					sb.Append(repCh > 0 ? repCh : ch);
				}
			}

			return sb.ToString();
		}

		private List<String> GetExpressions(String expression, Boolean isList, BitArray ignore, String separator)
		{
			var lstResult = new List<String>();

			if (isList)
			{
				if (String.IsNullOrEmpty(separator))
					separator = ",";

				// Only the separator's first character splits; parts that filter to empty are
				// dropped, and an empty list makes FindMatchingWords return nothing.
				var parts = expression.Split(separator.ToCharArray()[0]);
				var partsCount = parts.Length;

				for (Int32 i = 0; i < partsCount; i++)
				{
					var filterd = FilterString(parts[i], ignore);
					if (filterd.Length > 0)
						lstResult.Add(filterd);
				}
			}
			else
			{
				var filterd = FilterString(expression, ignore);
				if (filterd.Length > 0)
					lstResult.Add(filterd);
			}
			return lstResult;
		}

		private WordRef[][] _lines;
		private String _lastDocId;
		private String _lastIgnore;

		/// <summary>
		/// Edit distance with unit-cost insert, delete and substitute; d[i, j] holds the distance
		/// between the first i characters of s and the first j characters of t, e.g. KITTEN to
		/// SITTING gives 3.
		/// </summary>
		public static Int32 Distance(String s, String t)
		{
			Int32 n = s.Length; // length of s
			Int32 m = t.Length; // length of t
			Int32[,] d = new Int32[n + 1, m + 1]; // matrix

			// Step 1
			if (n == 0)
			{
				return m;
			}

			if (m == 0)
			{
				return n;
			}

			if (n == m)
			{
				if (s == t)
				{
					return 0;
				}
			}

			// Step 2
			for (Int32 i = 0; i <= n; d[i, 0] = i++)
			{
			}

			for (Int32 j = 0; j <= m; d[0, j] = j++)
			{
			}

			// Step 3
			for (Int32 i = 1; i <= n; i++)
			{
				//Step 4
				for (Int32 j = 1; j <= m; j++)
				{
					// Step 5
					Int32 cost = (t[j - 1] == s[i - 1]) ? 0 : 1;

					// Step 6
					d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
				}
			}

			// Step 7
			return d[n, m];
		}
	}

	/// <summary>
	/// Cached per-line word: document word id, normalized text, and horizontal pixel extent.
	/// </summary>
	internal class WordRef
	{
		internal Int32 WordIdx { get; set; }
		internal Int32 Left { get; set; }
		internal Int32 Right { get; set; }
		internal String Text { get; set; }
	}
}
