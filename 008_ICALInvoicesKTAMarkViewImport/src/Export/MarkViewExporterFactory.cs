using ICAL.Invoices.Export;

namespace ICAL.Invoices.KTA.MarkView.Export
{
    /// <summary>
    /// Creates the MarkView exporter; the workflow side's MarkViewExporterProxy loads this factory
    /// by name, so that it runs without this assembly until a document is sent to MarkView.
    /// </summary>
    public class MarkViewExporterFactory : IDocumentExporterFactory
    {
        public DocumentExporter Create(ProjectContext ctx)
        {
            return new MarkViewExporter(ctx);
        }
    }
}
