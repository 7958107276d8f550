using System.Collections.Generic;
using System.Linq;
using Agility.Sdk.Model.Capture;
using ICAL.ComponentAccess;

namespace ICAL.KTAAccess
{
    /// <summary>
    /// One alternative of a field as the server gives it for the document: a text and its
    /// confidence. The server gives no words or position with it, so it has words only when they
    /// are appended, and its position is the rectangle around them (-1 without words). Edits stay
    /// in this object.
    /// </summary>
    public class Alternative : ICandidate
    {
        private List<IWord> words = new List<IWord>();

        public Alternative(CoreDocument document, FieldAlternative2 alternative)
        {
            Text = alternative.Text;
            Weight = alternative.Confidence;
        }

        public string Text { get; set; }

        public double Weight { get; set; }

        public int WordCount
        {
            get { return words.Count; }
        }

        public int Left
        {
            get { return words.Count == 0 ? -1 : words.Min(w => w.Left); }
        }

        public int Top
        {
            get { return words.Count == 0 ? -1 : words.Min(w => w.Top); }
        }

        public int Width
        {
            get { return words.Count == 0 ? -1 : words.Max(w => w.Left + w.Width) - Left; }
        }

        public int Height
        {
            get { return words.Count == 0 ? -1 : words.Max(w => w.Top + w.Height) - Top; }
        }

        public int PageIndex
        {
            get { return words.Count == 0 ? -1 : words[0].PageIndex; }
        }

        public void AppendWord(IWord word)
        {
            words.Add(word);
        }

        public int GetWordID(int idx)
        {
            return words[idx].ID;
        }

        public IWord GetWord(int idx)
        {
            return words[idx];
        }

        public void ConvertToUpperCase()
        {
            Text = Text == null ? null : Text.ToUpper();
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

        public T unwrap<T>()
        {
            return default(T);
        }
    }
}
