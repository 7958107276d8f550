using ICAL.ComponentAccess;
using System.Collections.Generic;

namespace ICAL.Invoices.Util.FieldAccess
{
    /// <summary>
    /// An AbstractCandidateListAccessor resolves the best candidate in a candidate list of processor 
    /// and provides access to it as the hosted instance of IFieldAccessor in the context of Invoices Processor.
    /// </summary>
    public abstract class AbstractCandidateListAccessor : IFieldAccessor, IPageElement
    {
        /// <summary>
        /// Contains the list of candidate associated to this.
        /// </summary>
        protected ICandidateList candidateList;

        /// <summary>
        /// Specifies the best candidate of candidateList
        /// </summary>
        private ICandidate bestCandidate;

        /// <summary>
        /// Specifies the minWeight.
        /// </summary>
        private double minWeight;

        /// <summary>
        /// Assigns the specified value to the candidate text.
        /// </summary>
        /// <param name="value">Value to be assigned to the candidate text.</param>
        public abstract void AssignText(string value);

        /// <summary>
        /// Copies the specified fieldAccessor source to this.
        /// </summary>
        /// <param name="source">The fieldAccessor Source</param>
        public abstract void CopyFrom(IFieldAccessor source);

        /// <summary>
        /// Gets the best candidate
        /// </summary>
        public ICandidate BestCandidate
        {
            get { return bestCandidate; }
        }

        /// <summary>
        /// Initialises an instance of the AbstractCandidateListAccessor class.
        /// </summary>
        /// <param name="candidateList">Candidate List.</param>
        /// <param name="minWeight">min weight to accept</param>
        protected AbstractCandidateListAccessor(ICandidateList candidateList, double minWeight=0)
        {
            this.candidateList = candidateList;
            this.minWeight = minWeight;
            ResolveBest();
        }

        /// <summary>
        /// Gets the height of hosted IPageElement.
        /// </summary>
        public int Height
        {
            get 
            {
                if (bestCandidate == null)
                {
                    return -1;
                }
                return ((IPageElement)bestCandidate).Height; 
            }
        }

        /// <summary>
        /// Gets the left position of hosted IPageElement.
        /// </summary>
        public int Left
        {
            get 
            {
                if (bestCandidate == null)
                {
                    return -1;
                }
                return ((IPageElement)bestCandidate).Left; 
            }
        }

        /// <summary>
        /// Gets the text of hosted ITextContainer.
        /// </summary>
        public string Text
        {
            get 
            {
                if (bestCandidate == null)
                {
                    return string.Empty; 
                }
                return ((ITextContainer)bestCandidate).Text; 
            }
        }

        /// <summary>
        /// Gets the top position of hosted IPageElement.
        /// </summary>
        public int Top
        {
            get 
            {
                if (bestCandidate == null) 
                {
                    return -1;
                }
                return ((IPageElement)bestCandidate).Top; 
            }
        }

        /// <summary>
        /// Gets the width of hosted IPageElement.
        /// </summary>
        public int Width
        {
            get 
            {
                if (bestCandidate == null)
                {
                    return -1;
                }
                return ((IPageElement)bestCandidate).Width;
            }
        }

        /// <summary>
        /// Gets Candidates
        /// </summary>
        public ICandidateList Candidates
        {
            get { return candidateList; }
        }

        /// <summary>
        /// Gets TextContainer
        /// </summary>
        public ITextContainer TextContainer
        {
            get { return bestCandidate; }
        }

        /// <summary>
        /// Gets the page index of hosted IPageElement.
        /// </summary>
        public int PageIndex
        {
            get
            {
                if (bestCandidate == null)
                {
                    return -1;
                }
                return ((IPageElement)bestCandidate).PageIndex;
            }
        }

        /// <summary>
        /// Picks the highest weight strictly above minWeight. On a tie the earlier candidate wins,
        /// and none qualifying gives null.
        /// </summary>
        private void ResolveBest()
        {
            bestCandidate = null;

            for (int i = 0; i < candidateList.Count; i++)
            {
                ICandidate candidate = candidateList[i];

                double weight = candidate.Weight;
                if (weight > minWeight && weight != 0.1) // 0.1 marks a forbidden candidate
                {
                    if (bestCandidate == null || weight > bestCandidate.Weight)
                    {
                        bestCandidate = candidate;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the value associated to this field.
        /// </summary>
        public void ClearValue()
        {
            // Sets every weight to 0.1, which SelectCandidate and ResolveBest treat as forbidden.
            for (int i = 0; i < candidateList.Count; i++)
            {
                candidateList[i].Weight = 0.1; // non null weight
            }

            bestCandidate = null;
        }

        /// <summary>
        /// Selects specified candidate and matches with WordLocation
        /// </summary>
        public void SelectCandidate(ICandidate candidate)
        {
            // The chosen candidate gets weight 1. Others not at 0.1 lose 20 percent, so 0.5
            // becomes 0.4. A weight-1 candidate with the same text and position is spared.
            candidate.Weight = 1;

            // weight candidates
            for (int i = 0; i < candidateList.Count; i++)
            {
                ICandidate c = candidateList[i];

                if (c.Weight != 0.1) // not forbidden
                {
                    if (c.Weight != 1 ||
                        c.Text != candidate.Text ||
                        c.Top != candidate.Top ||
                        c.Left != candidate.Left)
                    {
                        c.Weight -= c.Weight * 0.20f; // decrease next
                    }
                }
            }
            bestCandidate = candidate;
        }

        /// <summary>
        /// This method return whether a candidate has been selected.
        /// </summary>
        /// <returns>True if a candidate has been selected, false otherwise</returns>
        public bool IsSet()
        {
            return bestCandidate != null;
        }

        /// <summary>
        /// Sorts field access candidates by weight.
        /// </summary>
        /// <param name="bestFirst">Specifies whether best candidates should appear first in the sorted array. By default true.</param>
        public void SortCandidatesByWeight(bool bestFirst = true)
        {
            candidateList.SortByWeight(bestFirst);
            // Sorting must be followed by resolving again, because a tie now resolves to the new
            // first candidate.
            ResolveBest();
        }

        /// <summary>
        /// Mark field access as 'dirty' when it needs to be re-resolved.
        /// </summary>
        public void MarkDirty()
        {
            this.ResolveBest();
        }
    }
}
