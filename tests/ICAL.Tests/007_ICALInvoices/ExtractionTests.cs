using System.Collections.Generic;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Invoices.Data;
using Xunit;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// The field handlers of 007 as the capture script runs them on extraction.json: an invoice of
    /// ACME Trading (Berlin) with number, dates, PO number, VAT number, a table of three lines,
    /// subtotal, 19% VAT, total and IBAN, where the locators found several candidates per field.
    /// </summary>
    public class ExtractionTests
    {
        readonly Capture capture = new Capture();

        static string[] Texts(ICandidateList list) => Enumerable.Range(0, list.Count).Select(i => list[i].Text).ToArray();

        [Fact]
        public void PostEvaluatePutsTheRightCandidateFirstForEachField()
        {
            capture.Load();
            capture.Document_PreExtract(capture.Workdoc);

            var expected = new Dictionary<string, string>
            {
                ["InvoiceNumber"] = "RE-2024-0815", ["InvoiceDate"] = "15.03.2024", ["DueDate"] = "14.04.2024",
                ["AmountTotal"] = "119.00", ["AmountSubtotal"] = "100.00", ["AmountTax"] = "19.00",
                ["IBAN"] = "DE89370400440532013000", ["PONumber"] = "4500012345"
            };
            foreach (var field in expected)
            {
                Assert.Equal(field.Value, capture.Evaluate(field.Key)[0].Text);
            }
        }

        [Fact]
        public void AnEmptyCandidateListPassesEveryHandler()
        {
            capture.Load();
            capture.Document_PreExtract(capture.Workdoc);

            foreach (string name in Capture.Fields)
            {
                capture.Workdoc.GetCandidateList(name).Clear();
                Assert.Empty(Texts(capture.Evaluate(name)));
            }
        }

        [Fact]
        public void PostAnalysisDropsTheCandidatesThatCannotBeTheValue()
        {
            capture.Load();
            capture.Document_PreExtract(capture.Workdoc);

            // A date after "Delivery" is no invoice date; a label without digits no VAT number.
            Assert.Equal(new[] { "15.03.2024", "14.04.2024" }, Texts(capture.Evaluate("InvoiceDateSoftTag")));
            Assert.Equal(new[] { "DE123456789" }, Texts(capture.Evaluate("VendorVATRegNo")));
            // Nothing but the IBAN has an IBAN's shape.
            Assert.Equal(new[] { "DE89370400440532013000" }, Texts(capture.Evaluate("IBAN")));
        }

        [Fact]
        public void ACreditNoteMarkerGivesTheDocumentTypeItsValue()
        {
            capture.Load();
            capture.FieldNameMapping.Register("DocumentType", "DocumentType", "DocumentType");
            capture.RegisterFieldPostAnalysisEventHandler("DocumentType", new ICAL.Invoices.Event.Field.Invoices.DocumentTypePostAnalysis(capture.Context));
            ICandidateList markers = capture.Workdoc.GetCandidateList("DocumentType");

            capture.Field_PostAnalysis(markers, capture.Workdoc);

            Assert.Equal(new[] { "CREDIT" }, Texts(markers));
        }

        [Fact]
        public void LineItemsOfAThreeLineTableAreExtracted()
        {
            capture.Extract();

            ITable table = capture.Workdoc.GetField("LineItems").Candidates.Table;
            var rows = Enumerable.Range(0, table.RowCount).Select(r => string.Join(" ", new[] { "Description", "Quantity", "Unit Price", "Total" }.Select(c => table.GetCellText(c, r))));
            Assert.Equal(new[] { "Widgets 2 10.00 20.00", "Bolts 10 3.00 30.00", "Nuts 5 10.00 50.00" }, rows);
            Assert.Equal("Script", capture.Workdoc.GetStorageFieldValue("LineItemsSource"));
        }
    }
}
