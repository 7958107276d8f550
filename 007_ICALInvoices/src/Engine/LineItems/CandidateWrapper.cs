using ICAL.ComponentAccess;

namespace ICAL.Invoices.Engine.LineItems
{
    /// <summary>
    /// A candidate that passes every read and change through to the candidate it wraps, so that
    /// subclasses add checks and cleaning steps while the edits land on the field's own candidate.
    /// </summary>
    public class CandidateWrapper : ICandidate
    {
        public CandidateWrapper(ICandidate candidate)
        {
            Candidate = candidate;
        }

        public ICandidate Candidate { get; }

        public string Text { get => Candidate.Text; set => Candidate.Text = value; }
        public double Weight { get => Candidate.Weight; set => Candidate.Weight = value; }
        public int WordCount => Candidate.WordCount;
        public int Top => Candidate.Top;
        public int Left => Candidate.Left;
        public int Width => Candidate.Width;
        public int Height => Candidate.Height;
        public int PageIndex => Candidate.PageIndex;

        public void AppendWord(IWord word) => Candidate.AppendWord(word);
        public int GetWordID(int idx) => Candidate.GetWordID(idx);
        public IWord GetWord(int idx) => Candidate.GetWord(idx);
        public void ConvertToUpperCase() => Candidate.ConvertToUpperCase();
        public void Insert(int charIndex, string value) => Candidate.Insert(charIndex, value);
        public void Substitute(int charIndex, int length, string value) => Candidate.Substitute(charIndex, length, value);
        public void Remove(int charIndex, int length = 1) => Candidate.Remove(charIndex, length);
        public T unwrap<T>() => Candidate.unwrap<T>();
    }
}
