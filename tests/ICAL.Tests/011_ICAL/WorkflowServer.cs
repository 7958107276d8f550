/*
 * Builds one configuration database for the whole test collection and hands each activity test a
 * store of documents loaded fresh and wired to it. WorkflowServer's constructor seeds the clients,
 * field settings, messages, vendors, tax determination, export profiles and the purchase order
 * that the documents need. Load reads documents.json again on each call and adds the server
 * variables and the field validation that the activities read. ActivityTests takes the shared
 * fixture, loads its own store with a new session id, and looks up a document's fields and XValue
 * extensions by name.
 */
using System;
using System.IO;
using System.Linq;
using ICAL.Invoices.KTA.Validation;
using ICAL.Tests.Invoices;
using StandIn.WorkflowServer;
using Xunit;

namespace ICAL.Tests.KTA
{
    /// <summary>
    /// The activities share one InvoicesClientManager per process, which reads the server's
    /// database variable once and sets process-wide names (table columns, class names); so their
    /// tests share one configuration database and run alone, after the parallel ones.
    /// </summary>
    [CollectionDefinition("Workflow server", DisableParallelization = true)]
    public class WorkflowServerCollection : ICollectionFixture<WorkflowServer> { }

    /// <summary>
    /// The server's side as the example sets it up: ConfigDb's two clients with vendor filtering
    /// (client 1: profile 10, export profile 100, vendor partition 7; client 2: profile 20,
    /// export profile 200 sending to MarkView, vendor partition 9), the field settings, messages,
    /// vendors and purchase order that documents.json (DOC1: an invoice of three lines against PO
    /// 4500001 of four; DOC2: one of its lines not on the PO) needs, and a MarkView database.
    /// </summary>
    public class WorkflowServer
    {
        /// <summary>
        /// xUnit creates the fixture once per collection, so these rows exist once and every
        /// activity test reads the same database.
        /// </summary>
        public ConfigDb Db { get; } = new ConfigDb();
        /// <summary>
        /// A new temporary folder per fixture; Load points the activities' log directory beneath
        /// it.
        /// </summary>
        public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;

