/*
 * Holds a rectangle as integer top, left, width and height, all zero until set.
 */
namespace ICAL.CascadeAccess.Data
{
    public class PageZone
    {
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
