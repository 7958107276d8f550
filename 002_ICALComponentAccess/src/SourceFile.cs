/*
 * Holds a file's raw byte content together with its MIME type.
 */
namespace ICAL.ComponentAccess
{
    public class SourceFile
    {
        public string MimeType { get; set; }
        public byte[] Content { get; set; }
    }
}
