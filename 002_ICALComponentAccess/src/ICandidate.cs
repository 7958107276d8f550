
namespace ICAL.ComponentAccess
{
    /// <summary>
    /// wrapper for candidate component
    /// </summary>
    public interface ICandidate: ITextContainer, IComponentWrapper, IPageElement
    {
        /// <summary>
        /// weight
        /// </summary>
        double Weight { get; set; }

        /// <summary>
        /// word count
        /// </summary>
        int WordCount { get; }

        /// <summary>
        /// Words are addressed by zero-based index up to WordCount. GetWordID and GetWord take the
        /// same index.
        /// </summary>
        void AppendWord(IWord word);
        int GetWordID(int idx);
        IWord GetWord(int idx);
        /// <summary>
        /// Changes the candidate's text in place rather than returning a copy.
        /// </summary>
        void ConvertToUpperCase();
    }
}
