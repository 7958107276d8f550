/*
 * Exposes the pixel size and resolution of a Page as an IImage. Every value is read from the page
 * on each call; the resolutions are converted to int.
 */
using Agility.Sdk.Model.Capture;
using ICAL.ComponentAccess;

namespace ICAL.KTAAccess
{
    public class Image : IImage
    {
        public Image(Page page)
        {
            this.page = page;
        }
        public int Height
        {
            get
            {
                return this.page.Size.Height;
            }
        }
        public int Width
        {
            get
            {
                return this.page.Size.Width;
            }
        }
        public int XResolution
        {
            get
            {
                return (int)this.page.HorizontalResolution;
            }
        }
        public int YResolution
        {
            get
            {
                return (int)this.page.VerticalResolution;
            }
        }
        /// <summary>
        /// Returns the default value of T for every type argument.
        /// </summary>
        public T unwrap<T>()
        {
            return default(T);
        }
        private Page page;
    }
}
