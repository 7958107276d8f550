/*
 * Gathers the candidates of one column, summing their texts as numbers into Total and keeping the
 * largest left edge seen in Left.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICAL.Invoices.Engine.LineItems
{
    internal class Column
    {
        public List<ICandidate> Candidates { get; set; } = new List<ICandidate>();
        public double Total { get; set; }

        public void Add(ICandidate candidate)
        {
            Candidates.Add(candidate);
            Total += StringUtils.ToDouble(candidate.Text);
            // A Left of 0 means no edge is stored yet, so the first candidate always sets it.
            if (Left == 0 || candidate.Left > Left)
                Left = candidate.Left;
        }

        public int Left { get; set; }
        public bool MatchesSubtotal { get; set; }

        public int MaxLineHeight
        {
            get
            {
                // Starts from the first candidate's height, then takes the largest Top gap between
                // neighbours in the order added; e.g. height 20 and tops 100, 130, 190 give 60. An
                // empty column gives 0.
                int height = Candidates.Count > 0 ? Candidates[0].Height : 0;
                for(int i = 1; i < Candidates.Count; i++)
                {
                    height = Math.Max(height, Candidates[i].Top - Candidates[i-1].Top);
                }
                return height;
            }
        }
    }
}
