namespace ICAL.ComponentAccess
{
    /// <summary>
    /// Selects how recognised text is compared with an expected value. The explicit numbers keep
    /// the values stable when stored or passed as integers.
    /// </summary>
    public enum FormatAnalysisCompareType
    {
        /// <summary>
        /// string compare
        /// </summary>
        StringCompare = 0,
        /// <summary>
        /// trigram
        /// </summary>
        Trigram = 1,
        /// <summary>
        /// levenshtein
        /// </summary>
        Levenshtein = 2,
        /// <summary>
        /// regular expression
        /// </summary>
        RegularExpression = 3,
        /// <summary>
        /// simple expression
        /// </summary>
        SimpleExpression = 4,
    }
}
