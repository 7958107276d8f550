using System.Linq;

namespace ICAL.ComponentAccess
{
    /// <summary>
    /// Text that can be edited, with operations based on character indexes.
    /// </summary>
    public interface ITextContainer : IComponentWrapper
    {
        string Text { get; set; }
        /// <summary>
        /// Inserts at charIndex and leaves the existing text in place.
        /// </summary>
        void Insert(int charIndex, string value);
        /// <summary>
        /// Substitute a character string.
        /// </summary>
        /// <param name="length">Amount of characters that should be deleted. Use 0 to insert without replacing any old text.</param>
        void Substitute(int charIndex, int length, string value);

        /// <summary>
        /// Remove a character range from the specified index.
        /// </summary>
        /// <param name="length">Amount of characters that should be deleted.</param>
        void Remove(int charIndex, int length = 1);
    }
}
