/*
 * The text-line counterpart of TextBlock: it wraps an engine text line and copies the line's
 * position, page and text when the line is assigned. Word IDs and word wrappers are loaded on
 * first use. Words stays live, while WordCount and the arrays reflect the words as they were when
 * first read.
 */
using ICAL.ComponentAccess;
using Kofax.Cascade.XDoc;

namespace ICAL.CascadeAccess
{
    public class TextLine : ITextBlock, IWordsContainer
    {
        CscXDocTextLine cscXDocTextLine;
        int top;
        int left;
        int width;
        int height;
        int pageIndex;
        string text;
        int? wordCount;
        int[] wordIDs;
        IWord[] words;

        public CscXDocTextLine CscXDocTextLine
		{
			get
			{
				return cscXDocTextLine;
			}

			// Refreshes the copied values only for a non-null line. A null leaves the old geometry
			// and text in place, and the word caches are kept.
			set
			{
				cscXDocTextLine = value;
				UpdateLocalData();
			}
		}

		public int Height 
        {
			get
			{
				return height;
			}
		}

		public int Left 
        {
			get
			{
				return left;
			}
		}

		public int PageIndex 
        {
			get
			{
				return pageIndex;
			}
		}

        public string Text
        {
            get
            {
                return text;
            }
        }

		public int Top 
        {
			get
			{
				return top;
			}
		}

		public int Width 
        {
			get
			{
				return width;
			}
		}

        public int WordCount
        {
            get
            {
                // Cached after the first read, then reused by LoadWords to size both arrays.
                if (!wordCount.HasValue)
                    wordCount = CscXDocTextLine.Words.Count;

                return wordCount.Value;
            }
        }

        public CscXDocWords Words
        {
            get
            {
                return CscXDocTextLine.Words;
            }
        }

        private void LoadWords()
        {
            // Index i in wordIDs and in words refers to the same engine word. An out-of-range idx
            // in GetWordID or GetWord throws IndexOutOfRangeException from the array.
            wordIDs = new int[WordCount];
            words = new IWord[WordCount];
            CscXDocWords cscWords = CscXDocTextLine.Words;
            for (int i = 0; i < WordCount; i++)
            {
                CscXDocWord cscWord = cscWords[i];

                wordIDs[i] = cscWord.IndexOnDocument;
                words[i] = new Word { CscXDocWord = cscWord };
            }
        }

        public int GetWordID(int idx)
        {
            // Either getter triggers the single load that fills both arrays, so the other getter
            // finds its array ready.
            if (wordIDs == null)
                LoadWords();

            return wordIDs[idx];
        }

        public IWord GetWord(int idx)
        {
            if (words == null)
                LoadWords();

            return words[idx];
        }

        void UpdateLocalData()
        {
            if (cscXDocTextLine != null)
            {
                top = cscXDocTextLine.Top;
                left = cscXDocTextLine.Left;
                width = cscXDocTextLine.Width;
                height = cscXDocTextLine.Height;
                pageIndex = cscXDocTextLine.PageIndex;
                text = cscXDocTextLine.Text;
            }
        }

        public T unwrap<T>()
        {
            return (T)(object)CscXDocTextLine;
        }
    }
}
