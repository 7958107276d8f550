using System.Collections.Generic;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Invoices.Engine.LineItems;

namespace ICAL.Invoices.Event.Field
{
    /// <summary>
    /// A candidate list of the handlers' own, kept in memory and tied to no field: label matches
    /// are gathered in it to be compared with a field's candidates.
    /// </summary>
    public class TempCandidateList : ICandidateList
    {
        private List<ICandidate> candidates = new List<ICandidate>();

        public string Name => null;
        public int Count => candidates.Count;
        public ICandidate this[int index] => candidates[index];
        public ITable Table => null;

        /// <summary>
        /// Equal weights keep their order.
        /// </summary>
        public void SortByWeight(bool bestFirst = true)
        {
            candidates = (bestFirst ? candidates.OrderByDescending(c => c.Weight) : candidates.OrderBy(c => c.Weight)).ToList();
        }

        /// <summary>
        /// A new candidate of the words, their text joined by blanks, boxed around them.
        /// </summary>
        public int Add(List<IWord> words)
        {
            var candidate = new TempCandidate();
            foreach (IWord word in words)
            {
                candidate.AppendWord(word);
            }
            candidate.Text = WordUtils.GetText(words);
            candidates.Add(candidate);
            return candidates.Count - 1;
        }

        public void Remove(int index) => candidates.RemoveAt(index);

        public void Remove(List<int> indexes)
        {
            foreach (int index in indexes.Distinct().OrderByDescending(i => i))
            {
                candidates.RemoveAt(index);
            }
        }

        public void Clear() => candidates.Clear();

        public T unwrap<T>() => (T)(object)candidates;

        private class TempCandidate : ICandidate
        {
            private readonly List<IWord> words = new List<IWord>();

            public string Text { get; set; } = string.Empty;
            public double Weight { get; set; }
            public int WordCount => words.Count;
            public int Top => words.Count == 0 ? 0 : words.Min(w => w.Top);
            public int Left => words.Count == 0 ? 0 : words.Min(w => w.Left);
            public int Width => words.Count == 0 ? 0 : words.Max(w => w.Left + w.Width) - Left;
            public int Height => words.Count == 0 ? 0 : words.Max(w => w.Top + w.Height) - Top;
            public int PageIndex => words.Count == 0 ? 0 : words[0].PageIndex;

            /// <summary>
            /// The box is the one around the words.
            /// </summary>
            public void AppendWord(IWord word) => words.Add(word);

            public int GetWordID(int idx) => words[idx].ID;
            public IWord GetWord(int idx) => words[idx];
            public void ConvertToUpperCase() => Text = Text.ToUpper();
            public void Insert(int charIndex, string value) => Text = Text.Insert(charIndex, value);
            public void Substitute(int charIndex, int length, string value) => Text = Text.Remove(charIndex, length).Insert(charIndex, value);
            public void Remove(int charIndex, int length = 1) => Text = Text.Remove(charIndex, length);
            public T unwrap<T>() => (T)(object)this;
        }
    }
}
