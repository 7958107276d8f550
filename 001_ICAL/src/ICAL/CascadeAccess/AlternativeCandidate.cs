using System;
using ICAL.ComponentAccess;
using Kofax.Cascade.XDoc;

namespace ICAL.CascadeAccess
{
    /// <summary>
    /// A candidate that reads and writes straight through to an engine alternative or sub-field,
    /// so every wrapper of the same one sees the same values; Weight is the engine's confidence.
    /// </summary>
    public abstract class AlternativeCandidate : ICandidate
    {
        public abstract string Text { get; set; }
        public abstract double Weight { get; set; }
        public abstract int Left { get; set; }
        public abstract int Top { get; set; }
        public abstract int Width { get; set; }
        public abstract int Height { get; set; }
        public abstract int PageIndex { get; set; }
        protected abstract CscXDocWords Words { get; }
        public abstract T unwrap<T>();

        public int WordCount
        {
            get
            {
                return Words.Count;
            }
        }

        public int GetWordID(int idx)
        {
            return Words[idx].IndexOnDocument;
        }

        public IWord GetWord(int idx)
        {
            return new Word { CscXDocWord = Words[idx] };
        }

        /// <summary>
        /// Adds the word and widens the box to cover it; the text is left as it is, so callers add
        /// the word's text where they want it.
        /// </summary>
        public void AppendWord(IWord word)
        {
            if (Words.Count == 0)
            {
                Left = word.Left;
                Top = word.Top;
                Width = word.Width;
                Height = word.Height;
                PageIndex = word.PageIndex;
            }
            else
            {
                int right = Math.Max(Left + Width, word.Left + word.Width);
                int bottom = Math.Max(Top + Height, word.Top + word.Height);
                Left = Math.Min(Left, word.Left);
                Top = Math.Min(Top, word.Top);
                Width = right - Left;
                Height = bottom - Top;
            }
            Words.Append(word.unwrap<CscXDocWord>());
        }

        /// <summary>
        /// Copies text, weight, place and words onto the target; words it has already are kept.
        /// </summary>
        public void CopyTo(AlternativeCandidate target)
        {
            target.Text = Text;
            target.Weight = Weight;
            target.Left = Left;
            target.Top = Top;
            target.Width = Width;
            target.Height = Height;
            target.PageIndex = PageIndex;
            for (int i = 0; i < Words.Count; i++)
                target.Words.Append(Words[i]);
        }

        public void ConvertToUpperCase()
        {
            if (Text != null)
                Text = Text.ToUpper();
        }

        public void Insert(int charIndex, string value)
        {
            Text = TextContainer.Insert(Text, charIndex, value);
        }

        public void Substitute(int charIndex, int length, string value)
        {
            Text = TextContainer.Substitute(Text, charIndex, length, value);
        }

        public void Remove(int charIndex, int length = 1)
        {
            Text = TextContainer.Remove(Text, charIndex, length);
        }
    }
}
