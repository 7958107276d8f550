/*
 * Runs line pairing and the export tasks on an invoice document against a test configuration
 * database. It then checks the paired lines, the tax and GL data, the files written and the rows
 * of the export tables. The constructor seeds purchase order 4500001 with four lines, plus the
 * company, tax determination, a freight category with its GL account, and export profile 200,
 * which maps header, line, tax and GL fields to columns and XML tags; it builds the context last.
 * Paired runs the pairing task, and Prepared adds the two tasks that run before the exporters.
 * Tests that change configuration rows afterwards call ctx.Settings.LoadSettings before running
 * any task.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CaptureEngine;
using ICAL.CascadeAccess;
using ICAL.ComponentAccess;
using ICAL.Invoices;
using ICAL.Invoices.Data;
using ICAL.Invoices.Export;
using ICAL.Invoices.LinePairing;
using Xunit;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// Line pairing and export of a document of the capture engine stand-in (export.json: three
    /// lines against PO 4500001, a freight charge), as the workflow host runs them: the pairing
    /// task, then the export tasks, on a configuration database of client 2 (profile 20, export
    /// profile 200).
    /// </summary>
    public class ExportTests
    {
        readonly ConfigDb db = new ConfigDb();
        readonly IWorkdoc workdoc = new ComponentFactory().GetWorkdoc(Loader.LoadDocument(Path.Combine("007_ICALInvoices", "export.json")));
        /// <summary>
        /// Each test instance gets a new temporary folder; the CSV, XML and OCR XML files land
        /// here, named after the document's file.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        readonly ProjectContext ctx;

        public ExportTests()
        {
            // Message texts are reported as message, language and three-digit id, for example "All
            // PO lines are used or deleted (EN099)".
            db.Exec("INSERT INTO BRWERR (MessageID, LanguageID, Message) VALUES (90, 'EN', 'Export folder not found'), (99, 'EN', 'All PO lines are used or deleted')");
            // Vendor V100 and currency EUR from this row appear in the exported header.
            db.Exec("INSERT INTO BRWPOHeader (PONumber, VendorID, CompanyCode, Currency, Status) VALUES ('4500001', 'V100', '1000', 'EUR', 'OPEN')");
            // The fourth line is not invoiced, so the PO total can't pair the invoice whole.
            db.Exec("INSERT INTO BRWPOLines (PONumber, LineNo, Description, MaterialNo, Quantity, UnitPrice, UOM, PriceUnit, Total, QuantityDelivered, ValueDelivered, QuantityInvoiced, ValueInvoiced, CompanyCode, TaxCode) VALUES " +
                    "('4500001', '10', 'STEEL BOLT M8', 'M-1', 10, 5, 'EA', 1, 50, 10, 50, 0, 0, '1000', 'V1'), ('4500001', '20', 'FLAT WASHER', 'M-2', 3, 7, 'EA', 1, 21, 3, 21, 0, 0, '1000', 'V1'), " +
                    "('4500001', '30', 'HEX NUT ZINC PLATED M10', 'M-3', 4, 3, 'EA', 1, 12, 4, 12, 0, 0, '1000', 'V1'), ('4500001', '40', 'SPRING LOCK', 'M-4', 10, 10, 'EA', 1, 100, 10, 100, 0, 0, '1000', 'V1')");
            db.Exec("INSERT INTO BRWCompany (CompanyCode, Country, Currency) VALUES ('1000', 'DE', 'EUR')");
            // Germany to Germany at 19% under code V1, the code that every paired line and the tax
            // line carry.
            db.Exec("INSERT INTO BRWTaxDetermination (Country, ShipFrom, Percentage, TaxCode) VALUES ('DE', 'DE', 19, 'V1')");
            // Turns on line pairing, for service orders as well, and reads the tax code from the
            // PO line column TaxCode.
            db.Exec("UPDATE BRWLPR SET DoLinePairing = 1, DoLinePairingForService = 1, DBTaxCode = 'TaxCode' WHERE ProfileID = 20");
            // Without the vendor pool of a host, the PO's tax codes are taken.
            db.Exec("UPDATE BRWTAXCONFIG SET AlwaysUsePOTaxCode = 1 WHERE ProfileID = 20");
            db.Exec("UPDATE BRWNUM SET UpdateDBAtExport = 1, MaxRecords = 20 WHERE ProfileID = 20");
            db.Exec("INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, FieldType, DecimalPlaces) VALUES (20, 'INVOICES', 'PONumber', 'Text', 0), (20, 'INVOICES', 'LineItems', 'Table', 0), (20, 'INVOICES', 'AmountTotal', 'Amount', 2)");
            // Freight read from header field AmountFreightPrepaidAndAdded is booked to a GL
            // account; later tests switch AlwaysBookToGLAccount off to route it to unplanned
            // delivery cost instead.
            db.Exec("INSERT INTO BRWMSCCategory (ProfileID, IndexID, Code, Type, HeaderField, AlwaysBookToGLAccount) VALUES (20, 1, 'FRT', 'Freight', 'AmountFreightPrepaidAndAdded', 1)");
            // The GL line takes account 400100, cost center CC1 and tax code V1 from this row,
            // matched by company 1000 and category FRT.
            db.Exec("INSERT INTO BRWMiscAccounts (CompanyCode, Category, GLAccount, CostCenter, TaxCode) VALUES ('1000', 'FRT', '400100', 'CC1', 'V1')");
            // Profile 200 writes CSV, XML, OCR XML and database output; DocKey is the header key,
            // and DBStatusExported "NEW" becomes the Status of the exported header row.
            db.Exec("INSERT INTO BRWEXP (EXPProfileID, OUTPUTCSVFILE, OutputXMLFile, OutputOCRXMLFile, ExportToDB, DBHEADERTABLE, DBHeaderKey, DBHeaderOperation, DBLineItemsTable, DBLineItemsKey, DBTaxTable, DBTaxKey, DBGLItemsTable, DBGLItemsKey, DBStatusExported) " +
                    "VALUES (200, 1, 1, 1, 1, 'ExportHeader', 'DocKey', 'Insert', 'ExportLines', 'LineNo', 'ExportTax', 'TaxLine', 'ExportGL', 'GLLine', 'NEW')");
            // FormatLine1 builds the header line, and LineItem builds one line for each paired
            // invoice line, joined by ";", as the CSV assertion below shows.
            db.Exec("INSERT INTO BRWCSV (EXPProfileID, IndexID, OutputFile, FileType, Separator, FormatLine1, LineItem) VALUES (200, 1, 1, 'CSV', ';', '<%INO>;<%IDT>;<%VID>;<%PON>;<%TOT>;<%TAX>;<%CUR>', 'L;<%LNO>;<%LPL>;<%LMN>;<%LQT>;<%LTO>;<%LTC>')");
            foreach (string field in new[] { "InvoiceNumber", "InvoiceDate", "VendorID", "PONumber", "AmountTotal", "Status" })
                db.Exec("INSERT INTO BRWEXPHeader (EXPProfileID, FieldName, DBColumnName, XMLTag) VALUES (200, @0, @0, @0)", field);
            // Line fields by their column names: "Material No" is the line's MaterialNo.
            foreach (var (field, column) in new[] { ("POLine", "POLine"), ("Material No", "MaterialNo"), ("Quantity", "Quantity"), ("Total", "Total"), ("TaxCode", "TaxCode") })
                db.Exec("INSERT INTO BRWEXPLines (EXPProfileID, FieldName, DBColumnName, XMLTag) VALUES (200, @0, @1, @1)", field, column);
            foreach (string field in new[] { "TaxCode", "TaxAmount" })
                db.Exec("INSERT INTO BRWEXPTax (EXPProfileID, FieldName, DBColumnName, XMLTag) VALUES (200, @0, @0, @0)", field);
            foreach (string field in new[] { "GLAccount", "CostCenter", "Total" })
                db.Exec("INSERT INTO BRWEXPGL (EXPProfileID, FieldName, DBColumnName, XMLTag) VALUES (200, @0, @0, @0)", field);
            // Built after every insert, so the settings it loads include them.
            ctx = db.Context(workdoc);
        }

        ExportDocument Paired()
        {
            var doc = new ExportDocument(ctx, workdoc);
            new LinePairing(ctx).Execute(doc, "");
            return doc;
        }

        /// <summary>
        /// The pairing task, then the export tasks the host runs before the exporters.
        /// </summary>
        ExportDocument Prepared()
        {
            ExportDocument doc = Paired();
            // Runs in the host's order, preparation first and then the document link, both on the
            // same folder.
            new PrepareDocumentExport(ctx).Execute(doc, folder);
            new SetDocLink(ctx).Execute(doc, folder);
            return doc;
        }

        [Fact]
        public void ThreeLinesArePairedAgainstThePurchaseOrderRead()
        {
            ExportDocument doc = Paired();

            Assert.Equal(ReasonCode.LinePairingSuccessful, doc.LinePairingResult.ReasonCode);
            // By material, by unit price and quantity, by description; each at its PO price.
            Assert.Equal(new[] { "10/P/50", "20/P/21", "30/P/12.4", "40/A/100" }, doc.LineData.Select(l => l.POItem + "/" + l.PairingResultType + "/" + l.Item_Amount));
            Assert.Equal(new[] { 5f, 7f, 3f }, doc.LineData.Take(3).Select(l => l.UnitPrice));
            Assert.All(doc.LineData, l => Assert.Equal("V1", l.TaxCode));
            // Lines and freight at 19 %, as billed.
            Assert.Equal("V1", doc.TaxData.Single().TaxCode);
            // 17.75 is 19% of the 83.40 line total (50 + 21 + 12.4) plus the 10.00 freight: 0.19 ×
            // 93.40 = 17.746.
            Assert.Equal(17.75, doc.TaxData[0].TaxAmount, 2);
        }

        [Fact]
        public void APurchaseOrderThatDoesntExistLeavesNoLineToPair()
        {
            // Setting the field before Paired is enough, because the PO number is read when
            // pairing runs.
            workdoc.GetField("PONumber").Text = "4599999";

            ExportDocument doc = Paired();

            Assert.Equal(ReasonCode.AllPOLinesUsedOrDeleted, doc.LinePairingResult.ReasonCode);
            // An order that can't be found is reported with the same reason and message 99 as one
            // whose lines are all used, and no correction is required.
            Assert.Equal("All PO lines are used or deleted (EN099)", doc.Error);
            Assert.False(doc.LinePairingResult.CorrectionRequired);
            Assert.Empty(doc.LineData);
        }

        [Fact]
        public void ServiceLinesArePairedAgainstTheEntrySheetOfTheServiceValue()
        {
            // The customer's hook reads the PO: one service line, entry sheets of 500 and of the
            // service value (total less tax and freight: 83.40) in two items.
            db.Exec("UPDATE BRWPON SET ReadPOHeaderViaUserExit = 1 WHERE ProfileID = 20");
            // Reloads the settings so ReadPOHeaderViaUserExit is in effect before the hook is set.
            ctx.Settings.LoadSettings(workdoc);
            workdoc.GetField("POType").Text = "SERVICE";
            // With the hook set, pairing gets ServicePO's order instead of the BRWPOHeader row.
            ctx.UserExits.ReadPurchaseOrder = (wd, key, more) => ServicePO(key);

            ExportDocument doc = Paired();

            Assert.Equal(ReasonCode.LinePairingSuccessful, doc.LinePairingResult.ReasonCode);
            // The service value is 111.15 − 17.75 tax − 10.00 freight = 83.40, which equals sheet
            // 1000002's items 50 + 33.4, so both are paired (P); sheet 1000001 of 500 stays
            // available (A).
            Assert.Equal(new[] { "1000002/1/P/50", "1000002/2/P/33.4", "1000001/1/A/500" }, doc.LineData.Select(l => l.SheetNo + "/" + l.SheetItem + "/" + l.PairingResultType + "/" + l.Item_Amount));
            Assert.All(doc.LineData, l => Assert.Equal("10", l.POItem));
        }

        static PurchaseOrder ServicePO(POKey key)
        {
            // The line's delivered 583.4 equals all entry sheet items together: 500 + 50 + 33.4.
            var line = new POLine { PONumber = key.PONumber, POLine = "10", Description = "MAINTENANCE", ItemCategory = "9", GRIVEnabled = true, SRIVEnabled = true, POQuantity = 1, POTotal = 1000, UnitPrice = 1000, PriceUnit = 1, TotalDelivered = 583.4f, TotalRemaining = 583.4f, TaxCode = "V1", POKey = key };
            foreach (var (sheet, items) in new[] { ("1000001", new[] { 500f }), ("1000002", new[] { 50f, 33.4f }) })
            {
                var entrySheet = new GRLine { PONumber = key.PONumber, POLine = "10", RefDocNo = sheet, GRIVEnabled = true, SRIVEnabled = true, ItemCategory = "9", TotalDelivered = items.Sum(), TotalRemaining = items.Sum() };
                for (int i = 0; i < items.Length; i++)
                    entrySheet.AddServiceLine(new ServiceLine(entrySheet) { ExternalSheetItemNumber = (i + 1).ToString(), SerialNo = (i + 1).ToString(), QuantityDelivered = 1, QuantityRemaining = 1, TotalDelivered = items[i], TotalRemaining = items[i] });
                line.AddGRLine(entrySheet);
            }
            return new PurchaseOrder { PONumber = key.PONumber, VendorID = "V100", CompanyCode = "1000", Curr = "EUR", POLines = new List<POLine> { line } };
        }

        [Fact]
        public void AHeaderFreightChargeIsBookedToTheGLAccountOfItsCategory()
        {
            ExportDocument doc = Paired();

            // Freight is the only GL line, and its amount of 10 comes from the freight header
            // field.
            AccountingData freight = doc.GLData.Single();
            Assert.Equal(new object[] { "400100", "1000", "CC1", "V1", 10f }, new object[] { freight.GLAccount, freight.CompCode, freight.CostCenter, freight.TaxCode, freight.ItemAmount });
            Assert.Equal(0, doc.UnplannedDeliveryCost);
        }

        [Fact]
        public void AFreightChargeBookedAsUnplannedCostAddsToTheUnplannedDeliveryCost()
        {
            // Routes every category row to unplanned delivery cost instead of a GL account.
            db.Exec("UPDATE BRWMSCCategory SET AlwaysBookToGLAccount = 0, AlwaysBookToUnplanned = 1");
            ctx.Settings.LoadSettings(workdoc);

            ExportDocument doc = Paired();

            Assert.Empty(doc.GLData);
            // The 10.00 freight moves out of the GL data into UnplannedDeliveryCost.
            Assert.Equal(10, doc.UnplannedDeliveryCost, 2);
        }

        [Fact]
        public void ABilledTaxThatIncludesTheTaxOfTheUnplannedDeliveryCostPassesTheTaxCheck()
        {
            db.Exec("UPDATE BRWMSCCategory SET AlwaysBookToGLAccount = 0, AlwaysBookToUnplanned = 1");
            db.Exec("UPDATE BRWTAXCONFIG SET ValidateTaxAmount = 1 WHERE ProfileID = 20");
            ctx.Settings.LoadSettings(workdoc);

            ExportDocument doc = Paired();

            // 19% of the lines' 83.40 and of the 10.00 freight is the billed 17.75.
            Assert.True(string.IsNullOrEmpty(doc.Error), doc.Error);
            // The tax line holds only the lines' share, 0.19 × 83.40 = 15.846; the freight's 1.90
            // counts toward the billed amount but isn't on the tax line.
            Assert.Equal(15.85, doc.TaxData.Single().TaxAmount, 2);
        }

        [Fact]
        public void CsvAndXmlFilesAreWrittenToTheExportFolder()
        {
            ExportDocument doc = Prepared();

            // The CSV is written as UTF-16 (Encoding.Unicode) and ends with an empty line; amounts
            // carry a point and two decimals.
            new ICAL.Invoices.KTA.Export.CSVExporter(ctx).Execute(doc, folder);
            new XMLExporter(ctx).Execute(doc, folder);

            // The file is named after the document's file; the available PO line is left out.
            Assert.Equal(new[] { "INV-4711;03052024;V100;4500001;111.15;17.75;EUR", "L;1;10;M-1;10.00;50.00;V1", "L;2;20;M-2;3.00;21.00;V1", "L;3;30;M-3;4.00;12.40;V1", "" },
                File.ReadAllLines(Path.Combine(folder, "scan_2_0042.CSV"), Encoding.Unicode));
            var xml = new System.Xml.XmlDocument();
            xml.Load(Path.Combine(folder, "scan_2_0042.XML"));
            Assert.Equal("INV-4711", xml.SelectSingleNode("/Document/InvHeader/InvoiceNumber").InnerText);
            Assert.Equal("111.15", xml.SelectSingleNode("/Document/InvHeader/AmountTotal").InnerText);
            Assert.Equal(new[] { "10", "20", "30" }, xml.SelectNodes("/Document/InvLines/LINE/POLine").Cast<System.Xml.XmlNode>().Select(n => n.InnerText));
            Assert.Equal("400100", xml.SelectSingleNode("/Document/GLLines/GLLINE/GLAccount").InnerText);
            Assert.Equal("17.75", xml.SelectSingleNode("/Document/TaxLines/TAXLINE/TaxAmount").InnerText);
            // Each exporter appends its mark to tmpExportStatus, so CSV followed by XML gives
            // "%CSV%XML".
            Assert.Equal("%CSV%XML", workdoc.GetStorageFieldValue("tmpExportStatus"));
        }

        [Fact]
        public void AnExportFolderThatDoesntExistFailsTheExport()
        {
            ExportDocument doc = Prepared();

            // A missing folder raises ExportException with message 90 before anything is written.
            var missing = Assert.Throws<ExportException>(() => new XMLExporter(ctx).Execute(doc, Path.Combine(folder, "missing")));
            Assert.Equal("Export folder not found (EN090)", missing.Message);
            // After the failure tmpExportStatus stays unset, because the exporter never appended
            // its mark.
            Assert.Null(workdoc.GetStorageFieldValue("tmpExportStatus"));
        }

        [Fact]
        public void TheOcrDataIsWrittenToAnXmlFile()
        {
            // A field of the capture engine is a table or refuses to give one, so this document
            // holds table fields only.
            IWorkdoc tables = new ComponentFactory().GetWorkdoc(Loader.LoadDocument(Path.Combine("007_ICALInvoices", "ocr.json")));
            // Settings are loaded for the second document so the exporter works from it; its file
            // name gives scan_2_0043.XML.
            ctx.Settings.LoadSettings(tables);

            new OCRXMLExporter(ctx).Execute(new ExportDocument(ctx, tables), folder);

            var xml = new System.Xml.XmlDocument();
            xml.Load(Path.Combine(folder, "scan_2_0043.XML"));
            Assert.Equal(new[] { "1", "Invoice", "1", "100", "100", "40", "200" }, xml.SelectSingleNode("/Document/Words/Word").ChildNodes.Cast<System.Xml.XmlNode>().Select(n => n.InnerText));
            Assert.Equal(new[] { "LineItems", "VATTable" }, xml.SelectNodes("/Document/Fields/Field/Name").Cast<System.Xml.XmlNode>().Select(n => n.InnerText));
            // Table cells are found by field name, then row, then column name; the column name
            // "Tax Amount" contains a space.
            System.Xml.XmlNode cell = xml.SelectSingleNode("/Document/Fields/Field[Name='VATTable']/Rows/Row/Columns/Column[Name='Tax Amount']");
            Assert.Equal("17.75", cell["Text"].InnerText);
        }

        [Fact]
        public void TheDocumentIsWrittenToTheExportTablesOnce()
        {
            ExportDocument doc = Prepared();
            // One exporter is reused for all three runs below.
            var exporter = new DBExporter(ctx);

            exporter.Execute(doc, folder);

            // DocKey holds the invoice number as the header key, and Status holds "NEW" from
            // DBStatusExported.
            Assert.Equal("INV-4711|INV-4711|03052024|V100|4500001|111.15|NEW", db.Rows("SELECT DocKey, InvoiceNumber, InvoiceDate, VendorID, PONumber, AmountTotal, Status FROM EXPORTHEADER").Single());
            Assert.Equal(new[] { "1|10|M-1|10.00|50.00|V1", "2|20|M-2|3.00|21.00|V1", "3|30|M-3|4.00|12.40|V1" },
                db.Rows("SELECT LineNo, POLine, MaterialNo, Quantity, Total, TaxCode FROM EXPORTLINES WHERE DocKey = 'INV-4711' ORDER BY LineNo"));
            // Each child row carries the DocKey and a running number, starting at 1, in its own
            // key column (TaxLine, GLLine).
            Assert.Equal("1|V1|17.75", db.Rows("SELECT TaxLine, TaxCode, TaxAmount FROM EXPORTTAX WHERE DocKey = 'INV-4711'").Single());
            Assert.Equal("1|400100|CC1|10.00", db.Rows("SELECT GLLine, GLAccount, CostCenter, Total FROM EXPORTGL WHERE DocKey = 'INV-4711'").Single());

            // Exported once, the document is skipped; exported again on request, its rows are
            // replaced.
            db.Exec("UPDATE EXPORTHEADER SET Status = 'POSTED'");
            // With the header at POSTED, the second run leaves it unchanged.
            exporter.Execute(doc, folder);
            Assert.Equal("POSTED", db.Rows("SELECT Status FROM EXPORTHEADER").Single());
            db.Exec("UPDATE BRWEXP SET RedoAllExports = 1");
            // RedoAllExports takes effect only after the reload; the third run rewrites the header
            // and replaces the three line rows without duplicating them.
            ctx.Settings.LoadSettings(workdoc);
            exporter.Execute(doc, folder);
            Assert.Equal("NEW", db.Rows("SELECT Status FROM EXPORTHEADER").Single());
            Assert.Equal(3, db.Rows("SELECT * FROM EXPORTLINES").Count);
        }

        [Fact]
        public void AnUpdateExportWritesEachHeaderFieldToItsMappedColumn()
        {
            // Update mode writes into the existing header row matched by DocKey; the extra mapping
            // sends field "Tax" to column AmountTax, which receives 17.75.
            db.Exec("UPDATE BRWEXP SET DBHeaderOperation = 'Update'");
            db.Exec("INSERT INTO BRWEXPHeader (EXPProfileID, FieldName, DBColumnName, XMLTag) VALUES (200, 'Tax', 'AmountTax', 'AmountTax')");
            db.Exec("INSERT INTO EXPORTHEADER (DocKey, Status) VALUES ('INV-4711', 'POSTED')");
            ctx.Settings.LoadSettings(workdoc);

            new DBExporter(ctx).Execute(Prepared(), folder);

            Assert.Equal("INV-4711|INV-4711|V100|17.75|NEW", db.Rows("SELECT DocKey, InvoiceNumber, VendorID, AmountTax, Status FROM EXPORTHEADER").Single());
        }

        [Fact]
        public void ADBExportWithoutItsHeaderKeyIsRefused()
        {
            db.Exec("INSERT INTO BRWERR (MessageID, LanguageID, Message) VALUES (63, 'EN', 'No header key')");
            // Without a header key, the export is refused with message 63 and no header row is
            // written.
            db.Exec("UPDATE BRWEXP SET DBHeaderKey = NULL");
            ctx.Settings.LoadSettings(workdoc);

            var refused = Assert.Throws<ExportException>(() => new DBExporter(ctx).Execute(Prepared(), folder));
            Assert.Equal("No header key (EN063)", refused.Message);
            Assert.Empty(db.Rows("SELECT * FROM EXPORTHEADER"));
        }

        [Fact]
        public void TheInvoiceNumberIsRecordedOnExport()
        {
            ExportDocument doc = Prepared();

            new InvoiceNumberHistoryExporter(ctx).Execute(doc, folder);

            // The history is read by vendor V100 and document type INVOICE, up to 10 numbers.
            Assert.Equal(new[] { "INV-4711" }, ctx.InvoiceNumberHistory.GetInvoiceNumbers("V100", "INVOICE", 10));
        }

        [Fact]
        public void TheNumberOfAVendorSetValidByHandIsNotRecorded()
        {
            // Rule SETVENDORTOVALID is displayed as "VENDOR UNKNOWN"; the document's InvalidReason
            // "vendor unknown" matches it despite the different case, so its number isn't
            // recorded.
            db.Exec("INSERT INTO BRWIVRType (IndexID, RuleID, VerifierDisplay, ExportCode) VALUES (1, 'SETVENDORTOVALID', 'VENDOR UNKNOWN', 'V')");
            ctx.Settings.LoadSettings(workdoc);
            workdoc.GetField("InvalidReason").Text = "vendor unknown";

            // Runs on a document that has been neither paired nor prepared.
            new InvoiceNumberHistoryExporter(ctx).Execute(new ExportDocument(ctx, workdoc), folder);

            Assert.Empty(ctx.InvoiceNumberHistory.GetInvoiceNumbers("V100", "INVOICE", 10));
        }
    }
}
