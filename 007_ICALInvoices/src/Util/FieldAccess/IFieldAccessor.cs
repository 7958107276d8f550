using ICAL.ComponentAccess;
using System.Linq;

namespace ICAL.Invoices.Util.FieldAccess
{
    public interface IFieldAccessor : IPageElement
    {
        /// <summary>
        /// The content of the text container
        /// will not return null
        /// if the text is not set it will return an empty string
        /// </summary>
        string Text { get; }

        /// <summary>
        /// The underlying text container
        /// </summary>
        ITextContainer TextContainer { get; }

        /// <summary>
        /// The container its part of
        /// </summary>
        ICandidateList Candidates { get; }

        /// <summary>
        /// Does the same as Clear Text but takes an SDK shortcut, ONLY for the destination document
        /// </summary>
        void ClearValue();

        /// <summary>
        /// Set the text of the container
        /// </summary>
        /// <param name="value"></param>
        void AssignText(string value);

        /// <summary>
        /// Copies all relevant information from the other accessor
        /// </summary>
        /// <param name="source"></param>
        void CopyFrom(IFieldAccessor source);

        /// <summary>
        /// Selects an existing candidate
        /// </summary>
        /// <param name="candidate">has to be part of Candidates</param>
        void SelectCandidate(ICandidate candidate);

        /// <summary>
        /// True if the currently selected candidate is not an issue candidate
        /// </summary>
        /// <returns></returns>
        bool IsSet();

        /// <summary>
        /// Sorts best first by default; pass false for ascending weight.
        /// </summary>
        void SortCandidatesByWeight(bool bestFirst = true);

        /// <summary>
        /// Flags the field as changed.
        /// </summary>
        void MarkDirty();
    }
}
