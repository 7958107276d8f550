using Agility.Sdk.Model.Capture;
using ICAL.ComponentAccess;

namespace ICAL.KTAAccess
{
    /// <summary>
    /// One page of a server document: its size in pixels and the id of its image, the file it
    /// came from on the server.
    /// </summary>
    public class DocPage : IDocPage
    {
        private Page page;

        public DocPage(Page page)
        {
            this.page = page;
        }

        public string OriginalDocumentFileName
        {
            get { return page.ImageId; }
        }

        public double Height
        {
            get { return page.Size.Height; }
        }

        public double Width
        {
            get { return page.Size.Width; }
        }

        public T unwrap<T>()
        {
            return default(T);
        }
    }
}
