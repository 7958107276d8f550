/*
 * Exposes an engine image's resolution and size read-only, and unwrap returns the engine object
 * itself.
 */
using ICAL.ComponentAccess;

namespace ICAL.CascadeAccess
{
    public class Image : IImage
    {
        public Kofax.Cascade.Image.ICscImage CscImage { get; set; }

        public int XResolution
        {
            get
            {
                // The resolution is cast to int, so any fractional part is dropped: 299.7 becomes
                // 299.
                return (int)CscImage.XResolution;
            }
        }

        public int YResolution
        {
            get
            {
                return (int)CscImage.YResolution;
            }
        }

        public int Width
        {
            get
            {
                return CscImage.Width;
            }
        }

        public int Height
        {
            get
            {
                return CscImage.Height;
            }
        }

        public T unwrap<T>()
        {
            return (T)(object)CscImage;
        }
    }
}
