/*
 * A read-only view of one engine document page: its source file name (reported as
 * OriginalDocumentFileName), its height and width, and the wrapped page through unwrap.
 */
using ICAL.ComponentAccess;

namespace ICAL.CascadeAccess
{
    public class Page : IDocPage
    {
        public Kofax.Cascade.XDoc.CscXDocPage CscXDocPage { get; set; }
        public string OriginalDocumentFileName
        {
            get
            {
                return CscXDocPage.SourceFileName;
            }
        }
        public double Height { get { return CscXDocPage.Height; } }
        public double Width { get { return CscXDocPage.Width; } }
        public T unwrap<T>()
        {
            return (T)(object)CscXDocPage;
        }
    }
}
