using System.Collections.Generic;
using System.Linq;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Util
{
	/// <summary>
	/// A word (or a candidate's run of words) of a document with its position and the text the
	/// context rules compare.
	/// </summary>
	public class OCRWordInfo : IPageElement
	{
		/// <summary>
		/// A word that the rules make up; its members are set one by one.
		/// </summary>
		public OCRWordInfo()
		{
		}

		public OCRWordInfo(int wordID, int left, int width, int top, int height, int pageIndex, string text, int wordCount, int lineIndex, double confidence, bool transliterated)
		{
			WordID = wordID;
			Left = left;
			Width = width;
			Top = top;
			Height = height;
			PageIndex = pageIndex;
			Text = text;
			WordCount = wordCount;
			LineIndex = lineIndex;
			Confidence = confidence;
			Transliterated = transliterated;
		}

		/// <summary>
		/// One word of the document with the text given (e.g. upper-cased or transliterated).
		/// </summary>
		public OCRWordInfo(IWord word, string text)
			: this(word.ID, word.Left, word.Width, word.Top, word.Height, word.PageIndex, text, 1, word.LineIndex, 0.0, false)
		{
		}

		/// <summary>
		/// The document's index of the (first) word, -1 if none.
		/// </summary>
		public int WordID { get; set; }

		/// <summary>
		/// The index of the text line of the (first) word, -1 if none.
		/// </summary>
		public int LineIndex { get; set; }

		public int Left { get; set; }
		public int Width { get; set; }
		public int Top { get; set; }
		public int Height { get; set; }
		public int PageIndex { get; set; }
		public string Text { get; set; }
		public int WordCount { get; set; }
		public double Confidence { get; private set; }
		public bool Transliterated { get; private set; }

		/// <summary>
		/// True if the text equals one of the words.
		/// </summary>
		public bool Matches(params string[] words) => words.Contains(Text);

		public bool Matches(HashSet<string> words) => words.Contains(Text);
	}
}
