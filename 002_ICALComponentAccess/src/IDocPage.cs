/*
 * Exposes a page's source document file name and its double-valued Height and Width.
 */
namespace ICAL.ComponentAccess
{
    public interface IDocPage : IComponentWrapper
    {
        string OriginalDocumentFileName { get; }
        double Height { get; }
        double Width { get; }
    }
}