        public WorkflowServer()
        {
            Db.AddMarkView();
            // Vendor filtering makes vendor lookups respect each client's partition, 7 for client
            // 1 and 9 for client 2.
            Db.Exec("UPDATE BRWGRL SET ActivateVendorFiltering = 1");
            // Maps the import's batch name, scan date and URN to document components and sets the
            // date format they are read in.
            Db.Exec("UPDATE BRWIMP SET BATCHNAME = 'Component1', SCANDATE = 'Component3', URN = 'Component4', DATEFORMAT = 'DDMMYYYY'");
            // Client 1 takes its instructions from profile 10, where BRWINSTR holds the text.
            Db.Exec("UPDATE BRWCLIENT SET InstructionsProfileID = 10, ForceVerify = 0 WHERE ClientID = 1");
            Db.Exec("UPDATE BRWCLIENT SET VendorPartition = 9 WHERE ClientID = 2");
            Db.Exec("INSERT INTO BRWINSTR (ProfileID, Instructions) VALUES (10, 'Check the vendor')");
            Db.Exec("INSERT INTO BRWDAT (ProfileID, VerifierFormat) VALUES (10, 'DDMMYYYY')");
            // Only profile 10 checks for alternate payees; the site separator splits a vendor id
            // such as 100100-01 into id and site.
            Db.Exec("INSERT INTO BRWVND (ProfileID, AlphNumSiteSeparator, CheckForAlternatePayees) VALUES (10, '-', 1), (20, '-', 0)");
            Db.Exec("INSERT INTO BRWCompany (CompanyCode, Country, Currency) VALUES ('1000', 'DE', 'EUR')");
            // The header fields of profile 10 with their types, decimal places, date window and
            // where each is required; EmployeeID is inactive and AlternatePayee is optional.
            Db.Exec("INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, FieldType, DecimalPlaces, FutureDays, NoDaysInPast, Active, RequiredInRTS, RequiredInVerifier) VALUES " +
                    "(10, 'INVOICES', 'DocumentType', 'Text', 0, 0, 0, 1, 1, 1), (10, 'INVOICES', 'InvoiceNumber', 'Text', 0, 0, 0, 1, 1, 1), (10, 'INVOICES', 'InvoiceDate', 'Date', 0, 30, -1, 1, 1, 1), " +
                    "(10, 'INVOICES', 'VendorID', 'Text', 0, 0, 0, 1, 1, 1), (10, 'INVOICES', 'AlternatePayee', 'Text', 0, 0, 0, 1, 0, 0), (10, 'INVOICES', 'EmployeeID', 'Text', 0, 0, 0, 0, 1, 1), " +
                    "(10, 'INVOICES', 'PONumber', 'Text', 0, 0, 0, 1, 1, 1), (10, 'INVOICES', 'Currency', 'Text', 0, 0, 0, 1, 1, 1), (10, 'INVOICES', 'AmountSubtotal', 'Amount', 2, 0, 0, 1, 1, 1), " +
                    "(10, 'INVOICES', 'AmountTax', 'Amount', 2, 0, 0, 1, 1, 1), (10, 'INVOICES', 'AmountTotal', 'Amount', 2, 0, 0, 1, 1, 1), (10, 'INVOICES', 'LineItems', 'Table', 0, 0, 0, 1, 1, 1)");
            // Each line item column gets its own BRWFLD row named LineItems.<column>, with two
            // decimals and the same flag for RTS and Verifier.
            foreach (var (column, type) in new[] { ("PO", "Text"), ("Line", "Text"), ("MaterialNo", "Text"), ("Description", "Text"), ("Quantity", "Amount"), ("UOM", "Text"), ("PriceUnit", "Amount"),
                                                   ("UnitPrice", "Amount"), ("Discount", "Amount"), ("VATRate", "Amount"), ("VATAmount", "Amount"), ("Total", "Amount"), ("Category", "Text") })
            {
                // Amount columns are required except Discount and VATAmount; text columns are
                // required only for PO, Description and UOM, so MaterialNo, Line and Category stay
                // optional.
                bool required = type == "Amount" ? column != "Discount" && column != "VATAmount" : column == "PO" || column == "Description" || column == "UOM";
                Db.Exec("INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, FieldType, DecimalPlaces, RequiredInRTS, RequiredInVerifier) VALUES (10, 'INVOICES', @0, @1, 2, @2, @2)", "LineItems." + column, type, required);
            }
            // Error texts keep the %FLD and %AMT markers that callers replace; 851 is what the
            // pairing tests expect after an unbalanced correction.
            Db.Exec("INSERT INTO BRWERR (MessageID, LanguageID, Message) VALUES (3, 'EN', 'Please enter a vendor'), (4, 'EN', 'Vendor not found'), " +
                    "(26, 'EN', 'Vendor address not on the document'), (90, 'EN', 'Export folder not found'), (161, 'EN', 'Please check the document'), " +
                    "(162, 'EN', '%FLD is required'), (181, 'EN', 'The vendor requires an alternate payee'), (851, 'EN', 'Lines and totals differ by %AMT'), (853, 'EN', 'Balanced')");
            // Info messages for the alternate payee check; [VEN] is replaced by the vendor.
            Db.Exec("INSERT INTO BRWINFType (MessageID, LanguageID, Message) VALUES (7, 'EN', 'Vendor [VEN] requires an alternate payee'), (10, 'EN', 'No alternate payee'), (11, 'EN', 'Please answer the question')");
            Db.Exec("INSERT INTO BRWIVR (DEFAULTTEXT) VALUES ('NONE')");
            // Two invalid reason rules, each with its Verifier display and export code;
            // BRWIVRTexts gives the English text for reasons 0 and 1.
            Db.Exec("INSERT INTO BRWIVRType (IndexID, RuleID, VerifierDisplay, ExportCode) VALUES (1, 'SETVENDORTOVALID', 'UTILITY', 'U'), (2, 'ALLOWNONPOVENDOR', 'NONPO', 'N')");
            Db.Exec("INSERT INTO BRWIVRTexts (MessageID, LanguageID, DisplayText) VALUES (0, 'EN', 'No invalid reason'), (1, 'EN', 'Utility vendor')");
            // Index ids join partition and vendor id; vendor 100100 names 200200 as its permitted
            // payee, which the alternate payee check of profile 10 can use.
            Db.Exec("INSERT INTO BRWVendorMaster (IndexID, PartitionID, ID, Name, Address1, City, Zip, Country, Currency, PermittedPayee, InterCompany) VALUES " +
                    "('7-100100', 7, '100100', 'Bolt & Nut GmbH', 'Hafenstrasse 12', 'Hamburg', '20457', 'DE', 'EUR', '200200', 0), ('7-200200', 7, '200200', 'Factoring Bank AG', 'Ringstrasse 3', 'Frankfurt', '60311', 'DE', 'EUR', NULL, 1)");
            Db.Exec("INSERT INTO BRWPOHeader (PONumber, VendorID, CompanyCode, Currency, Status) VALUES ('4500001', '100100', '1000', 'EUR', 'OPEN')");
            // The four lines total 50, 21, 12 and 100, each fully delivered and not yet invoiced,
            // so line pairing sees the whole quantity and value as open.
            Db.Exec("INSERT INTO BRWPOLines (PONumber, LineNo, Description, MaterialNo, Quantity, UnitPrice, UOM, PriceUnit, Total, QuantityDelivered, ValueDelivered, QuantityInvoiced, ValueInvoiced, CompanyCode, TaxCode) VALUES " +
                    "('4500001', '10', 'STEEL BOLT M8', 'M-1', 10, 5, 'EA', 1, 50, 10, 50, 0, 0, '1000', 'V1'), ('4500001', '20', 'FLAT WASHER', 'M-2', 3, 7, 'EA', 1, 21, 3, 21, 0, 0, '1000', 'V1'), " +
                    "('4500001', '30', 'HEX NUT ZINC PLATED M10', 'M-3', 4, 3, 'EA', 1, 12, 4, 12, 0, 0, '1000', 'V1'), ('4500001', '40', 'SPRING LOCK', 'M-4', 10, 10, 'EA', 1, 100, 10, 100, 0, 0, '1000', 'V1')");
            // Line pairing reads each PO line's tax code from the TaxCode column of BRWPOLines.
            Db.Exec("UPDATE BRWLPR SET DoLinePairing = 1, DBTaxCode = 'TaxCode' WHERE ProfileID = 10");
            Db.Exec("UPDATE BRWTAXCONFIG SET AlwaysUsePOTaxCode = 1 WHERE ProfileID = 10");
            // A German buyer with a German ship-from gets 19 percent under V1, the rate the
            // pairing tests check in TaxData.
            Db.Exec("INSERT INTO BRWTaxDetermination (Country, ShipFrom, Percentage, TaxCode) VALUES ('DE', 'DE', 19, 'V1')");
            // Export profile 100 writes CSV, XML and PDF; profile 200 sends to MarkView through
            // connection group 2.
            Db.Exec("INSERT INTO BRWEXP (EXPProfileID, OUTPUTCSVFILE, OutputXMLFile, OUTPUTPDF) VALUES (100, 1, 1, 1)");
            Db.Exec("INSERT INTO BRWEXP (EXPProfileID, ExportToMarkview, MarkviewConnectionGroup) VALUES (200, 1, 2)");
            // The header line writes invoice number, vendor, PO and total, and each line item
            // writes an L row with its own three values.
            Db.Exec("INSERT INTO BRWCSV (EXPProfileID, IndexID, OutputFile, FileType, Separator, FormatLine1, LineItem) VALUES (100, 1, 1, 'CSV', ',', '<%INO>,<%VID>,<%PON>,<%TOT>', 'L,<%LNO>,<%LPL>,<%LTO>')");
            Db.Exec("INSERT INTO BRWEXPHeader (EXPProfileID, FieldName, XMLTag) VALUES (100, 'InvoiceNumber', 'InvoiceNumber'), (100, 'AmountTotal', 'Total')");
            Db.Exec("INSERT INTO BRWCUS (SettingKey, SettingType, SettingValue) VALUES ('ExportJson', 'Boolean', 'True')");
        }

