/*
 * Wraps an engine text block and copies its position, page and text into fields when the block is
 * assigned, so those reads no longer touch the engine. Word data loads lazily: WordCount is cached
 * on first read, and the first GetWordID or GetWord call fills the ID and word arrays together.
 * Words, by contrast, returns the engine's live word list.
 */
using ICAL.ComponentAccess;
using Kofax.Cascade.XDoc;

namespace ICAL.CascadeAccess
{
    public class TextBlock : ITextBlock, IWordsContainer
    {
		CscXDocBlock cscXDocBlock;
		int top;
		int left;
		int width;
		int height;
		int pageIndex;
		string text;
		int? wordCount;
        int[] wordIDs;
        IWord[] words;

		public CscXDocBlock CscXDocBlock 
        {
			get
			{
				return cscXDocBlock;
			}

			// Assigning refreshes the copied geometry and text, while assigning null keeps the
			// previous values. The word caches are never reset here.
			set
			{
				cscXDocBlock = value;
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

		public string Text 
        {
			get
			{
				return text;
			}
		}

		public int WordCount 
        {
			get
			{
				// Counted once, so later changes to the block's words are not seen.
				if (!wordCount.HasValue)
					wordCount = CscXDocBlock.Words.Count;

				return wordCount.Value;
			}
		}

		public CscXDocWords Words 
        {
			get
            {
                return CscXDocBlock.Words;
            }
		}

        public int GetWordID(int idx)
        {
            if (wordIDs == null)
                LoadWords();

            return wordIDs[idx];
        }

        private void LoadWords()
        {
            // Both arrays are sized from WordCount and filled in one pass, so each word ID matches
            // the word at the same position. Each ID is the word's IndexOnDocument.
            wordIDs = new int[WordCount];
            words = new IWord[WordCount];
            CscXDocWords cscWords = CscXDocBlock.Words;
            for (int i = 0; i < WordCount; i++)
            {
                CscXDocWord cscWord = cscWords[i];

                wordIDs[i] = cscWord.IndexOnDocument;
                words[i] = new Word { CscXDocWord = cscWord };
            }
        }

        public IWord GetWord(int idx)
        {
            if (words == null)
                LoadWords();

            return words[idx];
        }

        void UpdateLocalData()
        {
            if (cscXDocBlock != null)
            {
                top = cscXDocBlock.Top;
                left = cscXDocBlock.Left;
                width = cscXDocBlock.Width;
                height = cscXDocBlock.Height;
                pageIndex = cscXDocBlock.PageIndex;
                text = cscXDocBlock.Text;
            }
        }

        public T unwrap<T>()
        {
            return (T)(object)CscXDocBlock;
        }
    }
}
