using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MatchingUtils
{
	/// <summary>
	/// Scores how much of a reference text is found in other texts, word by word: the share of the
	/// reference's letters and digits that belong to words the other text also holds, ignoring case
	/// and punctuation. "Steel bolt M8" against "BOLT M8 STEEL ZINC" gives 1, against "bolt" 4/11.
	/// </summary>
	public class SimpleTextMatcher
	{
		private readonly List<string> words;
		private readonly int length;

		public SimpleTextMatcher(string reference)
		{
			words = Words(reference);
			length = words.Sum(w => w.Length);
		}

		/// <summary>
		/// Returns a score from 0 (no word of the reference found) to 1 (all found).
		/// </summary>
		public float GetScore(string text)
		{
			if (length == 0)
			{
				return 0;
			}
			var found = new HashSet<string>(Words(text));
			return (float)words.Where(found.Contains).Sum(w => w.Length) / length;
		}

		private static List<string> Words(string text)
		{
			var result = new List<string>();
			if (string.IsNullOrEmpty(text))
			{
				return result;
			}
			var word = new StringBuilder();
			foreach (char c in text + " ")
			{
				if (char.IsLetterOrDigit(c))
				{
					word.Append(char.ToUpperInvariant(c));
				}
				else if (word.Length > 0)
				{
					result.Add(word.ToString());
					word.Clear();
				}
			}
			return result;
		}
	}
}