        /// <summary>
        /// A fresh store of documents.json, the server's variables pointing at this database, and
        /// the project's validation as the server's.
        /// </summary>
        public ServerStore Load()
        {
            // Reading the file on each call gives every test documents no earlier test has
            // changed.
            ServerStore store = ServerStore.Load(Path.Combine(AppContext.BaseDirectory, "011_ICAL", "documents.json"));
            // The activities read the database connection string, log folder and log level from
            // these server variables.
            store.ServerVariables.Add(new StoredVariable { Id = "IPADATABASECONNECTIONSTRING", Value = Db.ConnectionString });
            store.ServerVariables.Add(new StoredVariable { Id = "IPALOGDIR", Value = Path.Combine(Folder, "log") });
            store.ServerVariables.Add(new StoredVariable { Id = "IPALOGLEVEL", Value = "ERROR" });
            // Field checks that the server runs go through the project's validator.
            store.FieldValidation = new DocumentFieldValidator().ValidateFields;
            return store;
        }
    }

    /// <summary>Each test of the activities starts from a fresh store, in a session of its own.</summary>
    [Collection("Workflow server")]
    public abstract class ActivityTests
    {
        protected readonly WorkflowServer server;
        protected readonly ServerStore store;
        /// <summary>
        /// A 32-digit hex GUID per test instance, so no two tests share a session.
        /// </summary>
        protected readonly string session = Guid.NewGuid().ToString("N");

        /// <summary>
        /// xUnit builds a new test class instance per test, so each test loads its own store while
        /// the database stays shared.
        /// </summary>
        protected ActivityTests(WorkflowServer server)
        {
            this.server = server;
            store = server.Load();
        }

        protected StoredField Field(string document, string name)
        {
            // Single throws when the document or field is missing or duplicated, so a wrong name
            // fails the test at once.
            return store.Documents.Single(d => d.Id == document).Fields.Single(f => f.Name == name);
        }

        protected string Extension(string document, string name)
        {
            // Extensions are stored under XValue.<name>; a missing one gives null, which lets
            // tests check that a value was removed.
            string value;
            return store.Documents.Single(d => d.Id == document).TextExtensions.TryGetValue("XValue." + name, out value) ? value : null;
        }
    }
}
