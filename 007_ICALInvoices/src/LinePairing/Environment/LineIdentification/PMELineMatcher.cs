using System;
using System.Collections.Generic;
using ICAL.Invoices.Data;
using MatchingUtils;

namespace ICAL.Invoices.LinePairing.Environment.LineIdentification
{
    /// <summary>
    /// Implements the <code> ILineIdentificationEngine </code> interface using the PME algorithm.
    /// </summary>
    public class PMELineMatcher : ILineIdentificationEngine
    {
        /// <summary>
        /// entries and matchers are parallel lists: index i in one always belongs to index i in the
        /// other, so both must be added to and cleared together.
        /// </summary>
        private readonly List<POLine> entries = new List<POLine>();
        private readonly List<SimpleTextMatcher> matchers = new List<SimpleTextMatcher>();
        private int numEmptyLines;

        /// <summary>
        /// Create the matcher and set parameter defaults
        /// </summary>
        public PMELineMatcher()
        {
            MinScore = 0.2f;
            ReverseMatching = false;
        }

        /// <summary>
        /// Minimum matching score to be considered in the result.
        /// </summary>
        public float MinScore { get; set; }

        /// <summary>
        /// true if description matching should be inverted.
        /// Simple matchers tend to favor long target descriptions.
        /// This affects performance! (takes more time)
        /// </summary>
        public bool ReverseMatching { get; set; }

        /// <summary>
        /// Counts lines added with a null or blank description; Close does not reset it.
        /// </summary>
        public int NumEmptyLines => numEmptyLines;

        /// <summary>
        /// Add a line to the list of lines to match against.
        /// </summary>
        /// <param name="line"> POLine to be added </param>
        public void Add(POLine line)
        {
            entries.Add(line);

            if (line.Description != null && line.Description.Trim().Length > 0)
                matchers.Add(new SimpleTextMatcher(line.Description));
            else
            {
                // A null placeholder keeps the two lists aligned; Search skips these lines, so
                // they never appear in a result.
                matchers.Add(null);
                numEmptyLines++;
            }
        }

        public List<LineIdentificationResult> Search(string description)
        {
            var result = new List<LineIdentificationResult>();
            // With ReverseMatching on, one extra matcher is built from the invoice description and
            // scored against every PO description, which costs a second comparison per line.
            var matcher = ReverseMatching ? new SimpleTextMatcher(description) : null;

            for (var idx = 0; idx < entries.Count; idx++)
                if (matchers[idx] != null)
                {
                    var score = matchers[idx].GetScore(description);
                    if(matcher != null)
                    {
                        // Average of both directions, e.g. forward 0.6 and reverse 0.2 give 0.4,
                        // which damps the bias toward long target descriptions.
                        score = (score + matcher.GetScore(entries[idx].Description)) / 2;
                    }
                    // Strictly greater: a score exactly equal to MinScore is dropped.
                    if (score > MinScore)
                        result.Add(new LineIdentificationResult(score, entries[idx]));
                }
           
            // Sorts by descending score; equal scores compare as 0, and List.Sort is not stable,
            // so their order is not fixed.
            result.Sort((r1, r2) => r1.Score < r2.Score ? 1 : r1.Score == r2.Score ? 0 : -1);
     
            return result;
        }

        public void Close()
        {
            entries.Clear();
            matchers.Clear();
        }
    }

    /// <summary>
    /// Factory for creating instances of the PME matcher.
    /// </summary>
    public class PMELineMatcherFactory : ILineIdentificationEngineFactory
    {
        public PMELineMatcherFactory()
        {
            // The factory default of 0.1 differs from the 0.2 set by the matcher's own
            // constructor; engines from NewEngine get the factory values.
            MinScore = 0.1f;
            ReverseMatching = false;
        }

        /// <summary>
        /// Minimum score required to count matches.
        /// </summary>
        public float MinScore { get; set; }

        /// <summary>
        /// Match target description against invoice description (instead of invoice description agains target).
        /// This is more expensive!
        /// </summary>
        public bool ReverseMatching { get; set; }

        public ILineIdentificationEngine NewEngine()
        {
            return new PMELineMatcher { MinScore = MinScore, ReverseMatching = ReverseMatching };
        }
    }
}
