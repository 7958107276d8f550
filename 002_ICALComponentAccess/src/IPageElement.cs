/*
 * Gives an element's integer bounding box and the index of its page.
 */
namespace ICAL.ComponentAccess
{
    public interface IPageElement
    {
        int Top { get; }
        int Left { get; }
        int Width { get; }
        int Height { get; }
        int PageIndex { get; }
    }
}
