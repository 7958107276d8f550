/*
 * Runs the export activity on DOC1 and checks what it writes to a folder and to the stored
 * document. Each test builds a DocumentExportAction against the shared session and store. The
 * export is checked on three things: the file set it writes, the CSV and JSON contents, and
 * whether the document is marked completed or rejected. A pairing pass runs before export in the
 * tests that expect a successful export.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ICAL.Invoices.KTA.Export;
using Xunit;

namespace ICAL.Tests.KTA
{
    /// <summary>
    /// The export activity on DOC1 after pairing, with client 1's export profile 100 (CSV, XML,
    /// the PDF and the custom JSON export).
    /// </summary>
    public class ExportActionTests : ActivityTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into its own new
        /// temporary folder and the file listing sees only that test's output.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public ExportActionTests(WorkflowServer server) : base(server) { }

        // W11
        [Fact]
        public void APairedInvoiceIsExportedToItsFilesAndCompleted()
        {
            new LinePairingExecutor().PairLines(session, "DOC1");

            ExportResult result = new DocumentExportAction().ExportDocument(session, "DOC1", folder);

            Assert.True(result.Succeeded);
            Assert.True(store.Documents[0].ProcessingCompleted);
            // OrderBy uses the current culture's comparer, which ranks letters before case, so
            // ".pdf" sorts between ".CSV" and ".XML"; an ordinal sort would put ".XML" before
            // ".pdf".
            Assert.Equal(new[] { "B0815_1_12032026_URN77.CSV", "B0815_1_12032026_URN77.pdf", "B0815_1_12032026_URN77.XML", "URN77.json" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            // The CSV is read as UTF-16 and blank lines are dropped. The three line amounts 50.00
            // + 21.00 + 12.40 give 83.40, the net amount in the JSON; 83.40 plus 19% tax is
            // 99.246, which appears as 99.25 in the header line.
            Assert.Equal(new[] { "4711,100100,4500001,99.25", "L,1,10,50.00", "L,2,20,21.00", "L,3,30,12.40" }, File.ReadAllLines(Path.Combine(folder, "B0815_1_12032026_URN77.CSV"), Encoding.Unicode).Where(l => l.Trim().Length > 0));
            // The exported PDF must equal the source invoice.pdf byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "011_ICAL", "invoice.pdf")), File.ReadAllBytes(Path.Combine(folder, "B0815_1_12032026_URN77.pdf")));
            string json = File.ReadAllText(Path.Combine(folder, "URN77.json"));
            Assert.Contains("\"Name\":\"InvoiceNumber\",\"Text\":\"4711\"", json);
            Assert.Contains("\"Name\":\"NetAmount1\",\"Text\":\"83.40\",\"Export\":\"83.40\"", json);
            // The export value carries two decimals even where the captured text has none, as "19"
            // becomes "19.00".
            Assert.Contains("\"Name\":\"TaxRate1\",\"Text\":\"19\",\"Export\":\"19.00\"", json);
        }

        [Fact]
        public void AShortPaidInvoiceIsExportedAsShortPaidInItsJson()
        {
            new LinePairingExecutor().PairLines(session, "DOC1");
            var header = store.Documents[0].TextExtensions;
            // The stored header JSON is edited as plain text, so it must contain exactly
            // "\"ShortPay\":false" with no spaces; otherwise Replace changes nothing and the
            // assertion below fails.
            header["XValue.ExpHeader"] = header["XValue.ExpHeader"].Replace("\"ShortPay\":false", "\"ShortPay\":true");

            new DocumentExportAction().ExportDocument(session, "DOC1", folder);

            Assert.Contains("\"ShortPay\":true", File.ReadAllText(Path.Combine(folder, "URN77.json")));
        }

        [Fact]
        public void AnExportFolderThatCantBeWrittenRejectsTheDocument()
        {
            // A folder that doesn't exist makes the export fail before any file is written, and
            // the document is rejected rather than completed.
            ExportResult result = new DocumentExportAction().ExportDocument(session, "DOC1", "/proc/no-such-folder/");

            Assert.False(result.Succeeded);
            Assert.True(store.Documents[0].Rejected);
            Assert.Contains("Export folder not found", store.Documents[0].RejectionReason);
            Assert.False(store.Documents[0].ProcessingCompleted);
        }

        [Fact]
        public void APDFIsRenderedUnlessTheSourceIsAPDFWithATextLayer()
        {
            var action = new DocumentExportAction();
            Assert.True(action.IsPDFCreationRequired(session, "DOC1"));

            // The flag is read from the document's text extension as the string "True".
            store.Documents[0].TextExtensions["XValue.PDFWithTextLayer"] = "True";

            Assert.False(action.IsPDFCreationRequired(session, "DOC1"));
        }
    }
}
