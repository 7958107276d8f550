/*
 * Runs the line pairing executor, the correction form actions and the post-correction document
 * update against the shared workflow server fixture, then checks the JSON that pairing leaves in
 * each document's LinePairingResult extension. Each test works on a store of its own from
 * ActivityTests, so one test's pairing or edits never reach another. Tests of the form and of the
 * update first call PairLines, because both read the pairing result that it stores.
 */
using System;
using System.Linq;
using ICAL.Invoices.KTA.Export;
using ICAL.Invoices.KTA.LinePairingCorrection;
using ICAL.Invoices.LinePairing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ICAL.Tests.KTA
{
    /// <summary>
    /// Line pairing of DOC1 (three lines of PO 4500001) and DOC2 (its third line, gear oil, is not
    /// on the PO), then the correction form and the update after it.
    /// </summary>
    public class PairingTests : ActivityTests
    {
        /// <summary>
        /// xUnit passes the collection's single WorkflowServer, and the base constructor loads a
        /// fresh store from it.
        /// </summary>
        public PairingTests(WorkflowServer server) : base(server) { }

        /// <summary>
        /// The pairing result is held as a JSON string in the XValue.LinePairingResult extension;
        /// parsing it lets the tests index LineData and read flags such as CorrectionRequired or
        /// ErrorCode.
        /// </summary>
        JToken Pairing(string document)
        {
            return JObject.Parse(Extension(document, "LinePairingResult"));
        }

        // W9
        [Fact]
        public void TheThreeLinesArePairedAndThePairingIsStoredOnTheDocument()
        {
            // PairLines returns true only when every invoice line is paired; its result is also
            // written back as the LinePairingSuccess extension.
            Assert.True(new LinePairingExecutor().PairLines(session, "DOC1"));

            Assert.Equal("true", Extension("DOC1", "LinePairingSuccess"));
            Assert.Equal(new[] { "1/10/P/50", "2/20/P/21", "3/30/P/12.4", "0/40/A/100" }, Pairing("DOC1")["LineData"].Select(l => l["InvoiceDocItem"] + "/" + l["POItem"] + "/" + l["PairingResultType"] + "/" + l["Item_Amount"]));
            // V1 is the TaxCode column of the PO lines that the configuration points pairing at,
            // so the tax data takes the code from the paired PO lines.
            Assert.Equal("V1", (string)JArray.Parse(Extension("DOC1", "TaxData"))[0]["TaxCode"]);
            Assert.NotNull(Extension("DOC1", "PurchaseOrders"));
        }

        [Fact]
        public void ALineThatIsntOnThePurchaseOrderCallsForCorrectionAndNoDocumentIdPairsNothing()
        {
            // The gear oil line of DOC2 has no PO line to match, so pairing reports failure
            // instead of throwing.
            Assert.False(new LinePairingExecutor().PairLines(session, "DOC2"));
            // An empty document id finds no document and pairs nothing.
            Assert.False(new LinePairingExecutor().PairLines(session, ""));

            Assert.Equal("false", Extension("DOC2", "LinePairingSuccess"));
            Assert.True((bool)Pairing("DOC2")["CorrectionRequired"]);
            // A pairing that needs correction is not a rejection; Documents[1] is DOC2 in
            // documents.json.
            Assert.False(store.Documents[1].Rejected);
        }

        [Fact]
        public void ALookupThatFailsRejectsTheDocumentWithItsMessage()
        {
            // No such company: the company lookup of the pairing fails.
            store.Documents[0].Fields.Single(f => f.Name == "CompanyCode").Value = "9999";
            // The old settings hash is planted so the test can show that a failed pairing clears
            // it.
            store.Documents[0].TextExtensions["XValue.tmpSettingsHash"] = "old";

            // Company 9999 is not in BRWCompany, so the pairing's company lookup fails.
            Assert.False(new LinePairingExecutor().PairLines(session, "DOC1"));

            Assert.True(store.Documents[0].Rejected);
            Assert.False(string.IsNullOrEmpty(store.Documents[0].RejectionReason));
            // Extension returns null once XValue.tmpSettingsHash is gone from the document.
            Assert.Null(Extension("DOC1", "tmpSettingsHash"));
        }

        // W10
        [Fact]
        public void TheCorrectionFormShowsThePOLinesAndTheUnallocatedLineAndChecksTheBalance()
        {
            new LinePairingExecutor().PairLines(session, "DOC2");
            var actions = new FormActions();

            LineMatchingFormData data = actions.GetDataFromDocument(session, "DOC2", "EN");

            Assert.Equal(new[] { "10/True/50", "20/True/21", "30/False/12", "40/False/100" }, data.AvailableLines.Select(l => l.PurchaseOrderItem + "/" + l.ApplyLine + "/" + l.InvoiceLineAmount));
            Assert.Equal("GEAR OIL", data.UnallocatedLines.Single().Description);
            Assert.True(data.Balanced);
            // CheckChanges is false while the form data still matches what pairing stored.
            Assert.False(actions.CheckChanges(data));

            // Without the gear oil the lines no longer add up to the total.
            data.UnallocatedLines[0].ApplyLine = false;
            Assert.True(actions.CheckChanges(data));
            // The returned data is the recomputed form, so Balanced and ErrorMessage must be read
            // from it and not from the copy passed in.
            data = actions.UpdateDataToDocument(session, "DOC2", "EN", data);

            Assert.False(data.Balanced);
            Assert.Equal("Lines and totals differ by 30.00 (EN851)", data.ErrorMessage);
            Assert.Equal("U", (string)Pairing("DOC2")["LineData"][2]["PairingResultType"]);
        }

        [Fact]
        public void AfterTheCorrectionPairedLinesAreNumberedAndTheErrorGoesOnlyWhenNoLineIsLeftUnpaired()
        {
            new LinePairingExecutor().PairLines(session, "DOC2");

            Assert.True(new DocumentUpdate().PostLinePairingCorection(session, "DOC2"));
            Assert.Equal(new[] { "P1", "P2", "U3", "A0", "A0" }, Pairing("DOC2")["LineData"].Select(l => (string)l["PairingResultType"] + l["InvoiceDocItem"]));
            Assert.Equal(ErrorCode.Unsuccessful, (ErrorCode)(int)Pairing("DOC2")["ErrorCode"]);

            // The reviewer pairs the gear oil with the spring lock line.
            JToken corrected = Pairing("DOC2");
            corrected["LineData"][2]["PairingResultType"] = "P";
            corrected["LineData"][2]["PONumber"] = "4500001";
            corrected["LineData"][2]["POItem"] = "40";
            corrected["LineData"][2]["TaxCode"] = "V1";
            // The edited JSON goes back into the extension that PostLinePairingCorection reads.
            store.Documents[1].TextExtensions["XValue.LinePairingResult"] = corrected.ToString();
            Assert.True(new DocumentUpdate().PostLinePairingCorection(session, "DOC2"));

            Assert.Equal(new[] { "P1", "P2", "P3", "A0", "A0" }, Pairing("DOC2")["LineData"].Select(l => (string)l["PairingResultType"] + l["InvoiceDocItem"]));
            Assert.Equal(ErrorCode.Successful, (ErrorCode)(int)Pairing("DOC2")["ErrorCode"]);
            // The tax counts the three billed lines, not the available PO lines 30 and 40.
            Assert.Equal(19.19, (double)JArray.Parse(Extension("DOC2", "TaxData")).Single()["TaxAmount"], 2);
        }

        [Fact]
        public void TheActivityTakenGivesItsDocumentAndOneWithoutADocumentIsRefused()
        {
            var actions = new FormActions();

            // Process 3, node 0 and the names J1 and Correct pick the first stored activity, whose
            // input variables lead to DOC2.
            Assert.Equal("DOC2", actions.TakeCurrentActivity(session, 3, 0, "J1", "Correct"));
            // With its second input variable removed, the same activity no longer gives a
            // document, and TakeCurrentActivity throws instead of returning an id.
            store.Activities[0].InputVariables.RemoveAt(1);
            Assert.Throws<ArgumentException>(() => actions.TakeCurrentActivity(session, 3, 0, "J1", "Correct"));
        }
    }
}
