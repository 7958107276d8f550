using System.Collections.Generic;
using Agility.Sdk.Model.Capture;
using ICAL.ComponentAccess;
#pragma warning disable CS1591
namespace ICAL.KTAAccess
{
	/// <summary>
	/// This class represents a text line bounding box. Two bounding boxes
	/// for word and textLine are available from the capture engine.
	/// Use this class to access coordinates of a text line.
	/// </summary>
	public class TextLine : ITextBlock, IComponentWrapper, IPageElement
	{
		public TextLine (CoreDocument doc, Agility.Sdk.Model.Capture.TextLine textLine)
		{
			this.textLine = textLine;
			document = doc;
		}

		public int Height
		{
			get
			{
				return this.textLine.Height;
			}
		}

		public int Left
		{
			get
			{
				return this.textLine.Left;
			}
		}

		public int PageIndex
		{
			get
			{
				return this.textLine.PageIndex;
			}
		}

		/// <summary>
		/// Gets the text in this text line.
		/// </summary>
		/// <remarks>
		/// The text is read-only and cannot be edited.
		/// </remarks>
		public string Text
		{
			get
			{
				return this.textLine.Text;
			}
		}

		public int Top
		{
			get
			{
				return this.textLine.Top;
			}
		}

		public int Width
		{
			get
			{
				return this.textLine.Width;
			}
		}

		/// <summary>
		/// Gets the number of words in this textLine.
		/// </summary>
		/// <remarks>
		/// Use this number in conjunction with the
		/// <see paramref="GetWord" /> method to iterate over
		/// all native character rectangles (a.k.a words) represented in
		/// this textLine.
		/// </remarks>
		public int WordCount
		{
			get
			{
				ResolveWords ();
				return this.words.Count;
			}
		}

		public int GetWordID (int idx)
		{
			ResolveWords ();
			return this.words [idx].Id;
		}

		public IWord GetWord (int idx)
		{
			ResolveWords ();
			return this.words [idx];
		}

		/// <summary>
		/// Words are found once by position, not by reference: a word belongs to the line when its
		/// top-left corner lies inside the line's rectangle on the same page, with the right and
		/// bottom edges excluded.
		/// </summary>
		private void ResolveWords ()
		{
			if (this.words == null)
			{
				this.words = new List<DocWord> ();
				// Scans every word in the document, so the first WordCount or GetWord call costs
				// time in proportion to the document's word count.
				for (int i = 0; i < document.Words.Count; i++)
				{
					Agility.Sdk.Model.Capture.Word word = document.Words [i];
					if (word.PageIndex == this.textLine.PageIndex
						&& word.Top >= this.textLine.Top
						&& word.Left >= this.textLine.Left
						&& word.Top < this.textLine.Top + this.textLine.Height
						&& word.Left < this.textLine.Left + this.textLine.Width)
					{
						// The index into document.Words is stored alongside each word, so the id
						// stays tied to the document's word list.
						this.words.Add (new DocWord (word, i));
					}
				}
			}
		}

		private CoreDocument document;
		private Agility.Sdk.Model.Capture.TextLine textLine;

		private List<DocWord> words;

		/// <summary>
		/// Always returns the default of T, which is null for reference types.
		/// </summary>
		public T unwrap<T> ()
		{
			return default(T);
		}
	}
}
