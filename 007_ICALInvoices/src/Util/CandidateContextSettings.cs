/*
 * Holds the options for building a candidate's context: three write-once settings, a north-west
 * check flag and a fixed list of sequence-preservation rules passed in at construction.
 */
using System.Collections.Generic;

namespace ICAL.Invoices.Util
{
    public class CandidateContextSettings
    {
        /// <summary>
        /// Starting value for the tolerance. Assigning it in the constructor does not mark the
        /// property as set, so one explicit assignment is still allowed.
        /// </summary>
        private readonly int defaultAllowedHorizontalTolerance = 20;

        private bool keepNonAlpha;
        private bool keepNonAlphaSetted;

        private bool keepAllWords;
        private bool keepAllWordsSetted;

        private int allowedHorizontalTolerance;
        private bool allowedHorizontalToleranceSetted;

        /// <summary>
        /// The initializer reads the static default each time an instance is created, so changing
        /// CheckNorthWestDefault affects only instances built afterwards.
        /// </summary>
        public bool CheckNorthWest { get; set; } = CheckNorthWestDefault;

        public CandidateContextSettings(params PreservingSequenceSettings[] preservingSequences)
        {
            allowedHorizontalTolerance = defaultAllowedHorizontalTolerance;
            // The params array is copied into a new list, so later changes to the caller's array
            // do not reach PreservingSequences; passing an explicit null array throws in the
            // foreach.
            var ps = new List<PreservingSequenceSettings>();
            foreach (var ss in preservingSequences)
                ps.Add(ss);
            PreservingSequences = ps;
        }

        public bool KeepNonAlpha
        {
            get { return keepNonAlpha; }
            // Write-once: a second assignment throws InvalidOperationException even when the value
            // is unchanged. KeepAllWords and AllowedHorizontalTolerance follow the same rule.
            set
            {
                if (keepNonAlphaSetted)
                {
                    throw new System.InvalidOperationException("The property already setted");
                }
                keepNonAlpha = value;
                keepNonAlphaSetted = true;
            }
        }

        public bool KeepAllWords
        {
            get { return keepAllWords; }
            set
            {
                if (keepAllWordsSetted)
                {
                    throw new System.InvalidOperationException("The property already setted");
                }
                keepAllWords = value;
                keepAllWordsSetted = true;
            }
        }

        public int AllowedHorizontalTolerance
        {
            get { return allowedHorizontalTolerance; }
            set
            {
                if (allowedHorizontalToleranceSetted)
                {
                    throw new System.InvalidOperationException("The property already setted");
                }
                allowedHorizontalTolerance = value;
                allowedHorizontalToleranceSetted = true;
            }
        }

        internal static bool CheckNorthWestDefault { get; set; } = true;

        public IEnumerable<PreservingSequenceSettings> PreservingSequences { get; }
    }

    public class PreservingSequenceSettings
    {
        public string Pattern { get; set; }

        public string Result { get; set; }

        public bool EliminatePunctuation { get; set; }

        public bool IgnoreCase { get; set; }
    }
}
