using System.Collections.Generic;
using System.Linq;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Engine.LineItems
{
    /// <summary>
    /// The words of a candidate and the text of a group of words.
    /// </summary>
    public static class WordUtils
    {
        /// <summary>
        /// The candidate's words in order; none for a missing candidate.
        /// </summary>
        public static List<IWord> GetCandidateWords(ICandidate candidate)
        {
            var words = new List<IWord>();
            for (int i = 0; candidate != null && i < candidate.WordCount; i++)
            {
                words.Add(candidate.GetWord(i));
            }
            return words;
        }

        /// <summary>
        /// The words' texts joined by blanks.
        /// </summary>
        public static string GetText(List<IWord> words)
        {
            return string.Join(" ", words.Select(w => w.Text));
        }
    }
}
