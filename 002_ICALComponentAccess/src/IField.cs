/*
 * Describes a named field that can be edited as text, unwrapped and located on a page. It adds a
 * settable Valid flag and error text, its candidate list, a table, and an OCR confidence flag.
 */
namespace ICAL.ComponentAccess
{
    public interface IField : ITextContainer, IComponentWrapper, IPageElement
    {
        string Name { get; }
        bool Valid { get; set; }

        /// <summary>
        /// Error description for extraction error
        /// </summary>
        string ErrorDescription { get; set; }
        ICandidateList Candidates { get; }
        ITable Table { get; }
        bool IsOCRConfident { get; }
    }
}
