/*
 * Outcome of one document export, returned to the caller.
 */
namespace ICAL.Invoices.KTA.Export
{
    public class ExportResult
    {
        public bool Succeeded { get; set; }
        public bool DocumentMoved { get; set; }
        public string NewFolderId { get; set; }
    }
}
