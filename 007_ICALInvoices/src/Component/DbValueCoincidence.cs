namespace ICAL.Invoices.Component
{
    /// <summary>
    /// Type of extent to which Strings taken less from DB should match.
    /// </summary>
    public enum DbValueCoincidence
    {
        /// <summary>
        /// Strings have a case insensitive match:
        /// 1) All characters except punctuation, hard spaces and duplicates are ignorable in the comparison.
        /// A difference between two such instances acts as a weak difference, causing the second comparison to be performed. 
        /// 2) Characters with diacritics sort the same as the base characters.
        /// 3) Characters with hard spaces sort at the 3/4th difference in case from characters with normal spaces. What is considered a difference in case (for sorting) is implementation-specific.
        /// </summary>
        CaseInsensitive,

        /// <summary>
        /// Strings tends have their characters' case distinguished:
        /// A and a, for example, would be considered more alike than A and B or a and P. A greek character and a roman character are distinguished regardless of the strength level.
        /// </summary>
        WeakCaseSensitive,

        /// <summary>
        /// String has to match exactly.
        /// </summary>
        StrictCaseSensitive
    }
}
