using System;
using System.Collections.Generic;
using ICAL.ComponentAccess;

namespace ICAL.KTAAccess
{
    /// <summary>
    /// The alternatives of one field, read once from the server. Sorting and removing change only
    /// this list; the server takes no new alternatives, so none can be added.
    /// </summary>
    public class Alternatives : ICandidateList
    {
        private List<Alternative> alternatives;

        public Alternatives(string name, List<Alternative> alternatives)
        {
            Name = name;
            this.alternatives = alternatives;
        }

        public string Name { get; private set; }

        public int Count
        {
            get { return alternatives.Count; }
        }

        public ICandidate this[int index]
        {
            get { return alternatives[index]; }
        }

        /// <summary>
        /// Alternatives of a server field hold no table.
        /// </summary>
        public ITable Table
        {
            get { return null; }
        }

        public void SortByWeight(bool bestFirst = true)
        {
            alternatives.Sort((a, b) => bestFirst ? b.Weight.CompareTo(a.Weight) : a.Weight.CompareTo(b.Weight));
        }

        public int Add(List<IWord> words)
        {
            throw new NotSupportedException("The alternatives of field " + Name + " come from the server and take no new ones");
        }

        public void Remove(int index)
        {
            alternatives.RemoveAt(index);
        }

        /// <summary>
        /// Removes the alternatives at the indexes, each taken as it was before any removal.
        /// </summary>
        public void Remove(List<int> indexes)
        {
            var remove = new HashSet<int>(indexes);
            var kept = new List<Alternative>();
            for (int i = 0; i < alternatives.Count; i++)
            {
                if (!remove.Contains(i))
                {
                    kept.Add(alternatives[i]);
                }
            }
            alternatives = kept;
        }

        public void Clear()
        {
            alternatives.Clear();
        }

        public T unwrap<T>()
        {
            return default(T);
        }
    }
}
