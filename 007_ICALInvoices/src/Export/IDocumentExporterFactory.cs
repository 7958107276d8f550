/*
 * Creates a DocumentExporter bound to the given project context.
 */
namespace ICAL.Invoices.Export
{
    public interface IDocumentExporterFactory
    {
        DocumentExporter Create(ProjectContext ctx);
    }
}
