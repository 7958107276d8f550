using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ICAL.ComponentAccess;
using ICAL.Invoices.Data;
using ICAL.Invoices.Export;
using ICAL.Invoices.LinePairing;
using ICAL.Tests.Invoices;
using Xunit;

namespace ICAL.Tests.InvoicesSAP
{
    /// <summary>
    /// A document created in the stand-in SAP system QAS.json by SAPDocumentExporter, run by 007's
    /// SAPDocumentExporterProxy as the export handler runs it, after line pairing has paired the
    /// invoice's row with the PO's line 00010. The create function answers only the header, lines
    /// and taxes it expects.
    /// </summary>
    [Collection("SAP connector")]
    public class SAPExportTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts from its own database
        /// and workdoc.
        /// </summary>
        readonly ConfigDb db = SapConfigDb.Create();
        readonly IWorkdoc workdoc = SapConfigDb.Document();

        ExportDocument Export(string invoiceNumber)
        {
            workdoc.GetField("InvoiceNumber").Text = invoiceNumber;
            var ctx = db.Context(workdoc);
            var doc = new ExportDocument(ctx, workdoc);
            // 50 units for 25 gives a unit price of 0.5. The TaxCode V1 and POItem 00010 are what
            // the create call receives for its single line.
            var line = new LineData { InvoiceDocItem = 1, PONumber = "4500000001", POItem = "00010", Item_Amount = 25, Quantity = 50, POUnit = "EA", TaxCode = "V1", PairingResultType = "P" };
            doc.LinePairingResult = new LinePairingResult { LineData = new List<LineData> { line }, ErrorCode = ErrorCode.Successful };
            new SAPDocumentExporterProxy(ctx).Execute(doc, null);
            return doc;
        }

        [Fact]
        public void ADocumentIsPostedWithItsHeaderLinesAndTaxesAndCommitted()
        {
            ExportDocument doc = Export("R-2024-17");

            // The number stored is the SAP document number followed by the fiscal year.
            Assert.Equal("51056000012024", workdoc.GetStorageFieldValue("ERPDOCNO"));
            Assert.Equal(new[] { "51056000012024", "POSTED", "%SAP" }, new[] { doc.DocKey, workdoc.GetStorageFieldValue("tmpERPDocStatus"), workdoc.GetStorageFieldValue("tmpExportStatus") });
            Assert.Null(doc.ExportError);
        }

        [Fact]
        public void UnderADecimalCommaCultureTheGrossAmountIsSentWithADecimalPoint()
        {
            workdoc.GetField("InvoiceNumber").Text = "R-2024-17";
            var ctx = db.Context(workdoc);
            var doc = new ExportDocument(ctx, workdoc);
            var line = new LineData { InvoiceDocItem = 1, PONumber = "4500000001", POItem = "00010", Item_Amount = 25, Quantity = 50, POUnit = "EA", TaxCode = "V1", PairingResultType = "P" };
            doc.LinePairingResult = new LinePairingResult { LineData = new List<LineData> { line }, ErrorCode = ErrorCode.Successful };
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE a plain ToString of an amount would use a decimal comma. The post only
            // succeeds if the gross amount is formatted independently of culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                new SAPDocumentExporterProxy(ctx).Execute(doc, null);
            }
            finally
            {
                // Restores the thread's culture even when the export throws, so later tests are
                // unaffected.
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal("51056000012024", workdoc.GetStorageFieldValue("ERPDOCNO"));
        }

        [Fact]
        public void ACommitThatFailsLeavesTheDocumentToBeExportedAgain()
        {
            string file = Path.Combine(SapConfigDb.Folder, "QAS.json"), system = File.ReadAllText(file);
            File.WriteAllText(file, system.Replace("BAPI_TRANSACTION_COMMIT", "Z_NOT_COMMIT"));
            try
            {
                ExportDocument doc = Export("R-2024-17");

                Assert.Equal("Function module BAPI_TRANSACTION_COMMIT does not exist in the SAP system.", doc.Error);
                // Without a commit nothing is recorded as exported, so the document stays open for
                // another export.
                Assert.Null(workdoc.GetStorageFieldValue("ERPDOCNO"));
                Assert.Null(workdoc.GetStorageFieldValue("tmpExportStatus"));
            }
            finally
            {
                File.WriteAllText(file, system);
            }
        }

        [Fact]
        public void ACreateThatFailsIsRolledBackAndItsErrorIsTheExportError()
        {
            var e = Assert.Throws<ExportException>(() => Export("R-2024-18"));

            Assert.Equal("Balance not zero: 5.00 debit", e.Message);
            Assert.Null(workdoc.GetStorageFieldValue("ERPDOCNO"));
            Assert.Null(workdoc.GetStorageFieldValue("tmpExportStatus"));
        }

        [Fact]
        public void WithParkingOnAFailedPostIsParkedWithoutLinesButADuplicateIsNot()
        {
            // With parking on, a failed post for R-2024-18 is parked instead of thrown and
            // receives its own document number.
            db.Exec("UPDATE BRWSAP SET ParkInvoice = 1");

            Export("R-2024-18");
            Assert.Equal(new[] { "51056000022024", "PARKED" }, new[] { workdoc.GetStorageFieldValue("ERPDOCNO"), workdoc.GetStorageFieldValue("tmpERPDocStatus") });

            // SAP's error M8 108 marks the invoice a duplicate of a document already in SAP.
            workdoc.SetStorageFieldValue("tmpExportStatus", null);
            // The same workdoc is exported again under R-2024-19 after its export status was
            // cleared. The duplicate error throws, and the status field records DUPLICATE.
            var e = Assert.Throws<ExportException>(() => Export("R-2024-19"));
            Assert.Equal("Invoice already entered under document 5105600001 2024", e.Message);
            Assert.Equal("DUPLICATE", workdoc.GetStorageFieldValue("tmpERPDocStatus"));
        }

        [Theory]
        [InlineData(1, "Unknown error occurred in Process Director - no workitem ID returned")]
        [InlineData(0, "Error creating process director workitem")]
        public void AProcessDirectorCallAnsweringWithoutAWorkItemOrMessagesFailsTheExport(int generic, string error)
        {
            db.Exec("UPDATE BRWSAP SET DestinationArchive = 'A1', MMINVOICEOBJECT = 'BUS2081'");
            // The @0 parameter binds the theory's value to UseGenericPDFunction, choosing between
            // the generic and the non-generic Process Director call. The two paths are expected to
            // fail with different messages.
            db.Exec("INSERT INTO BRWEXP (EXPProfileID, SendToProcessDirector, UseGenericPDFunction, GenericPDFunction, ProcessDirectorFunction, GenericMappingID) VALUES (100, 1, @0, 'Z_PD_GENERIC', 'Z_PD_GENERIC', 'IV01')", generic);
            var ctx = db.Context(workdoc);

            // The document here has no line pairing result, only the workdoc.
            var e = Assert.Throws<ExportException>(() => new ProcessDirectorExporterProxy(ctx).Execute(new ExportDocument(ctx, workdoc), null));

            Assert.Equal(error, e.Message);
            Assert.Null(workdoc.GetStorageFieldValue("tmpExportStatus"));
        }
    }
}
