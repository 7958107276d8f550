/*
 * Reads purchase orders through the lookups of client 1, profile 10, from PO tables seeded in a
 * fresh ConfigDb. The constructor inserts one header with two lines, then builds a context and an
 * InvoiceDocument over the sample workdoc. The tests call ctx.PurchaseOrderLookupValidation or
 * ctx.PurchaseOrderLookupExport. Goods receipt reading depends on the LPR row, so a test that
 * changes it reloads the settings before calling a lookup.
 */
using System.Linq;
using ICAL.Invoices;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using Xunit;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// Purchase orders read by DBPurchaseOrderLookup from the PO header, line and GR tables.
    /// </summary>
    public class PurchaseOrderTests
    {
        readonly ConfigDb db = new ConfigDb();
        readonly ProjectContext ctx;
        readonly InvoiceDocument doc;

        public PurchaseOrderTests()
        {
            // The table and column names here match the BRWPON row that ConfigDb seeds for each
            // profile.
            db.Exec("INSERT INTO BRWPOHeader (PONumber, VendorID, CompanyCode, Currency, Status, DocType) VALUES ('4500001', 'V100', '1000', 'EUR', 'OPEN', 'NB')");
            db.Exec("INSERT INTO BRWPOLines (PONumber, LineNo, Description, MaterialNo, Quantity, UnitPrice, UOM, PriceUnit, Total, QuantityDelivered, ValueDelivered, QuantityInvoiced, ValueInvoiced, CompanyCode, GRIV) VALUES " +
                    "('4500001', '10', 'Steel bolt M8', 'M-1', 100, 0.5, 'EA', 1, 50, 100, 50, 40, 20, '1000', NULL), ('4500001', '20', 'Washer', 'M-2', 10, 2, 'EA', 1, 20, 10, 20, 0, 0, '1000', 'X')");
            // Client 1 maps to profile 10, which is the ProfileID the read order is expected to
            // carry.
            ctx = db.Context(1);
            doc = new InvoiceDocument(ctx, ProjectContextTests.Document());
        }

        [Fact]
        public void APurchaseOrderIsReadWithItsLines()
        {
            // Only the PO number is set in the key, and that is enough to find the order.
            PurchaseOrder po = ctx.PurchaseOrderLookupValidation.GetPurchaseOrder(doc, new POKey { PONumber = "4500001" });

            Assert.Equal(new[] { "4500001", "V100", "1000", "EUR", "OPEN", "NB", "10" }, new[] { po.PONumber, po.VendorID, po.CompanyCode, po.Curr, po.Status, po.DocType, po.ProfileID });
            Assert.Equal(new[] { "10", "20" }, po.POLines.Select(l => l.POLine));
            POLine bolt = po.POLines[0];
            // Numeric columns come back as float.
            Assert.Equal(new object[] { "Steel bolt M8", "M-1", 100f, 0.5f, 50f, "EA" }, new object[] { bolt.Description, bolt.MaterialNo, bolt.POQuantity, bolt.UnitPrice, bolt.POTotal, bolt.UOM });
            // Remaining is delivered less invoiced; the line carries its PO's key.
            Assert.Equal(new[] { 60f, 30f }, new[] { bolt.QuantityRemaining, bolt.TotalRemaining });
            Assert.Equal("4500001", bolt.POKey.PONumber);
            // GRIV NULL reads as false and 'X' as true.
            Assert.Equal(new[] { false, true }, po.POLines.Select(l => l.GRIVEnabled));
        }

        [Fact]
        public void APurchaseOrderThatDoesntExistOrIsntUniqueIsRefused()
        {
            var missing = Assert.Throws<PONotFoundException>(() => ctx.PurchaseOrderLookupValidation.GetPurchaseOrder(doc, new POKey { PONumber = "4599999" }));
            // The message is BRWERR 267 with %PON replaced by the number that was searched for.
            Assert.Equal("Purchase order 4599999 not found", missing.Message);

            // A second header with the same PO number but another vendor makes the number
            // ambiguous.
            db.Exec("INSERT INTO BRWPOHeader (PONumber, VendorID) VALUES ('4500001', 'V200')");
            Assert.Throws<DuplicatePOException>(() => ctx.PurchaseOrderLookupValidation.GetPurchaseOrder(doc, new POKey { PONumber = "4500001" }));
        }

        [Fact]
        public void OnExportTheGoodsReceiptsOfGRBasedLinesAreRead()
        {
            // Sets the names of the goods receipt table and its columns, which the seeded LPR row
            // leaves unset.
            db.Exec("UPDATE BRWLPR SET DBGRLinesTableName = 'BRWGRLines', DBGRPO = 'PONumber', DBGRPOLine = 'LineNo', DBGRQuantity = 'Quantity', DBGRTotal = 'Total', DBGRDocNo = 'DocNo', DBGRDocItem = 'DocItem', DBGRQuantityInvoiced = 'QuantityInvoiced', DBGRTotalInvoiced = 'TotalInvoiced'");
            db.Exec("INSERT INTO BRWGRLines (PONumber, LineNo, DocNo, DocItem, Quantity, Total, QuantityInvoiced, TotalInvoiced) VALUES ('4500001', '20', '5000001', '1', 6, 12, 2, 4), ('4500001', '20', '5000002', '1', 4, 8, 0, 0)");
            // Reloads so the lookups work from the updated LPR row.
            ctx.Settings.LoadSettings(1);

            PurchaseOrder po = ctx.PurchaseOrderLookupExport.GetPurchaseOrder(doc, new POKey { PONumber = "4500001" });

            Assert.Empty(po.POLines[0].GRLines);
            GRLine first = po.POLines[1].GRLines[0];
            Assert.Equal(new object[] { "5000001", 4f, 8f }, new object[] { first.RefDocNo, first.QuantityRemaining, first.TotalRemaining });
            // Each receipt links back to the PO line object that holds it.
            Assert.Same(po.POLines[1], first.ParentPOLine);
            Assert.Equal(2, po.POLines[1].GRLines.Count);
            // The validation lookup leaves goods receipt lines unread even with the settings in
            // place. Only the export lookup fills them.
            Assert.Empty(ctx.PurchaseOrderLookupValidation.GetPurchaseOrder(doc, new POKey { PONumber = "4500001" }).POLines[1].GRLines);
        }
    }
}
