using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Invoices.Data;
using Newtonsoft.Json.Linq;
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

        /// <summary>
        /// extraction.json with the given change to its words and fields, written to a file of its
        /// own.
        /// </summary>
        static string Variant(Action<JArray, JArray> change)
        {
            JObject json = JObject.Parse(File.ReadAllText(Path.Combine("007_ICALInvoices", "extraction.json")));
            change((JArray)json["representations"][0]["words"], (JArray)json["fields"]);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.WriteAllText(file, json.ToString());
            return file;
        }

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

        [Fact]
        public void ADiscountBelowTheSubtotalKeepsEveryLineThatAddsUpToIt()
        {
            // Nuts and Widgets change places, so the lines read 50, 30 and 20; subtotal 100, discount
            // 20, VAT 15.20, total 95.20. Total less tax is 80, the sum of the first two lines.
            capture.Extract(Variant((words, fields) =>
            {
                for (int i = 34; i < 38; i++) { words[i]["box"][1] = 1220; words[i + 8]["box"][1] = 1100; }
                for (int i = 48; i < 54; i++) words[i]["box"][1] = (int)words[i]["box"][1] + 60;
                words[50]["text"] = "15.20";
                words[53]["text"] = "95.20";
                words.Add(new JObject { ["text"] = "Discount", ["box"] = new JArray(1600, 1560, 200, 40) });
                words.Add(new JObject { ["text"] = "-20.00", ["box"] = new JArray(2040, 1560, 140, 40) });
            }));

            ITable table = capture.Workdoc.GetField("LineItems").Candidates.Table;
            Assert.Equal(new[] { "50.00", "30.00", "20.00" }, Enumerable.Range(0, table.RowCount).Select(r => table.GetCellText("Total", r)));
        }

        [Fact]
        public void TheUnitNearestTheQuantityIsTakenWhateverTheHeightOfTheOthers()
        {
            // Beside the first quantity (centre 1340, 1120) a unit 90 to its right and a smaller
            // "kg" 170 to its left, on the same line.
            capture.Extract(Variant((words, fields) =>
            {
                words.Add(new JObject { ["text"] = "PCE", ["box"] = new JArray(1380, 1100, 100, 40) });
                words.Add(new JObject { ["text"] = "kg", ["box"] = new JArray(1150, 1112, 40, 16) });
                fields.First(f => (string)f["name"] == "UOM")["alternatives"] = JArray.Parse("[{\"words\": [56]}, {\"words\": [57]}]");
            }));

            Assert.Equal("PCE", capture.Workdoc.GetField("LineItems").Candidates.Table.GetCellText("UOM", 0));
        }
    }
}
