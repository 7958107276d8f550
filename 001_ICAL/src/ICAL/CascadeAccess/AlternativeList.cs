using System.Collections.Generic;
using System.Linq;
using ICAL.ComponentAccess;
using Kofax.Cascade.XDoc;

namespace ICAL.CascadeAccess
{
    /// <summary>
    /// Candidate list over the engine's alternatives of a locator or field. The count is read once
    /// and kept until SourceChanged, so alternatives added behind the wrapper's back stay unseen
    /// until then; candidates are read by index straight from the engine.
    /// </summary>
    public abstract class AlternativeList : ICandidateList
    {
        int? count;

        public ICscXDocFieldAlternatives CscXDocFieldAlternatives { get; set; }

        public string Name { get; set; }

        public abstract ICandidate this[int index] { get; }

        public abstract ITable Table { get; }

        public abstract int Add(List<IWord> words);

        public int Count
        {
            get
            {
                if (!count.HasValue)
                    count = CscXDocFieldAlternatives.Count;

                return count.Value;
            }
        }

        /// <summary>
        /// Tells the list that its alternatives were changed directly, so the count is read again.
        /// </summary>
        public void SourceChanged()
        {
            count = null;
        }

        public void Remove(int index)
        {
            CscXDocFieldAlternatives.Remove(index);
            SourceChanged();
        }

        /// <summary>
        /// Removes from the highest index down, so each index still names the candidate meant.
        /// </summary>
        public void Remove(List<int> indexes)
        {
            foreach (int index in indexes.Distinct().OrderByDescending(i => i))
                CscXDocFieldAlternatives.Remove(index);
            SourceChanged();
        }

        public void Clear()
        {
            while (CscXDocFieldAlternatives.Count > 0)
                CscXDocFieldAlternatives.Remove(0);
            SourceChanged();
        }

        /// <summary>
        /// The engine's alternatives can only be created and removed, so when the order changes
        /// they are copied in the new order behind the old ones, which are then removed. Equal
        /// weights keep their order.
        /// </summary>
        public void SortByWeight(bool bestFirst = true)
        {
            int total = CscXDocFieldAlternatives.Count;
            List<double> weights = Enumerable.Range(0, total).Select(i => this[i].Weight).ToList();
            List<int> order = Enumerable.Range(0, total).OrderBy(i => bestFirst ? -weights[i] : weights[i]).ToList();
            if (order.SequenceEqual(Enumerable.Range(0, total)))
                return;

            foreach (int i in order)
                Alternatives.CopySubField(CscXDocFieldAlternatives[i], CscXDocFieldAlternatives.Create());
            for (int i = 0; i < total; i++)
                CscXDocFieldAlternatives.Remove(0);
            SourceChanged();
        }

        public T unwrap<T>()
        {
            return (T)(object)CscXDocFieldAlternatives;
        }

        /// <summary>
        /// Gives the new candidate the words and their text, joined by blanks, and returns its
        /// index, the last.
        /// </summary>
        protected int AddWords(AlternativeCandidate candidate, List<IWord> words)
        {
            foreach (IWord word in words)
                candidate.AppendWord(word);
            candidate.Text = string.Join(" ", words.Select(word => word.Text));
            SourceChanged();
            return CscXDocFieldAlternatives.Count - 1;
        }
    }
}
